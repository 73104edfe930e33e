// Stands in for the Android framework (Android.OS: Bundle, BaseBundle, IParcelable, IBinder, Binder): own code written from the app's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public interface IBinder : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder()
        {
        }

        public bool IsBinderAlive
        {
            get { return true; }
        }
    }

    /// <summary>Key/value store; values keep their managed types.</summary>
    public class BaseBundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values;

        internal BaseBundle()
        {
            _values = new Dictionary<string, object>();
        }

        internal BaseBundle(BaseBundle other)
        {
            _values = other == null ? new Dictionary<string, object>() : new Dictionary<string, object>(other._values);
        }

        internal void StandInPut(string key, object value)
        {
            lock (_values) _values[key] = value;
        }

        private object Value(string key)
        {
            lock (_values) return key != null && _values.TryGetValue(key, out var v) ? v : null;
        }

        public void PutBoolean(string key, bool value)
        {
            StandInPut(key, value);
        }

        public int GetInt(string key)
        {
            return Value(key) is int i ? i : 0;
        }

        public string GetString(string key)
        {
            return Value(key) as string;
        }

        public Java.Lang.Object Get(string key)
        {
            var v = Value(key);
            if (v is Java.Lang.Object o) return o;
            // A value stored as a primitive comes back as its invariant text in a
            // Java.Lang.String, so PutBoolean(k, true) then Get(k) gives "True" here, where
            // Android gives a boxed Java.Lang.Boolean.
            return v == null ? null : new Java.Lang.String(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            lock (_values) return "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "}]";
        }
    }

    public sealed class Bundle : BaseBundle, IParcelable
    {
        public Bundle()
        {
        }

        public Bundle(Bundle b) : base(b)
        {
        }
    }
}
