// Stands in for the Android framework (Android.App: Application, Service, attributes): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    public class Application : Context
    {
        private static Context _context;
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The application context, set by the host before the app runs.</summary>
        public static Context Context
        {
            get { return _context; }
            internal set { _context = value; }
        }

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks) _callbacks.Add(callback);
        }

        internal IActivityLifecycleCallbacks[] StandInCallbacks
        {
            get { lock (_callbacks) return _callbacks.ToArray(); }
        }

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject, IDisposable
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    /// <summary>A background component: one instance per type, created by StartService or BindService (AndroidHost).</summary>
    public abstract class Service : Context
    {
        protected Service()
        {
        }

        protected Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal int StandInForegroundId { get; private set; }
        internal Notification StandInForegroundNotification { get; private set; }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        /// <summary>
        /// This stub only records the id and notification; Android also posts the notification and
        /// keeps the service in the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            StandInForegroundId = id;
            StandInForegroundNotification = notification;
        }

        public void StopForeground(bool removeNotification)
        {
            StandInForegroundId = 0;
            if (removeNotification) StandInForegroundNotification = null;
        }

        public void StopSelf()
        {
            AndroidHost.StopService(this);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }
}
