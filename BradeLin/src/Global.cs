/*
 * Keeps the driver client's shared state in one static instance: the socket client, the selected
 * region and service, the credentials, the version and update flags the server reports, and the
 * activity now on screen. Activities register themselves through SetCurrentActivity and
 * ResetCurrentActivity, and the status, toast and dialog helpers act on whichever activity is
 * current, posting toasts to the main looper. After authentication, SetupProviderParameters copies
 * the server parameters into ServiceSettings.I, the static taximeter calculator and the stored
 * user data, then saves that data and sends it back. Static properties read Android system state,
 * with API-level branches and fallbacks. The update path downloads an APK, checks the CRC of every
 * zip entry, and installs it through a package installer session or an install intent.
 */
extern alias EvbeBexConfigA;
extern alias NorviVikA;
extern alias MelneRiaA;

extern alias WelviRexA;
extern alias GarvoNoA;

extern alias EvbeBexServerCenterA;
extern alias SolvoTiaA;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EVBEBEXConfig = EvbeBexConfigA::EvbeBexConfig;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Widget;

using AndroidX.Core.Content;
using Java.IO;



using EVBEBEXServerCenter = EvbeBexServerCenterA::EvbeBexServerCenter;

using BradeLin.Common;
using BradeLin.Common.Registers;
using BradeLin.Platform;
using BradeLin.UI;

namespace BradeLin
{
    /// <summary>
    /// Reached through the static instance I. Most members also read ServiceSettings.I and the
    /// stored user data, so callers can see a null from either of these before settings or data
    /// exist.
    /// </summary>
    internal class Global
    {
        /// <summary>
        /// Time of the first failed network check in a run of failures. It is null while a network
        /// is present, and IsInternetConnectionEnabled uses it to tolerate short outages.
        /// </summary>
        private static DateTime? _lastInternetConnectionCheck;
        /// <summary>
        /// Backing field for ClientDownloadableVersion. While it is blank, the property returns
        /// ServerVersion instead.
        /// </summary>
        private string _clientDownloadableVersion;
        /// <summary>
        /// Backing field read only through CurrentActivity, which drops it once the activity is
        /// finishing or destroyed.
        /// </summary>
        private UIActivity _currentActivity;
        /// <summary>
        /// Cached process name. It is filled on first use and read again while blank.
        /// </summary>
        private string _processName;

        /// <summary>
        /// The one socket client behind the start, stop and send helpers. Its delivery queue store
        /// is ManageDeliveryQueue.Store, so sends made with storeToDeliveryQueue set go to that
        /// shared store.
        /// </summary>
        public readonly SolvoTiaA::SolvoTia.SocketClient Client = new SolvoTiaA::SolvoTia.SocketClient { DeliveryQueueStore = BradeLin.SolvoTia.DeliveryQueue.ManageDeliveryQueue.Store };
        public readonly LocationServices Location = new LocationServices();
        public Platform.App HookAppCtx { get; set; }

        /// <summary>
        /// Raised by DialogsClose with the given activity or null. Open dialogs listen to it to
        /// close themselves.
        /// </summary>
        public event DialogCloseNotifier DialogCloseEvent;
        /// <summary>
        /// Raised while Lock is held: true when an activity is registered, false when it is
        /// cleared.
        /// </summary>
        public event ActivityPresenceNotifier ActivityPresenceEvent;

        /// <summary>
        /// Serialises registering and clearing the current activity, so the identity check in
        /// ResetCurrentActivity and the event raised with it cannot interleave with a concurrent
        /// SetCurrentActivity.
        /// </summary>
        public readonly object Lock = new object();

        public static readonly Global I = new Global();

        /// <summary>
        /// Set when a download begins and cleared on every finishing branch of the update flow. It
        /// keeps a second download from starting while one is running.
        /// </summary>
        public bool UpdateInProgress { get; private set; } = false;

        /// <summary>
        /// Callers never receive a dead activity. The getter turns a finishing or destroyed
        /// activity into null before returning it.
        /// </summary>
        public UIActivity CurrentActivity
        {
            get
            {
                // If the field is null, both null-conditional checks give false, so null simply
                // passes through.
                if ((_currentActivity?.IsFinishing ?? false) || (_currentActivity?.IsDestroyed ?? false))
                    _currentActivity = null;

                return _currentActivity;
            }
            private set
            {
                _currentActivity = value;
            }
        }

        /// <summary>
        /// True only when the live current activity is one of the three desktop-style activity
        /// types. It is false when no activity is registered.
        /// </summary>
        public bool CurrentActivityIsDesktop
        {
            get
            {
                return (
                            (CurrentActivity as ActivityDesktop) != null ||
                            (CurrentActivity as BradeLin.Desktop.ActivityCommandsStatus) != null ||
                            (CurrentActivity as BradeLin.Desktop.ActivityCommandsOrder) != null
                       );
            }
        }

        /// <summary>
        /// Read from ApplicationInfo on first access. ResumeApplication matches task base
        /// activities against this name.
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_processName))
                    _processName = Android.App.Application.Context.ApplicationInfo.ProcessName;

                return _processName;
            }
        }

        /// <summary>
        /// Uses the server-provided language from ServiceSettings when a settings instance exists,
        /// and otherwise the platform language.
        /// </summary>
        public static WelviRex.SysLangs Language
        {
            get
            {
                return (ServiceSettings.I?.Language) ?? NorviVik.Platform.Language;
            }
        }

        /// <summary>
        /// Prefers a non-blank town name from the settings, then the selected region's name. The
        /// result is null when neither exists.
        /// </summary>
        public static string TownName
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ServiceSettings.I?.TownName))
                    return ServiceSettings.I?.TownName;

                return I?.Region?.Name;
            }
        }

        /// <summary>
        /// Region and Service are set together by SetService. Service feeds ClientStart and the
        /// update URL, and SetupProviderParameters overwrites Region.Name with the server's town
        /// name.
        /// </summary>
        public EVBEBEXServerCenter.Region Region { get; private set; } = null;
        public EVBEBEXServerCenter.TaxiService Service { get; private set; } = null;

        /// <summary>
        /// The credentials set by SetCredentials. ExitApplication calls it with no arguments, which
        /// resets Login and Password to null and KeepPassword to false.
        /// </summary>
        public string Login { get; private set; } = null;
        public string Password { get; private set; } = null;
        public bool KeepPassword { get; private set; } = false;

        /// <summary>
        /// Set by ExitApplication and reset by StartApplication.
        /// </summary>
        public bool ExitRequested { get; private set; } = false;

        /// <summary>
        /// ClientUpdateAvailable comes straight from the server or is recomputed by
        /// SetClientDownloadableVersion. The recommended flag is computed in
        /// SetupProviderParameters.
        /// </summary>
        public bool ClientUpdateAvailable { get; private set; } = false;
        public bool ClientRecommendedUpdateAvailable { get; private set; } = false;

        /// <summary>
        /// Cleared by StartApplication. Code elsewhere sets it and reads it.
        /// </summary>
        public bool NeedStartTaximeterWhenOpenForm { get; set; } = false;

        public bool Restarting { get; set; } = false;

        public WelviRex.App.Enums.PasswordCheckResult PasswordCheckRes { get; set; }

        /// <summary>
        /// Falls back to ServerVersion while no downloadable version has been set.
        /// </summary>
        public string ClientDownloadableVersion
        {
            get
            {
                return !String.IsNullOrWhiteSpace(_clientDownloadableVersion) ? _clientDownloadableVersion : ServerVersion;
            }
            private set
            {
                _clientDownloadableVersion = value;
            }
        }

        public string ServerVersion { get; private set; } = null;
        public string MinimalClientVersion { get; private set; } = null;

        public bool IsCurrentViewOrderView { get; private set; } = false;

        public bool UserLoggedIn { get; private set; } = false;
        /// <summary>
        /// Compares the region's country code without regard to case. With no region or a blank
        /// code, both checks are false, so IsRegionOther is true.
        /// </summary>
        public bool IsRegionUkraine  { get { return !String.IsNullOrWhiteSpace(Region?.CountryId) && string.Equals(Region.CountryId, "UA", StringComparison.OrdinalIgnoreCase); } }
        public bool IsRegionKazakhstan { get { return !String.IsNullOrWhiteSpace(Region?.CountryId) && string.Equals(Region.CountryId, "KZ", StringComparison.OrdinalIgnoreCase); } }
        public bool IsRegionOther    { get { return !IsRegionUkraine && !IsRegionKazakhstan; } }

        /// <summary>
        /// Speed-limit checking is on if either the user's stored data or the server setting
        /// enables it. A missing source counts as off.
        /// </summary>
        public bool CheckSpeedLimit { get { return (UserData?.CheckSpeedLimit ?? false) || (ServiceSettings.I?.CheckSpeedLimit ?? false); } }

        /// <summary>
        /// Read afresh from StoredUserDataManager.Data on every access. It can be null, which is
        /// why most users of this property check for null first.
        /// </summary>
        public GarvoNo.StoredUserData UserData { get { return GarvoNo.StoredUserDataManager.Data; } }

        public WelviRex.Xchg.DataDriverAuthentication CurrentUser { get { return Client.CurrentUser; } }

        public bool ClientStarted { get { return Client.Started; } }
        public bool ClientOnline { get { return Client.Online; } }
        public bool ClientError { get { return Client.Error; } }

        /// <summary>
        /// Sending is allowed only while the client is started, online and not in an error state.
        /// IsInternetConnectionEnabled takes this as its fastest positive answer.
        /// </summary>
        public bool ClientCanTransferData { get { return ClientStarted && ClientOnline && !ClientError; } }

        /// <summary>
        /// Gives -1 when no activity is registered, the same sentinel that SetStatus and
        /// ResourceGetString treat as no resource.
        /// </summary>
        public int CurrentStatusResourceId
        {
            get
            {
                return CurrentActivity?.CurrentStatusResourceId ?? -1;
            }
        }

        /// <summary>
        /// From API 17 the airplane-mode flag is in Settings.Global; before that it is in
        /// Settings.System. A missing setting defaults to 0, meaning off.
        /// </summary>
        public static bool IsFlyModeOn
        {
            get
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                    return Android.Provider.Settings.Global.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Global.AirplaneModeOn, 0) != 0;
                else
                    return Android.Provider.Settings.System.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.System.AirplaneModeOn, 0) != 0;
            }
        }

        /// <summary>
        /// Reports off below Lollipop, when PowerManager is unavailable, or when the query throws.
        /// </summary>
        public static bool IsPowerSaveModeOn
        {
            get
            {
                try
                {
                    return (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) ? SystemServices.PowerManager?.IsPowerSaveMode ?? false : false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reports a connection only loosely, so short gaps do not raise warnings. It returns true
        /// when the client can transfer or a network is active; otherwise it keeps returning true
        /// for 15 seconds after the first miss.
        /// </summary>
        public static bool IsInternetConnectionEnabled
        {
            get
            {
                // A working socket proves connectivity, so the system query is skipped.
                if (I?.ClientCanTransferData == true)
                    return true;

                try
                {
                    // API 23 added ActiveNetwork; older versions use ActiveNetworkInfo. Either one
                    // being non-null resets the outage timer.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        if (SystemServices.ConnectivityManager?.ActiveNetwork != null)
                        {
                            _lastInternetConnectionCheck = null;
                            return true;
                        }
                    }
                    else
                    {
                        if (SystemServices.ConnectivityManager?.ActiveNetworkInfo != null)
                        {
                            _lastInternetConnectionCheck = null;
                            return true;
                        }
                    }

                    // First miss in a run: the time is recorded and the connection is still
                    // treated as present.
                    if (_lastInternetConnectionCheck == null)
                    {
                        _lastInternetConnectionCheck = DateTime.Now;
                        return true;
                    }

                    // Example: the first miss is at t=0, so calls at t=5 s and t=14 s return true
                    // and a call at t=15 s returns false. A later check that finds a network
                    // clears the timer.
                    return ((DateTime.Now - _lastInternetConnectionCheck.Value).TotalSeconds < 15);
                }
                catch
                {
                    // Any failure of the query is read as connected, so errors never produce a
                    // false offline state.
                    return true;
                }
            }
        }

        /// <summary>
        /// The overlay permission exists only from API 23. Older versions, and a failing query,
        /// report it as granted.
        /// </summary>
        public static bool IsSystemAlertWindowPermissionGranted
        {
            get
            {
                try
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                        return Android.Provider.Settings.CanDrawOverlays(Android.App.Application.Context);
                }
                catch
                {
                }

                return true;
            }
        }

        /// <summary>
        /// Checks whether this package is exempt from battery optimisations. Below API 23, with no
        /// PowerManager, or on error, the answer is true.
        /// </summary>
        public static bool IsIgnoranceBatteryOptimizationsGranted
        {
            get
            {
                try
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        var pkgName = Android.App.Application.Context.PackageName;
                        return SystemServices.PowerManager?.IsIgnoringBatteryOptimizations(pkgName) ?? true;
                    }
                }
                catch
                {
                }

                return true;
            }
        }

        public void UserLoginStatus(bool status)
        {
            UserLoggedIn = status;
        }

        /// <summary>
        /// Stores the server's values as given. Unlike SetClientDownloadableVersion, nothing is
        /// compared with the installed version here.
        /// </summary>
        public void SetServerVersionAndClientUpdate(string serverVersion, string minimalClientVersion, bool clientUpdateAvailable)
        {
            ServerVersion = serverVersion;
            MinimalClientVersion = minimalClientVersion;
            ClientUpdateAvailable = clientUpdateAvailable;
        }

        /// <summary>
        /// A blank version is stored, so the getter falls back to ServerVersion, and the update
        /// flag keeps its previous value. A non-blank version sets the flag when CompareVersions
        /// ranks it above the installed app version.
        /// </summary>
        public void SetClientDownloadableVersion(string clientDownloadableVersion)
        {
            ClientDownloadableVersion = clientDownloadableVersion;
            if (String.IsNullOrWhiteSpace(clientDownloadableVersion))
                return;

            ClientUpdateAvailable = MelneRia.ServerVersion.CompareVersions(clientDownloadableVersion, NorviVik.Platform.AppVersion) > 0;
        }

        /// <summary>
        /// Offer an update when the check time was never recorded, when the clock now reads earlier
        /// than it, or when a full day has passed. Example: a check 20 hours ago gives Days 0, so
        /// false; 25 hours ago gives Days 1, so true.
        /// </summary>
        public bool NeedOfferClientUpdate()
        {
            if (UserData.LastClientUpdateCheckTime == null)
                return true;

            var now = DateTime.Now;
            if (now < UserData.LastClientUpdateCheckTime)
                return true;

            if ((now - UserData.LastClientUpdateCheckTime.Value).Days >= 1)
                return true;

            return false;
        }

        public void SetCurrentViewIsOrderView(bool turn)
        {
            IsCurrentViewOrderView = turn;
        }

        /// <summary>
        /// Registers the activity and tells listeners whether one is now present; passing null
        /// reports false.
        /// </summary>
        public void SetCurrentActivity(UIActivity activity)
        {
            lock (Lock)
            {
                CurrentActivity = activity;
                ActivityPresenceEvent?.Invoke(CurrentActivity != null);
            }
        }

        /// <summary>
        /// Clears only if the given activity is still the registered one. This way an old activity
        /// that tears down after a newer one has registered cannot unregister the newer one.
        /// </summary>
        public void ResetCurrentActivity(UIActivity activity)
        {
            lock (Lock)
            {
                if (CurrentActivity == activity)
                {
                    CurrentActivity = null;
                    ActivityPresenceEvent?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// The default -1 is passed on to the activity, which uses it as no resource.
        /// </summary>
        public void SetStatus(int resourceId = -1)
        {
            CurrentActivity?.SetStatus(resourceId);
        }

        public void SetStatus(string text)
        {
            CurrentActivity?.SetStatus(text);
        }

        /// <summary>
        /// Plays the error signal first when invalidOperation is set. A negative resource id plays
        /// the sound but shows no toast. The toast is posted to the main thread, so any thread may
        /// call this, and it is centred and raised by a third of WorkHeightPX.
        /// </summary>
        public void ShowMessage(int resourceId, bool invalidOperation = false)
        {
            if (invalidOperation)
                AudioPlayer.I?.Play(EVBEBEXConfig.Songs.Signal2);

            if (resourceId >= 0)
                RunOnUiThread(() =>
                {
                    var toast = Toast.MakeText(Android.App.Application.Context, resourceId, ToastLength.Short);
                    toast.SetGravity(Android.Views.GravityFlags.Center, 0, -UIActivity.WorkHeightPX/3);

                    toast.Show();
                });
        }

        /// <summary>
        /// Same as the resource variant, but blank or null text shows no toast.
        /// </summary>
        public void ShowMessage(string text, bool invalidOperation = false)
        {
            if (invalidOperation)
                AudioPlayer.I?.Play(EVBEBEXConfig.Songs.Signal2);

            if (!String.IsNullOrWhiteSpace(text))
                RunOnUiThread(() =>
                {
                    var toast = Toast.MakeText(Android.App.Application.Context, text, ToastLength.Short);
                    toast.SetGravity(Android.Views.GravityFlags.Center, 0, -UIActivity.WorkHeightPX/3);

                    toast.Show();
                });
        }

        /// <summary>
        /// Plays the chosen sound instead of the default signal, then shows a plain toast.
        /// </summary>
        public void ShowMessage(int resourceId, EVBEBEXConfig.Songs song)
        {
            AudioPlayer.I?.Play(song);

            ShowMessage(resourceId);
        }

        /// <summary>
        /// String counterpart of the overload above.
        /// </summary>
        public void ShowMessage(string text, EVBEBEXConfig.Songs song)
        {
            AudioPlayer.I?.Play(song);

            ShowMessage(text);
        }

        /// <summary>
        /// Updates the current activity's status line and shows the same resource as a toast; the
        /// signal plays first when requested.
        /// </summary>
        public void SetStatusAndShowMessage(int resourceId = -1, bool invalidOperation = false)
        {
            if (invalidOperation)
                AudioPlayer.I?.Play(EVBEBEXConfig.Songs.Signal2);

            CurrentActivity?.SetStatus(resourceId);
            ShowMessage(resourceId);
        }

        /// <summary>
        /// String counterpart. Blank text still reaches SetStatus but produces no toast.
        /// </summary>
        public void SetStatusAndShowMessage(string text, bool invalidOperation = false)
        {
            if (invalidOperation)
                AudioPlayer.I?.Play(EVBEBEXConfig.Songs.Signal2);

            CurrentActivity?.SetStatus(text);
            ShowMessage(text);
        }

        /// <summary>
        /// Plays the sound, looping if asked, then tries the neutral dialog. If the dialog cannot
        /// be shown, the app is brought forward, a looping sound is played again without the
        /// looping flag, and the text goes to the status line and a toast. dismissHandler is then
        /// called with nulls so the caller's dismiss logic still runs.
        /// </summary>
        public void ShowMessageDialog(string text, EVBEBEXConfig.Songs? song = null, bool loopingPlay = false, EventHandler<DialogClickEventArgs> buttonHandler = null, EventHandler dismissHandler = null)
        {
            if (song != null)
                AudioPlayer.I?.Play(song.Value, loopingPlay);

            if (!UIDialogNeutral.Show(text, buttonHandler, dismissHandler))
            {
                ResumeApplication();
                if ((song != null) && loopingPlay)
                    AudioPlayer.I?.Play(song.Value);

                SetStatusAndShowMessage(text);

                dismissHandler?.Invoke(null, null);
            }
        }

        /// <summary>
        /// Resolves the text first; a negative id gives an empty string.
        /// </summary>
        public void ShowMessageDialog(int resourceId, EVBEBEXConfig.Songs? song = null, bool loopingPlay = false, EventHandler<DialogClickEventArgs> buttonHandler = null, EventHandler dismissHandler = null)
        {
            var text = ResourceGetString(resourceId);

            ShowMessageDialog(text, song, loopingPlay, buttonHandler, dismissHandler);
        }

        /// <summary>
        /// Exceptions from any handler are logged and not rethrown, so callers can close dialogs
        /// without guarding the call.
        /// </summary>
        public void DialogsClose(UIActivity context = null)
        {
            try
            {
                DialogCloseEvent?.Invoke(context);
            }
            catch (Exception ex)
            {
                EVBEBEXConfig.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Negative ids give an empty string instead of a resource lookup.
        /// </summary>
        public static string ResourceGetString(int resourceId)
        {
            return (resourceId >= 0) ? Android.App.Application.Context.Resources.GetString(resourceId) : "";
        }

        /// <summary>
        /// Shows the authentication error with the signal, then runs the full exit: credentials are
        /// cleared and the current activity is finished.
        /// </summary>
        public void ProcessNotAuthenticated()
        {
            SetStatusAndShowMessage(Resource.String.str_drv_auth_error, true);
            ExitApplication();
        }

        /// <summary>
        /// Connects to the selected Service. A sendTimeout of zero or less uses the configured
        /// ServerSendTimeout, so ClientStart() takes the config value and ClientStart(5000) uses
        /// 5000.
        /// </summary>
        public void ClientStart(int sendTimeout = 0)
        {
            Client?.Start(Service, (sendTimeout > 0) ? sendTimeout : EVBEBEXConfig.Config.MobileClientParams.ServerSendTimeout);
        }

        public void ClientStop(bool immediately = false)
        {
            Client?.Stop(immediately);
        }

        /// <summary>
        /// Applies the provider parameters before recording the version data. A null result changes
        /// nothing.
        /// </summary>
        public void SetupProviderParameters(WelviRex.Xchg.DataDriverAuthenticationResult data)
        {
            if (data == null)
                return;

            SetupProviderParameters(data.Parameters);
            SetServerVersionAndClientUpdate(data.ServerVersion, data.MinimalClientVersion, data.ClientUpdateAvailable);
        }

        /// <summary>
        /// Does nothing without parameters or a settings instance. It then copies every server
        /// parameter into ServiceSettings.I, replacing missing numeric values with defaults, and
        /// updates the taximeter, version flag and user filters.
        /// </summary>
        public void SetupProviderParameters(WelviRex.Xchg.DataDriverProviderParameters parameters)
        {
            if (parameters == null)
                return;

            if (ServiceSettings.I == null)
                return;

            ServiceSettings serviceSettings = ServiceSettings.I;

            // The server gives the location interval in seconds and it is stored in milliseconds.
            // Example: 10 becomes 10000; zero or negative becomes 5000.
            serviceSettings.ClientLocationAcquisitionInterval = (parameters.ClientLocationAcquisitionInterval > 0) ? parameters.ClientLocationAcquisitionInterval * 1000 : 5000/*ms*/;
            // Confirmation times of zero or less default to 15.
            serviceSettings.DriverConfirmOrderProcessingTime = (parameters.DriverConfirmOrderProcessingTime > 0) ? parameters.DriverConfirmOrderProcessingTime : 15;
            serviceSettings.DriverConfirmOrderClaimedProcessingTime = (parameters.DriverConfirmOrderClaimedProcessingTime > 0) ? parameters.DriverConfirmOrderClaimedProcessingTime : 15;

            serviceSettings.Language                                = parameters.Language;
            serviceSettings.BalanceLimit                            = parameters.BalanceLimit;

            serviceSettings.CheckSpeedLimit                         = parameters.CheckSpeedLimit;
            serviceSettings.OutOfZonesSpeedLimit                    = parameters.OutOfZonesSpeedLimit;

            serviceSettings.DriverHighlightNonCashOrders            = parameters.DriverHighlightNonCashOrders;
            serviceSettings.DriverCanSetToStop                      = parameters.DriverCanSetToStop;
            serviceSettings.DriverOnOrderCanSetToStop               = parameters.DriverOnOrderCanSetToStop;
            serviceSettings.DriverCanSetToStopOnlyByGPS             = parameters.DriverCanSetToStopOnlyByGPS;
            serviceSettings.DriverCanBeginShift                     = parameters.DriverCanBeginShift;
            serviceSettings.DriverCanEndShift                       = parameters.DriverCanEndShift;
            serviceSettings.DriverCanSetShiftState                  = parameters.DriverCanSetShiftState;
            serviceSettings.DriverCanSetShiftStateOnOrder           = parameters.DriverCanSetShiftStateOnOrder;
            serviceSettings.DriverCanSelectCarForShift              = parameters.DriverCanSelectCarForShift;
            serviceSettings.DriverCanSetClientRelation              = parameters.DriverCanSetClientRelation;
            serviceSettings.DriverCanCallClient                     = parameters.DriverCanCallClient;
            serviceSettings.DriverCanChangeAmountOrderDispatcher    = parameters.DriverCanChangeAmountOrderDispatcher;
            serviceSettings.DriverCanSeeBalance                     = parameters.DriverCanSeeBalance;
            serviceSettings.DriverCanReplenishBalanceByBankCard     = parameters.DriverCanReplenishBalanceByBankCard;

            serviceSettings.OrderUsePhoneAux                        = parameters.OrderUsePhoneAux;

            serviceSettings.DriverPasswordsStrictRequirements       = parameters.DriverPasswordsStrictRequirements;
            serviceSettings.DriverNearStartFinishDistance           = parameters.DriverNearStartFinishDistance;
            serviceSettings.DriverNearStartFinishDuration           = parameters.DriverNearStartFinishDuration;

            serviceSettings.UseDriverRatings                        = parameters.UseDriverRatings;
            serviceSettings.UseTaximeter                            = parameters.UseTaximeter;
            serviceSettings.TaximeterAlways                         = parameters.TaximeterAlways;
            serviceSettings.TaximeterRunsForAllOrders               = parameters.TaximeterRunsForAllOrders;
            serviceSettings.TaximeterBackgroundShowPaySum           = parameters.TaximeterBackgroundShowPaySum;
            serviceSettings.TaximeterAllowPause                     = parameters.TaximeterAllowPause;
            serviceSettings.TaximeterAllowNonPaidPause              = parameters.TaximeterAllowNonPaidPause;
            serviceSettings.DriverToClientCommutationByServer       = parameters.DriverToClientCommutationByServer;

            serviceSettings.OfferOrderRouteToDriver                 = parameters.OfferOrderRouteToDriver;
            serviceSettings.OfferOrderRouteToDriverSttCarWaiting    = parameters.OfferOrderRouteToDriverSttCarWaiting;
            serviceSettings.OfferCalculatedDistanceToDriver         = parameters.OfferCalculatedDistanceToDriver;
            serviceSettings.OfferClientNameToDriver                 = parameters.OfferClientNameToDriver;
            serviceSettings.OfferClientPhoneLast4ToDriver           = parameters.OfferClientPhoneLast4ToDriver;

            serviceSettings.PaymentAccountTypesAvailable            = parameters.PaymentAccountTypesAvailable;
            serviceSettings.PaymentSystemsAvailable                 = parameters.PaymentSystemsAvailable;

            serviceSettings.PhoneMask                               = parameters.PhoneMask;
            serviceSettings.PhoneMobilePrefix                       = parameters.PhoneMobilePrefix;
            serviceSettings.PhonePrefix                             = parameters.PhonePrefix;
            serviceSettings.PhoneStationaryDigits                   = parameters.PhoneStationaryDigits;

            serviceSettings.PreorderStartInterval                   = parameters.PreorderStartInterval;
            serviceSettings.PreorderNotificationInterval            = parameters.PreorderNotificationInterval;

            serviceSettings.DriverCanSeePreOrders                   = parameters.DriverCanSeePreOrders;
            serviceSettings.DriverCanCreateOrder                    = parameters.DriverCanCreateOrder;
            serviceSettings.DriverCanContinueProcessOrderAfterStarts= parameters.DriverCanContinueProcessOrderAfterStarts;
            serviceSettings.DriverCanEnterOrderTimeAndDistance      = parameters.DriverCanEnterOrderTimeAndDistance;
            serviceSettings.DriverCanFiltrateOrders                 = parameters.DriverCanFiltrateOrders;
            serviceSettings.DriverCanProcessRejectedOrder           = parameters.DriverCanProcessRejectedOrder;
            serviceSettings.DriverCanAssignOrderWhenIsOnOrder       = parameters.DriverCanAssignOrderWhenIsOnOrder;
            serviceSettings.DriverCanAutoCaptureOrders              = parameters.DriverCanAutoCaptureOrders;
            serviceSettings.DriverCanEditParameters                 = parameters.DriverCanEditParameters;
            serviceSettings.DriverCanTurnOffGPS                     = parameters.DriverCanTurnOffGPS;
            serviceSettings.DriverCanUseAGPS                        = parameters.DriverCanUseAGPS;
            serviceSettings.TurnOffGPSWhenAppInBackground           = parameters.TurnOffGPSWhenAppInBackground;
            serviceSettings.DriverCanWriteToChat                    = parameters.DriverCanWriteToChat;
            serviceSettings.DriverCanRequestDispatcherCall          = parameters.DriverCanRequestDispatcherCall;
            serviceSettings.DriverCanSeeCurrentPositionAddress      = parameters.DriverCanSeeCurrentPositionAddress;

            serviceSettings.RoundOrderPaySum                        = parameters.RoundOrderPaySum;

            // Non-positive maximum waiting and lateness durations default to 3*60 and 4*60.
            // Example: 0 becomes 180 and 240.
            serviceSettings.DriverOrderWaitingDurationMax           = (parameters.DriverOrderWaitingDurationMax <= 0) ? (3 * 60) : parameters.DriverOrderWaitingDurationMax;
            serviceSettings.DriverOrderTakeTimeMenu                 = parameters.DriverOrderTakeTimeMenu;
            serviceSettings.DriverOrderTakeWithoutTime              = parameters.DriverOrderTakeWithoutTime;
            serviceSettings.DriverOrderLateDurationMax              = (parameters.DriverOrderLateDurationMax <= 0) ? (4 * 60) : parameters.DriverOrderLateDurationMax;
            serviceSettings.DriverOrderLateTimeMenu                 = parameters.DriverOrderLateTimeMenu;
            serviceSettings.DriverOrderLateWithoutTime              = parameters.DriverOrderLateWithoutTime;
            serviceSettings.DriverOrderCarToStartDrivingDistanceMax = parameters.DriverOrderCarToStartDrivingDistanceMax;
            serviceSettings.DriverOrderCarToStartLinearDistanceMax  = parameters.DriverOrderCarToStartLinearDistanceMax;

            // A blank currency code is replaced by the str_uan string resource.
            serviceSettings.CurrencyCode                            = String.IsNullOrWhiteSpace(parameters.CurrencyCode) ? ResourceGetString(Resource.String.str_uan) : parameters.CurrencyCode;

            serviceSettings.Town                                    = parameters.Town;
            // The server's town name goes to the region, the settings and the config in one
            // chained assignment. If it is blank, the name is looked up by Town id in the Towns
            // register; if that also fails, the earlier names stay.
            if (!String.IsNullOrWhiteSpace(parameters.TownName))
                Region.Name                                         = serviceSettings.TownName = EVBEBEXConfig.Config.RegionName = parameters.TownName;
            else
            {
                var townRegister = RegistersData.Find(RegistersData.Towns, serviceSettings.Town);
                if (townRegister != null)
                    Region.Name                                     = serviceSettings.TownName = EVBEBEXConfig.Config.RegionName = townRegister.NM;
            }

            serviceSettings.HereGeoInfoKey                          = parameters.HereGeoInfoKey;
            serviceSettings.GoogleGeoInfoKey                        = parameters.GoogleGeoInfoKey;

            serviceSettings.UTCOffset                               = parameters.UTCOffset;
            // The standard offset falls back to the current offset when the server leaves it null.
            serviceSettings.UTCStandardOffset                       = parameters.UTCStandardOffset ?? parameters.UTCOffset;

            // Blank phone entries are removed; a null list stays null.
            serviceSettings.DispatchPhones                          = parameters.DispatchPhones?.Where(x => !String.IsNullOrWhiteSpace(x)).ToArray();

            serviceSettings.PriceZones                              = parameters.PriceZones;
            // Pushed to the static calculator as well, so the taximeter uses the same zones as the
            // settings.
            BradeLin.Taximeter.Calculations.TaximeterCalculate.PriceZones = serviceSettings.PriceZones;

            // Flattens tariffs into one entry per tariff-and-rule pair. Tariffs without rules get
            // a null rule and their tariff-level parameters. Example: tariff A with rules r1 and
            // r2, plus B with none, gives keys (A,r1), (A,r2) and (B,null). If Tariffs is null,
            // the previous taximeter parameters stay.
            if (parameters.TaximeterParameters?.Tariffs != null)
            {
                var ruleParameters = new Dictionary<OrderCalculations.TariffAndRule, OrderCalculations.OrderTaximeterTariffAndRule>();

                foreach (var tariff in parameters.TaximeterParameters.Tariffs)
                {
                    if (tariff.Value?.Parameters?.Rules != null)
                    {
                        foreach (var rule in tariff.Value.Parameters.Rules)
                        {
                            var tariffAndRule = new OrderCalculations.TariffAndRule(tariff.Key, rule.Key);
                            ruleParameters.Add(tariffAndRule, new OrderCalculations.OrderTaximeterTariffAndRule { Name = tariff.Value.Name, Rule = rule.Key, Parameters = rule.Value });
                        }
                    }
                    else
                    {
                        var tariffAndRule = new OrderCalculations.TariffAndRule(tariff.Key, null);
                        ruleParameters.Add(tariffAndRule, new OrderCalculations.OrderTaximeterTariffAndRule { Name = tariff.Value?.Name, Parameters = tariff.Value?.Parameters });
                    }
                }

                serviceSettings.TaximeterParameters = new OrderCalculations.OrderTaximeterRuleParameters { Tariffs = ruleParameters };
                // The calculator gets the same object the settings hold.
                BradeLin.Taximeter.Calculations.TaximeterCalculate.Parameters = serviceSettings.TaximeterParameters;
            }

            serviceSettings.RecommendedClientVersion = parameters.RecommendedClientVersion;
            // Set only when a non-blank recommended version ranks above the installed version
            // under CompareVersions.
            ClientRecommendedUpdateAvailable = !String.IsNullOrWhiteSpace(parameters.RecommendedClientVersion) && MelneRia.ServerVersion.CompareVersions(parameters.RecommendedClientVersion, NorviVik.Platform.AppVersion) > 0;

            // Clamps the user's order filters to the new server limits. Distance limits of zero or
            // less default to 1000 and the waiting limit to 180. AutoCaptureTime has a floor of 5
            // unless taking orders without a time is allowed. Example: FilterRadius 1500 with a
            // 1000 limit becomes 1000, and -3 becomes 0.
            if (UserData != null)
            {
                UserData.DriverApplicationDetailLogging = parameters.DriverApplicationDetailLogging;

                var carToStartDrivingDistanceMax = (serviceSettings.DriverOrderCarToStartDrivingDistanceMax > 0) ? serviceSettings.DriverOrderCarToStartDrivingDistanceMax : 1000;
                var carToStartLinearDistanceMax = (serviceSettings.DriverOrderCarToStartLinearDistanceMax > 0) ? BradeLin.Common.ServiceSettings.I.DriverOrderCarToStartLinearDistanceMax : 1000;
                var waitingDurationMax = (serviceSettings.DriverOrderWaitingDurationMax > 0) ? serviceSettings.DriverOrderWaitingDurationMax : 3 * 60;
                var waitingTimeMin = serviceSettings.DriverOrderTakeWithoutTime ? 0 : 5;

                UserData.FilterRadius = Math.Max(Math.Min(UserData.FilterRadius, carToStartLinearDistanceMax), 0);
                UserData.FilterDistance = Math.Max(Math.Min(UserData.FilterDistance, carToStartDrivingDistanceMax), 0);
                UserData.AutoCaptureRadius = Math.Max(Math.Min(UserData.AutoCaptureRadius, carToStartLinearDistanceMax), 0);
                UserData.AutoCaptureDistance = Math.Max(Math.Min(UserData.AutoCaptureDistance, carToStartDrivingDistanceMax), 0);
                UserData.AutoCaptureTime = Math.Max(Math.Min(UserData.AutoCaptureTime, waitingDurationMax), waitingTimeMin);
                
                // Saves locally and sends the adjusted data to the server.
                UserDataSave();
            }
        }

        /// <summary>
        /// By default the data also goes into the delivery queue, so it can be delivered later if
        /// sending now fails.
        /// </summary>
        public bool ClientSend(WelviRex.Xchg.DataTransport data, bool storeToDeliveryQueue = true)
        {
            return Client.Send(data, storeToDeliveryQueue);
        }

        /// <summary>
        /// Messages are sent as ToAcknowledge unless another class is given.
        /// </summary>
        public bool ClientSendMessage(string data, WelviRex.Xchg.MessageClasses messageClass = WelviRex.Xchg.MessageClasses.ToAcknowledge)
        {
            return Client.SendMessage(data, messageClass);
        }

        public bool ClientSendMessage(object data, WelviRex.Xchg.MessageClasses messageClass = WelviRex.Xchg.MessageClasses.ToAcknowledge)
        {
            return Client.SendMessage(data, messageClass);
        }

        /// <summary>
        /// When offline, shows a network warning but still attempts the send, returning the
        /// client's own result.
        /// </summary>
        public bool ClientSendMessageAuthentication(WelviRex.Xchg.DataDriverAuthentication data)
        {
            if (!ClientOnline)
                SetStatusAndShowMessage(Resource.String.str_drv_network_error);

            return Client.SendMessageAuthentication(data);
        }

        public void ClientSetDataProcessor(SolvoTiaA::SolvoTia.AcceptedDataProcessor processor)
        {
            Client.DataProcessor = processor;
        }

        /// <summary>
        /// Replaces region and service together; neither is checked for null.
        /// </summary>
        public void SetService(EVBEBEXServerCenter.Region region, EVBEBEXServerCenter.TaxiService service)
        {
            Region = region;
            Service = service;
        }

        /// <summary>
        /// Calling with no arguments clears the stored credentials.
        /// </summary>
        public void SetCredentials(string login = null, string password = null, bool keepPassword = false)
        {
            Login = login;
            Password = password;
            KeepPassword = keepPassword;
        }

        /// <summary>
        /// Resets the exit flag and the pending taximeter auto-start before a new session.
        /// </summary>
        public void StartApplication()
        {
            ExitRequested = false;
            NeedStartTaximeterWhenOpenForm = false;
        }

        /// <summary>
        /// Marks the exit and clears the credentials, then calls ResumeApplication before finishing
        /// the current activity on its UI thread. With no current activity, nothing is finished.
        /// </summary>
        public void ExitApplication()
        {
            ExitRequested = true;

            SetCredentials();
            ResumeApplication();
            var activity = CurrentActivity;
            activity?.RunOnUiThread(activity.Finish);
        }

        /// <summary>
        /// Starts the home screen from the current activity; nothing happens when no activity is
        /// registered.
        /// </summary>
        public void MinimizeApplication()
        {
            using (var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryHome))
                (CurrentActivity as Context)?.StartActivity(intent);
        }

        /// <summary>
        /// With SelectCallMethod off, the number is called directly; this needs the platform's call
        /// capability (silent return if absent) and the CALL_PHONE permission (error and signal if
        /// missing). With it on, a dialer chooser titled with the number opens and no permission
        /// check is made.
        /// </summary>
        public void PhoneCall(string phoneNumber)
        {
            if (!(UserData?.SelectCallMethod ?? false))
            {
                if (!NorviVik.Platform.CanDoPhoneCall)
                    return;

                if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.CallPhone) != Android.Content.PM.Permission.Granted)
                {
                    SetStatusAndShowMessage(Resource.String.str_drv_tel_intent_failed, true);
                    return;
                }
            }

            try
            {
                // Any failure to build or start the intent is logged and shown as the same
                // call-failed message.
                var uri = Android.Net.Uri.Parse("tel:" + phoneNumber);
                if (UserData?.SelectCallMethod ?? false)
                {
                    // The check is made on the inner dial intent; the chooser is started only if
                    // something can handle dialling.
                    using (var intent = new Intent(Intent.ActionDial, uri))
                    using (var chooserIntent = Intent.CreateChooser(intent, phoneNumber))
                        if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                            (CurrentActivity as Context)?.StartActivity(chooserIntent);
                        else
                            SetStatusAndShowMessage(Resource.String.str_drv_tel_intent_failed, true);
                }
                else
                {
                    using (var intent = new Intent(Intent.ActionCall, uri))
                    if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                        (CurrentActivity as Context)?.StartActivity(intent);
                    else
                    SetStatusAndShowMessage(Resource.String.str_drv_tel_intent_failed, true);
                }
            }
            catch (Exception ex)
            {
                EVBEBEXConfig.Logger.Exception(ex);
                SetStatusAndShowMessage(Resource.String.str_drv_tel_intent_failed, true);
            }
        }

        /// <summary>
        /// Brings the app's task to the front and clears the lock screen when no current activity
        /// is active. It blocks the caller for up to 2 seconds while waiting for an activity to
        /// register.
        /// </summary>
        public void ResumeApplication()
        {
            if (CurrentActivity?.IsActive == true)
                return;

            // Without a process name there is nothing to match tasks against.
            if (String.IsNullOrWhiteSpace(ProcessName))
                return;

            // The wake lock is acquired only if not already held, and released at the end only in
            // that case, so a lock held elsewhere is left alone.
            var isHeld = false;
            try
            {
                isHeld = SystemServices.WakeLock?.IsHeld ?? false;
            }
            catch (Exception ex)
            {
                EVBEBEXConfig.Logger.Exception(ex);
            }
            if (!isHeld)
                try { SystemServices.WakeLock?.Acquire(); } catch (Exception ex) { EVBEBEXConfig.Logger.Exception(ex); }

            // отключить блокировку экрана
            try
            {
                // From API 26 the keyguard is dismissed through a request bound to an activity, so
                // this is skipped with no activity; older versions disable it through a named
                // KeyguardLock.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var activity = CurrentActivity;
                    if (activity != null)
                        SystemServices.KeyguardManager?.RequestDismissKeyguard(activity, null);
                }
                else
                {
                    using (var lok = SystemServices.KeyguardManager?.NewKeyguardLock("BradeLin::WakeUpKeyguardLock"))
                        lok?.DisableKeyguard();
                }
            }
            catch (Exception ex)
            {
                EVBEBEXConfig.Logger.Exception(ex);
            }

            var resumed = false;
            // поднять задачу приложения, если нет активной формы
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // From API 23 the app's own task list is searched; older versions use the
                // running-tasks list. The first task whose base activity contains ProcessName is
                // moved to the front.
                var tasks = SystemServices.ActivityManager?.AppTasks;
                if (tasks != null)
                    foreach (var task in tasks.Where(x => x?.TaskInfo?.BaseActivity?.ToShortString().Contains(ProcessName) == true))
                    {
                        // From API 29 the task id is read from TaskId; older versions use Id.
                        try { SystemServices.ActivityManager?.MoveTaskToFront((Build.VERSION.SdkInt >= BuildVersionCodes.Q) ? task.TaskInfo.TaskId : task.TaskInfo.Id, MoveTaskFlags.NoUserAction); } catch (Exception ex) { EVBEBEXConfig.Logger.Exception(ex); }
                        resumed = true;
                        break;
                    }
            }
            else
            {
                var tasks = SystemServices.ActivityManager?.GetRunningTasks(int.MaxValue);
                if (tasks != null)
                    foreach (var task in tasks.Where(x => x?.BaseActivity?.ToShortString().Contains(ProcessName) == true))
                    {
                        try { SystemServices.ActivityManager?.MoveTaskToFront(task.Id, MoveTaskFlags.NoUserAction); } catch (Exception ex) { EVBEBEXConfig.Logger.Exception(ex); }
                        resumed = true;
                        break;
                    }
            }

            // ожидать поднятия активной формы не более 2 секунд
            if (resumed)
            {
                // Polls every 100 ms, at most 20 times, until an activity registers.
                for (var i = 0; (CurrentActivity == null) && (i < 20); i++)
                    System.Threading.Thread.Sleep(100);
            }

            if (!isHeld)
                try { SystemServices.WakeLock?.Release(); } catch (Exception ex) { EVBEBEXConfig.Logger.Exception(ex); }
        }

        /// <summary>
        /// Records now as the last update check and saves the data. NeedOfferClientUpdate uses this
        /// time for its one-day spacing. Nothing happens when no user data exists.
        /// </summary>
        public void SetLastClientUpdateCheckTime()
        {
            if (UserData != null)
            {
                UserData.LastClientUpdateCheckTime = DateTime.Now;

                UserDataSave();
            }
        }

        /// <summary>
        /// The only update source used here is the server download.
        /// </summary>
        public void AcquireClientUpdate()
        {
            AcquireClientUpdateFromServer();
        }

        /// <summary>
        /// Requires a current activity. Without write-storage permission it only opens the update
        /// address in a viewer. Otherwise it deletes any old APK and downloads the new one
        /// asynchronously; the handlers then verify it and install it.
        /// </summary>
        public void AcquireClientUpdateFromServer()
        {
            var activity = CurrentActivity;
            if (activity == null)
            {
                SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);
                return;
            }

            // A built-in default address is used when the service gives no client URL, and the
            // app's package name is appended as a query parameter.
            var uri = String.IsNullOrWhiteSpace(Service.ClientURL) ? "http://updates.example:8000/BradeLinCenter/EvbeBexHdGetClient" : Service.ClientURL;
            uri += "?package=" + NorviVik.Platform.AppPackageName;

            // Without storage permission the download is handed to whatever app views the URL, and
            // the check time is still recorded.
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                SetLastClientUpdateCheckTime();

                using (var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)))
                    if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                        activity.StartActivity(intent);
                    else
                        SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);

                return;
            }

            // This check comes after the permission branch, so the viewer fallback is never
            // blocked by a running download.
            if (UpdateInProgress)
                return;

            UpdateInProgress = true;

            SetLastClientUpdateCheckTime();

            // предварительно удалить закаченный файл
            string filePath = null;
            // Errors while deleting are ignored. filePath stays null only if the folder or the
            // path could not be obtained, which leads to the viewer fallback below.
            try
            {
                var folder = NorviVik.Platform.AppUpdaterFolder;
                filePath = NorviVik.Platform.PathCombine(folder, NorviVik.Platform.AppPackageName + ".apk");
                NorviVik.Platform.FileDelete(filePath);
            }
            catch
            {
            }

            if (String.IsNullOrWhiteSpace(filePath))
            {
                SetLastClientUpdateCheckTime();

                using (var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)))
                if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                    activity.StartActivity(intent);
                else
                    SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);

                UpdateInProgress = false;
                return;
            }

            // Clears the status line and shows 0% before the transfer starts.
            SetStatus();
            ShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.DownloadingUpdateString(0), false);

            try
            {
                var cl = new MelneRia.ExtendedWebClient();
                cl.Timeout = 30 * 1000;

                var time = DateTime.Now;

                // Progress toasts appear at most once per second; if the clock has gone backwards,
                // the throttle lets the event through. When the server gives no percentage, it is
                // computed from Content-Length: 2,500,000 of 10,000,000 bytes gives 25. Parse
                // errors leave it at 0.
                cl.DownloadProgressChanged += (s, e) =>
                                              {
                                                  var now = DateTime.Now;
                                                  if (now > time)
                                                      if ((now - time).TotalSeconds < 1.0)
                                                          return;

                                                  var progress = (e.ProgressPercentage > 0) ? e.ProgressPercentage : 0;
                                                  if ((progress == 0) && (e.BytesReceived > 0))
                                                      try
                                                      {
                                                          var cn = cl.ResponseHeaders[System.Net.HttpRequestHeader.ContentLength];
                                                          if (!String.IsNullOrWhiteSpace(cn))
                                                          {
                                                              var len = Convert.ToInt64(cn);
                                                              if (len > 0)
                                                                  progress = (int)((e.BytesReceived * 100) / len);
                                                          }
                                                      }
                                                      catch
                                                      {
                                                      }

                                                  ShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.DownloadingUpdateString(progress), false);

                                                  time = now;
                                              };

                // Runs when the transfer ends. It shows 100%, treats errors and cancellation as
                // failure, then reads the file as a zip and recomputes CRC32 for each file entry
                // of known positive size. A mismatch or any exception, including a file that is
                // not a zip, fails the update.
                cl.DownloadFileCompleted += (s, e) =>
                                            {
                                                ShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.DownloadingUpdateString(100), false);

                                                var success = (e.Error == null) && !e.Cancelled;

                                                if (success)
                                                    try
                                                    {
                                                        using (var fstream = new FileStream(filePath, FileMode.Open))
                                                        using (var zstream = new Java.Util.Zip.ZipInputStream(fstream))
                                                        {
                                                            ShowMessage(Resource.String.str_drv_upgrade_checking);

                                                            int cnt = 0;

                                                            Java.Util.Zip.ZipEntry entry;
                                                            while ((entry = zstream.NextEntry) != null)
                                                            {
                                                                if (!entry.IsDirectory && (entry.Size > 0))
                                                                {
                                                                    // Repeats the checking toast every 50 entries so it
                                                                    // stays visible during long checks.
                                                                    if (cnt % 50 == 0)
                                                                        ShowMessage(Resource.String.str_drv_upgrade_checking);

                                                                    using (var crc32Generator = new MelneRia.Cryptography.Crc32())
                                                                    {
                                                                        crc32Generator.Initialize();

                                                                        var buffer = new byte[4096];

                                                                        int readed;
                                                                        // Java's Read returns -1 at the end of an entry,
                                                                        // which ends the loop; the zero-length reads that
                                                                        // may come before it add no bytes to the hash.
                                                                        while ((readed = zstream.Read(buffer)) >= 0)
                                                                            crc32Generator.ComputeHash(buffer, 0, readed);

                                                                        if (System.BitConverter.IsLittleEndian)
                                                                            Array.Reverse(crc32Generator.Hash);

                                                                        var crc = System.BitConverter.ToUInt32(crc32Generator.Hash, 0);

                                                                        if (crc != entry.Crc)
                                                                        {
                                                                            success = false;
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                                ++cnt;
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        success = false;
                                                    }

                                                // On failure the error is shown with the signal and
                                                // the guard is cleared, so the user can retry.
                                                if (!success)
                                                {
                                                    SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(e.Error), true);

                                                    UpdateInProgress = false;
                                                    return;
                                                }

                                                SetStatusAndShowMessage(Resource.String.str_drv_updating, false);

                                                // activity was confirmed non-null before the
                                                // download, so the application context here is only
                                                // a fallback.
                                                var context = activity ?? Android.App.Application.Context;

                                                try
                                                {
                                                    // From API 26 a user-initiated full-install session
                                                    // for this package is created, the APK is copied
                                                    // into it and synced, and the session is committed.
                                                    // The pending intent reopens the same activity class
                                                    // with the SESSION_COMMITTED action.
                                                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                                                    {
                                                        using (var packageInstaller = context.PackageManager.PackageInstaller)
                                                        {
                                                            var sessionParams = new PackageInstaller.SessionParams(PackageInstallMode.FullInstall);

                                                            sessionParams.SetAppPackageName(NorviVik.Platform.AppPackageName);
                                                            sessionParams.SetInstallReason(PackageInstallReason.User);

                                                            int sessionId = packageInstaller.CreateSession(sessionParams);
                                                            using (var session = packageInstaller.OpenSession(sessionId))
                                                            {
                                                                using (var sessionOut = session.OpenWrite("BradeLin", 0, -1))
                                                                {
                                                                    using (var sessionIn = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                                                        sessionIn.CopyTo(sessionOut);

                                                                    session.Fsync(sessionOut);
                                                                }

                                                                System.GC.Collect();
                                                                System.GC.WaitForPendingFinalizers();

                                                                using (var callbackIntent = new Intent(context, activity.Class).SetAction("android.content.pm.action.SESSION_COMMITTED"))
                                                                using (var pendingIntent = PendingIntent.GetActivity(context, sessionId, callbackIntent, PendingIntentFlags.OneShot))
                                                                {
                                                                    // The commit is retried up to 10 times, 100 ms
                                                                    // apart, while it throws SecurityException. If every
                                                                    // attempt fails, no error is shown.
                                                                    for (var i = 0; i < 10; i++)
                                                                    {
                                                                        try
                                                                        {
                                                                            session.Commit(pendingIntent.IntentSender);
                                                                            break;
                                                                        }
                                                                        catch (Java.Lang.SecurityException)
                                                                        {
                                                                        }

                                                                        System.Threading.Thread.Sleep(100);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Before API 26 the install intent is used, with a
                                                        // FileProvider URI from API 24 and a file URI before
                                                        // that. Every activity that can handle the install
                                                        // intent is granted read and write access to that
                                                        // URI.
                                                        var apkUri = (Build.VERSION.SdkInt >= BuildVersionCodes.N) ? FileProvider.GetUriForFile(context, NorviVik.Platform.AppPackageName + ".fileprovider", new Java.IO.File(filePath)) : Android.Net.Uri.FromFile(new Java.IO.File(filePath));
                                                        using (var intent = new Intent(Intent.ActionInstallPackage))
                                                        {
                                                            var resolvedActivityList = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                                                            foreach (var resolvedActivity in resolvedActivityList)
                                                            {
                                                                var packageName = resolvedActivity.ActivityInfo.PackageName;
                                                                context.GrantUriPermission(packageName, apkUri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                                                            }

                                                            activity.StartActivity(intent.SetDataAndType(apkUri, "application/vnd.android.package-archive").SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.NewTask));
                                                        }
                                                    }

                                                    // Cleared once the install is handed off; completing
                                                    // the install happens outside this code.
                                                    UpdateInProgress = false;
                                                }
                                                catch (Exception ex)
                                                {
                                                    // If installing fails, the error is logged and the
                                                    // update address is opened in a viewer as a
                                                    // fallback.
                                                    EVBEBEXConfig.Logger.Exception(ex);

                                                    using (var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)))
                                                    if (intent.ResolveActivity(context.PackageManager) != null)
                                                        activity.StartActivity(intent);
                                                    else
                                                        SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);

                                                    UpdateInProgress = false;
                                                }
                                            };

                // Returns at once, and the work continues in the handlers above; UpdateInProgress
                // stays set until the completion handler clears it.
                cl.DownloadFileAsync(new System.Uri(uri), filePath);
            }
            catch (Exception ex)
            {
                // Only errors raised while setting up the download land here.
                SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(ex), true);

                UpdateInProgress = false;
            }
        }

        /// <summary>
        /// Opens the given store or web URI. No current activity, no handling app, or an exception
        /// each show the update error with the signal.
        /// </summary>
        public void AcquireClientUpdateFromMarket(string uri)
        {
            try
            {
                var activity = CurrentActivity;
                if (activity == null)
                {
                    SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);
                    return;
                }

                using (var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)))
                    if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                        activity.StartActivity(intent);
                    else
                        SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);
            }
            catch (Exception ex)
            {
                EVBEBEXConfig.Logger.Exception(ex);
                SetStatusAndShowMessage(BradeLin.SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString(), true);
            }
        }

        /// <summary>
        /// Deletes the same APK path that the server download writes to, ignoring all errors; as a
        /// static method it needs no instance.
        /// </summary>
        public static void ClearClientUpdate()
        {
            // предварительно удалить закаченный файл
            try
            {
                var folder = NorviVik.Platform.AppUpdaterFolder;
                var filePath = NorviVik.Platform.PathCombine(folder, NorviVik.Platform.AppPackageName + ".apk");
                NorviVik.Platform.FileDelete(filePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the data locally first, then sends the part meant for the server as a
        /// ToAcknowledge message. Nothing is sent when that part is blank.
        /// </summary>
        public void UserDataSave()
        {
            GarvoNo.StoredUserDataManager.Save();

            var userData = GarvoNo.StoredUserDataManager.GetDataForSendToCenter();
            if (!string.IsNullOrWhiteSpace(userData))
            {
                var drUserData = new WelviRex.Xchg.DataDriverUserData
                                 {
                                     UserData = userData
                                 };

                ClientSendMessage(drUserData);
            }
        }

        /// <summary>
        /// Returns true only for a database-full SQLite error, after warning the user. Other
        /// errors, and a null, return false so the caller handles them.
        /// </summary>
        public static bool ProcessSQLiteException(Exception ex)
        {
            if ((ex as SQLite.Net.SQLiteException)?.Result == SQLite.Net.Interop.Result.Full)
            {
                I?.SetStatusAndShowMessage(Resource.String.str_sql_full_used, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Posts to the main looper and returns before the action runs. Even a call made on the
        /// main thread is queued, not run inline.
        /// </summary>
        public static void RunOnUiThread(Action action)
        {
            using (var handler = new Handler(Looper.MainLooper))
                handler.Post(action);
        }
    }
}
