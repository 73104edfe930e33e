// Stands in for the Android framework (Android.Graphics.Drawables): own code written from the app's callers.
using Android.Content;
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            StandInColor = color;
        }

        internal Color StandInColor { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    /// <summary>A shape with colour, stroke and corners: state only.</summary>
    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            StandInColor = colors != null && colors.Length > 0 ? colors[0] : 0;
        }

        internal int StandInColor { get; private set; }

        public void SetColor(int argb)
        {
            StandInColor = argb;
        }

        /// <summary>
        /// Stroke and corner settings are dropped here and only the colour is kept, unlike Android,
        /// which keeps and draws them.
        /// </summary>
        public void SetStroke(int width, Color color)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetCornerRadii(float[] radii)
        {
        }

        public sealed class Orientation : Java.Lang.Object
        {
            private Orientation()
            {
            }

            public static Orientation TopBottom { get; } = new Orientation();
        }
    }

    public sealed class Icon : Java.Lang.Object
    {
        private Icon()
        {
        }

        public static Icon CreateWithResource(Context context, int resId)
        {
            return new Icon();
        }
    }
}
