/*
 * A radio button with 18sp anti-aliased fake-bold text, the shared main typeface when one is set,
 * and the theme text colour. The optional checked-change handler and the style subscription are
 * added on first attach and removed on detach. Both are active only while the button is in a
 * window.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;

namespace BradeLin.UI
{
    public class UIRadioButton : RadioButton, UIStyle.IStylized
    {
        private readonly EventHandler<CompoundButton.CheckedChangeEventArgs> _checkedChange;
        private bool _attached;

        public UIRadioButton(Context context, int textId = -1, EventHandler<CompoundButton.CheckedChangeEventArgs> checkedChange = null) : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            // The default typeface is reset to normal style first, and the custom typeface, if
            // set, then replaces it.
            SetTypeface(null, TypefaceStyle.Normal);
            Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
            if (UIFonts.TypefaceMain != null) { Typeface = UIFonts.TypefaceMain; }
            // These flags are added to the existing ones rather than replacing them.
            PaintFlags = PaintFlags | PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;
            // A negative text id leaves the text unset.
            if (textId >= 0) { Text = context.Resources.GetString(textId); }
            _checkedChange = checkedChange;
        }

        #region public methods

        public void ApplyStyle()
        {
            // While the button is detached, style changes are ignored; the next attach applies the
            // current colour.
            if (!_attached)
            {
                return;
            }

            SetTextColor(UIStyle.TextColor);
        }

        #endregion public methods

        #region overriden methods

        protected override void OnAttachedToWindow()
        {
            // This flag stops a repeated attach without a detach from adding the handlers twice.
            if (!_attached)
            {
                _attached = true;

                if (_checkedChange != null)
                {
                    CheckedChange += _checkedChange;
                }

                UIStyle.OnStyleChanged += ApplyStyle;
            }

            ApplyStyle();

            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (_checkedChange != null)
            {
                CheckedChange -= _checkedChange;
            }

            UIStyle.OnStyleChanged -= ApplyStyle;

            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }

        #endregion overriden methods
    }
}
