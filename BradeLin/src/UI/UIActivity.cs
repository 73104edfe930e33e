/*
 * Base Android activity for the app's screens. It applies the user's preferred orientation, keeps
 * the window showing over the lock screen, and computes static working-area sizes that other views
 * read. It also builds a layout of a padded content frame plus an optional bold status line. The
 * lifecycle overrides keep IsStarting and IsRunning in step with the activity's state, hand the
 * activity to Global.I as current on resume, release it on stop and destroy, and stop audio and
 * close its dialogs on create and pause. Subclasses override the parameterless SetupView, which
 * OnCreate calls after computing WorkWidthPX/WorkHeightPX and before setting Container as the
 * content view.
 */
using System;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using BradeLin.SolvoTia;
using EvbeBexConfig;
using MelneRia;
using Orientation = Android.Content.Res.Orientation;

namespace BradeLin.UI
    {
    /// <summary>
    /// Signature for OnActivityDestroyed; the handler receives the activity being destroyed, raised
    /// from OnDestroy before it is reset as current activity.
    /// </summary>
    public delegate void ActivityDestroyedEventHandler(UIActivity activity);

    public class UIActivity : Activity
        {
        /// <summary>
        /// Both status views stay null unless SetupView ran with statusLine true, and the SetStatus
        /// overloads return early in that case.
        /// </summary>
        private FrameLayout _StatusContainer;
        private TextView _StatusText;
        /// <summary>
        /// -1 means no resource-based status is shown; SetStatus(string) also resets it to -1.
        /// </summary>
        private int _currentStatusResourceId = -1;

        protected UIActivity()
            {
            }

        public LinearLayout Container { get; private set; }
        protected FrameLayout Frame { get; private set; }

        /// <summary>
        /// True only while OnCreate runs SetupView; IsRunning is true from the end of OnCreate
        /// until pause, stop or destroy, and OnResume sets it false when it recreates the activity
        /// for orientation.
        /// </summary>
        public bool IsStarting { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsActive
            {
            get { return IsStarting || IsRunning; }
            }

        /// <summary>
        /// Read from the application context at each call, so width and height swap when the device
        /// rotates; WorkWidthPX and WorkHeightPX pick the larger or smaller side by orientation
        /// instead.
        /// </summary>
        public static int TotalWidthPX
            {
            get { return Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels; }
            }

        public static int TotalHeightPX
            {
            get { return Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels; }
            }

        /// <summary>
        /// Static and shared by every activity instance: OnCreate sets both, SetupView subtracts
        /// the status line from WorkHeightPX and OnResume recomputes the height; UIButton reads
        /// WorkWidthPX while it is built.
        /// </summary>
        public static int WorkWidthPX { get; private set; }
        public static int WorkHeightPX { get; private set; }

        /// <summary>
        /// Set only when a screen is built with a status line; otherwise it keeps the last value
        /// set.
        /// </summary>
        public static int StatusLineHeightPX { get; private set; }

        /// <summary>
        /// True when the system accelerometer-rotation setting equals 1; a missing setting reads as
        /// 0, i.e. off.
        /// </summary>
        public static bool AutoRotationEnabled
            {
            get { return Android.Provider.Settings.System.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.System.AccelerometerRotation, 0) == 1; }
            }

        public virtual int CurrentStatusResourceId
            {
            get { return _currentStatusResourceId; }
            }

        public virtual Orientation CurrentOrientation
            {
            get { return Resources.Configuration.Orientation; }
            }

        /// <summary>
        /// Below API 17 (JellyBeanMr1) this returns false without calling the base getter.
        /// </summary>
        public override bool IsDestroyed
            {
            get { return Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBeanMr1 && base.IsDestroyed; }
            }

        /// <summary>
        /// Static, so a subscriber hears about every UIActivity's destruction and stays referenced
        /// until it unsubscribes.
        /// </summary>
        public static event ActivityDestroyedEventHandler OnActivityDestroyed;

        /// <summary>
        /// Portrait and Landscape preferences lock to that orientation while still allowing its
        /// sensor-based flip. With no preference, or no Global.I or user data, the sensor is
        /// followed only if system auto-rotation is on, and then only in portrait until
        /// EvbeBexConfig.Config is initialized.
        /// </summary>
        private void SetupOrientation()
            {
            switch (Global.I?.UserData?.ScreenOrientation)
                {
                case ScreenOrientations.Portrait:
                    {
                    RequestedOrientation = ScreenOrientation.SensorPortrait;
                    break;
                    }

                case ScreenOrientations.Landscape:
                    {
                    RequestedOrientation = ScreenOrientation.SensorLandscape;
                    break;
                    }

                default:
                    {
                    // Example: auto-rotation on and Config not initialized gives SensorPortrait;
                    // auto-rotation off gives Unspecified, leaving the choice to the system.
                    RequestedOrientation = AutoRotationEnabled ? EvbeBexConfig.Config.Initialized ? ScreenOrientation.Sensor : ScreenOrientation.SensorPortrait : ScreenOrientation.Unspecified;
                    break;
                    }
                }
            }

        protected override void OnCreate(Bundle bundle)
            {
            // OnResume repeats this request and recreates the activity if the actual orientation
            // still disagrees with the preference.
            SetupOrientation();

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden | SoftInput.AdjustPan);
            // Lets the activity show over the lock screen, wake the screen and dismiss the
            // keyguard; OnResume adds the same flags again.
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.DismissKeyguard);

            base.OnCreate(bundle);

            // A non-null bundle means the activity is being recreated from saved state, and
            // startup initialization is told so.
            BradeLin.Startup.Initialization.Do(bundle != null);

            // Global.I may still be null here, so the color scheme is refreshed only when it
            // exists.
            if (Global.I != null)
                UIStyle.ActualizeColorScheme(false);

            // In landscape the larger display side is the width, in portrait the smaller, minus
            // the indent on both sides; e.g. a 1080x2340 display in portrait with a 24 px indent
            // gives 1080 - 48 = 1032.
            WorkWidthPX = (CurrentOrientation == Orientation.Landscape ? Math.Max(TotalHeightPX, TotalWidthPX) : Math.Min(TotalHeightPX, TotalWidthPX)) - (UIConstants.BaseLayoutHorizontalIndentPX * 2);
            // On a first create _StatusContainer is still null, so only the status bar is
            // subtracted here; SetupView then subtracts the status line itself.
            WorkHeightPX = (CurrentOrientation == Orientation.Landscape ? Math.Min(TotalHeightPX, TotalWidthPX) : Math.Max(TotalHeightPX, TotalWidthPX)) - EvbeBexConfig.Config.StatusBarHeightPX - (_StatusContainer?.LayoutParameters.Height ?? 0);

            // During SetupView, IsActive is already true through IsStarting, before IsRunning is
            // set.
            IsStarting = true;

            SetupView();
            // This is a static event, so OnDestroy must remove the handler, or the activity stays
            // reachable and keeps being restyled.
            UIStyle.OnStyleChanged += ApplyStyle;

            // A subclass SetupView that builds no Container leaves the content view unset.
            if (Container != null)
                SetContentView(Container);

            IsRunning = true;
            IsStarting = false;

            // Audio still playing and dialogs tied to this activity are closed on create, as on
            // pause.
            BradeLin.Platform.AudioPlayer.I?.Stop(true);
            Global.I?.DialogsClose(this);
            }

        protected override void OnResume()
            {
            base.OnResume();
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.DismissKeyguard);

            if (Global.I != null)
                {
                // Marks this activity as current on every resume; OnStop and OnDestroy call
                // ResetCurrentActivity with this instance.
                Global.I.SetCurrentActivity(this);
                UIStyle.ActualizeColorScheme(false);
                }

            // Every resume recomputes WorkHeightPX from the display size, minus the status bar and
            // this screen's status line, so it stays stable across resume cycles.
            WorkHeightPX = (CurrentOrientation == Orientation.Landscape ? Math.Min(TotalHeightPX, TotalWidthPX) : Math.Max(TotalHeightPX, TotalWidthPX)) - EvbeBexConfig.Config.StatusBarHeightPX - (_StatusContainer?.LayoutParameters.Height ?? 0);

            // Re-applies the orientation request in case the preference changed while the activity
            // was in the background, then restyles the existing views.
            SetupOrientation();
            ApplyStyle();

            // If a fixed orientation is preferred but the configuration does not match yet, the
            // activity is recreated and left not running; with no preference it counts as running.
            switch (Global.I?.UserData?.ScreenOrientation)
                {
                case ScreenOrientations.Portrait:
                    {
                    if (CurrentOrientation != Orientation.Portrait)
                        {
                        IsRunning = false;
                        Recreate();
                        }
                    else
                        IsRunning = true;
                    break;
                    }

                case ScreenOrientations.Landscape:
                    {
                    if (CurrentOrientation != Orientation.Landscape)
                        {
                        IsRunning = false;
                        Recreate();
                        }
                    else
                        IsRunning = true;
                    break;
                    }

                default:
                    {
                    IsRunning = true;
                    break;
                    }
                }
            }

        protected override void OnPause()
            {
            // Clears the state flags first, then stops audio and closes this activity's dialogs
            // before the base pause.
            IsStarting = false;
            IsRunning = false;

            BradeLin.Platform.AudioPlayer.I?.Stop(true);
            Global.I?.DialogsClose(this);

            base.OnPause();
            }

        protected override void OnStop()
            {
            IsStarting = false;
            IsRunning = false;

            // Releases this activity as current once it is stopped; OnResume sets it again.
            Global.I?.ResetCurrentActivity(this);

            base.OnStop();
            }

        protected override void OnDestroy()
            {
            IsStarting = false;
            IsRunning = false;

            // Without this, the static style event would keep the destroyed activity reachable and
            // keep calling ApplyStyle on it.
            UIStyle.OnStyleChanged -= ApplyStyle;

            // Subscribers are notified before this activity is released from Global.I and before
            // the base destroy.
            UIActivity.OnActivityDestroyed?.Invoke(this);

            if (Global.I != null)
                Global.I.ResetCurrentActivity(this);

            base.OnDestroy();
            }

        /// <summary>
        /// Handles an install session result sent back to this activity. -1, the package
        /// installer's pending-user-action status, launches the confirmation intent from the
        /// standard intent extra. 0, success, does nothing, and any other status is shown as a
        /// client-update error with its status message.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
            {
            if (intent.Action == "android.content.pm.action.SESSION_COMMITTED")
                {
                Bundle extras = intent.Extras;

                int status = extras.GetInt("android.content.pm.extra.STATUS");

                switch (status)
                    {
                    case -1:
                        {
                        Intent confirmIntent = (Intent)extras.Get("android.intent.extra.INTENT");
                        ComponentName confirmTarget = confirmIntent?.ResolveActivity(PackageManager);

                        // The confirmation is launched only when it resolves to an activity in
                        // another package; a null extra or an intent that resolves to nothing is
                        // ignored.
                        if (confirmTarget != null && confirmTarget.PackageName != PackageName)
                            {
                            // URI grant flags are stripped first, so starting the intent passes on
                            // no read, write, persistable or prefix URI permission.
                            confirmIntent.RemoveFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantPersistableUriPermission | ActivityFlags.GrantPrefixUriPermission);

                            StartActivity(confirmIntent);
                            }
                        break;
                        }

                    case 0:
                        {
                        break;
                        }

                    default:
                        {
                        String message = extras.GetString("android.content.pm.extra.STATUS_MESSAGE");

                        // Example: status 5 with message "x" is reported with the text "5, x".
                        Global.I?.SetStatusAndShowMessage(SolvoTia.RegisterMessages.MessageBuilder.ErrorClientUpdateString($"{status}, {message}"), true);
                        break;
                        }
                    }
                }
            }

        /// <summary>
        /// Any exception thrown while dispatching a touch is swallowed and the event is reported as
        /// not handled.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
            {
            try
                {
                return base.DispatchTouchEvent(ev);
                }
            catch
                {
                return false;
                }
            }

        public override void OnLowMemory()
            {
            // Forces a managed garbage collection before the base handler when the system reports
            // low memory.
            GC.Collect();
            base.OnLowMemory();
            }

        /// <summary>
        /// Builds a Container holding a Frame that wraps view with the base indent, followed by the
        /// status line when statusLine is true. In landscape the Container is horizontal, so the
        /// status line sits beside the Frame rather than below it.
        /// </summary>
        protected virtual void SetupView(View view, bool statusLine = false)
            {
            int statusHeight = 0;

            if (statusLine)
                {
                _StatusText = new TextView(this)
                    {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                    };

                _StatusText.SetTextSize(ComplexUnitType.Sp, 18F);
                _StatusText.SetTypeface(null, TypefaceStyle.Bold);
                _StatusText.SetTextColor(Color.White);
                _StatusText.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                _StatusText.InputType = InputTypes.ClassText;

                if (UIFonts.TypefaceMain != null)
                    _StatusText.Typeface = UIFonts.TypefaceMain;

                _StatusText.PaintFlags |= PaintFlags.AntiAlias | PaintFlags.FakeBoldText | PaintFlags.SubpixelText;

                _StatusContainer = new FrameLayout(this)
                    {
                    LayoutParameters = new FrameLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, EvbeBexConfig.Config.DP2PX(_StatusText.TextSize))
                    };

                _StatusContainer.SetPadding(UIConstants.StatusHorizontalIndentPX, 0, UIConstants.StatusHorizontalIndentPX, 0);
                _StatusContainer.AddView(_StatusText);

                statusHeight = _StatusContainer.LayoutParameters.Height;
                StatusLineHeightPX = statusHeight;
                }

            // Subtracted on every call, so WorkHeightPX must be recomputed first; OnCreate does so
            // just before calling SetupView.
            WorkHeightPX -= statusHeight;

            // The Frame takes the remaining work height, so frame plus status line fill the space
            // below the status bar.
            Frame = new FrameLayout(this)
                {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, WorkHeightPX)
                };

            Frame.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, 0, UIConstants.BaseLayoutHorizontalIndentPX, 0);

            // A null view leaves the Frame empty; the parameterless SetupView passes null.
            if (view != null)
                Frame.AddView(view, new ViewGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent));

            Container = new LinearLayout(this)
                {
                VerticalScrollBarEnabled = true,
                Orientation = CurrentOrientation == Orientation.Landscape ? Android.Widget.Orientation.Horizontal : Android.Widget.Orientation.Vertical,
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent)
                };

            Container.SetBackgroundColor(UIStyle.ActivityBackgroundColor);

            Container.AddView(Frame);

            if (statusLine)
                Container.AddView(_StatusContainer);
            }

        /// <summary>
        /// Default used by OnCreate: an empty frame and no status line. Subclasses override it to
        /// supply their content.
        /// </summary>
        protected virtual void SetupView()
            {
            SetupView(null);
            }

        public virtual void UserDataSave()
            {
            Global.I?.UserDataSave();
            }

        /// <summary>
        /// The id is stored at once while the text changes on the UI thread; a negative id clears
        /// the text.
        /// </summary>
        public virtual void SetStatus(int resourceId = -1)
            {
            if (_StatusText == null)
                return;

            _currentStatusResourceId = resourceId;

            RunOnUiThread(() =>
            {
            if (resourceId < 0)
                _StatusText.Text = null;
            else
                _StatusText.SetText(resourceId);
            });
            }

        /// <summary>
        /// Plain text has no resource id, so CurrentStatusResourceId goes back to -1.
        /// </summary>
        public virtual void SetStatus(string text)
            {
            if (_StatusText == null)
                return;

            _currentStatusResourceId = -1;

            RunOnUiThread(() =>
            {
            _StatusText.Text = text;
            });
            }

        /// <summary>
        /// Runs on resume and on every UIStyle.OnStyleChanged while subscribed; the background is
        /// repainted because the recursive walk does not style the Container itself.
        /// </summary>
        public virtual void ApplyStyle()
            {
            if (Container == null)
                return;

            ApplyStyle(Container);
            Container.SetBackgroundColor(UIStyle.ActivityBackgroundColor);
            }

        /// <summary>
        /// Depth-first walk: each child that implements UIStyle.IStylized styles itself, and each
        /// child ViewGroup is walked in turn, whether stylized or not. The element passed in is not
        /// styled.
        /// </summary>
        public virtual void ApplyStyle(ViewGroup element)
            {
            if (element == null)
                return;

            for (int index = 0; index < element.ChildCount; index++)
                {
                View childElement = element.GetChildAt(index);

                if (childElement == null)
                    continue;

                (childElement as UIStyle.IStylized)?.ApplyStyle();

                ViewGroup childContainerElement = childElement as ViewGroup;

                if (childContainerElement != null)
                    ApplyStyle(childContainerElement);
                }
            }
        }
    }
