// Stands in for the Android framework (Android.Graphics: drawing state, no rendering): own code written from the app's callers.
using System;

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        Dither = 4,
        StrikeThruText = 16,
        FakeBoldText = 32,
        SubpixelText = 128,
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface()
        {
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
        private ColorFilter()
        {
        }
    }

    public class PathEffect : Java.Lang.Object
    {
        internal PathEffect()
        {
        }
    }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase)
        {
        }
    }

    public class Shader : Java.Lang.Object
    {
        internal Shader()
        {
        }
    }

    public class SweepGradient : Shader
    {
        public SweepGradient(float cx, float cy, int[] colors, float[] positions)
        {
        }
    }

    public class Matrix : Java.Lang.Object
    {
        public Matrix()
        {
        }

        internal float StandInRotation { get; private set; }

        public bool PostRotate(float degrees)
        {
            // Only an angle is kept, wrapped into 0 to 360, so −90 becomes 270; Android's Matrix
            // composes a full transform, while here CreateBitmap reads only this angle.
            StandInRotation = ((StandInRotation + degrees) % 360 + 360) % 360;
            return true;
        }
    }

    public class Rect : Java.Lang.Object
    {
        internal Rect(int left, int top, int right, int bottom)
        {
            // Only Right is kept and the other edges are dropped, unlike Android's Rect.
            Right = right;
        }

        public int Right { get; set; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
        }

        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public int Alpha { get; set; } = 255;

        public void SetStyle(Style style)
        {
        }

        public PathEffect SetPathEffect(PathEffect effect)
        {
            return effect;
        }

        public Shader SetShader(Shader shader)
        {
            return shader;
        }

        public sealed class Style : Java.Lang.Object
        {
            private Style()
            {
            }

            public static Style Fill { get; } = new Style();
            public static Style Stroke { get; } = new Style();
        }
    }

    /// <summary>Drawing does nothing (there is no screen to draw on).</summary>
    public class Canvas : Java.Lang.Object
    {
        internal Canvas()
        {
        }

        public Rect ClipBounds
        {
            // This is always an empty rectangle here, whereas Android gives the bounds of the
            // current clip.
            get { return new Rect(0, 0, 0, 0); }
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }

        public void DrawOval(RectF oval, Paint paint)
        {
        }

        public void DrawPaint(Paint paint)
        {
        }

        public void Translate(float dx, float dy)
        {
        }
    }
}
