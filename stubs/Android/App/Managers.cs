// Stands in for the Android framework (Android.App: ActivityManager, KeyguardManager, notifications, PendingIntent): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    [Flags]
    public enum MoveTaskFlags
    {
        WithHome = 1,
        NoUserAction = 2,
    }

    /// <summary>The app runs as one task (id 1) whose base activity is the bottom of the back stack.</summary>
    public class ActivityManager : Java.Lang.Object
    {
        internal const int StandInTaskId = 1;

        internal ActivityManager()
        {
        }

        private static ComponentName BaseActivity()
        {
            var stack = AndroidHost.Stack;
            return stack.Count == 0 ? null : new ComponentName(AndroidHost.PackageName, stack[0].GetType().FullName);
        }

        public IList<AppTask> AppTasks
        {
            get
            {
                var baseActivity = BaseActivity();
                var list = new List<AppTask>();
                if (baseActivity != null) list.Add(new AppTask(new RecentTaskInfo { BaseActivity = baseActivity, Id = StandInTaskId, TaskId = StandInTaskId }));
                return list;
            }
        }

        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            var baseActivity = BaseActivity();
            var list = new List<RunningTaskInfo>();
            if (baseActivity != null && maxNum > 0) list.Add(new RunningTaskInfo { BaseActivity = baseActivity, Id = StandInTaskId, TaskId = StandInTaskId });
            return list;
        }

        /// <summary>Brings the app's task to the front (its top activity resumes).</summary>
        public void MoveTaskToFront(int taskId, MoveTaskFlags flags)
        {
            if (taskId == StandInTaskId) AndroidHost.Post(AndroidHost.BringAppToFront);
        }

        public class AppTask : Java.Lang.Object
        {
            internal AppTask(RecentTaskInfo info)
            {
                TaskInfo = info;
            }

            public RecentTaskInfo TaskInfo { get; }
        }

        public class RecentTaskInfo : TaskInfo
        {
            internal RecentTaskInfo()
            {
            }

            public int Id { get; internal set; }
        }

        public class RunningTaskInfo : TaskInfo
        {
            internal RunningTaskInfo()
            {
            }

            public int Id { get; internal set; }
        }
    }

    public class TaskInfo : Java.Lang.Object
    {
        internal TaskInfo()
        {
        }

        public int TaskId { get; internal set; }
        public ComponentName BaseActivity { get; internal set; }
    }

    public class KeyguardManager : Java.Lang.Object
    {
        internal KeyguardManager()
        {
        }

        public KeyguardLock NewKeyguardLock(string tag)
        {
            return new KeyguardLock();
        }

        /// <summary>The screen is never locked here: there is nothing to dismiss.</summary>
        public void RequestDismissKeyguard(Activity activity, KeyguardDismissCallback callback)
        {
        }

        public class KeyguardLock : Java.Lang.Object
        {
            internal KeyguardLock()
            {
            }

            internal bool StandInDisabled { get; private set; }

            public void DisableKeyguard()
            {
                // This only sets a flag. The screen lock is never actually turned off, unlike
                // Android, where this disables the keyguard.
                StandInDisabled = true;
            }
        }

        public abstract class KeyguardDismissCallback : Java.Lang.Object
        {
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 0x2,
        NoClear = 0x20,
    }

    public enum NotificationImportance
    {
        Low = 2,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x8000000,
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        public NotificationFlags Flags { get; set; }
        internal string StandInChannelId { get; set; }
        internal string StandInTitle { get; set; }
        internal PendingIntent StandInContentIntent { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            StandInName = name;
            StandInImportance = importance;
        }

        public string Id { get; }
        internal string StandInName { get; }
        internal NotificationImportance StandInImportance { get; }
        internal bool StandInLights { get; private set; }
        internal bool StandInVibration { get; private set; }
        internal bool StandInBypassDnd { get; private set; }
        internal Android.Net.Uri StandInSound { get; private set; }

        public void EnableLights(bool lights) => StandInLights = lights;
        public void EnableVibration(bool vibration) => StandInVibration = vibration;
        public void SetBypassDnd(bool bypassDnd) => StandInBypassDnd = bypassDnd;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            // The audioAttributes argument is ignored. Only the sound URI is kept.
            StandInSound = sound;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        internal List<NotificationChannel> StandInChannels { get; } = new List<NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (StandInChannels)
            {
                // A channel with an existing id is replaced whole, so new importance, lights or
                // vibration settings take effect. Android keeps most settings of a channel that
                // already exists and updates only a few fields, such as its name.
                StandInChannels.RemoveAll(c => c.Id == channel.Id);
                StandInChannels.Add(channel);
            }
        }

        /// <summary>
        /// The body is empty, whereas Android removes every notification the app has posted.
        /// </summary>
        public void CancelAll()
        {
        }
    }

    /// <summary>A stored intent another party may fire later; nothing fires it here.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent, int requestCode, PendingIntentFlags flags)
        {
            StandInIntent = intent;
            StandInRequestCode = requestCode;
            StandInFlags = flags;
            IntentSender = new IntentSender(this);
        }

        internal Intent StandInIntent { get; }
        internal int StandInRequestCode { get; }
        internal PendingIntentFlags StandInFlags { get; }

        public IntentSender IntentSender { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Every call returns a new object, and the flags are only stored. Android returns the
            // existing PendingIntent for an equal intent and request code, and UpdateCurrent
            // replaces that one's extras.
            return new PendingIntent(intent, requestCode, flags);
        }
    }
}

namespace Android.Content
{
    public class IntentSender : Java.Lang.Object
    {
        internal IntentSender(Android.App.PendingIntent target)
        {
            StandInTarget = target;
        }

        internal Android.App.PendingIntent StandInTarget { get; }
    }
}
