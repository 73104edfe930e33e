/*
 * Shows a one-button message dialog, and can be called from any thread. Show queues a thread-pool
 * task that resumes the application and waits up to about one second for a current activity. It
 * then builds the dialog and runs Run on that activity's UI thread. Run creates the dialog, starts
 * the vibrator sound when the dialog is shown, and subscribes to the activity-destroyed event and
 * the global dialog-close event so the dialog can be closed from outside. The dismiss cleanup
 * unsubscribes all of these, stops the sound, disposes the dialog and then calls the caller's
 * dismiss handler.
 */
using System;
using Android.App;
using Android.Content;
using BradeLin.Platform;
using EvbeBexConfig;

namespace BradeLin.UI
{
    public class UIDialogNeutral : AlertDialog.Builder
    {
        /// <summary>
        /// This is the activity the dialog is attached to. Run checks its state, and the close
        /// handler compares incoming activities against it.
        /// </summary>
        private readonly UIActivity context;
        private readonly EventHandler dismisshandler;
        /// <summary>
        /// Volatile so the check in OnActivityCloseDialog, made before taking the lock, sees writes
        /// from other threads. The decision is then made again under lock(this).
        /// </summary>
        private volatile bool dismissed;
        /// <summary>
        /// Stored in a field so the handler can unsubscribe itself from DismissEvent and so the
        /// close handler can invoke it directly.
        /// </summary>
        private EventHandler dismissEvent;

        //----------------------------------------------------------------------
        private UIDialogNeutral(UIActivity context, string text, 
                                EventHandler<DialogClickEventArgs> buttonHandler, 
                                EventHandler dismissHandler) : base(context)
        {
            this.context        = context;
            this.dismisshandler = dismissHandler;

            SetMessage(text);
            // A null button handler is replaced by an empty one, so a handler is always passed
            // with the button.
            SetNeutralButton(2131296881, buttonHandler == null ? (s,a) => { } : buttonHandler);
        }

        private UIDialogNeutral(UIActivity context, int textId, 
                                EventHandler<DialogClickEventArgs> buttonHandler,
                                EventHandler dismissHandler) : base(context)
        {
            this.context = context;
            this.dismisshandler = dismissHandler;

            SetMessage(textId);
            SetNeutralButton(2131296881, buttonHandler == null ? (s,a) => { } : buttonHandler);
        }


        //----------------------------------------------------------------------
        private void Run()
        {
            // Run executes on the activity's UI thread. It does nothing if the global instance is
            // gone or the activity is no longer running.
            if (Global.I == null)
            {
                return;
            }

            if (!context.IsRunning || context.IsFinishing || context.IsDestroyed)
            {
                return;
            }

            var dialog = Create();

            // The activity state is checked again after Create. If the activity began finishing in
            // between, the unused dialog is disposed instead of being shown.
            if (!context.IsRunning || context.IsFinishing || context.IsDestroyed)
            {
                dialog.Dispose();
                return;
            }


            // Cleared under the same lock that both close paths take, so a new Run starts from a
            // not-dismissed state.
            lock (this)
            {
                dismissed = false;
            }

            //----------
            dismissEvent = (s,a) =>
            {
                lock (this)
                {
                    dismissed = true;
                    if (Global.I != null)
                    {
                        Global.I.DialogCloseEvent       -= OnActivityCloseDialog;
                    }

                    UIActivity.OnActivityDestroyed      -= OnActivityCloseDialog;
                    dialog.DismissEvent                 -= dismissEvent;
                    AudioPlayer.I?.Stop(true, Songs.Vibrator); dialog.Dispose();
                }

                dismisshandler?.Invoke(s, a);
            };

            //----------
            EventHandler showEvent = null;
            // The show handler removes itself on its first call, so the sound is started only once
            // for this dialog.
            showEvent = (s, e) => 
                { AudioPlayer.I?.Play(Songs.Vibrator,  true); dialog.ShowEvent -= showEvent; };
            dialog.ShowEvent    += showEvent;
            dialog.DismissEvent += dismissEvent;

            // This is a static event. Its delegate holds this builder and the dialog until the
            // cleanup removes it.
            UIActivity.OnActivityDestroyed      += OnActivityCloseDialog;
            if (Global.I != null)
            {
                Global.I.DialogCloseEvent       += OnActivityCloseDialog;
            }

            dialog.Show();

            //----------
            void OnActivityCloseDialog(UIActivity activity)
            {
                // A null activity closes the dialog no matter which activity it belongs to. Any
                // other activity must be this dialog's own. For example, destroying an unrelated
                // activity leaves this dialog open.
                if (activity != null && activity != context)
                {
                    return;
                }

                // This quick check is made without the lock. It is repeated under the lock because
                // another thread may set the flag in between.
                if (dismissed)
                {
                    return;
                }

                lock (this)
                {
                    if (dismissed)
                    {
                        return;
                    }

                    dismissed = true;

                    if (context.IsFinishing || context.IsDestroyed)
                    {
                        // The window may already be gone, so the cleanup runs directly instead of
                        // waiting for the dismiss callback.
                        dismissEvent?.Invoke(dialog, EventArgs.Empty);
                        return;
                    }

                    // Dismiss raises DismissEvent, which runs the cleanup above. Any exception
                    // from Dismiss is logged and not rethrown.
                    try
                    {
                        if (dialog.IsShowing)
                        {
                            dialog.Dismiss();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                }
            }
        }


        //----------------------------------------------------------------------
        public static bool Show(string text, EventHandler<DialogClickEventArgs> buttonHandler = null, EventHandler dismissHandler = null)
        {
            // Returns true at once, before the dialog exists. The result does not say whether the
            // dialog will actually appear.
            System.Threading.ThreadPool.QueueUserWorkItem(o => 
            {
                Global.I?.ResumeApplication();
                var activity = Global.I?.CurrentActivity;
                // Polls up to 10 times at 100 ms, so it waits at most about one second for a
                // current activity.
                for (var i = 0; activity == null && i < 10; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    activity = Global.I?.CurrentActivity;
                }

                // If no usable activity is found, the request is dropped without any notice.
                if (activity == null || !activity.IsRunning || activity.IsFinishing || activity.IsDestroyed)
                {
                    return;
                }

                // Each call builds a new instance, so every dialog has its own flag and handlers.
                activity.RunOnUiThread(new UIDialogNeutral(activity, text, buttonHandler, dismissHandler).Run);
            });

            return true;
        }

        //----------------------------------------------------------------------
        public static bool Show(int textId, EventHandler<DialogClickEventArgs> buttonHandler = null, EventHandler dismissHandler = null)
        {
            // Follows the same flow as the string overload, but takes the message from a string
            // resource id.
            System.Threading.ThreadPool.QueueUserWorkItem(o => 
            {
                Global.I?.ResumeApplication();
                var activity = Global.I?.CurrentActivity;
                for (var i = 0; activity == null && i < 10; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    activity = Global.I?.CurrentActivity;
                }

                if (activity == null || !activity.IsRunning || activity.IsFinishing || activity.IsDestroyed)
                {
                    return;
                }

                activity.RunOnUiThread(new UIDialogNeutral(activity, textId, buttonHandler, dismissHandler).Run);
            });

            return true;
        }

    }
}
