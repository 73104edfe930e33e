// Stands in for the Android framework (Android.Widget.PopupWindow): own code written from the app's callers.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.Widget
{
    /// <summary>A popup: shown, its content is attached and it is topmost for the host; dismissed, it is detached and DismissEvent is raised.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(Context context)
        {
            StandInContext = context;
        }

        public PopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal Context StandInContext { get; }

        public View ContentView { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Focusable { get; set; }
        public bool OutsideTouchable { get; set; }
        public bool IsShowing { get; private set; }
        internal Drawable StandInBackground { get; private set; }

        public event EventHandler DismissEvent;

        public void SetBackgroundDrawable(Drawable background)
        {
            StandInBackground = background;
        }

        public virtual void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            if (IsShowing || ContentView == null) return;
            IsShowing = true;
            lock (AndroidHost.Popups) AndroidHost.Popups.Add(this);
            ContentView.StandInAttach();
            AndroidHost.NotifyChanged();
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (AndroidHost.Popups) AndroidHost.Popups.Remove(this);
            ContentView?.StandInDetach();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            AndroidHost.NotifyChanged();
        }
    }
}
