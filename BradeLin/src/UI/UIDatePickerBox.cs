/*
 * A read-only text box that holds an optional date, shown in the long date format "D". A click
 * opens a DatePickerDialog and a long click clears the date. Typing is blocked in three ways: the
 * input type is null, OnCheckIsTextEditor returns false, and the soft keyboard is hidden whenever
 * the box gains focus. The click handlers are subscribed when the view is attached to a window and
 * removed when it is detached. A date picked in the dialog comes back through the OnDateSet
 * callback, which updates both the stored value and the text.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace BradeLin.UI
{
    public class UIDatePickerBox : EditText, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// The handlers are kept in fields so that OnDetachedFromWindow can unsubscribe these exact
        /// delegate instances. A new lambda there would not match and would remove nothing.
        /// </summary>
        private readonly EventHandler _clickEventHandler;
        private readonly int          _dialodTitleId;
        private readonly EventHandler<LongClickEventArgs> _longClickEventHandler;
        
        /// <summary>
        /// True while the handlers are subscribed. It stops a second OnAttachedToWindow without a
        /// detach in between from adding them twice.
        /// </summary>
        private bool                  _attached;
        /// <summary>
        /// Null means no date is set, and the text is then empty.
        /// </summary>
        private DateTime?             _value;

        //----------------------------------------------------------------------
        public UIDatePickerBox(Context context, DateTime? value = null, int dialodTitleId = -1) : base(context)
        {
            _value         = value;
            _dialodTitleId = dialodTitleId;

            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                          ViewGroup.LayoutParams.WrapContent);

            SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            SetTypeface(null, TypefaceStyle.Normal);

            SetTextColor(UIConstants.TextEditColor);
            SetCursorVisible(true);
            Gravity   = GravityFlags.CenterVertical | GravityFlags.Left;
            Clickable = true;
            Visibility = ViewStates.Visible;
            // A null input type, together with OnCheckIsTextEditor returning false, keeps the
            // input method from opening for typing, so the value can change only through the
            // dialog or a long click.
            InputType  = InputTypes.Null;
            ImeOptions = ImeAction.None;

            if (UIFonts.TypefaceMain != null)
            {
                Typeface = UIFonts.TypefaceMain;
            }

            PaintFlags = this.PaintFlags
                       | PaintFlags.SubpixelText
                       | PaintFlags.FakeBoldText
                       | PaintFlags.AntiAlias;

            // The drawable from an image span built from a resource id is placed at the right end
            // of the box.
            var span = new ImageSpan(context, 17301574);
            SetCompoundDrawables(null, null, span.Drawable, null);

            //----------
            _clickEventHandler = (s, a) =>
            {
                ShowDatePickerDialog();
            };

            _longClickEventHandler = (s, a) =>
            {
                ClearDate();
            };

            // A null starting value leaves the box empty. Otherwise the value is formatted the
            // same way as in OnDateSet.
            Text = value == null ? null : value.Value.ToString("D");

            Focusable          = true;
            FocusableInTouchMode = true;
            TransformationMethod = new HideReturnsTransformationMethod();
        }


        /// <summary>
        /// DatePicker months are zero-based, so the month is shifted by one. For example, March
        /// arrives as 2 and becomes DateTime month 3.
        /// </summary>
        void DatePickerDialog.IOnDateSetListener.OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            _value = new DateTime(year, monthOfYear + 1, dayOfMonth);
            Text   = _value.Value.ToString("D");
        }

        //----------------------------------------------------------------------
        private void ShowDatePickerDialog()
        {
            // With no date set, the dialog opens on today's date.
            DateTime value = (_value == null) ? DateTime.Today : _value.Value;

            // This is the reverse shift: a stored March (month 3) is passed to the dialog as 2.
            var dialog = new DatePickerDialog(Context, this, value.Year, value.Month - 1, value.Day);

            // The default of -1 means no title is set on the dialog.
            if (_dialodTitleId >= 0)
            {
                dialog.SetTitle(_dialodTitleId);
            }

            dialog.Show();
        }

        //----------------------------------------------------------------------
        private void ClearDate()
        {
            _value = null;
            Text   = null;
        }

        //----------------------------------------------------------------------
        public override bool OnCheckIsTextEditor()
        {
            // Returning false reports that the view is not a text editor, so the input method does
            // not connect to it for typing.
            return false;
        }

        //----------------------------------------------------------------------
        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            if (gainFocus)
            {
                UIHelpers.SoftKeyboardHide(this);
            }
        }

        //----------------------------------------------------------------------
        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached   =  true;
                Click       += _clickEventHandler;
                LongClick   += _longClickEventHandler;
            }

            base.OnAttachedToWindow();
        }


        //----------------------------------------------------------------------
        protected override void OnDetachedFromWindow()
        {
            // The handlers are removed and the flag is cleared so that a later re-attach
            // subscribes them again.
            base.OnDetachedFromWindow();
            
            Click        -= _clickEventHandler;
            LongClick    -= _longClickEventHandler;
            _attached     = false;
        }
    }
}
