// Stands in for the Android framework (Android.Content.Intent): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    /// <summary>A launch request: target type (own components) or action/data/type/package (others), flags and extras.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            StandInComponentType = type;
        }

        public Intent(Context packageContext, Java.Lang.Class cls)
        {
            StandInComponentType = cls?.StandInType;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        internal string Type { get; set; }
        internal string Package { get; set; }
        internal ActivityFlags Flags { get; set; }
        internal ICollection<string> Categories => _categories;

        public Bundle Extras
        {
            get { return _extras == null ? null : new Bundle(_extras); }
        }

        /// <summary>The component named by type, Class or SetClassName (null for an implicit intent).</summary>
        internal Type StandInComponentType { get; private set; }
        internal string StandInClassName { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            // Android's SetClassName puts the package only into the component and leaves the
            // intent's package unchanged. Here the package name also becomes the intent's package
            // when none is set, and StandInResolve then reports it for a view intent.
            Package ??= packageName;
            StandInClassName = className;
            StandInComponentType = null;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category)) _categories.Add(category);
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public void RemoveFlags(ActivityFlags flags)
        {
            Flags &= ~flags;
        }

        private Intent Put(string name, object value)
        {
            (_extras ??= new Bundle()).StandInPut(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return _extras?.Get(name);
        }

        /// <summary>The activity that would handle this intent: an own component, else an installed app (PackageManager).</summary>
        public ComponentName ResolveActivity(PackageManager pm)
        {
            return pm.StandInResolve(this);
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Put(ExtraIntent, target);
            if (title != null) chooser.Put(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (_categories.Count > 0) parts.Add("cat=[" + string.Join(",", _categories) + "]");
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Package != null) parts.Add("pkg=" + Package);
            // Only the class name follows cmp=, whereas Android writes the package and class
            // together.
            if (StandInComponentType != null) parts.Add("cmp=" + StandInComponentType.FullName);
            else if (StandInClassName != null) parts.Add("cmp=" + StandInClassName);
            // The extras' own text is included here, whereas Android writes only "(has extras)".
            if (_extras != null) parts.Add("(has extras: " + _extras + ")");
            return "Intent { " + string.Join(" ", parts) + " }";
        }

        /// <summary>A launcher icon reference put into shortcut broadcasts.</summary>
        public class ShortcutIconResource : Java.Lang.Object, IParcelable
        {
            private ShortcutIconResource(string packageName, int resourceId)
            {
                PackageName = packageName;
                ResourceId = resourceId;
            }

            internal string PackageName { get; }
            internal int ResourceId { get; }

            public static ShortcutIconResource FromContext(Context context, int resourceId)
            {
                return new ShortcutIconResource(context.PackageName, resourceId);
            }
        }
    }
}
