/*
 * Runs the main paged desktop screen of the app. The activity builds a view pager of desktop
 * pages, keeps the PageNumbers indexes matched to whether the preliminary-orders page is present,
 * and sends session data change events and activity results to the page currently shown. The Back
 * key first returns to the status page, then shows a hint, and a second press within three seconds
 * opens the home screen. When the activity resumes, a worker thread shows password or client
 * update prompts once, until the activity is destroyed. The file also holds the base class for
 * desktop pages and a filter settings activity whose Apply button pushes each page's changes,
 * saves user data and marks filter parameters as changed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Diagnostics;
using System.Threading;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.Platform;
using BradeLin.Settings;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex;
using WelviRex.App;
using WelviRex.App.Enums;

namespace BradeLin
{
    [Activity]
    public class ActivityDesktop : UIActivity
    {
        /// <summary>
        /// Page indexes follow the order in which SetupPages adds pages, with the status page at 1,
        /// so any change to that order must be mirrored in Setup.
        /// </summary>
        public static class PageNumbers
        {
            public static int Status { get; private set; }
            public static int Orders { get; private set; }
            public static int PreliminaryOrders { get; private set; }
            public static int OwnOrders { get; private set; }
            public static int Stops { get; private set; }
            public static int Messages { get; private set; }
            public static int Chat { get; private set; }
            /// <summary>
            /// Reads the same DriverCanSeePreOrders flag as SetupPages, which calls it right after
            /// adding the pages, so both agree on whether the preliminary page exists.
            /// </summary>
            public static void Setup()
            {
                Status = 1;
                Orders = 2;
                PreliminaryOrders = 3;
                OwnOrders = 4;
                Stops = 5;
                Messages = 6;
                Chat = 7;
                // With pre-orders hidden, PreliminaryOrders becomes -1 so it matches no page, and
                // the later pages shift down by one: OwnOrders 3, Stops 4, Messages 5, Chat 6.
                if (!(ServiceSettings.I?.DriverCanSeePreOrders ?? false))
                {
                    PreliminaryOrders = -1;
                    OwnOrders -= 1;
                    Stops -= 1;
                    Messages -= 1;
                    Chat -= 1;
                }

            }
        }

        
        /// <summary>
        /// Stays null until SetupView builds it, which is why later code reaches it through
        /// null-conditional access.
        /// </summary>
        public UIViewPager Pager { get; private set; }
        
        public DesktopInnerView CurrentPage => (DesktopInnerView)Pager?.CurrentPage;

        /// <summary>
        /// Static and volatile because a thread pool item clears it while the UI thread reads it,
        /// and every instance of the activity shares it.
        /// </summary>
        private static volatile bool _backPressedDelay;

        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate instance that SetupView
        /// subscribed.
        /// </summary>
        private SessionData.SessionDataChangedEventHandler _sessionDataChangedEventHandler;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (Global.I == null)
            {
                Finish();
                return;
            }

            EvbeBexServerCenter.BradeLinServices.Clear();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // When the activity is not running, it only shuts down and finishes on exit, and it
            // never starts the session. The catch still finishes if Shutdown throws.
            if (!IsRunning)
            {
                if ((Global.I == null) || (Global.I.ExitRequested))
                {
                    try
                    {
                        SessionData.I?.Shutdown();
                        Finish();
                    }
                    catch
                    {
                        Finish();
                    }
                }
                return;
            }

            try
            {
                if ((Global.I == null) || (Global.I.ExitRequested))
                {
                    SessionData.I?.Shutdown();
                    Finish();
                    return;
                }

                // Raising the change right after Startup refreshes the current page at once
                // instead of waiting for the next data event.
                SessionData.I?.Startup();
                SessionData.I?.RaiseOnDataChanged(false);

                NotificationArea.Set(typeof(ActivityDesktop));
                ShowDialogsAfterLogin();
            }
            catch
            {
               Finish();
            }
        }

        /// <summary>
        /// Makes ShowDialogsAfterLogin act once, so later resumes do not repeat the prompts.
        /// OnDestroy clears it.
        /// </summary>
        private bool _showDialogsAfterLoginDone;

        protected override void OnDestroy()
        {
            if (SessionData.I != null)
                SessionData.I.OnDataChanged -= _sessionDataChangedEventHandler;

            if (Global.I != null)
            {
                // The session is shut down only when exit was requested, so destroying the screen
                // for any other reason leaves the session running.
                if (Global.I.ExitRequested)
                    SessionData.I?.Shutdown();
                NotificationArea.Reset();
            }

            _showDialogsAfterLoginDone = false;
            base.OnDestroy();
        }

        protected override void SetupView()
        {
            // When exiting, no views are built and base.SetupView is not called.
            if ((Global.I == null) || (Global.I.ExitRequested))
                return;

            Pager = new UIViewPager(this, true);

            var layout = new UILinearLayout(this);
            layout.AddView(Pager);

            SetupPages();

            // The event can come from any thread. IsRunning is checked before the post and again
            // on the UI thread because the activity may stop in between. Only the current page is
            // refreshed; other pages catch up through PageSelected.
            _sessionDataChangedEventHandler = (bool dictionariesChanged) =>
            {
                if (!IsRunning)
                    return;
                RunOnUiThread(() =>
                {
                    if (!IsRunning)
                        return;
                    ((DesktopInnerView)Pager?.CurrentPage)?.OnDataChanged();
                    Pager?.UpdateTitle();
                });
            };

            if (SessionData.I != null)
                SessionData.I.OnDataChanged += _sessionDataChangedEventHandler;

            base.SetupView(layout);
        }

        /// <summary>
        /// Pages must be added in the order that PageNumbers.Setup assumes, and Setup must run
        /// after them.
        /// </summary>
        private void SetupPages()
        {
            Pager.AddPage(typeof(DesktopStatusView));
            Pager.AddPage(typeof(DesktopOrdersOnAirView));
            if (ServiceSettings.I?.DriverCanSeePreOrders ?? false)
                Pager.AddPage(typeof(DesktopOrdersPreliminaryView));
            Pager.AddPage(typeof(DesktopOwnOrdersView));
            Pager.AddPage(typeof(DesktopStopsView));
            Pager.AddPage(typeof(DesktopLogView));
            Pager.AddPage(typeof(DesktopChatView));

            PageNumbers.Setup();
        }
        
        /// <summary>
        /// Posts to the UI thread so any thread can call it, and switches without the smooth
        /// scroll.
        /// </summary>
        public void SetPage(int index)
        {
            RunOnUiThread(() =>
            {
                Pager.SetCurrentItem(index, false);
            });
        }

        /// <summary>
        /// For Back, a first press away from the status page returns there. On the status page, a
        /// first press shows the exit hint and a second press within three seconds opens the home
        /// screen. The base handler never receives Back.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                if (Pager.CurrentPageNumber != PageNumbers.Status)
                {
                    SetPage(PageNumbers.Status);
                }
                else if (!_backPressedDelay)
                {
                    _backPressedDelay = true;
                    Global.I?.SetStatusAndShowMessage(Resource.String.YOU_CAN_ALSO_EXIT, false);
                    // The flag stays set for 3000 ms. A press at 1 s takes the home branch, while
                    // a press at 4 s shows the hint again.
                    ThreadPool.QueueUserWorkItem((o) =>
                    {
                        Java.Lang.Thread.Sleep(3000);
                        _backPressedDelay = false;
                    });
                }
                else
                {
                    _backPressedDelay = false;
                    // Only brings the home screen to the front. The activity is not finished, and
                    // the session keeps running.
                    using (Intent intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome))
                    {
                        StartActivity(intent);
                    }
                }

                return false;
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Results go only to the current page, and only once the pager has pages.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (Pager?.Pages == null)
                return;
            if (Pager.Pages.Count <= 0)
                return;
            ((DesktopInnerView)Pager?.CurrentPage)?.OnActivityResult(requestCode, resultCode, data);
        }

        private void ShowDialogsAfterLogin()
        {
            if (_showDialogsAfterLoginDone)
                return;
            _showDialogsAfterLoginDone = true;
            // Runs off the UI thread. A nonzero password check result shows its message and opens
            // the password dialog on the UI thread, then returns, so the update offer is skipped
            // in that case. Unknown result values fall to the default message.
            ThreadPool.QueueUserWorkItem((o) => 
            {
                if ((Global.I != null) && ((int)Global.I.PasswordCheckRes != 0))
                {

                    switch (Global.I?.PasswordCheckRes)
                    {
                        case PasswordCheckResult.None:
                            break;
                        case PasswordCheckResult.Initial:
                            Global.I?.SetStatusAndShowMessage(Resource.String.PASSWORD_INITIAL, true);
                            break;
                        case PasswordCheckResult.Expired:
                            Global.I?.SetStatusAndShowMessage(Resource.String.YOUR_PASSWORD_EXPIRED, true);
                            break;
                        case PasswordCheckResult.Expiring:
                            Global.I?.SetStatusAndShowMessage(Resource.String.YOUR_PASSWORD_IS_ABOUT_TO_EXPIRE, true);
                            break;
                        case PasswordCheckResult.Edited:
                            Global.I?.SetStatusAndShowMessage(Resource.String.PASSWORD_PROVISIONED_BY_OTHER_USER, true);
                            break;
                        case PasswordCheckResult.Unchanged:
                            Global.I?.SetStatusAndShowMessage(Resource.String.PASSWORD_NOT_CHANGED, true);
                            break;
                        default:
                            Global.I?.SetStatusAndShowMessage(Resource.String.PASSWORD_IMPOSSIBLE_TO_VERIFY, true);
                            break;
                    }
                    RunOnUiThread(() =>
                    {
                        new SettingsPasswordDialog(this).ShowAtLocation(Container);
                    });
                    return;
                }

                // Offered only when an update is available, is recommended, and
                // NeedOfferClientUpdate agrees. An update already in progress suppresses the
                // dialog.
                if ((Global.I != null) && (Global.I.ClientUpdateAvailable) && (Global.I.ClientRecommendedUpdateAvailable)
                   && (Global.I.NeedOfferClientUpdate()))
                {
                    if (Global.I == null)
                        return;
                    if (Global.I.UpdateInProgress)
                        return;
                    // Yes starts acquiring the update. No records the check time.
                    UIDialogYesNo.Show(
                        MessageBuilder.ActivityLoginDlgOfferClientUpdateString(Global.I.ServerVersion), (s, a) =>
                        {
                            Global.I?.AcquireClientUpdate();
                        }, (s, a) =>
                        {
                            Global.I?.SetLastClientUpdateCheckTime();
                        }
                    );
                }
            });
        }

        void ShowPasswordSettingsDialog()
        {
            new SettingsPasswordDialog(this).ShowAtLocation(Container);
        }
    }

    /// <summary>
    /// Base for every page in ActivityDesktop's pager. The activity casts pages to this type, so
    /// each page added there must derive from it.
    /// </summary>
    public abstract class DesktopInnerView:IUIPagerInnerView
    {
        public abstract View View {get;}
        public abstract String Title { get; }

        /// <summary>
        /// Refreshing on selection keeps a page current, because data change events only refresh
        /// the page shown at that moment.
        /// </summary>
        public virtual void PageSelected()
        {
            OnDataChanged();
        }

        public virtual void OtherPageSelected()
        {
        }

        public virtual void OnDataChanged()
        {
        }

        /// <summary>
        /// Receives results forwarded by ActivityDesktop.OnActivityResult while this page is the
        /// current one.
        /// </summary>
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }
    }


    /// <summary>
    /// Only one instance runs at a time through the static Running flag. A second one finishes at
    /// once with a Canceled result.
    /// </summary>
    [Activity]
    public class ActivityFilterSettings : UIActivity
    {
        private UIViewPager Pager { get; set; }

        public static bool Running { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            if (Global.I == null)
            {
                base.OnCreate(bundle);

                this.SetResult(Result.Canceled);
                Finish();
                return;
            }
            
            base.OnCreate(bundle);

            if (Running)
            {
                this.SetResult(Result.Canceled);
                Finish();
                return;
            }
            Running = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (Global.I == null || Global.I.ExitRequested)
            {
                this.SetResult(Result.Canceled);
                Finish();
            }
        }

        protected override void OnDestroy()
        {
            Running = false;
            base.OnDestroy();
        }

        protected override void SetupView()
        {
            if ((Global.I == null) || (Global.I.ExitRequested))
                return;

            // The button is disabled first to block repeated taps. Each page must be a
            // SettingsInnerView or the cast in the loop throws. FilterParametersChanged is set
            // after saving, and the activity then returns Ok.
            var btnApply = new UIButton(this, Resource.String.APPLY, (s, a) =>
            {
                var button = (UIButton) s;
                button.Enabled = false;

                if (Pager?.Pages != null)
                {
                    foreach (SettingsInnerView page in Pager.Pages)
                    {
                        page?.ApplyChanges();
                    }
                }

                UserDataSave();
                DesktopOrdersBaseView.FilterParametersChanged = true;

                SetResult(Result.Ok);
                Finish();
            });

            var btnCancel = new UIButton(this, Resource.String.CANCEL, (s, a) =>
            {
                var button = (UIButton) s;
                button.Enabled = false;

                SetResult(Result.Canceled);
                Finish();
            });

            // Each button is half the work width minus one horizontal indent. For example, a
            // 720-pixel width with a 16-pixel indent gives 344 pixels per button.
            var applyButtonParams = new RelativeLayout.LayoutParams(WorkWidthPX / 2 - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            applyButtonParams.AddRule(LayoutRules.AlignParentLeft);
            var cancelButtonParams = new RelativeLayout.LayoutParams(WorkWidthPX / 2 - UIConstants.BaseLayoutHorizontalIndentPX, ViewGroup.LayoutParams.WrapContent);
            cancelButtonParams.AddRule(LayoutRules.AlignParentRight);

            var btns = new UIRelativeLayout(this);
            btns.SetPadding(btns.PaddingLeft, UIConstants.GroupDelimiterSizePX, btns.PaddingRight, btns.PaddingBottom);
            btns.AddView(btnApply, applyButtonParams);
            btns.AddView(btnCancel, cancelButtonParams);
            // Measuring with unspecified specs gives the natural height of the button row, so the
            // pager gets the remaining work height.
            btns.Measure(0, 0);

            Pager = new UIViewPager(this, true, WorkHeightPX - btns.MeasuredHeight);
            var layout = new UILinearLayout(this);
            layout.AddView(Pager);
            layout.AddView(btns);

            SetupPages();

            base.SetupView(layout);
        }

        /// <summary>
        /// The pages depend on permissions. With neither permission the pager is empty, and Apply
        /// only saves user data and returns Ok.
        /// </summary>
        private void SetupPages()
        {
            if (ServiceSettings.I?.DriverCanFiltrateOrders ?? false)
                Pager.AddPage(typeof(FilterSettingsView));
            if (ServiceSettings.I?.DriverCanAutoCaptureOrders ?? false)
                Pager.AddPage(typeof(CaptureSettingsView));
        }
    }
}
