// Stands in for the Android framework (Android.Provider): own code written from the app's callers.
using Android.Content;

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        private MediaStore()
        {
        }

        public static class MediaColumns
        {
            public const string MimeType = "mime_type";
        }
    }

    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";

        private Settings()
        {
        }

        /// <summary>The app holds the overlay permission.</summary>
        public static bool CanDrawOverlays(Context context)
        {
            return true;
        }

        /// <summary>Device-wide settings with their defaults: airplane mode off.</summary>
        public sealed class Global : Java.Lang.Object
        {
            public const string AirplaneModeOn = "airplane_mode_on";

            private Global()
            {
            }

            public static int GetInt(ContentResolver cr, string name, int def)
            {
                return name == AirplaneModeOn ? 0 : def;
            }
        }

        /// <summary>System settings with their defaults: airplane mode off, auto-rotation off.</summary>
        public sealed class System : Java.Lang.Object
        {
            public const string AirplaneModeOn = "airplane_mode_on";
            public const string AccelerometerRotation = "accelerometer_rotation";

            private System()
            {
            }

            public static int GetInt(ContentResolver cr, string name, int def)
            {
                return name == AirplaneModeOn || name == AccelerometerRotation ? 0 : def;
            }
        }
    }
}
