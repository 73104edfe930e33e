/*
 * Provides a value label, a bold, 18 sp, right-aligned text view that shows the given string
 * unchanged. It tracks the shared text colour like the field caption does, applying it on attach
 * and on each style change until detach. Any touch on it hides the soft keyboard.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.UI;

namespace BradeLin.UI
{
    public class UIValueLabel : TextView, UIStyle.IStylized
    {
        public UIValueLabel(Context context, string value = "", bool multiline = false, int width = -1)
            : base(context)
        {
            // A negative width means wrap content (-2); zero or more is used as a fixed pixel
            // width.
            LayoutParameters = new ViewGroup.LayoutParams(width >= 0 ? width : -2, -2);
            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            SetTypeface(null, TypefaceStyle.Bold);
            if (!multiline)
            {
                SetMaxLines(1);
                SetSingleLine(true);
                Ellipsize = TextUtils.TruncateAt.End;
            }
            Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;
            PaintFlags |= PaintFlags.SubpixelText | PaintFlags.FakeBoldText | PaintFlags.AntiAlias;

            Text = value;
        }

        public void ApplyStyle()
        {
            SetTextColor(UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            // Applying the style before subscribing sets the current colour at once, and the
            // subscription covers later changes.
            ApplyStyle();
            UIStyle.OnStyleChanged += new UIStyle.StyleChangedEventHandler(this.ApplyStyle);
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= new UIStyle.StyleChangedEventHandler(this.ApplyStyle);
        }

        /// <summary>
        /// After the keyboard is hidden, the touch is still passed on to the base TextView.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }
    }
}
