// Stands in for the Android framework (Android.App: Dialog, AlertDialog, DatePickerDialog): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Android.Widget;

namespace Android.App
{
    /// <summary>A window over the activity; while showing it is listed in AndroidHost.Popups.</summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            StandInContext = context;
        }

        internal Context StandInContext { get; }
        public bool IsShowing { get; private set; }
        internal string StandInTitle { get; set; }

        public event EventHandler ShowEvent;
        public event EventHandler DismissEvent;

        public void SetTitle(int titleId)
        {
            // SetTitle only stores the text for the host, since this stub has no window to show it
            // in.
            StandInTitle = StandInContext.Resources.GetString(titleId);
        }

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            AndroidHost.Popups.Add(this);
            AndroidHost.NotifyChanged();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            AndroidHost.Popups.Remove(this);
            AndroidHost.NotifyChanged();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class AlertDialog : Dialog
    {
        internal const int ButtonPositive = -1;
        internal const int ButtonNegative = -2;
        internal const int ButtonNeutral = -3;

        protected AlertDialog(Context context) : base(context)
        {
        }

        internal string StandInMessage { get; set; }

        /// <summary>The buttons as the user sees them (positive, negative, neutral order of Android's layout aside); a press runs the handler, then dismisses.</summary>
        internal IList<(string text, Action press)> StandInButtons { get; } = new List<(string text, Action press)>();

        internal void StandInAddButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
        {
            StandInButtons.Add((text, () =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            }));
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private string _message;
            private readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> _buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context)
            {
                _context = context;
            }

            private string Text(int id)
            {
                return _context.Resources.GetString(id);
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                _message = Text(messageId);
                return this;
            }

            private Builder SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.RemoveAll(b => b.which == which);
                _buttons.Add((which, text, handler));
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, Text(textId), handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonNegative, Text(textId), handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonNeutral, Text(textId), handler);

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context) { StandInMessage = _message };
                // Android lays the buttons out as neutral, negative, positive from left to right.
                foreach (var which in new[] { ButtonNeutral, ButtonNegative, ButtonPositive })
                    foreach (var b in _buttons)
                        if (b.which == which) dialog.StandInAddButton(b.text, b.which, b.handler);
                return dialog;
            }
        }
    }

    /// <summary>A date dialog: its "OK" button reports the shown date (month 0-based) to the listener.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            StandInYear = year;
            StandInMonth = monthOfYear;
            StandInDay = dayOfMonth;
            StandInMessage = new DateTime(year, monthOfYear + 1, dayOfMonth).ToString("yyyy-MM-dd");
            StandInButtons.Add(("Cancel", Dismiss));
            StandInButtons.Add(("OK", () =>
            {
                // The listener gets null as the view, whereas Android passes the dialog's
                // DatePicker. The date reported is always the one given to the constructor,
                // because nothing here lets the user change it.
                listener?.OnDateSet(null, StandInYear, StandInMonth, StandInDay);
                Dismiss();
            }));
        }

        internal int StandInYear { get; set; }
        internal int StandInMonth { get; set; }
        internal int StandInDay { get; set; }

        public interface IOnDateSetListener : Android.Runtime.IJavaObject, IDisposable
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }
}
