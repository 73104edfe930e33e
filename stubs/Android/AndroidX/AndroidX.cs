// Stands in for the Android framework's support library (AndroidX.Core.App, AndroidX.Core.Content): own code written from the app's callers.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.StandIn;

namespace AndroidX.Core.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        protected ActivityCompat()
        {
        }

        /// <summary>All permissions are granted at install here, so no rationale is due.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return false;
        }

        /// <summary>
        /// Does nothing in this stub; Android shows the permission request and later calls
        /// OnRequestPermissionsResult with the answer.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int VisibilityPublic = 1;

        protected NotificationCompat()
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly string _channelId;
            private string _title;
            private PendingIntent _contentIntent;
            private bool _ongoing;

            public Builder(Context context, string channelId)
            {
                _channelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetVisibility(int visibility) => this;

            public Builder SetOngoing(bool ongoing)
            {
                _ongoing = ongoing;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return new Notification { StandInChannelId = _channelId, StandInTitle = _title, StandInContentIntent = _contentIntent, Flags = _ongoing ? NotificationFlags.OngoingEvent : 0 };
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        protected ContextCompat()
        {
        }

        /// <summary>The app was granted every permission it asks for.</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }

    /// <summary>Content URIs for the app's own files, "content://authority/files/..." (no provider serves them here).</summary>
    public class FileProvider : Java.Lang.Object
    {
        protected FileProvider()
        {
        }

        /// <summary>
        /// This stub builds a URI for any file and never throws; AndroidX throws for a file outside
        /// the paths configured for the provider.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = System.IO.Path.GetFullPath(file.Path).Replace('\\', '/').TrimStart('/');
            return Android.Net.Uri.Parse("content://" + authority + "/root/" + string.Join("/", Array.ConvertAll(path.Split('/'), Uri.EscapeDataString)));
        }
    }
}
