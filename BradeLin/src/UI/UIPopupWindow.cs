/*
 * A popup window bound to one activity. It shows only when the parent view is attached and belongs
 * to that activity while it is running and not finishing. On showing it subscribes to the
 * activity-destroyed and dialog-close events, so it closes along with its activity. Dismiss runs
 * at most once per showing, removes those subscriptions and clears the parent and activity
 * references. When the parent is gone, the activity is ending or the window is not showing, it
 * disposes the window instead of dismissing it.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace BradeLin.UI
{
    public class UIPopupWindow : PopupWindow
    {
        #region protected fields

        protected UIActivity _context;
        protected View _parent;
        /// <summary>
        /// Reset by each ShowAtLocation and set by the first Dismiss, which keeps Dismiss to a
        /// single pass.
        /// </summary>
        private volatile bool _dismissed;

        #endregion protected fields

        #region protected constructors

        public UIPopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        #endregion protected constructors

        #region public constructors

        public UIPopupWindow(UIActivity context) : base(context)
        {
            _context = context;
        }

        #endregion public constructors

        #region public methods

        public override void ShowAtLocation(View parent, GravityFlags gravity, int x, int y)
        {
            lock (this)
            {
                // The flag is cleared before the checks below, so the next Dismiss runs even after
                // a show that returned early.
                _dismissed = false;
            }

            if (Global.I == null)
            {
                return;
            }

            // IsAttachedToWindow is available from KitKat on; older versions treat a null Handler
            // as the sign that the view is not attached.
            if (parent == null || (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat ? !parent.IsAttachedToWindow : parent.Handler == null))
            {
                return;
            }

            _parent = parent;

            _context = _context ?? parent.Context as UIActivity;

            if (_context == null || !_context.IsRunning || _context.IsFinishing || _context.IsDestroyed)
            {
                return;
            }
           

            // The popup does not show over a view that belongs to a different activity.
            if (parent.Context != _context)
            {
                return;
            }

            // Both subscriptions are added on each successful show, and Dismiss removes them.
            UIActivity.OnActivityDestroyed += ProcessDestroyActivity;

            if (Global.I != null)
            {
                Global.I.DialogCloseEvent += PopupDismiss;
            }

            base.ShowAtLocation(parent, gravity, x, y);
        }

        public virtual void ShowAtLocation(View parent)
        {
            ShowAtLocation(parent, GravityFlags.CenterVertical | GravityFlags.CenterHorizontal, 0, 0);
        }

        public override void Dismiss()
        {
            if (_dismissed)
            {
                return;
            }

            lock (this)
            {
                if (_dismissed)
                {
                    return;
                }

                _dismissed = true;

                if (Global.I != null)
                {
                    Global.I.DialogCloseEvent -= PopupDismiss;
                }

                UIActivity.OnActivityDestroyed -= ProcessDestroyActivity;

                // Each early branch clears both references and disposes the window instead of
                // dismissing it.
                if (_parent == null || _context == null)
                {
                    _parent = null;
                    _context = null;

                    base.Dispose();

                    return;
                }

                // Reading the parent's state can throw ObjectDisposedException once its managed
                // wrapper has been disposed; that case is handled like a detached parent.
                try
                {
                    if ((Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat ? !_parent.IsAttachedToWindow : _parent.Handler == null))
                    {
                        _parent = null;
                        _context = null;

                        base.Dispose();

                        return;
                    }
                }
                catch (ObjectDisposedException)
                {
                    _parent = null;
                    _context = null;

                    base.Dispose(); 
                    
                    return;
                }

                if (_context.IsFinishing || _context.IsDestroyed)
                {
                    _parent = null;
                    _context = null;

                    base.Dispose();

                    return;
                }

                // A window that is not showing is disposed instead of dismissed.
                if (!IsShowing)
                {
                    _parent = null;
                    _context = null;

                    base.Dispose();

                    return;
                }

                _parent = null;
                _context = null;

                base.Dismiss();
            }
        }

        #endregion public methods

        #region private methods

        private void PopupDismiss(UIActivity context)
        {
            // A null activity closes all popups; otherwise only the popup bound to that activity
            // closes.
            if (context != null && context != _context)
            {
                return;
            }

            Dismiss();
        }

       
        private void ProcessDestroyActivity(UIActivity activity)
        {
            if (activity == _context)
            {
                Dismiss();
            }
        }

        #endregion private methods
    }
}
