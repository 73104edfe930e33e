/*
 * Runs the sign-in screen: the user picks a region and a service, enters a login and password, and
 * then either signs in or starts registration. SetupService chooses the starting region and
 * service from BradeLinServices.TaxiRegions and the stored service id, and SetupView builds the
 * form around that choice. DoEnter and DoRegister start the client, install a data-processor
 * callback, send one message from a background thread, and poll until a reply or a timeout. The
 * callback and the polling thread share volatile flags, and the result fields are written before
 * the accepted flag. The callback must be installed before the message is sent, and the flags must
 * be reset before the thread starts.
 */
namespace BradeLin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics.Drawables;
    using Android.Net;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;

    using AndroidX.Core.App;
    using AndroidX.Core.Content;

    using WelviRex.App;
    using WelviRex.Xchg;

    using EvbeBexConfig;

    using Newtonsoft.Json;

    using BradeLin.Desktop;
    using BradeLin.Platform;
    using BradeLin.Registration;
    using BradeLin.UI;
    using BradeLin.SolvoTia;

    using NorviVik;

    using EvbeBexServerCenter;

    using GarvoNo;
    using BradeLin.SolvoTia.RegisterMessages;
    using BradeLin.SolvoTia.DeliveryQueue;
    using MelneRia;

    /// <summary>
    /// SingleInstance keeps this activity as the only member of its task, so only one instance of
    /// the login screen exists at a time.
    /// </summary>
    [Activity(LaunchMode=LaunchMode.SingleInstance)]
    public class ActivityLogin : UIActivity
    {
        /// <summary>
        /// Written by AcceptedDataProcessorLogin on the client's thread and read by the DoEnter
        /// polling thread. It is read only after _serverAnswerAccepted becomes true, and the
        /// callback writes it before setting that flag.
        /// </summary>
        private volatile WelviRex.Xchg.DriverAuthenticationResult _authenticationResult;
        private UIButton _btnEnter;
        private UIButton _btnRegister;
        /// <summary>
        /// Static, so it lasts for the process. SetupHomeScreenIcon sets it after its shortcut loop
        /// ends, so the shortcut request runs at most once per process.
        /// </summary>
        private static bool _homeScreenIconSettedUp;
        private UICheckBox _cbKeepPassword;
        private UIEditBox _edtLogin;
        private UIEditBox _edtPassword;
        /// <summary>
        /// True from the moment DoEnter commits to a server exchange until its background thread
        /// finishes. OnResume checks it so that it does not stop the client a login attempt has
        /// just started.
        /// </summary>
        private bool _entering;
        private UILinearLayout _footer;
        /// <summary>
        /// Taken from the authentication reply and shown in the update prompt when the server
        /// answers NewAppVersion.
        /// </summary>
        private string _minimalClientVersion;
        private UIImageView _phoneIco;
        /// <summary>
        /// Kept in a field because a lambda can only be detached through the same delegate
        /// instance. OnDestroy uses it to remove the click handler.
        /// </summary>
        private EventHandler _phoneIcoEventHandler;
        /// <summary>
        /// Set by SetupService and replaced by SelRegion. IdxService and the service combo read
        /// their list from it.
        /// </summary>
        private Region _region;
        /// <summary>
        /// Position of _region in the global region list, or -1 when _region is not in it. Throws
        /// when the list is null or empty, so callers check the list first, as SetupView does.
        /// </summary>
        private int _idxRegion
        {
            get
            {
                if (BradeLinServices.TaxiRegions == null || BradeLinServices.TaxiRegions.Count <= 0)
                {
                    throw new ArgumentNullException("TaxiRegions");
                }
                return BradeLinServices.TaxiRegions.IndexOf(_region);
            }
        }

        private UIComboBox _selRegion;
        private UIComboBox _selService;
        /// <summary>
        /// Reset to false by DoEnter and DoRegister before sending, and set to true by the matching
        /// data processor. It is volatile so the polling loop on another thread sees the change
        /// without locking.
        /// </summary>
        private volatile bool _serverAnswerAccepted;
        /// <summary>
        /// Used only in the registration flow. It is written before _serverAnswerAccepted, so
        /// DoRegister reads a final value once the accepted flag is set.
        /// </summary>
        private volatile bool _serverAnswerSuccessful;
        /// <summary>
        /// Copied from the authentication reply.
        /// </summary>
        private string _serverVersion;
        private TaxiService _service;
        /// <summary>
        /// The setter also refreshes the phone icon's enabled state. It checks for null because
        /// SetupService assigns Service before SetupView has created the icon.
        /// </summary>
        private TaxiService Service
        {
            get
            {
                return _service;
            }
            set
            {
                _service = value;
                if (_phoneIco != null)
                {
                    _phoneIco.Enabled = ContactingMenuPresent;
                }
            }
        }

        /// <summary>
        /// Position of the current service in the selected region's list, or -1 if it is not there.
        /// It is passed to the service combo as the initial selection.
        /// </summary>
        private int IdxService
        {
            get
            {
                return _region.Services.IndexOf(Service);
            }
        }

        /// <summary>
        /// Height available for the form: the work height minus the status line. It is split
        /// between the header, the credentials block and the footer.
        /// </summary>
        private int _workHeightPX;

        private int _workWidthPX;
        /// <summary>
        /// True when the current service has at least one phone entry. A null Phones list counts as
        /// zero entries.
        /// </summary>
        private bool ContactingMenuPresent
        {
            get
            {
                return (Service.Phones?.Count ?? 0) > 0;
            }
        }

        /// <summary>
        /// Gates DoEnter. A blank or whitespace login shows a warning as a side effect and returns
        /// false. The password is not checked here, so an empty password is allowed and DoEnter
        /// then sends a null seed and hash.
        /// </summary>
        private bool CanEnter
        {
            get
            {
                if (Global.I == null)
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(_edtLogin.Text))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ActivityLoginWrnEmptyLogin, true);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Every exit path still calls base.OnCreate, because Android requires it even when the
        /// activity finishes at once. The region and service are chosen before base.OnCreate is
        /// called.
        /// </summary>
        protected override void OnCreate(Bundle? bundle)
        {
            if (Global.I == null)
            {
                base.OnCreate(bundle);
                Finish();
                return;
            }
            // Marks the user as logged out whenever this screen is created.
            Global.I?.UserLoginStatus(false);
            SetupService();
            // With no regions there is nothing to choose, so the client and session are shut down
            // and the screen closes, just as when an exit was requested.
            if ((Global.I?.ExitRequested ?? false) || BradeLinServices.TaxiRegions == null || BradeLinServices.TaxiRegions.Count <= 0)
            {
                base.OnCreate(bundle);
                Global.I?.ClientStop(false);
                BradeLin.Common.SessionData.I?.Shutdown();
                Finish();
                return;
            }
            base.OnCreate(bundle);
        }

        /// <summary>
        /// When the base reports the activity is not running, it finishes only if Global is gone or
        /// an exit was requested. Otherwise it leaves the screen as it is.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!IsRunning)
            {
                if (Global.I == null || Global.I.ExitRequested)
                {
                    Finish();
                }
                return;
            }
            // A resume during a login attempt must not run the teardown below, or it would stop
            // the client the attempt relies on.
            if (_entering)
            {
                return;
            }
            try
            {
                // Every other resume tears down any running client and session, so the form always
                // starts from a signed-out state.
                Global.I?.ClientStop(false);
                BradeLin.Common.SessionData.I?.Shutdown();
                if (Global.I == null || Global.I.ExitRequested || BradeLinServices.TaxiRegions == null || BradeLinServices.TaxiRegions.Count <= 0)
                {
                    Finish();
                    return;
                }
                SetEnabled(true);
                if (NorviVik.Constants.TestingMode)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ActivityLoginMsgTestingMode, false);
                }
                // Global.I.Login is filled by SetCredentials during DoEnter. When it is set, the
                // fields show those credentials. Otherwise, if a stored session was started with a
                // saved login, the fields are filled from the stored data and DoEnter signs in
                // automatically.
                if (!string.IsNullOrWhiteSpace(Global.I?.Login))
                {
                    _edtLogin.Text = Global.I?.Login;
                    _edtPassword.Text = Global.I?.Password;
                    _cbKeepPassword.Checked = Global.I?.KeepPassword ?? false;
                }
                else
                {
                    if (Global.I?.UserData?.SessionStarted ?? false)
                    {
                        if (!string.IsNullOrWhiteSpace(Global.I?.UserData?.Login))
                        {
                            _edtLogin.Text = Global.I?.UserData?.Login;
                            _edtPassword.Text = Global.I?.UserData?.Password;
                            DoEnter();
                        }
                    }
                }
            }
            catch
            {
                // Any failure while restoring the form closes the screen instead of leaving it
                // half set up.
                Finish();
            }
        }

        /// <summary>
        /// A restart after the activity was stopped tears down the client and session and closes
        /// the screen, so a stopped login screen is never reused.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            Global.I?.ClientStop(false);
            BradeLin.Common.SessionData.I?.Shutdown();
            Finish();
        }

        protected override void OnDestroy()
        {
            Global.I?.ClientStop(false);
            if (_selRegion != null)
            {
                _selRegion.ItemSelected -= SelRegion;
            }
            if (_selService != null)
            {
                _selService.ItemSelected -= SelService;
            }
            if (_phoneIco != null)
            {
                _phoneIco.Click -= _phoneIcoEventHandler;
            }
            if (_edtLogin != null)
            {
                _edtLogin.EditorAction -= EdtLogin;
            }
            if (_edtPassword != null)
            {
                _edtPassword.EditorAction -= EdtPassword;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Back does not close this screen. It launches the home screen, so the activity and its
        /// state stay behind.
        /// </summary>
        public override void OnBackPressed()
        {
            using (var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome))
            {
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Builds a three-part vertical form: a header with the region and service combos and the
        /// phone icon, a credentials block, and a bottom-aligned footer with the two buttons. The
        /// footer receives whatever height the first two parts leave.
        /// </summary>
        protected override void SetupView()
        {
            _workWidthPX = UIActivity.WorkWidthPX;
            _workHeightPX = UIActivity.WorkHeightPX - UIActivity.StatusLineHeightPX;
            try
            {
                if (Global.I == null || Global.I.ExitRequested || BradeLinServices.TaxiRegions == null || BradeLinServices.TaxiRegions.Count <= 0)
                {
                    return;
                }
                var layoutFront = new UILinearLayout(this, _workHeightPX, -1);
                var layoutHeader = new UILinearLayout(this, -2, -1);
                layoutHeader.AddView(new UIGroupHeader(this, Resource.String.ActivityLoginCapService));
                layoutHeader.AddView(new UILabelField(this, Resource.String.ActivityLoginLblRegion, false));
                // The global list was checked just above, so _idxRegion does not throw here.
                _selRegion = new UIComboBox(this, BradeLinServices.TaxiRegions, _idxRegion, Resource.String.ActivityLoginHntSelRegion);
                _selRegion.ItemSelected += SelRegion;
                // Measuring with an unspecified spec gives the combo its natural height. That
                // height is then the side of the square phone icon and is subtracted from the
                // service combo's width.
                _selRegion.Measure(0, 0);
                layoutHeader.AddView(_selRegion);
                layoutHeader.AddView(new UILabelField(this, Resource.String.ActivityLoginLblService, false));
                // The service combo is narrowed by the icon's side so that the combo and the icon
                // share one row. For example, a 1080 px work width and a 120 px combo height leave
                // 960 px for the combo.
                _selService = new UIComboBox(this, _region.Services, IdxService, Resource.String.ActivityLoginHntSelService)
                {
                    LayoutParameters = new LinearLayout.LayoutParams(_workWidthPX - _selRegion.MeasuredHeight, LinearLayout.LayoutParams.MatchParent)
                };
                _selService.ItemSelected += SelService;
                _phoneIco = new UIImageView(this, -1, Resource.Drawable.phone_dark_hdpi, false, false, new LinearLayout.LayoutParams(_selRegion.MeasuredHeight, _selRegion.MeasuredHeight))
                {
                    Background = new UIRoundedCorners(UIRoundedCorners.Corners.all),
                    Enabled = ContactingMenuPresent
                };
                _phoneIcoEventHandler = (s, a) =>
                {
                    ShowContactingMenu();
                };
                _phoneIco.Click += _phoneIcoEventHandler;
                var layoutService = new UILinearLayout(this, -2, -1)
                {
                    Orientation = Orientation.Horizontal
                };
                layoutService.AddView(_selService);
                layoutService.AddView(_phoneIco);
                layoutHeader.AddView(layoutService);
                // Header and credentials are measured so the footer can take the rest. For
                // example, a work height of 1200 px with a 500 px header and 400 px of credentials
                // gives a 300 px footer whose bottom gravity pins the buttons down.
                layoutHeader.Measure(0, 0);
                var pxHeader = layoutHeader.MeasuredHeight;
                var layoutCredentials = new UILinearLayout(this, -2, -1);
                layoutCredentials.AddView(new UIGroupHeader(this, Resource.String.ActivityLoginCapCr));
                layoutCredentials.AddView(new UILabelField(this, Resource.String.ActivityLoginLblLogin, false));
                _edtLogin = new UINameEditBox(this, Global.I?.UserData?.Login);
                _edtLogin.EditorAction += EdtLogin;
                layoutCredentials.AddView(_edtLogin);
                layoutCredentials.AddView(new UILabelField(this, Resource.String.ActivityLoginLblPassword, false));
                // The stored password is prefilled only when keep-password is set or a stored
                // session was started. Otherwise the field starts empty.
                _edtPassword = new UIPasswordEditBox(this, (Global.I?.UserData?.KeepPassword ?? false) || (Global.I?.UserData?.SessionStarted ?? false) ? Global.I?.UserData?.Password : null);
                _edtPassword.EditorAction += EdtPassword;
                layoutCredentials.AddView(_edtPassword);
                _cbKeepPassword = new UICheckBox(this, Global.I?.UserData?.KeepPassword ?? false, Resource.String.ActivityLoginCbxKeepPassword);
                layoutCredentials.AddView(_cbKeepPassword);
                layoutCredentials.Measure(0, 0);
                pxHeader += layoutCredentials.MeasuredHeight;
                _footer = new UILinearLayout(this, _workHeightPX - pxHeader, -1);
                _footer.SetGravity(GravityFlags.Bottom);
                _btnEnter = new UIButton(this, Resource.String.ActivityLoginBtnEnter, (s, a) =>
                {
                    DoEnter();
                });
                _footer.AddView(_btnEnter);
                _footer.AddView(new UIBlankSpace(this, UIConstants.BaseLayoutHorizontalIndentPX));
                _btnRegister = new UIButton(this, Resource.String.ActivityLoginBtnRegister, (s, a) =>
                {
                    DoRegister();
                });
                _footer.AddView(_btnRegister);
                layoutFront.AddView(layoutHeader);
                layoutFront.AddView(layoutCredentials);
                layoutFront.AddView(_footer);
                var uiScrollView = new UIScrollView(this, -1);
                uiScrollView.AddView(layoutFront);
                SetupView(uiScrollView, true);
                // Permissions and settings screens are requested as soon as the form is shown, and
                // again before each login or registration.
                AcquirePermissions();
                // SetupHomeScreenIcon returns early when the stored app version equals the current
                // one. Calling it before the version is updated below makes it run once after each
                // install or upgrade.
                SetupHomeScreenIcon();
                if (Global.I?.UserData != null && Global.I.UserData.AppVersion != NorviVik.Platform.AppVersion)
                {
                    Global.I.UserData.AppVersion = NorviVik.Platform.AppVersion;
                    UserDataSave();
                }
            }
            catch
            {
                // A failure while building the form closes the screen.
                Finish();
            }
        }

        /// <summary>
        /// Uses the event's item id as the index into the global region list, so ids must match
        /// positions. Picking the same region again does nothing. A new region selects its first
        /// service, reloads the service combo with that region's list, and saves the choice.
        /// </summary>
        private void SelRegion(object sender, AdapterView.ItemSelectedEventArgs eventArgs)
        {
            if (BradeLinServices.TaxiRegions == null)
            {
                return;
            }
            if (eventArgs.Id < 0 || eventArgs.Id >= BradeLinServices.TaxiRegions.Count)
            {
                return;
            }
            if (_region == BradeLinServices.TaxiRegions[(int)eventArgs.Id])
            {
                return;
            }
            _region = BradeLinServices.TaxiRegions[(int)eventArgs.Id];
            Service = _region.Services.First();
            _selService.SetList(_region.Services, IdxService);
            UserDataSave();
        }

        /// <summary>
        /// The empty if-branch is a range check: an id outside the current region's service list
        /// returns. Reselecting the current service does nothing.
        /// </summary>
        private void SelService(object sender, AdapterView.ItemSelectedEventArgs eventArgs)
        {
            if (BradeLinServices.TaxiRegions == null)
            {
                return;
            }
            if (!((_region?.Services?.Count ?? 0) > 0))
            {
                return;
            }
            if (eventArgs.Id >= 0 && eventArgs.Id < (_region?.Services?.Count ?? 0))
            {
            }
            else
            {
                return;
            }
            if (Service == _region?.Services?[(int)eventArgs.Id])
            {
                return;
            }
            Service = _region?.Services?[(int)eventArgs.Id];
            // With no phones, the icon is removed from the layout and the combo takes the full
            // width. Otherwise the icon is shown and the combo is narrowed by the icon's side, as
            // in SetupView.
            if (Service?.Phones == null || Service?.Phones?.Count == 0)
            {
                _phoneIco.Visibility = ViewStates.Gone;
                _selService.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            }
            else
            {
                _phoneIco.Visibility = ViewStates.Visible;
                _selService.LayoutParameters = new LinearLayout.LayoutParams(_workWidthPX - _selRegion.MeasuredHeight, LinearLayout.LayoutParams.WrapContent);
            }
            // Saves the new service id together with the current field values.
            UserDataSave();
        }

        /// <summary>
        /// Returns without a menu when there are no phones, no container to anchor the popup, or no
        /// Global.
        /// </summary>
        private void ShowContactingMenu()
        {
            if (!ContactingMenuPresent)
            {
                return;
            }
            if (Container == null)
            {
                return;
            }
            if (Global.I == null)
            {
                return;
            }
            // Each phone entry's Numbers string is split on commas and semicolons with empty
            // pieces dropped. Every piece becomes one menu item that dials it. For example,
            // Provider "Office" with Numbers "111;;222," yields the items "Office 111" and "Office
            // 222". A null Provider yields "111", because Trim removes the leading space.
            var items = Service.Phones.Select(phone => new
            {
                phone,
                numbers = phone.Numbers.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            }).SelectMany(a => a.numbers, (a, number) => new
            {
                a,
                number
            }).Select(a => new
            {
                a,
                phoneNumber = a.number
            }).Select(a => new BradeLin.Desktop.MenuItem(
                Resource.Drawable.phone_dark_hdpi,
                -1,
                new UIPopupMenuAction(() =>
                {
                    Global.I?.PhoneCall(a.phoneNumber);
                }))
            {
                Text = (a.a.a.phone.Provider + " " + a.phoneNumber).Trim()
            }).Cast<IUIPopupMenuItem>().ToList();
            new UIPopupMenu(this, Resource.String.ActivityLoginCmPhones, items).Run(Container);
        }

        /// <summary>
        /// Leaves the editor action unhandled, so the keyboard's default action runs, such as
        /// moving focus on Next.
        /// </summary>
        private void EdtLogin(object sender, TextView.EditorActionEventArgs eventArgs)
        {
            eventArgs.Handled = false;
        }

        /// <summary>
        /// Next or Done in the password field starts a login. Any other action is passed back as
        /// unhandled so the default behaviour runs.
        /// </summary>
        private void EdtPassword(object sender, TextView.EditorActionEventArgs eventArgs)
        {
            if (eventArgs.ActionId == Android.Views.InputMethods.ImeAction.Next || eventArgs.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                DoEnter();
            }
            else
            {
                eventArgs.Handled = false;
            }
        }

        /// <summary>
        /// Picks the starting region and service: the first region and its first service by
        /// default, or the service whose Guid matches the stored TaxiServiceId, searched region by
        /// region with the first match winning. A malformed stored id makes the Guid constructor
        /// throw, and the outer catch keeps the defaults.
        /// </summary>
        private void SetupService()
        {
            try
            {
                if (Global.I == null || Global.I.ExitRequested)
                {
                    return;
                }
                BradeLinServices.Normalize();
                // Without at least one region holding at least one service there is nothing to
                // select. _region then stays unset, and OnCreate closes the screen when the list
                // is empty.
                if (BradeLinServices.TaxiRegions == null || BradeLinServices.TaxiRegions.Count <= 0 || BradeLinServices.TaxiRegions.First().Services == null || BradeLinServices.TaxiRegions.First().Services.Count <= 0)
                {
                    return;
                }
                _region = BradeLinServices.TaxiRegions.First();
                Service = _region.Services.First();
                if (!string.IsNullOrWhiteSpace(Global.I?.UserData?.TaxiServiceId))
                {
                    Guid serviceId = new Guid(Global.I?.UserData?.TaxiServiceId);
                    foreach (var region in BradeLinServices.TaxiRegions)
                    {
                        TaxiService service;
                        try
                        {
                            service = region.Services.Find(e => e.Id == serviceId);
                        }
                        catch (InvalidOperationException)
                        {
                            service = null;
                        }
                        if (service != null)
                        {
                            _region = region;
                            Service = service;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the current service id, the keep-password flag, the login and the password into
        /// UserData, then lets the base persist them. The copy comes first so the persisted values
        /// are the current ones. It needs Service and the form controls to exist.
        /// </summary>
        public override sealed void UserDataSave()
        {
            if (Global.I?.UserData == null)
            {
                return;
            }
            Global.I.UserData.TaxiServiceId = Service.Id.ToString();
            Global.I.UserData.KeepPassword = _cbKeepPassword.Checked;
            Global.I.UserData.Login = _edtLogin.Text;
            Global.I.UserData.Password = _edtPassword.Text;
            base.UserDataSave();
        }

        /// <summary>
        /// Checks local preconditions, then runs the server exchange on a background thread. Only a
        /// successful, fully rechecked login opens ActivityDesktop and leaves the client running.
        /// Every other outcome stops the client, clears the credentials, ends the stored session
        /// and enables the form again.
        /// </summary>
        private void DoEnter()
        {
            try
            {
                if (!CanEnter)
                {
                    return;
                }
                // The Enter button is disabled while an attempt is running, so this also blocks
                // re-entry from the keyboard action and from OnResume's automatic login.
                if (!_btnEnter.Enabled)
                {
                    return;
                }
                AcquirePermissions();
                NorviVik.Platform.SetupDeviceData();
                // Every failing device check shows its own dialog. Several dialogs can appear at
                // once because checking does not stop at the first failure.
                bool navigationPresent = true;
                if (!Global.IsSystemAlertWindowPermissionGranted)
                {
                    Global.I?.ShowMessageDialog(Resource.String.FuncNavigationOpenAppActions, Songs.availableNavigationIsOff);
                    navigationPresent = false;
                }
                if (!Global.IsIgnoranceBatteryOptimizationsGranted)
                {
                    Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnBatteryOptimized, Songs.availableNavigationIsOff);
                    navigationPresent = false;
                }
                if (Global.I?.Location?.CheckGPSIsNotAccessible() ?? false)
                {
                    Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnGPSNotAccessible, Songs.availableNavigationIsOff);
                    navigationPresent = false;
                }
                if (Global.IsPowerSaveModeOn)
                {
                    Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnLowPower, Songs.availableNavigationIsOff);
                    navigationPresent = false;
                }
                if (!Global.IsInternetConnectionEnabled)
                {
                    Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnNetworkUnavailable, Songs.availableNavigationIsOff);
                    navigationPresent = false;
                }
                // Restarting is cleared first, so ProcessEmergencyAndUndeliveredData receives
                // false and resends any stored emergency data. The session is then ended without
                // sending a login.
                if (!navigationPresent)
                {
                    if (Global.I != null)
                    {
                        Global.I.Restarting = false;
                    }
                    ProcessEmergencyAndUndeliveredData(Global.I?.Restarting ?? false);
                    Global.I?.ClientStop(false);
                    Global.I?.SetCredentials(null, null, false);
                    StoredUserDataManager.EndSession(false);
                    return;
                }
                // The choice and credentials are saved and applied, and the form is locked, before
                // anything asynchronous starts.
                UserDataSave();
                SetEnabled(false);
                Global.I?.SetService(_region, Service);
                Global.I?.SetCredentials(_edtLogin.Text, _edtPassword.Text, _cbKeepPassword.Checked);
                // Cleared before the processor is installed, so a true value left from an earlier
                // attempt cannot end the new poll at once.
                _serverAnswerAccepted = false;
                _entering = true;
                string passwordSeed, passwordHash;
                // An empty password sends a null seed and hash. Otherwise the seed is a hash of
                // the upper-cased login and the password is hashed with that seed, so "driver" and
                // "DRIVER" produce the same seed.
                if (string.IsNullOrWhiteSpace(_edtPassword.Text))
                {
                    passwordSeed = null;
                    passwordHash = null;
                }
                else
                {
                    passwordSeed = PasswordUtils.GetHash(_edtLogin.Text.ToUpper());
                    passwordHash = PasswordUtils.GetHash(_edtPassword.Text, passwordSeed);
                }
                var message = new DataDriverAuthentication { Login = _edtLogin.Text, PasswordSeed = passwordSeed, PasswordHash = passwordHash, ProviderId = Global.I?.Service?.Id.ToString(), Device = NorviVik.Platform.Device, DeviceId = NorviVik.Platform.DeviceId, DeviceProcessors = NorviVik.Platform.ProcessorsCount, DeviceTotalMemory = NorviVik.Platform.TotalMemory, DeviceAvailableMemory = NorviVik.Platform.AvailableMemory, AppVersion = NorviVik.Platform.AppVersion, OSVersion = NorviVik.Platform.OSVersion, PlatformTp = NorviVik.Platform.PlatformTp.ToString(), PlatformSerial = NorviVik.Platform.Serial, Lang = NorviVik.Platform.Language, InitialLogin = true };
                // With network debugging on, the current timeouts are applied again unchanged.
                // Otherwise the ping timeout is twice the built-in constant. The server may
                // replace these values after a successful login.
                if (NorviVik.Constants.DebugNetwork)
                {
                    EvbeBexConfig.Config.MobileClientParams.Set(EvbeBexConfig.Config.MobileClientParams.PingTimeout, EvbeBexConfig.Config.MobileClientParams.EchoTimeout, EvbeBexConfig.Config.MobileClientParams.ServerSendTimeout);
                }
                else
                {
                    EvbeBexConfig.Config.MobileClientParams.Set(WelviRex.Constants.MobileClientParams.PingTimeout * 2, WelviRex.Constants.MobileClientParams.EchoTimeout, WelviRex.Constants.MobileClientParams.ServerSendTimeout);
                }
                Global.I?.ClientStart();
                // The login processor is installed before the message is sent, so the reply
                // reaches AcceptedDataProcessorLogin.
                Global.I?.ClientSetDataProcessor(AcceptedDataProcessorLogin);
                new Thread(() =>
                {
                    // Waits at most 500 × 10 ms, about 5 s, for the client to be both started and
                    // online. The message is sent even if that wait runs out.
                    int pauses = 0;
                    while ((!(Global.I?.ClientOnline ?? false) || !(Global.I?.ClientStarted ?? false)) && pauses < 500)
                    {
                        Thread.Sleep(10);
                        pauses++;
                    }
                    Global.I?.ClientSendMessageAuthentication(message);
                    // QueueUserWorkItem returns false when the item cannot be queued. Chats and
                    // messages are then reloaded on this thread instead.
                    if (!ThreadPool.QueueUserWorkItem(o =>
                    {
                        ManageChats.I?.ReLoad();
                        ManageMessages.I?.ReLoad();
                    }))
                    {
                        ManageChats.I?.ReLoad();
                        ManageMessages.I?.ReLoad();
                    }
                    var startTime = DateTime.Now;
                    // Polls every 100 ms while no answer has arrived and the client is still
                    // started. After 1 s without a client error the status shows the exchange
                    // message. Once 2 × ServerSendTimeout ms have passed, a timeout warning is
                    // shown. For example, a ServerSendTimeout of 5000 gives up after 10 s. A
                    // stopped client ends the loop with no warning.
                    while (!_serverAnswerAccepted && (Global.I?.ClientStarted ?? false))
                    {
                        var currentTime = DateTime.Now;
                        if (!(Global.I?.ClientError ?? false) && currentTime >= startTime)
                        {
                            if ((currentTime - startTime).TotalSeconds >= 1)
                            {
                                Global.I?.SetStatus(Resource.String.ActivityLoginMsgExchange);
                            }
                        }
                        if (currentTime >= startTime)
                        {
                            if ((currentTime - startTime).TotalMilliseconds < EvbeBexConfig.Config.MobileClientParams.ServerSendTimeout * 2)
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                        }
                        Global? global;
                        if ((global = Global.I) == null)
                        {
                            break;
                        }
                        global.SetStatusAndShowMessage(Resource.String.ActivityLoginWrnServerAnswerTimeout, true);
                        break;
                    }
                    if (_serverAnswerAccepted)
                    {
                        // The server requires a newer client: the connection stops and, unless an
                        // update is already running, the user is asked whether to update. Yes
                        // starts the update. No records the check time.
                        if (_authenticationResult == WelviRex.Xchg.DriverAuthenticationResult.NewAppVersion)
                        {
                            Global.I?.ClientStop(false);
                            Global.I?.SetStatus(-1);
                            if (!(Global.I?.UpdateInProgress ?? false))
                            {
                                var msg = MessageBuilder.ActivityLoginDlgConfirmClientUpdateString(_minimalClientVersion);
                                UIDialogYesNo.Show(msg, (s, a) =>
                                {
                                    Global.I?.AcquireClientUpdate();
                                }, (s, a) =>
                                {
                                    Global.I?.SetLastClientUpdateCheckTime();
                                });
                            }
                        }
                        else
                        {
                            // Every other result is shown to the user. Any result other than OK
                            // tears down the session, notifications and client.
                            new AuthenticationResult(_authenticationResult).Show();
                            Global.ClearClientUpdate();
                            if (_authenticationResult != WelviRex.Xchg.DriverAuthenticationResult.OK)
                            {
                                BradeLin.Common.SessionData.I?.Shutdown();
                                NotificationArea.Reset();
                                Global.I?.ClientStop(false);
                            }
                            else
                            {
                                // After an OK, GPS, power saving and network are checked again,
                                // because they may have changed during the exchange. Any failure
                                // shows its dialog and tears down.
                                if (Global.I?.Location?.CheckGPSIsNotAccessible() ?? false)
                                {
                                    Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnGPSNotAccessible, Songs.availableNavigationIsOff);
                                    BradeLin.Common.SessionData.I?.Shutdown();
                                    NotificationArea.Reset();
                                    Global.I?.ClientStop(false);
                                }
                                else
                                {
                                    if (Global.IsPowerSaveModeOn)
                                    {
                                        Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnLowPower, Songs.availableNavigationIsOff);
                                        BradeLin.Common.SessionData.I?.Shutdown();
                                        NotificationArea.Reset();
                                        Global.I?.ClientStop(false);
                                    }
                                    else
                                    {
                                        if (!Global.IsInternetConnectionEnabled)
                                        {
                                            Global.I?.ShowMessageDialog(Resource.String.DlgMsgWrnNetworkUnavailable, Songs.availableNavigationIsOff);
                                            BradeLin.Common.SessionData.I?.Shutdown();
                                            NotificationArea.Reset();
                                            Global.I?.ClientStop(false);
                                        }
                                        else
                                        {
                                            // Watchdog on a pool thread: it waits up to 20 × 100
                                            // ms, 2 s, for ActivityDesktop to become the current
                                            // activity and sets a warning status if it does not.
                                            ThreadPool.QueueUserWorkItem(o =>
                                            {
                                                int pauses = 0;
                                                while (!((Global.I?.CurrentActivity as ActivityDesktop) is not null) && pauses < 20)
                                                {
                                                    Thread.Sleep(100);
                                                    pauses++;
                                                }
                                                if (!((Global.I?.CurrentActivity as ActivityDesktop) is not null))
                                                {
                                                    Global.I?.SetStatus(Resource.String.ActivityLoginWrnActivityNotStarted);
                                                }
                                            });
                                            if (Global.I != null)
                                            {
                                                // The password's strength against the service's
                                                // rules is stored for later screens. It does not
                                                // block the login.
                                                Global.I.PasswordCheckRes = PasswordRestrictions.Check(_edtLogin.Text, _edtPassword.Text, BradeLin.Common.ServiceSettings.I?.DriverPasswordsStrictRequirements ?? false, NorviVik.Constants.TestingMode);
                                            }
                                            _region.Description = null;
                                            _region.Services = null;
                                            BradeLin.Common.Registers.RegistersData.Initialize();
                                            Global.I?.SetStatus(-1);
                                            UserDataSave();
                                            // Restarting is passed through here, so stored
                                            // emergency data is resent only when this is not a
                                            // restart.
                                            ProcessEmergencyAndUndeliveredData(Global.I?.Restarting ?? false);
                                            StartActivity(typeof(ActivityDesktop));
                                            // The success path returns before the teardown below,
                                            // leaving the client running for ActivityDesktop.
                                            _entering = false;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached on timeout, rejection, an update request or a failed recheck. This
                    // thread is not the UI thread, so SetEnabled is posted with RunOnUiThread.
                    if (Global.I != null)
                    {
                        Global.I.Restarting = false;
                    }
                    ProcessEmergencyAndUndeliveredData(Global.I?.Restarting ?? false);
                    Global.I?.ClientStop(false);
                    Global.I?.SetCredentials(null, null, false);
                    StoredUserDataManager.EndSession(false);
                    RunOnUiThread(() =>
                    {
                        SetEnabled(true);
                    });
                    _entering = false;
                }).Start();
            }
            catch
            {
                // Handles failures that occur before the thread starts. That code runs on the UI
                // thread, so the form is enabled directly.
                ProcessEmergencyAndUndeliveredData(Global.I?.Restarting ?? false);
                Global.I?.ClientStop(false);
                Global.I?.SetCredentials(null, null, false);
                BradeLin.Common.SessionData.I?.Shutdown();
                StoredUserDataManager.EndSession(false);
                SetEnabled(true);
                _entering = false;
            }
        }

        /// <summary>
        /// Called by the client for each incoming message while it is the installed processor. It
        /// always returns null, so no reply is sent. Messages that fail to deserialize, carry
        /// another tag or name a different login are ignored, and the poll keeps waiting.
        /// </summary>
        private WelviRex.Xchg.DataTransport AcceptedDataProcessorLogin(WelviRex.Xchg.DataTransport message)
        {
            DataDriverAuthenticationResult data;
            try
            {
                data = JsonConvert.DeserializeObject<DataDriverAuthenticationResult>(message.Data);
            }
            catch (Exception e)
            {
                global::EvbeBexConfig.Logger.Exception(e);
                global::EvbeBexConfig.Logger.Add("Deserialized data:\r\n" + message.Data);
                return null;
            }
            if (data.Tag != WelviRex.Xchg.Tags.DriverAuthenticationResult.ToString())
            {
                return null;
            }
            if (data.Login != _edtLogin.Text)
            {
                return null;
            }
            if (Global.I?.Client?.CurrentUser != null)
            {
                Global.I.Client.CurrentUser.InitialLogin = false;
            }
            // On OK, the session is filled from the reply and later messages are routed to the
            // general processor. The server's timeouts are then applied, with the ping timeout
            // doubled unless network debugging is on.
            if (data.Result == WelviRex.Xchg.DriverAuthenticationResult.OK)
            {
                if (BradeLin.Common.SessionData.I != null)
                {
                    if (data.Profile != null)
                    {
                        BradeLin.Common.SessionData.I.Profile = data.Profile;
                    }
                    // Empty arrays are stored as null rather than as empty lists. For example,
                    // OrderTypes = [] gives OrderTypes = null.
                    BradeLin.Common.SessionData.I.OrderTypes = data.OrderTypes != null && data.OrderTypes.Length != 0 ? new List<ManageRegisters.DriverOrderTypes>(data.OrderTypes) : null;
                    BradeLin.Common.SessionData.I.Homes = data.Homes != null && data.Homes.Length != 0 ? new List<ManageRegisters.DriverHome>(data.Homes) : null;
                    BradeLin.Common.SessionData.I.Cars = data.Cars != null && data.Cars.Length != 0 ? new List<ManageRegisters.Car>(data.Cars) : null;
                    BradeLin.Common.SessionData.I.RateTotal = data.RateTotal;
                }
                Global.I?.SetupProviderParameters(data);
                Global.I?.ClientSetDataProcessor(BradeLin.SolvoTia.ProcessData.Processor);
                ManageChats.I?.SetupChatPostingDisabledNotification();
                StoredUserDataManager.LoadFromCentralStorage(data.Parameters);
                AudioPlayer.I?.Setup();
                if (NorviVik.Constants.DebugNetwork)
                {
                    EvbeBexConfig.Config.MobileClientParams.Set(EvbeBexConfig.Config.MobileClientParams.PingTimeout, EvbeBexConfig.Config.MobileClientParams.EchoTimeout, EvbeBexConfig.Config.MobileClientParams.ServerSendTimeout);
                }
                else
                {
                    var parameters = data.MobileClientParams;
                    if (parameters != null)
                    {
                        EvbeBexConfig.Config.MobileClientParams.Set(parameters.PingTimeout * 2, parameters.EchoTimeout, parameters.ServerSendTimeout);
                    }
                }
                Logger.Phone = data.Profile?.WORKPHONE;
                Global.I?.UserLoginStatus(true);
            }
            // The result fields are written before _serverAnswerAccepted, so the polling thread
            // sees complete values once it sees the flag.
            _authenticationResult = data.Result;
            _serverVersion = data.ServerVersion;
            _minimalClientVersion = data.MinimalClientVersion;
            _serverAnswerAccepted = true;
            return null;
        }

        /// <summary>
        /// Like DoEnter but without the login check: it queries the service's registration
        /// parameters and opens ActivityRegistration only when the reply is accepted and
        /// successful. The client is stopped afterwards in every case.
        /// </summary>
        private void DoRegister()
        {
            AcquirePermissions();
            NorviVik.Platform.SetupDeviceData();
            UserDataSave();
            SetEnabled(false);
            Global.I?.SetService(_region, Service);
            _serverAnswerAccepted = false;
            _serverAnswerSuccessful = false;
            var message = new DataDriverRegistrationParametersQuery { ProviderId = Global.I?.Service?.Id.ToString() };
            try
            {
                Global.I?.ClientStart();
                Global.I?.ClientSetDataProcessor(AcceptedDataProcessorDriverRegistrationParametersQuery);
                new Thread(() =>
                {
                    int pauses = 0;
                    // Waits at most 300 × 10 ms, about 3 s, for the client to come online, then
                    // sends regardless.
                    while ((!(Global.I?.ClientOnline ?? false) || !(Global.I?.ClientStarted ?? false)) && pauses < 300)
                    {
                        Thread.Sleep(10);
                        pauses++;
                    }
                    Global.I?.ClientSendMessage((object)message);
                    var startTime = DateTime.Now;
                    // Same polling as in DoEnter: the exchange status appears after 1 s, and the
                    // loop gives up after 2 × ServerSendTimeout ms with a timeout warning.
                    while (!_serverAnswerAccepted && (Global.I?.ClientStarted ?? false))
                    {
                        var currentTime = DateTime.Now;
                        if (!(Global.I?.ClientError ?? false) && currentTime >= startTime)
                        {
                            if ((currentTime - startTime).TotalSeconds >= 1)
                            {
                                Global.I?.SetStatus(Resource.String.ActivityLoginMsgExchange);
                            }
                        }
                        if (currentTime >= startTime)
                        {
                            if ((currentTime - startTime).TotalMilliseconds < EvbeBexConfig.Config.MobileClientParams.ServerSendTimeout * 2)
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                        }
                        Global? global;
                        if ((global = Global.I) == null)
                        {
                            break;
                        }
                        global.SetStatusAndShowMessage(Resource.String.ActivityLoginWrnServerAnswerTimeout, true);
                        break;
                    }
                    Global.I?.ClientStop(false);
                    if (_serverAnswerAccepted && _serverAnswerSuccessful)
                    {
                        StartActivity(typeof(ActivityRegistration));
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            SetEnabled(true);
                        });
                    }
                }).Start();
            }
            catch
            {
                SetEnabled(true);
                Global.I?.ClientStop(false);
            }
        }

        /// <summary>
        /// Only messages with the registration-parameters tag are handled, and no login is
        /// compared. On OK, the phone and registration settings are copied into ServiceSettings. An
        /// unknown provider shows a warning, and other failures just leave _serverAnswerSuccessful
        /// false.
        /// </summary>
        private WelviRex.Xchg.DataTransport AcceptedDataProcessorDriverRegistrationParametersQuery(WelviRex.Xchg.DataTransport message)
        {
            DataDriverRegistrationParametersData data;
            try
            {
                data = JsonConvert.DeserializeObject<DataDriverRegistrationParametersData>(message.Data);
            }
            catch (Exception e)
            {
                global::EvbeBexConfig.Logger.Exception(e);
                global::EvbeBexConfig.Logger.Add("Deserialized data:\r\n" + message.Data);
                return null;
            }
            if (data.Tag != WelviRex.Xchg.Tags.DriverRegistrationParametersData.ToString())
            {
                return null;
            }
            if (data.Result == WelviRex.Xchg.DriverRegistrationParametersQueryResult.OK)
            {
                if (BradeLin.Common.ServiceSettings.I != null)
                {
                    BradeLin.Common.ServiceSettings.I.DriverSimplifiedRegistration = data.DriverSimplifiedRegistration;
                    BradeLin.Common.ServiceSettings.I.PhoneMask = data.PhoneMask;
                    BradeLin.Common.ServiceSettings.I.PhoneMobilePrefix = data.PhoneMobilePrefix;
                    BradeLin.Common.ServiceSettings.I.PhonePrefix = data.PhonePrefix;
                    BradeLin.Common.ServiceSettings.I.PhoneStationaryDigits = data.PhoneStationaryDigits;
                    BradeLin.Common.ServiceSettings.I.DriverPasswordsStrictRequirements = data.DriverPasswordsStrictRequirements;
                }
                _serverAnswerSuccessful = true;
            }
            else
            {
                _serverAnswerSuccessful = false;
                if (data.Result == WelviRex.Xchg.DriverRegistrationParametersQueryResult.UnknownProvider)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.ActivityLoginWrnUnknownProvider, true);
                }
            }
            _serverAnswerAccepted = true;
            return null;
        }

        /// <summary>
        /// Locks or unlocks every input at once. The Enter button's state doubles as DoEnter's
        /// guard against overlapping attempts.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            _selRegion.Enabled = enabled;
            _selService.Enabled = enabled;
            _edtLogin.Enabled = enabled;
            _edtPassword.Enabled = enabled;
            _cbKeepPassword.Enabled = enabled;
            _btnEnter.Enabled = enabled;
            _btnRegister.Enabled = enabled;
        }

        /// <summary>
        /// A permission is added only when it is not granted and the rationale check is false. On
        /// Android that check is also false before the first request. Background location is
        /// requested only on Android 10 and later. Afterwards the overlay and battery-optimization
        /// settings screens are opened if needed.
        /// </summary>
        private void AcquirePermissions()
        {
            var permissions = new List<string>();
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.ReadPhoneState) != Android.Content.PM.Permission.Granted && !ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.ReadPhoneState))
            {
                permissions.Add(Android.Manifest.Permission.ReadPhoneState);
            }
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted && !ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.WriteExternalStorage))
            {
                permissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            }
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted && !ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.AccessFineLocation))
            {
                permissions.Add(Android.Manifest.Permission.AccessFineLocation);
            }
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q && ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessBackgroundLocation) != Android.Content.PM.Permission.Granted && !ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.AccessBackgroundLocation))
            {
                permissions.Add(Android.Manifest.Permission.AccessBackgroundLocation);
            }
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.CallPhone) != Android.Content.PM.Permission.Granted && !ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.CallPhone))
            {
                permissions.Add(Android.Manifest.Permission.CallPhone);
            }
            if (permissions.Any<string>())
            {
                ActivityCompat.RequestPermissions(this, permissions.ToArray(), 0);
            }
            AcquireSystemAlertWindowPermission();
            AcquireIgnoranceBatteryOptimizations();
        }

        /// <summary>
        /// Opens the system screen for granting this package the draw-over-other-apps permission.
        /// Any exception is swallowed, so a device without that screen simply skips it.
        /// </summary>
        private void AcquireSystemAlertWindowPermission()
        {
            try
            {
                if (!Global.IsSystemAlertWindowPermissionGranted)
                {
                    using (var intent = new Intent().SetAction(global::Android.Provider.Settings.ActionManageOverlayPermission).SetData(Android.Net.Uri.Parse("package:" + PackageName)))
                    {
                        StartActivity(intent);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the system request to exempt this package from battery optimizations, with
        /// failures swallowed in the same way.
        /// </summary>
        private void AcquireIgnoranceBatteryOptimizations()
        {
            try
            {
                if (!Global.IsIgnoranceBatteryOptimizationsGranted)
                {
                    using (var intent = new Intent().SetAction(global::Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations).SetData(Android.Net.Uri.Parse("package:" + PackageName)))
                    {
                        StartActivity(intent);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs only when the stored app version differs from the current one and no shortcut was
        /// set up in this process. A pool thread waits up to 40 × 100 ms for ActivityLogin to
        /// become current, then makes up to 40 attempts 100 ms apart.
        /// </summary>
        public static void SetupHomeScreenIcon()
        {
            if (Global.I == null)
            {
                return;
            }
            if (Global.I.UserData?.AppVersion == NorviVik.Platform.AppVersion)
            {
                return;
            }
            if (_homeScreenIconSettedUp)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    int pauses = 0;
                    while (!((Global.I?.CurrentActivity as ActivityLogin) is not null) && pauses < 40)
                    {
                        Thread.Sleep(100);
                        pauses++;
                    }
                    if (!((Global.I?.CurrentActivity as ActivityLogin) is not null))
                    {
                        return;
                    }
                    var context = Android.App.Application.Context;
                    using (var shortcutIntent = new Intent(context, typeof(ActivityMain)).SetAction(Intent.ActionMain))
                    {
                        for (int attempt = 0; attempt < 40; attempt++)
                        {
                            try
                            {
                                // On Android 8 and later, a pinned shortcut is requested when the
                                // launcher supports pinning. The loop breaks even when pinning is
                                // unsupported.
                                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                                {
                                    using (var shortcutManager = context.GetSystemService(global::Android.Content.Context.ShortcutService).JavaCast<global::Android.Content.PM.ShortcutManager>())
                                    {
                                        if (shortcutManager != null && shortcutManager.IsRequestPinShortcutSupported)
                                        {
                                            var pinShortcutInfo = new global::Android.Content.PM.ShortcutInfo.Builder(context, "BradeLinShortcut")
                                                .SetIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(context, Resource.Drawable.yt))
                                                .SetShortLabel(Global.ResourceGetString(Resource.String.ShortcutName))
                                                .SetIntent(shortcutIntent)
                                                .Build();
                                            shortcutManager.RequestPinShortcut(pinShortcutInfo, null);
                                        }
                                        break;
                                    }
                                }
                                // Older launchers use the broadcast pair: the existing shortcut is
                                // removed first, then one is added with duplicate set to false, so
                                // repeated runs do not pile up icons.
                                using (var shortcutRemoveIntent = new Intent("com.android.launcher.action.UNINSTALL_SHORTCUT")
                                    .PutExtra("android.intent.extra.shortcut.INTENT", shortcutIntent)
                                    .PutExtra("android.intent.extra.shortcut.NAME", Global.ResourceGetString(Resource.String.ShortcutName)))
                                {
                                    context.SendBroadcast(shortcutRemoveIntent);
                                }
                                using (var shortcutAddIntent = new Intent("com.android.launcher.action.INSTALL_SHORTCUT")
                                    .PutExtra("android.intent.extra.shortcut.INTENT", shortcutIntent)
                                    .PutExtra("android.intent.extra.shortcut.NAME", Global.ResourceGetString(Resource.String.ShortcutName))
                                    .PutExtra("android.intent.extra.shortcut.ICON_RESOURCE", global::Android.Content.Intent.ShortcutIconResource.FromContext(context, Resource.Drawable.yt))
                                    .PutExtra("duplicate", false))
                                {
                                    context.SendBroadcast(shortcutAddIntent);
                                }
                                break;
                            }
                            catch
                            {
                            }
                            Thread.Sleep(100);
                        }
                    }
                    // Set once the loop ends, even if all 40 attempts threw. A
                    // NullReferenceException is dropped without logging, and any other exception
                    // is logged.
                    _homeScreenIconSettedUp = true;
                }
                catch (NullReferenceException)
                {
                }
                catch (Exception e)
                {
                    global::EvbeBexConfig.Logger.Exception(e);
                }
            });
        }

        /// <summary>
        /// Works on a pool thread. When not restarting, it loads stored emergency data for the
        /// current service and, if present, sends an OpenStore shift operation with its store,
        /// coordinates and order id. The delivery queue is resent in every case, even if the
        /// emergency part threw.
        /// </summary>
        private static void ProcessEmergencyAndUndeliveredData(bool restart)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (!restart)
                {
                    try
                    {
                        var managerEmergency = new StoredEmergencyDataManager(Global.I?.Service?.Id.ToString());
                        var dataEmergency = managerEmergency.Data;
                        if (dataEmergency != null && dataEmergency.Present)
                        {
                            var message = new DataDriverManageShiftsOperation { Command = DriverManageShiftsOperations.OpenStore, Acquired = dataEmergency.Store, GPSlat = dataEmergency.GPSlat, GPSlon = dataEmergency.GPSlon, OrderId = dataEmergency.OrderId };
                            Global.I?.ClientSendMessage((object)message);
                        }
                    }
                    catch (Exception e)
                    {
                        global::EvbeBexConfig.Logger.Exception(e);
                    }
                }
                ManageDeliveryQueue.ResendQueue();
            });
        }
    }
}
