// Stands in for the Android framework (Android.Graphics.Color): own code written from the app's callers.
namespace Android.Graphics
{
    /// <summary>A 32-bit ARGB colour.</summary>
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public byte A
        {
            get { return (byte)(_argb >> 24); }
        }

        public byte R
        {
            get { return (byte)(_argb >> 16); }
        }

        public byte G
        {
            get { return (byte)(_argb >> 8); }
        }

        public byte B
        {
            get { return (byte)_argb; }
        }

        public int ToArgb()
        {
            return _argb;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left._argb == right._argb;
        }

        public static bool operator !=(Color left, Color right)
        {
            return left._argb != right._argb;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && other._argb == _argb;
        }

        public override int GetHashCode()
        {
            return _argb;
        }

        public override string ToString()
        {
            return "Color [A=" + A + ", R=" + R + ", G=" + G + ", B=" + B + "]";
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color BlueViolet => new Color(unchecked((int)0xFF8A2BE2));
        public static Color CadetBlue => new Color(unchecked((int)0xFF5F9EA0));
        public static Color CornflowerBlue => new Color(unchecked((int)0xFF6495ED));
        public static Color DarkSeaGreen => new Color(unchecked((int)0xFF8FBC8F));
        public static Color DarkSlateGray => new Color(unchecked((int)0xFF2F4F4F));
        public static Color DeepSkyBlue => new Color(unchecked((int)0xFF00BFFF));
        public static Color DimGray => new Color(unchecked((int)0xFF696969));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color IndianRed => new Color(unchecked((int)0xFFCD5C5C));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color WhiteSmoke => new Color(unchecked((int)0xFFF5F5F5));
    }
}
