// Stands in for the Android framework (the system side: process start, UI loop, activity and service manager, location feed): own code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.StandIn
{
    using Service = Android.App.Service;

    /// <summary>
    /// What the Android system does for the app: starts the process (Application, launcher activity), owns the
    /// single UI thread and its FIFO queue, runs the activity back stack and the services, and takes the user's
    /// input (back key, location fixes) from the host program.
    /// </summary>
    public static class AndroidHost
    {
        private static readonly object Sync = new object();
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly List<Activity> ActivityStack = new List<Activity>();
        private static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        private static readonly Dictionary<Service, IBinder> Binders = new Dictionary<Service, IBinder>();
        private static readonly Dictionary<Service, List<IServiceConnection>> Connections = new Dictionary<Service, List<IServiceConnection>>();
        private static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();
        private static Thread _uiThread;
        private static Resources _resources;
        private static PackageManager _packageManager;
        private static ContentResolver _contentResolver;
        private static int _startId;
        private static int _changePending;
        private static string _dataDirectory;

        /// <summary>Where toasts, launched outside intents and crashes are written.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static Assembly AppAssembly { get; private set; }

        public static Android.App.Application Application { get; private set; }

        /// <summary>The app's package name (default: its assembly name in lower case); set before Start to change.</summary>
        public static string PackageName { get; set; }

        /// <summary>The installed version name (default: the app assembly's version, three parts).</summary>
        public static string VersionName { get; set; }

        /// <summary>The app's private files directory (FilesDir); as on Xamarin.Android it is the Personal folder.</summary>
        public static string DataDirectory
        {
            get { return _dataDirectory ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); }
            set { _dataDirectory = value; }
        }

        /// <summary>Intents that left the app (other apps, broadcasts), in order.</summary>
        public static List<Intent> OutsideIntents { get; } = new List<Intent>();

        /// <summary>Open popup windows and dialogs, topmost last; touch on the UI thread only.</summary>
        public static List<object> Popups { get; } = new List<object>();

        /// <summary>Raised on the UI thread after the screen may have changed (coalesced).</summary>
        public static event Action Changed;

        public static Resources Resources
        {
            get
            {
                if (_resources == null)
                    lock (Sync)
                        _resources ??= new Resources();
                return _resources;
            }
        }

        internal static PackageManager PackageManager
        {
            get
            {
                if (_packageManager == null)
                    lock (Sync)
                        _packageManager ??= new PackageManager();
                return _packageManager;
            }
        }

        internal static ContentResolver ContentResolver
        {
            get
            {
                if (_contentResolver == null)
                    lock (Sync)
                        _contentResolver ??= new ContentResolver();
                return _contentResolver;
            }
        }

        public static bool IsUiThread
        {
            get { return _uiThread != null && Thread.CurrentThread == _uiThread; }
        }

        public static Activity Top
        {
            get { lock (ActivityStack) return ActivityStack.Count == 0 ? null : ActivityStack[ActivityStack.Count - 1]; }
        }

        public static IReadOnlyList<Activity> Stack
        {
            get { lock (ActivityStack) return ActivityStack.ToArray(); }
        }

        // ------------------------------------------------------------------ start and UI loop

        /// <summary>Starts the app process: Application.Context, the [Application] class and its OnCreate, then the launcher activity.</summary>
        public static void Start(Assembly appAssembly)
        {
            AppAssembly = appAssembly ?? throw new ArgumentNullException(nameof(appAssembly));
            PackageName ??= appAssembly.GetName().Name.ToLowerInvariant();
            VersionName ??= (appAssembly.GetName().Version ?? new Version(1, 0, 0)).ToString(3);
            // The app's private files folder (on a device it always exists): Personal, as the app reads it.
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
            Invoke(() =>
            {
                var appType = appAssembly.GetTypes().FirstOrDefault(t => typeof(Android.App.Application).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ApplicationAttribute>() != null);
                var app = appType == null
                    ? new Android.App.Application()
                    : (Android.App.Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application = app;
                Android.App.Application.Context = app;
                app.OnCreate();
            });
            var launcher = appAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null) throw new InvalidOperationException("No activity with MainLauncher = true in " + appAssembly.GetName().Name);
            var intent = new Intent(Android.App.Application.Context, launcher).SetAction(Intent.ActionMain).AddCategory("android.intent.category.LAUNCHER");
            StartActivity(Android.App.Application.Context, intent, -1);
        }

        private static void EnsureLoop()
        {
            if (_uiThread != null) return;
            lock (Sync)
            {
                if (_uiThread != null) return;
                var t = new Thread(Loop) { Name = "main", IsBackground = true };
                _uiThread = t;
                t.Start();
            }
        }

        private static void Loop()
        {
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            }
        }

        /// <summary>An exception escaping UI work goes to the app's raiser; unhandled, it ends the process as on a device.</summary>
        private static void Crash(Exception e)
        {
            if (AndroidEnvironment.StandInRaise(e)) return;
            Output.WriteLine("FATAL EXCEPTION: main");
            Output.WriteLine(e);
            Output.Flush();
            ExceptionDispatchInfo.Capture(e).Throw();
        }

        /// <summary>Queues work at the end of the UI loop.</summary>
        public static void Post(Action a)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            EnsureLoop();
            Queue.Add(a);
        }

        /// <summary>Runs on the UI thread and waits (inline when already on it); exceptions reach the caller.</summary>
        public static void Invoke(Action a)
        {
            if (IsUiThread)
            {
                a();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { a(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void NotifyChanged()
        {
            if (Interlocked.Exchange(ref _changePending, 1) == 1) return;
            Post(() =>
            {
                Interlocked.Exchange(ref _changePending, 0);
                Changed?.Invoke();
            });
        }

        public static void Toast(string text)
        {
            Output.WriteLine("[toast] " + text);
        }

        internal static void Record(string what, Intent intent)
        {
            lock (OutsideIntents) OutsideIntents.Add(intent);
            Output.WriteLine("[" + what + "] " + intent);
        }

        internal static Java.IO.File AppDirectory(string relative)
        {
            var path = relative == "files" ? DataDirectory : Path.Combine(DataDirectory, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (SystemServices.TryGetValue(name ?? "", out var service)) return service;
                service = name switch
                {
                    Context.ActivityService => new ActivityManager(),
                    Context.ConnectivityService => new Android.Net.ConnectivityManager(),
                    Context.InputMethodService => (Java.Lang.Object)Activator.CreateInstance(typeof(Android.Views.InputMethods.InputMethodManager), true),
                    Context.KeyguardService => new KeyguardManager(),
                    Context.LocationService => new LocationManager(),
                    Context.NotificationService => new NotificationManager(),
                    Context.PowerService => new PowerManager(),
                    Context.ShortcutService => new ShortcutManager(),
                    Context.TelephonyService => new Android.Telephony.TelephonyManager(),
                    Context.VibratorService => new Vibrator(),
                    _ => null,
                };
                if (service != null) SystemServices[name] = service;
                return service;
            }
        }

        // ------------------------------------------------------------------ configuration

        internal static void ApplyRequestedOrientation(ScreenOrientation requested)
        {
            // Only the two sensor orientations rotate the screen here; every other requested value
            // changes nothing, and no activity is recreated or sent a configuration change,
            // whereas Android recreates the activity or, when it handles the change itself, calls
            // OnConfigurationChanged.
            Orientation? wanted = requested switch
            {
                ScreenOrientation.SensorPortrait => Orientation.Portrait,
                ScreenOrientation.SensorLandscape => Orientation.Landscape,
                _ => null,
            };
            if (wanted == null) return;
            var configuration = Resources.Configuration;
            if (configuration.Orientation == wanted.Value) return;
            configuration.Orientation = wanted.Value;
            var metrics = Resources.DisplayMetrics;
            if ((wanted == Orientation.Landscape) == (metrics.WidthPixels < metrics.HeightPixels))
                (metrics.WidthPixels, metrics.HeightPixels) = (metrics.HeightPixels, metrics.WidthPixels);
        }

        // ------------------------------------------------------------------ activities

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            Post(() => StartActivityNow(from as Activity, intent, requestCode));
        }

        private static bool IsHome(Intent intent)
        {
            return intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryHome) && intent.StandInComponentType == null;
        }

        private static void StartActivityNow(Activity caller, Intent intent, int requestCode)
        {
            if (IsHome(intent))
            {
                // The launcher comes up: the app goes to the background without finishing.
                var top = Top;
                if (top != null) MoveToStopped(top);
                Output.WriteLine("[home] app in background");
                NotifyChanged();
                return;
            }

            var type = intent.StandInComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // Another app's activity: record it; a result request comes back cancelled as if the user returned at once.
                Record("intent", intent);
                if (requestCode >= 0 && caller != null && caller.StandInState == Activity.State.Resumed)
                {
                    Pause(caller);
                    caller.StandInActivityResult(requestCode, Result.Canceled, null);
                    Resume(caller);
                }
                return;
            }

            // SingleInstance is the only launch mode honoured here; other modes and the intent's
            // flags are ignored, so every other start pushes a new instance, even of the activity
            // already on top.
            if (type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleInstance)
            {
                Activity existing;
                lock (ActivityStack) existing = ActivityStack.FirstOrDefault(a => a.GetType() == type && !a.IsFinishing && a.StandInState != Activity.State.Destroyed);
                if (existing != null)
                {
                    BringToFront(existing, intent);
                    return;
                }
            }

            var previous = Top;
            if (previous != null && previous.StandInState == Activity.State.Resumed) Pause(previous);

            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.StandInIntent = intent;
            activity.StandInRequestCode = requestCode;
            activity.StandInCaller = requestCode >= 0 ? caller : null;
            lock (ActivityStack) ActivityStack.Add(activity);

            Create(activity, null);
            if (!activity.IsFinishing) MoveToResumed(activity);

            if (previous != null && previous != activity && !activity.IsFinishing) MoveToStopped(previous);
            NotifyChanged();
        }

        private static void BringToFront(Activity activity, Intent intent)
        {
            var top = Top;
            if (top != activity)
            {
                if (top != null && top.StandInState == Activity.State.Resumed) Pause(top);
                lock (ActivityStack)
                {
                    ActivityStack.Remove(activity);
                    ActivityStack.Add(activity);
                }
            }
            else if (activity.StandInState == Activity.State.Resumed)
            {
                Pause(activity);
            }
            activity.StandInNewIntent(intent);
            MoveToResumed(activity);
            if (top != null && top != activity) MoveToStopped(top);
            NotifyChanged();
        }

        /// <summary>The launcher icon tapped again: the app's task comes back to the front.</summary>
        public static void BringAppToFront()
        {
            Invoke(() =>
            {
                var top = Top;
                if (top != null && !top.IsFinishing) MoveToResumed(top);
                NotifyChanged();
            });
        }

        internal static void FinishActivity(Activity activity)
        {
            Post(() => FinishNow(activity));
        }

        private static void FinishNow(Activity activity)
        {
            if (activity.StandInState == Activity.State.Destroyed) return;
            bool inStack;
            lock (ActivityStack) inStack = ActivityStack.Contains(activity);
            if (!inStack) return;

            var wasTop = activity == Top;
            var wasForeground = activity.StandInState == Activity.State.Resumed || activity.StandInState == Activity.State.Paused || activity.StandInState == Activity.State.Started || activity.StandInState == Activity.State.Created;
            if (activity.StandInState == Activity.State.Resumed) Pause(activity);
            lock (ActivityStack) ActivityStack.Remove(activity);

            var caller = activity.StandInCaller;
            if (activity.StandInRequestCode >= 0 && caller != null && caller.StandInState != Activity.State.Destroyed)
                caller.StandInPendingResults.Add((activity.StandInRequestCode, activity.StandInResultCode, activity.StandInResultData));

            if (wasTop && wasForeground)
            {
                var below = Top;
                if (below != null && !below.IsFinishing) MoveToResumed(below);
            }

            if (activity.StandInState == Activity.State.Started || activity.StandInState == Activity.State.Paused) Stop(activity);
            Destroy(activity);
            NotifyChanged();
        }

        internal static void RecreateActivity(Activity activity)
        {
            Post(() =>
            {
                if (activity.IsFinishing || activity.StandInState == Activity.State.Destroyed) return;
                int index;
                lock (ActivityStack) index = ActivityStack.IndexOf(activity);
                if (index < 0) return;
                var wasResumed = activity.StandInState == Activity.State.Resumed;
                var wasStopped = activity.StandInState == Activity.State.Stopped;
                var saved = new Bundle();
                if (wasResumed) Pause(activity);
                if (!wasStopped) Call(activity, a => a.StandInSaveInstanceState(saved), (c, a) => c.OnActivitySaveInstanceState(a, saved));
                if (activity.StandInState == Activity.State.Started || activity.StandInState == Activity.State.Paused) Stop(activity);
                activity.StandInMarkFinishing();
                Destroy(activity);

                var fresh = (Activity)Activator.CreateInstance(activity.GetType(), true);
                fresh.StandInIntent = activity.StandInIntent;
                fresh.StandInRequestCode = activity.StandInRequestCode;
                fresh.StandInCaller = activity.StandInCaller;
                fresh.StandInPendingResults.AddRange(activity.StandInPendingResults);
                lock (ActivityStack)
                {
                    ActivityStack[index] = fresh;
                    foreach (var other in ActivityStack)
                        if (other.StandInCaller == activity) other.StandInCaller = fresh;
                }
                Create(fresh, saved);
                if (!fresh.IsFinishing)
                {
                    Start(fresh);
                    if (wasResumed) Resume(fresh);
                    else if (wasStopped) Stop(fresh);
                }
                NotifyChanged();
            });
        }

        /// <summary>The back key: a focusable popup or a dialog closes first; else the top activity gets OnKeyDown(Back) and, when it tracked the key, OnBackPressed.</summary>
        public static void Back()
        {
            Invoke(() =>
            {
                var popup = Popups.Count == 0 ? null : Popups[Popups.Count - 1];
                if (popup is Dialog dialog)
                {
                    // Any dialog closes by Dismiss here, even one set not cancelable, and its
                    // cancel listener is not called; Android's back key cancels a dialog only when
                    // it is cancelable.
                    dialog.Dismiss();
                    return;
                }
                if (popup is Android.Widget.PopupWindow window && window.Focusable)
                {
                    window.Dismiss();
                    return;
                }
                var top = Top;
                if (top == null || top.StandInState != Activity.State.Resumed) return;
                top.StandInBackTracked = false;
                // OnKeyUp is never called here: OnBackPressed follows OnKeyDown at once when the
                // activity tracked the key, where Android waits for the key-up.
                var handled = top.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
                if (handled && top.StandInBackTracked) top.OnBackPressed();
                top.StandInBackTracked = false;
            });
        }

        private static void Call(Activity activity, Action<Activity> step, Action<Android.App.Application.IActivityLifecycleCallbacks, Activity> notify)
        {
            step(activity);
            var app = Application;
            if (app == null) return;
            foreach (var callback in app.StandInCallbacks) notify(callback, activity);
        }

        private static void Create(Activity a, Bundle saved)
        {
            Call(a, x => x.StandInCreate(saved), (c, x) => c.OnActivityCreated(x, saved));
            a.StandInState = Activity.State.Created;
        }

        private static void Start(Activity a)
        {
            Call(a, x => x.StandInStart(), (c, x) => c.OnActivityStarted(x));
            a.StandInState = Activity.State.Started;
        }

        private static void Resume(Activity a)
        {
            var results = a.StandInPendingResults.ToArray();
            a.StandInPendingResults.Clear();
            foreach (var (code, result, data) in results) a.StandInActivityResult(code, result, data);
            Call(a, x => x.StandInResume(), (c, x) => c.OnActivityResumed(x));
            a.StandInState = Activity.State.Resumed;
            if (!a.StandInContentAttached)
            {
                a.StandInContentAttached = true;
                a.ContentView?.StandInAttach();
            }
            NotifyChanged();
        }

        private static void Pause(Activity a)
        {
            Call(a, x => x.StandInPause(), (c, x) => c.OnActivityPaused(x));
            a.StandInState = Activity.State.Paused;
        }

        private static void Stop(Activity a)
        {
            Call(a, x => x.StandInStop(), (c, x) => c.OnActivityStopped(x));
            a.StandInState = Activity.State.Stopped;
        }

        private static void Destroy(Activity a)
        {
            if (a.StandInContentAttached)
            {
                a.StandInContentAttached = false;
                a.ContentView?.StandInDetach();
            }
            Call(a, x => x.StandInDestroy(), (c, x) => c.OnActivityDestroyed(x));
            a.StandInMarkDestroyed();
            a.StandInState = Activity.State.Destroyed;
            // Its popups and dialogs go with its window.
            lock (Popups)
                foreach (var popup in Popups.Where(p => (p as Android.Widget.PopupWindow)?.StandInContext == a || (p as Dialog)?.StandInContext == a).ToList())
                {
                    Popups.Remove(popup);
                    (popup as Android.Widget.PopupWindow)?.ContentView?.StandInDetach();
                }
        }

        private static void MoveToResumed(Activity a)
        {
            switch (a.StandInState)
            {
                case Activity.State.Stopped:
                    a.StandInRestart();
                    Start(a);
                    Resume(a);
                    break;
                case Activity.State.Created:
                    Start(a);
                    if (!a.IsFinishing) Resume(a);
                    break;
                case Activity.State.Started:
                case Activity.State.Paused:
                    Resume(a);
                    break;
            }
        }

        private static void MoveToStopped(Activity a)
        {
            if (a.StandInState == Activity.State.Resumed) Pause(a);
            if (a.StandInState == Activity.State.Paused || a.StandInState == Activity.State.Started)
            {
                var outState = new Bundle();
                // State is saved before Stop here, as in RecreateActivity, while Android from API
                // 28 calls OnSaveInstanceState after OnStop.
                Call(a, x => x.StandInSaveInstanceState(outState), (c, x) => c.OnActivitySaveInstanceState(x, outState));
                Stop(a);
            }
        }

        // ------------------------------------------------------------------ services

        private static Type ServiceType(Intent intent)
        {
            var type = intent?.StandInComponentType;
            return type != null && typeof(Service).IsAssignableFrom(type) && !type.IsAbstract ? type : null;
        }

        private static Service GetOrCreateService(Type type, bool create)
        {
            lock (Services)
                if (Services.TryGetValue(type, out var existing)) return existing;
            if (!create) return null;
            var service = (Service)Activator.CreateInstance(type, true);
            lock (Services) Services[type] = service;
            service.OnCreate();
            return service;
        }

        internal static ComponentName StartService(Intent intent)
        {
            var type = ServiceType(intent);
            if (type == null)
            {
                Record("service", intent);
                return null;
            }
            Post(() =>
            {
                var service = GetOrCreateService(type, true);
                // The start id counts across all services and is never reset here; Android numbers
                // start ids per service, from 1 for each new instance.
                service.OnStartCommand(intent, 0, Interlocked.Increment(ref _startId));
            });
            return new ComponentName(PackageName, type.FullName);
        }

        internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
        {
            var type = ServiceType(intent);
            if (type == null || connection == null) return false;
            Post(() =>
            {
                var service = GetOrCreateService(type, (flags & Bind.AutoCreate) != 0);
                if (service == null) return;
                IBinder binder;
                lock (Services)
                {
                    if (!Connections.TryGetValue(service, out var list)) Connections[service] = list = new List<IServiceConnection>();
                    list.Add(connection);
                    Binders.TryGetValue(service, out binder);
                }
                if (binder == null)
                {
                    // OnBind runs once per service instance here, whatever the intent; Android
                    // calls it once for each distinct intent as compared by Intent.filterEquals.
                    binder = service.OnBind(intent);
                    lock (Services) Binders[service] = binder;
                }
                if (binder != null)
                {
                    var name = new ComponentName(PackageName, type.FullName);
                    Post(() => connection.OnServiceConnected(name, binder));
                }
            });
            return true;
        }

        internal static void StopService(Service service)
        {
            Post(() =>
            {
                lock (Services)
                {
                    if (!Services.TryGetValue(service.GetType(), out var current) || current != service) return;
                    if (Connections.TryGetValue(service, out var list) && list.Count > 0) return;
                    Services.Remove(service.GetType());
                    Binders.Remove(service);
                    Connections.Remove(service);
                }
                service.OnDestroy();
            });
        }

        // ------------------------------------------------------------------ location

        /// <summary>A GPS fix from the device: delivered to the location listeners on the UI loop.</summary>
        public static void FeedLocation(double latitude, double longitude, float speed)
        {
            var manager = (LocationManager)GetSystemService(Context.LocationService);
            manager.StandInFeed(LocationManager.GpsProvider, latitude, longitude, speed);
        }

        /// <summary>Switches a location provider ("gps", "network") on or off, as in the system settings.</summary>
        public static void SetLocationProviderEnabled(string provider, bool enabled)
        {
            var manager = (LocationManager)GetSystemService(Context.LocationService);
            manager.StandInSetEnabled(provider, enabled);
        }
    }
}
