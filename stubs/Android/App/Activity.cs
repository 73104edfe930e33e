// Stands in for the Android framework (Android.App.Activity): own code written from the app's callers.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    /// <summary>A screen; its lifecycle is driven by AndroidHost on the UI thread.</summary>
    public class Activity : Context
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        private volatile bool _finishing;
        private volatile bool _destroyed;
        private Window _window;
        private ScreenOrientation _requestedOrientation = ScreenOrientation.Unspecified;

        public Activity()
        {
        }

        protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        internal State StandInState { get; set; }
        internal Intent StandInIntent { get; set; }
        internal Activity StandInCaller { get; set; }
        internal int StandInRequestCode { get; set; } = -1;
        internal Result StandInResultCode { get; set; } = Result.Canceled;
        internal Intent StandInResultData { get; set; }
        internal bool StandInBackTracked { get; set; }
        internal View ContentView { get; private set; }
        internal bool StandInContentAttached { get; set; }
        internal System.Collections.Generic.List<(int code, Result result, Intent data)> StandInPendingResults { get; } = new System.Collections.Generic.List<(int code, Result result, Intent data)>();

        public Window Window
        {
            get { return _window ??= new Window(this); }
        }

        public bool IsFinishing
        {
            get { return _finishing; }
        }

        public virtual bool IsDestroyed
        {
            get { return _destroyed; }
        }

        /// <summary>The configuration's orientation follows a fixed request at once (a sensor or unspecified request leaves it).</summary>
        public ScreenOrientation RequestedOrientation
        {
            get { return _requestedOrientation; }
            set
            {
                _requestedOrientation = value;
                AndroidHost.ApplyRequestedOrientation(value);
            }
        }

        public virtual void SetContentView(View view)
        {
            var old = ContentView;
            ContentView = view;
            if (StandInContentAttached)
            {
                if (old != null && old != view) old.StandInDetach();
                view?.StandInAttach();
            }
            AndroidHost.NotifyChanged();
        }

        public void RunOnUiThread(Action action)
        {
            if (AndroidHost.IsUiThread) action();
            else AndroidHost.Post(action);
        }

        public void SetResult(Result resultCode)
        {
            StandInResultCode = resultCode;
            StandInResultData = null;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            StandInResultCode = resultCode;
            StandInResultData = data;
        }

        public override void StartActivity(Intent intent)
        {
            AndroidHost.StartActivity(this, intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidHost.StartActivity(this, intent, requestCode);
        }

        public void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        /// <summary>Marks the activity finishing at once; the host then pauses, stops and destroys it on the UI loop. Repeated calls do nothing.</summary>
        public virtual void Finish()
        {
            if (_finishing) return;
            _finishing = true;
            AndroidHost.FinishActivity(this);
        }

        public virtual void Recreate()
        {
            AndroidHost.RecreateActivity(this);
        }

        internal void StandInMarkDestroyed()
        {
            _destroyed = true;
        }

        internal void StandInMarkFinishing()
        {
            _finishing = true;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>Back starts tracking the key and is handled; the host then calls OnBackPressed.</summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                StandInBackTracked = true;
                return true;
            }
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnLowMemory()
        {
        }

        /// <summary>
        /// Null gives false in this stub, and the event goes straight to its own dispatch;
        /// Android's Activity first calls OnUserInteraction for a down event and falls back to
        /// OnTouchEvent when the window does not consume it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            return ev != null && ev.StandInDispatch();
        }

        internal void StandInCreate(Bundle b) => OnCreate(b);
        internal void StandInStart() => OnStart();
        internal void StandInRestart() => OnRestart();
        internal void StandInResume() => OnResume();
        internal void StandInPause() => OnPause();
        internal void StandInStop() => OnStop();
        internal void StandInDestroy() => OnDestroy();
        internal void StandInSaveInstanceState(Bundle b) => OnSaveInstanceState(b);
        internal void StandInNewIntent(Intent i) => OnNewIntent(i);
        internal void StandInActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
    }
}
