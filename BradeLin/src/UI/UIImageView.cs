/*
 * An ImageView preset with layout, padding and center-inside scaling. It can show a JPEG passed as
 * a Base64 string and falls back to the NoPhoto drawable when the string is empty or cannot be
 * decoded. Touching the view hides the soft keyboard unless the constructor was told not to.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace BradeLin.UI
{
    // ReSharper disable InconsistentNaming
    public class UIImageView : ImageView
    {
        /// <summary>
        /// When true, touches leave the soft keyboard alone. The value is set once in the
        /// constructor.
        /// </summary>
        private readonly bool _preventHidingKeyboard;

        public UIImageView(Context context, int height = -1, int imageResource = -1, bool zeroPadding = false,
                           bool preventHidingKeyboard = false, ViewGroup.LayoutParams layoutParams = null)
            : base(context)
        {
            _preventHidingKeyboard = preventHidingKeyboard;
            // Width always fills the parent. A negative height means wrap content, and any other
            // height is used as pixels. A supplied layoutParams replaces both.
            LayoutParameters = layoutParams ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, height < 0 ? ViewGroup.LayoutParams.WrapContent : height);
            if (zeroPadding)
            {
                SetPadding(0, 0, 0, 0);
            }
            else
            {
                // Horizontal and vertical indents come from UIConstants, in pixels.
                SetPadding(UIConstants.ImageViewHorizontalIndentPX, UIConstants.ImageViewVerticalIndentPX,
                           UIConstants.ImageViewHorizontalIndentPX, UIConstants.ImageViewVerticalIndentPX);
            }
            SetScaleType(ScaleType.CenterInside);
            // A negative imageResource leaves the view without an initial image.
            if (imageResource >= 0)
            {
                SetImageResource(imageResource);
            }
        }

        /// <summary>
        /// Returns true only after the string was decoded to bytes and a bitmap was set. Empty or
        /// whitespace input, or any exception while decoding, shows NoPhoto and returns false.
        /// </summary>
        public bool SetImageJPGBase64 (string s)
        {
            if (!string.IsNullOrWhiteSpace (s))
            {
                try
                {
                    var data = Convert.FromBase64String (s);
                    using (var image = BitmapFactory.DecodeByteArray (data, 0, data.Length))
                    {
                        SetImageBitmap (image);
                    }
                    return true;
                }
                catch
                {
                    SetImageResource (Resource.Drawable.NoPhoto);
                }
            }
            else
            {
                SetImageResource (Resource.Drawable.NoPhoto);
            }
            return false;
        }

        public void Clear()
        {
            // Clears both the bitmap and the background, so the view shows nothing until a new
            // image is set.
            SetImageBitmap(null);
            Background = null;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!_preventHidingKeyboard)
            {
                // The keyboard is hidden before normal touch handling, and the base result is
                // passed through unchanged.
                this.SoftKeyboardHide();
            }
            return base.OnTouchEvent(e);
        }
    }
    // ReSharper restore InconsistentNaming
}
