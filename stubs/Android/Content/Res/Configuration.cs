// Stands in for the Android framework (Android.Content.Res: Configuration, Orientation): own code written from the app's callers.
namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    /// <summary>The device configuration; the orientation follows the activity's fixed orientation request (AndroidHost).</summary>
    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }
}
