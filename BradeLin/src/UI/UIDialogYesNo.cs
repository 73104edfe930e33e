/*
 * Shows a yes/no question dialog, and can be called from any thread. Show waits on a thread-pool
 * thread for a current activity, polling up to 10 times at 100 ms, then runs Run on that
 * activity's UI thread. The button labels default to the generic yes and no strings unless
 * non-negative resource ids are passed. Run creates and shows the dialog with the vibrator sound,
 * and registers for activity destruction and the global dialog-close event. The dismiss cleanup
 * undoes those registrations, stops the sound, disposes the dialog and then calls the caller's
 * dismiss handler. A dismissed flag guarded by lock(this) keeps the external close path from
 * acting more than once.
 */
using System;
using Android.App;
using Android.Content;
using BradeLin.Platform;
using EvbeBexConfig;

namespace BradeLin.UI
{
    public class UIDialogYesNo : AlertDialog.Builder
    {
        /// <summary>
        /// Owning activity. Its state gates Run, and it is matched against the activity passed to
        /// OnActivityCloseDialog.
        /// </summary>
        private readonly UIActivity context;
        private readonly EventHandler dismisshandler;
        /// <summary>
        /// Volatile so the lock-free check in OnActivityCloseDialog reads the latest value. The
        /// locked re-check makes the final decision.
        /// </summary>
        private volatile bool dismissed;
        /// <summary>
        /// Kept as a field so the handler can detach itself from DismissEvent and can be invoked
        /// directly when the activity is finishing.
        /// </summary>
        private EventHandler dismissEvent;

        //----------------------------------------------------------------------
        private UIDialogYesNo(UIActivity context, string text, 
                              EventHandler<DialogClickEventArgs> buttonYesHandler, 
                              EventHandler<DialogClickEventArgs> buttonNoHandler, 
                              EventHandler dismissHandler,
                              int buttonYesId = -1,
                              int buttonNoId = -1) : base(context)
        {
            this.context = context;
            this.dismisshandler = dismissHandler;

            SetMessage(text);

            // A negative id selects the default label. For example, buttonYesId of -1 uses
            // Resource.String.generic_yes. A null handler becomes an empty lambda, so a button
            // still closes the dialog without further action.
            SetPositiveButton(buttonYesId < 0 ? Resource.String.generic_yes : buttonYesId, buttonYesHandler == null ? (s, a) => { } : buttonYesHandler);
            SetNegativeButton(buttonNoId  < 0 ? Resource.String.generic_no  : buttonNoId, buttonNoHandler == null ? (s, a) => { } : buttonNoHandler);
        }

        private UIDialogYesNo(UIActivity context, int textId, 
                              EventHandler<DialogClickEventArgs> buttonYesHandler,
                              EventHandler<DialogClickEventArgs> buttonNoHandler,
                              EventHandler dismissHandler,
                              int buttonYesId = -1,
                              int buttonNoId = -1) : base(context)
        {
            this.context = context;
            this.dismisshandler = dismissHandler;

            SetMessage(textId);

            // Same label and handler defaults as the string constructor, with the message given as
            // a resource id.
            SetPositiveButton(buttonYesId < 0 ? Resource.String.generic_yes : buttonYesId, buttonYesHandler == null ? (s, a) => { } : buttonYesHandler);
            SetNegativeButton(buttonNoId < 0 ? Resource.String.generic_no : buttonNoId, buttonNoHandler == null ? (s, a) => { } : buttonNoHandler);
        }


        //----------------------------------------------------------------------
        private void Run()
        {
            // Runs on the UI thread. It returns early when the global instance is null or the
            // activity cannot host a dialog.
            if (Global.I == null)
            {
                return;
            }

            if (!context.IsRunning || context.IsFinishing || context.IsDestroyed)
            {
                return;
            }

            var dialog = Create();

            // The activity may have started finishing during Create. In that case the built dialog
            // is disposed and never shown.
            if (!context.IsRunning || context.IsFinishing || context.IsDestroyed)
            {
                dialog.Dispose();
                return;
            }


            // Resets the flag under the lock shared with both close paths.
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
            // The handler unsubscribes itself on its first call, so the sound starts only on the
            // first show.
            showEvent = (s, e) => 
            { 
                AudioPlayer.I?.Play(Songs.Vibrator,  true); 
                dialog.ShowEvent -= showEvent; 
            };

            dialog.ShowEvent    += showEvent;
            dialog.DismissEvent += dismissEvent;

            // A static event holds this instance through the handler until the cleanup
            // unsubscribes it.
            UIActivity.OnActivityDestroyed      += OnActivityCloseDialog;
            if (Global.I != null)
            {
                Global.I.DialogCloseEvent       += OnActivityCloseDialog;
            }

            dialog.Show();

            //----------
            void OnActivityCloseDialog(UIActivity activity)
            {
                // Null means close for any activity. Otherwise the close request must name this
                // dialog's own activity.
                if (activity != null && activity != context)
                {
                    return;
                }

                // A cheap check before locking. The flag is checked again inside the lock, since
                // it can change in between.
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

                    // A finishing or destroyed activity already tears down its windows, so Dismiss
                    // is skipped there and the dismiss cleanup is run directly.
                    if (context.IsFinishing || context.IsDestroyed)
                    {
                        dismissEvent?.Invoke(dialog, EventArgs.Empty);
                        return;
                    }

                    // Dismiss raises DismissEvent, which runs the cleanup. Exceptions are logged
                    // and swallowed.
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
        public static bool Show(string text, 
                                EventHandler<DialogClickEventArgs> buttonYesHandler = null,
                                EventHandler<DialogClickEventArgs> buttonNoHandler  = null,
                                EventHandler dismissHandler = null,
                                int buttonYesId = -1,
                                int buttonNoId = -1)
        {
            // The work is queued and true is returned immediately, whether or not a dialog is
            // eventually shown.
            System.Threading.ThreadPool.QueueUserWorkItem(o => 
            {
                Global.I?.ResumeApplication();
                var activity = Global.I?.CurrentActivity;
                // At most 10 polls 100 ms apart, so roughly one second.
                for (var i = 0; activity == null && i < 10; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    activity = Global.I?.CurrentActivity;
                }

                // No running activity means the request is silently dropped.
                if (activity == null || !activity.IsRunning || activity.IsFinishing || activity.IsDestroyed)
                {
                    return;
                }

                // A new builder per call, so each dialog keeps separate state.
                activity.RunOnUiThread(new UIDialogYesNo(activity, text, buttonYesHandler, buttonNoHandler, dismissHandler, buttonYesId, buttonNoId).Run);
            });

            return true;
        }

        //----------------------------------------------------------------------
        public static bool Show(int textId, 
                                EventHandler<DialogClickEventArgs> buttonYesHandler = null,
                                EventHandler<DialogClickEventArgs> buttonNoHandler  = null,
                                EventHandler dismissHandler = null,
                                int buttonYesId = -1,
                                int buttonNoId = -1)
        {
            // Same as the string overload, except the message is given as a string resource id.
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

                activity.RunOnUiThread(new UIDialogYesNo(activity, textId, buttonYesHandler, buttonNoHandler, dismissHandler, buttonYesId, buttonNoId).Run);
            });

            return true;
        }

    }
}
