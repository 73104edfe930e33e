/*
 * Provides a field caption: a normal-weight, 18 sp, left-aligned text view whose resource text
 * gets a colon appended. It follows the shared style by applying UIStyle.TextColor when attached
 * and subscribing to style changes until detach. Any touch on it hides the soft keyboard.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.UI;

namespace BradeLin.UI
{
    public class UIFieldLabel : TextView, UIStyle.IStylized
    {
        public UIFieldLabel(Context context, int textId = -1, bool multiline = false, int width = -1)
            : base(context)
        {
            // A negative width falls back to -2, which is WrapContent; the height always wraps its
            // content.
            LayoutParameters = new ViewGroup.LayoutParams(width >= 0 ? width : -2, -2);
            SetTypeface(null, TypefaceStyle.Normal);
            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            // Single-line labels are cut with an ellipsis at the end instead of wrapping.
            if (!multiline)
            {
                SetMaxLines(1);
                SetSingleLine(true);
                Ellipsize = TextUtils.TruncateAt.End;
            }
            Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;
            PaintFlags |= PaintFlags.SubpixelText | PaintFlags.FakeBoldText | PaintFlags.AntiAlias;
            // A textId below zero (the default is -1) leaves the text empty. Otherwise a resource
            // string such as "Name" is shown as "Name:".
            if (textId >= 0)
            {
                string text = context.Resources.GetString(textId);
                this.Text = text + ":";
            }
        }

        public void ApplyStyle()
        {
            SetTextColor(UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            ApplyStyle();
            UIStyle.OnStyleChanged += new UIStyle.StyleChangedEventHandler(this.ApplyStyle);
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Removal works with a new delegate because delegates to the same method on the same
            // instance compare equal.
            UIStyle.OnStyleChanged -= new UIStyle.StyleChangedEventHandler(this.ApplyStyle);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }
    }
}
