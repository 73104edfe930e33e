/*
 * Base single-line text box for the specialized edit boxes. The constructor sets the shared look,
 * keyboard behavior and initial text. The optional text-changed handler is subscribed only while
 * the view is attached to a window.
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
using Android.Widget;

namespace BradeLin.UI
    {
    public class UIEditBox : EditText
        {
        private readonly EventHandler<TextChangedEventArgs> _textChanged;
        private bool _attached;

        public UIEditBox(Context context, string value = null, int maxLength = 0, EventHandler<TextChangedEventArgs> textChanged = null) : base(context)
            {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // A maxLength of 0 or less adds no length filter.
            if (maxLength > 0)
                SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLength) });

            this.SetTextSize(ComplexUnitType.Sp, 18);
            this.SetTypeface(null, TypefaceStyle.Normal);
            this.SetTextColor(UIConstants.TextEditColor);
            this.SetCursorVisible(true);
            Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            Clickable = true;
            Visibility = ViewStates.Visible;
            InputType = InputTypes.ClassText;
            // The keyboard's action key moves focus to the next field.
            ImeOptions = Android.Views.InputMethods.ImeAction.Next;

            if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;

            PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;

            // Set before the handler is stored and subscribed, so the initial value never raises
            // it.
            Text = value;

            Focusable = true;
            FocusableInTouchMode = true;

            // Hides carriage return characters in the displayed text; subclasses may replace this,
            // as the password box does.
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
