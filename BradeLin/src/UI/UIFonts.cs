/*
 * Holds the shared typefaces for main text and buttons behind read-only properties. An unset field
 * reads as null, which UIRadioButton checks before using it.
 */
using Android.Graphics;

namespace BradeLin.UI
{
    public static class UIFonts
    {
        public static Typeface _typefaceMain;
        public static Typeface _typefaceButtons;

        public static Typeface TypefaceMain
        {
            get
            {
                return _typefaceMain;
            }
        }

        public static Typeface TypefaceButtons
        {
            get
            {
                return _typefaceButtons;
            }
        }
    }
}
