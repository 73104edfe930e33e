/*
 * Masked-input text box built on the MaskedEditText library and configured like UIEditBox. Mask,
 * fill and representation go to the base. The optional text-changed handler is subscribed only
 * while the view is attached to a window.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using MaskedEditText;

namespace BradeLin.UI
    {
    public class UIMaskedEditBox : MaskedEditText.MaskedEditText
        {
        private readonly EventHandler<TextChangedEventArgs> _textChanged;
        private bool _attached;

        /// <summary>
        /// The mask arguments reach the base before the initial text is set below.
        /// </summary>
        public UIMaskedEditBox(Context context, string value = null, string mask = null, string maskFill = null, string representation = null, EventHandler<TextChangedEventArgs> textChanged = null) : base(context, mask, maskFill, representation)
            {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            this.SetTextSize(ComplexUnitType.Sp, 18);
            this.SetTypeface(null, TypefaceStyle.Normal);
            this.SetTextColor(UIConstants.TextEditColor);
            this.SetCursorVisible(true);
            Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            Clickable = true;
            Visibility = ViewStates.Visible;
            InputType = InputTypes.ClassText;
            ImeOptions = Android.Views.InputMethods.ImeAction.Next;

            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;

            PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;

            // Set before the handler is stored and subscribed, so the initial value never reaches
            // it.
            Text = value;

            Focusable = true;
            FocusableInTouchMode = true;

            // Hides carriage return characters in the displayed text.
            TransformationMethod = new HideReturnsTransformationMethod();

            _textChanged = textChanged;
            }

        protected override void OnAttachedToWindow()
            {
            // Adds the handler once per attachment; OnDetachedFromWindow removes it and clears the
            // flag so a later attach adds it again.
            if (!_attached)
                {
                _attached = true;

                if (_textChanged != null)
                    TextChanged += _textChanged;
                }

            base.OnAttachedToWindow();
            }

        protected override void OnDetachedFromWindow()
            {
            base.OnDetachedFromWindow();

            if (_textChanged != null)
                TextChanged -= _textChanged;

            _attached = false;
            }
        }
    }
