// Stands in for the Android framework (Android.Views: events, window, constants): own code written from the app's callers.
using System;
using Android.App;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
    }

    public enum FocusSearchDirection
    {
    }

    public enum Keycode
    {
        Back = 4,
    }

    internal enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3,
        AdjustPan = 32,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000,
    }

    public class KeyEvent : Java.Lang.Object
    {
        internal KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        internal KeyEventActions Action { get; }
        internal Keycode KeyCode { get; }
    }

    /// <summary>A touch at a point; the host's taps make them.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        /// <summary>The view under the finger, and the one that took the touch.</summary>
        internal View StandInTarget { get; set; }
        internal View StandInHandledBy { get; set; }

        /// <summary>The touch goes to the target, then up its parents until one takes it.</summary>
        internal bool StandInDispatch()
        {
            for (var view = StandInTarget; view != null; view = view.StandInParent)
            {
                if (!view.OnTouchEvent(this)) continue;
                StandInHandledBy = view;
                return true;
            }
            return false;
        }

        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }
    }

    /// <summary>The activity's window: flags and soft-input mode are kept, nothing else happens.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Activity activity)
        {
            StandInActivity = activity;
        }

        internal Activity StandInActivity { get; }
        internal WindowManagerFlags StandInFlags { get; private set; }
        internal SoftInput StandInSoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            StandInFlags |= flags;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            StandInSoftInputMode = mode;
        }
    }
}
