/*
 * Builds a wrap-content checkbox with 18 sp anti-aliased bold text, using the main app font when
 * one is loaded. Its text colour follows the app style: while attached it subscribes to the
 * style-changed event and to the optional checked-change handler, and it re-applies the colour on
 * each attach. Any touch hides the soft keyboard.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using BradeLin.Common;

using WelviRex;


namespace BradeLin.UI
{
    public class UICheckBox : CheckBox, UIStyle.IStylized
    {
        private bool _attached;

        /// <summary>
        /// Optional; when null, no checked-change subscription is made.
        /// </summary>
        private readonly EventHandler<CompoundButton.CheckedChangeEventArgs> _eventHandler;

        public UICheckBox(Context context, bool isChecked, int textId = -1,
                          EventHandler<CompoundButton.CheckedChangeEventArgs> eventHandler = null)
          : base(context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            SetTypeface(null, TypefaceStyle.Normal);
            Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;
            PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;

            // Set before the handler is hooked on attach, so setting the initial state does not
            // call it.
            Checked = isChecked;
            // A negative textId leaves the text empty.
            if (textId >= 0)
                Text = context.Resources.GetString(textId);

            _eventHandler = eventHandler;
        }

        public void ApplyStyle()
        {
            // Calls made before attach do nothing; OnAttachedToWindow applies the colour once the
            // view is in a window.
            if (!_attached)
                return;
            SetTextColor(UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                if (_eventHandler != null)
                    CheckedChange += _eventHandler;
                UIStyle.OnStyleChanged += ApplyStyle;
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            if (_eventHandler != null)
                CheckedChange -= _eventHandler;
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Hides the keyboard before the base handles the touch, so tapping the box closes any
            // open text input.
            UIHelpers.SoftKeyboardHide(this);
            return base.OnTouchEvent(e);
        }
    }
}
