/*
 * Shows a label in 18 sp bold main-font text that is single-line and ellipsized unless multiline
 * is set. Its colour follows the app style while attached. The Text property appends a colon to
 * non-blank values, while PureText reads the text back without that colon and writes values
 * unchanged. Touching the label hides the soft keyboard.
 */
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using BradeLin.Common;

using WelviRex;


namespace BradeLin.UI
{
    public class UILabelField : TextView, UIStyle.IStylized
    {
        private bool _attached;

        public UILabelField(Context context, string text, bool multiline = false, int width = -1)
          : base(context)
        {
            // A width of zero or more is used as given; a negative width means wrap content.
            LayoutParameters = new ViewGroup.LayoutParams(width >= 0 ? width : ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            SetTypeface(null, TypefaceStyle.Normal);
            SetTextSize(ComplexUnitType.Sp, 18);
            if (!multiline) {
                SetMaxLines(1);
                SetSingleLine();
                Ellipsize = TextUtils.TruncateAt.End;
            }
            Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;
            PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;
            // Goes through this class's Text setter, so the colon is added here.
            Text = text;
        }

        public UILabelField(Context context, int textId = -1, bool multiline = false, int width = -1)
          : this(context, textId < 0 ? null : context.Resources.GetString(textId), multiline, width) { }

        public string Text
        {
            get => base.Text;
            // Blank values clear the text. For example, "Name" is stored as "Name:", and " " as
            // null.
            set => base.Text = string.IsNullOrWhiteSpace(value) ? null : value + ":";
        }
        public string PureText
        {
            get
            {
                var text = base.Text;
                // Strips only one trailing colon: "Name:" reads as "Name" and "a::" as "a:". Null
                // or empty text comes back unchanged.
                return !string.IsNullOrEmpty(text) && text.Last() == ":".First() ? text.Substring(0, text.Length - 1) : text;
            }
            // Writes the value as it is, with no colon added.
            set => base.Text = value;
        }

        public void ApplyStyle()
        {
            if (!_attached)
                return;
            SetTextColor(UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }
    }
}
