/*
 * Single-line, centered button that styles itself from UIStyle and flashes a click background. Its
 * click handlers and style-change subscription exist only while the view is in a window:
 * OnAttachedToWindow adds them once and applies the style, and OnDetachedFromWindow removes them.
 * Each click sets the click background and, after one second on a pool thread, restores the normal
 * style on the UI thread. Touching the button hides the soft keyboard unless the constructor
 * disabled that.
 */
using System;
using System.Threading;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace BradeLin.UI
    {
    public class UIButton : Button, UIStyle.IStylized
        {
        private readonly EventHandler _clickEventHandler;
        private readonly ButtonType _buttonType;
        private readonly bool _preventHidingKeyboard;
        private bool _attached;

        private EventHandler _customClickEventHandler;

        /// <summary>
        /// Relies on UIActivity.OnCreate having set WorkWidthPX: largeText raises the size from 18
        /// to 22 sp only when that width is at least 500 px. A negative textId leaves the text
        /// empty.
        /// </summary>
        public UIButton(UIActivity context, int textId = -1, EventHandler eventHandler = null, bool largeText = false, bool preventHidingKeyboard = false, ButtonType buttonType = ButtonType.Standard) : base(context)
            {
            _preventHidingKeyboard = preventHidingKeyboard;
            _buttonType = buttonType;

            float textSize = 18F;

            if (largeText && UIActivity.WorkWidthPX >= 500)
                textSize = 22F;

            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            this.SetTextSize(ComplexUnitType.Sp, textSize);
            this.SetTypeface(null, TypefaceStyle.Normal);
            SetMaxLines(1);
            SetSingleLine(true);
            // Truncating at the start keeps the end of a long label visible.
            Ellipsize = TextUtils.TruncateAt.Start;
            Gravity = GravityFlags.Center;

            if (UIFonts.TypefaceButtons != null)
                Typeface = UIFonts.TypefaceButtons;
            else if (UIFonts.TypefaceMain != null)
                Typeface = UIFonts.TypefaceMain;

            PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;

            if (textId >= 0)
                Text = context.Resources.GetString(textId);

            // Built-in feedback: shows the click background, then a pool thread sleeps one second
            // and restores the normal background through ApplyStyle on the UI thread.
            _clickEventHandler = (s, a) =>
            {
            Background = UIStyle.ButtonClickBackground;

            ThreadPool.QueueUserWorkItem((o) =>
            {
            Java.Lang.Thread.Sleep(1000);

            Global.RunOnUiThread(ApplyStyle);
            });
            };

            // Stored only; it is added to Click when the button is attached.
            _customClickEventHandler = eventHandler;
            }

        public EventHandler ClickEventHandler
            {
            // Replacing the handler while attached swaps the subscription at once, so detach
            // removes the handler actually added.
            set
                {
                if (_attached && _customClickEventHandler != null)
                    Click -= _customClickEventHandler;

                _customClickEventHandler = value;

                if (_attached && _customClickEventHandler != null)
                    Click += _customClickEventHandler;
                }
            }

        /// <summary>
        /// Hiding sets Gone, so the button also gives up its layout space.
        /// </summary>
        public bool Visible
            {
            get { return Visibility == ViewStates.Visible; }
            set { Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
            }

        /// <summary>
        /// While detached this does nothing, so a style change or the delayed click reset after
        /// detachment leaves the view untouched. RedBackground picks the red drawable, and Standard
        /// or any other value uses the normal one.
        /// </summary>
        public void ApplyStyle()
            {
            if (!_attached)
                return;

            SetTextColor(Color.White);

            switch (_buttonType)
                {
                case ButtonType.RedBackground:
                    {
                    Background = UIStyle.ButtonRedBackground;
                    break;
                    }

                case ButtonType.Standard:
                default:
                    {
                    Background = UIStyle.ButtonBackground;
                    break;
                    }
                }

            SetHighlightColor(UIStyle.AlternativeActivityBackgroundColor);
            }

        protected override void OnAttachedToWindow()
            {
            // The flag keeps handlers from being added twice if attach is reported again without a
            // detach.
            if (!_attached)
                {
                _attached = true;

                Click += _clickEventHandler;

                if (_customClickEventHandler != null)
                    Click += _customClickEventHandler;

                UIStyle.OnStyleChanged += ApplyStyle;
                }

            // Styled on every attach, because ApplyStyle is skipped while detached.
            ApplyStyle();

            base.OnAttachedToWindow();
            }

        protected override void OnDetachedFromWindow()
            {
            base.OnDetachedFromWindow();

            Click -= _clickEventHandler;

            if (_customClickEventHandler != null)
                Click -= _customClickEventHandler;

            UIStyle.OnStyleChanged -= ApplyStyle;

            // Cleared last so that a later attach subscribes everything again.
            _attached = false;
            }

        /// <summary>
        /// Hides the keyboard for every touch event, not only taps, before normal handling.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
            {
            if (!_preventHidingKeyboard)
                UIHelpers.SoftKeyboardHide(this);

            return base.OnTouchEvent(e);
            }
        }
    }
