// Stands in for the Android framework (Android.Util): own code written from the app's callers.
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    /// <summary>The screen: a 1080×1920 phone at density 3 (portrait) unless changed.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
        }

        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
    }
}
