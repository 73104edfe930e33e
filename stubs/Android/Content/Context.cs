// Stands in for the Android framework (Android.Content.Context): own code written from the app's callers.
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;
using File = Java.IO.File;

namespace Android.Content
{
    /// <summary>Base of Activity, Application and Service; every context shares the one process-wide state of the host.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string KeyguardService = "keyguard";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string ShortcutService = "shortcut";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Resources Resources
        {
            get { return AndroidHost.Resources; }
        }

        public virtual PackageManager PackageManager
        {
            get { return AndroidHost.PackageManager; }
        }

        public virtual ContentResolver ContentResolver
        {
            get { return AndroidHost.ContentResolver; }
        }

        public virtual string PackageName
        {
            get { return AndroidHost.PackageName; }
        }

        public virtual ApplicationInfo ApplicationInfo
        {
            get { return AndroidHost.PackageManager.StandInApplicationInfo; }
        }

        public virtual File FilesDir
        {
            get { return AndroidHost.AppDirectory("files"); }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return AndroidHost.GetSystemService(name);
        }

        public virtual File GetExternalFilesDir(string type)
        {
            return type == null ? AndroidHost.AppDirectory("external") : AndroidHost.AppDirectory(Path.Combine("external", type));
        }

        public virtual void StartActivity(Intent intent)
        {
            AndroidHost.StartActivity(this, intent, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual ComponentName StartService(Intent service)
        {
            return AndroidHost.StartService(service);
        }

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            return AndroidHost.BindService(service, conn, flags);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            // The broadcast is only recorded with the host and reaches no receiver, unlike
            // Android, which delivers it to matching receivers.
            AndroidHost.Record("broadcast", intent);
        }

        /// <summary>
        /// The body is empty, so no permission is granted. Android lets the named package open the
        /// URI with the given modes.
        /// </summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject, IDisposable
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        internal string ClassName { get; }

        public string ToShortString()
        {
            return "{" + PackageName + "/" + ClassName + "}";
        }

        public override string ToString()
        {
            return "ComponentInfo" + ToShortString();
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        /// <summary>No content providers exist here: a query finds nothing.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }

        /// <summary>Only file URIs can be opened.</summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri != null && uri.Scheme == "file") return new FileStream(uri.Path, FileMode.Open, FileAccess.Read);
            throw new FileNotFoundException("No content provider: " + uri);
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        GrantPersistableUriPermission = 0x40,
        GrantPrefixUriPermission = 0x80,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x8000000,
        ClearTop = 0x4000000,
        PreviousIsTop = 0x1000000,
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public enum TrimMemory
    {
        Complete = 80,
        Moderate = 60,
        Background = 40,
        UiHidden = 20,
        RunningCritical = 15,
        RunningLow = 10,
        RunningModerate = 5,
    }
}
