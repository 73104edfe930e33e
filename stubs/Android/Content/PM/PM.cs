// Stands in for the Android framework (Android.Content.PM): own code written from the app's callers.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.StandIn;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public enum PackageInstallMode
    {
        FullInstall = 1,
    }

    public enum PackageInstallReason
    {
        Unknown = 0,
        Policy = 1,
        DeviceRestore = 2,
        DeviceSetup = 3,
        User = 4,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Sensor = 4,
        SensorLandscape = 6,
        SensorPortrait = 7,
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        internal PackageItemInfo()
        {
        }

        public string PackageName { get; internal set; }
    }

    public class ActivityInfo : PackageItemInfo
    {
        internal ActivityInfo()
        {
        }
    }

    public class ApplicationInfo : PackageItemInfo
    {
        internal ApplicationInfo()
        {
        }

        public string ProcessName { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        internal ResolveInfo(ActivityInfo activityInfo)
        {
            ActivityInfo = activityInfo;
        }

        public ActivityInfo ActivityInfo { get; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo()
        {
        }

        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LastUpdateTime { get; internal set; }
    }

    /// <summary>Knows the app itself and the device's features; no other apps are installed.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureLocationGps = "android.hardware.location.gps";

        /// <summary>
        /// The feature list is fixed, so GPS, location, network location and telephony always count
        /// as present. Android reports the device's actual hardware.
        /// </summary>
        private static readonly string[] Features = { FeatureLocationGps, "android.hardware.location", "android.hardware.location.network", "android.hardware.telephony" };
        private PackageInstaller _installer;

        internal PackageManager()
        {
        }

        internal ApplicationInfo StandInApplicationInfo
        {
            get { return new ApplicationInfo { PackageName = AndroidHost.PackageName, ProcessName = AndroidHost.PackageName }; }
        }

        public PackageInstaller PackageInstaller
        {
            get { return _installer ??= new PackageInstaller(); }
        }

        public bool HasSystemFeature(string name)
        {
            return Array.IndexOf(Features, name) >= 0;
        }

        /// <summary>The app's own package; the install time is the app assembly file's time.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AndroidHost.PackageName) throw new NameNotFoundException(packageName);
            var location = AndroidHost.AppAssembly?.Location;
            // Without an assembly path, the current time is used, so the value changes with every
            // call. Android reports a stored update time.
            var updated = string.IsNullOrEmpty(location) ? DateTime.UtcNow : System.IO.File.GetLastWriteTimeUtc(location);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = AndroidHost.VersionName,
                LastUpdateTime = new DateTimeOffset(updated).ToUnixTimeMilliseconds(),
            };
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var list = new List<ResolveInfo>();
            var own = StandInResolve(intent);
            // The list has at most one entry, and its ActivityInfo carries only the package name.
            // Android lists every matching activity with full details.
            if (own != null) list.Add(new ResolveInfo(new ActivityInfo { PackageName = own.PackageName }));
            return list;
        }

        /// <summary>The app's own activities resolve, a call or dial of a tel: number (the phone's dialer), and a view of
        /// a place, route or link (the phone's map app or browser, the one named or the system's chooser).</summary>
        internal ComponentName StandInResolve(Intent intent)
        {
            var type = intent?.StandInComponentType;
            if (type != null && typeof(Activity).IsAssignableFrom(type)) return new ComponentName(AndroidHost.PackageName, type.FullName);
            var call = (intent?.Action == Intent.ActionCall || intent?.Action == Intent.ActionDial) && intent.Data?.Scheme == "tel";
            if (call) return new ComponentName("com.android.dialer", "com.android.dialer.DialtactsActivity");
            var view = intent?.Action == Intent.ActionView && intent.Data != null;
            return view ? new ComponentName(intent.Package ?? "android", intent.StandInClassName ?? "com.android.internal.app.ResolverActivity") : null;
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            internal NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    /// <summary>Sessions write the package to a staging file; committing records the request (no install happens).</summary>
    public class PackageInstaller : Java.Lang.Object
    {
        private readonly Dictionary<int, Session> _sessions = new Dictionary<int, Session>();
        private int _lastId;

        internal PackageInstaller()
        {
        }

        public int CreateSession(SessionParams @params)
        {
            lock (_sessions)
            {
                var id = ++_lastId;
                _sessions[id] = new Session(id, @params);
                return id;
            }
        }

        public Session OpenSession(int sessionId)
        {
            lock (_sessions)
                return _sessions.TryGetValue(sessionId, out var s) ? s : throw new Java.Lang.SecurityException("Invalid session " + sessionId);
        }

        public class SessionParams : Java.Lang.Object
        {
            public SessionParams(PackageInstallMode mode)
            {
                StandInMode = mode;
            }

            internal PackageInstallMode StandInMode { get; }
            internal string StandInPackageName { get; private set; }
            internal PackageInstallReason StandInReason { get; private set; }

            public void SetAppPackageName(string appPackageName) => StandInPackageName = appPackageName;
            public void SetInstallReason(PackageInstallReason installReason) => StandInReason = installReason;
        }

        public class Session : Java.Lang.Object
        {
            private string _dir;

            internal Session(int id, SessionParams @params)
            {
                StandInId = id;
                StandInParams = @params;
            }

            internal int StandInId { get; }
            internal SessionParams StandInParams { get; }
            internal string StandInPath { get; private set; }

            public Stream OpenWrite(string name, long offsetBytes, long lengthBytes)
            {
                // Each session stages in a new, empty folder of its own; offsets count within it.
                _dir ??= Directory.CreateTempSubdirectory("standin-install-" + StandInId + "-").FullName;
                StandInPath = Path.Combine(_dir, name);
                var stream = new FileStream(StandInPath, FileMode.OpenOrCreate, FileAccess.Write);
                stream.Seek(offsetBytes, SeekOrigin.Begin);
                return stream;
            }

            public void Fsync(Stream @out)
            {
                @out.Flush();
            }

            public void Commit(IntentSender statusReceiver)
            {
                // The statusReceiver is never used, so no result arrives. Android sends the
                // install outcome to it.
                AndroidHost.Output.WriteLine("[install] session " + StandInId + " committed: " + StandInPath);
            }
        }
    }

    public class ShortcutInfo : Java.Lang.Object
    {
        private ShortcutInfo()
        {
        }

        internal string StandInId { get; private set; }
        internal string StandInShortLabel { get; private set; }
        internal Intent StandInIntent { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly ShortcutInfo _info = new ShortcutInfo();

            public Builder(Context context, string id)
            {
                _info.StandInId = id;
            }

            /// <summary>
            /// The icon is ignored.
            /// </summary>
            public Builder SetIcon(Android.Graphics.Drawables.Icon icon) => this;

            public Builder SetShortLabel(string shortLabel)
            {
                _info.StandInShortLabel = shortLabel;
                return this;
            }

            public Builder SetIntent(Intent intent)
            {
                _info.StandInIntent = intent;
                return this;
            }

            /// <summary>
            /// Build hands out the builder's single instance, so later setter calls change a
            /// ShortcutInfo that was already built. Android's Build creates a new one each time.
            /// </summary>
            public ShortcutInfo Build() => _info;
        }
    }

    public class ShortcutManager : Java.Lang.Object
    {
        internal ShortcutManager()
        {
        }

        public bool IsRequestPinShortcutSupported
        {
            // This is always true, whereas Android reports whether the launcher supports pinning.
            get { return true; }
        }

        public bool RequestPinShortcut(ShortcutInfo shortcut, IntentSender resultIntent)
        {
            // The request is only printed, and resultIntent never fires. Android asks the launcher
            // and fires it once the user accepts.
            AndroidHost.Output.WriteLine("[shortcut] pin " + shortcut.StandInShortLabel);
            return true;
        }
    }
}
