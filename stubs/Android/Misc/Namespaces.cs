// Stands in for the Android framework (Android, Manifest, framework resource ids, and namespaces the app imports without using): own code written from the app's callers.
namespace Android
{
    public sealed class Manifest : Java.Lang.Object
    {
        private Manifest()
        {
        }

        public static class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>Ids of the framework's own resources.</summary>
    public sealed class Resource
    {
        private Resource()
        {
        }

        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.Animation
{
    /// <summary>The app imports this namespace and uses nothing from it.</summary>
    internal static class StandInNamespace
    {
    }
}

namespace Android.App.Job
{
    /// <summary>The app imports this namespace and uses nothing from it.</summary>
    internal static class StandInNamespace
    {
    }
}

namespace Android.OS.Storage
{
    /// <summary>The app imports this namespace and uses nothing from it.</summary>
    internal static class StandInNamespace
    {
    }
}

namespace Android.Service.Notification
{
    /// <summary>The app imports this namespace and uses nothing from it.</summary>
    internal static class StandInNamespace
    {
    }
}
