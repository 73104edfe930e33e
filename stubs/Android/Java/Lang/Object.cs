// Stands in for the Android framework (Java.Lang.Object, Java.Lang.Class): own code written from the app's callers.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every framework class; disposing keeps the state (there is no peer to release).</summary>
    public class Object : IJavaObject, IDisposable
    {
        private Class _class;

        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public Class Class
        {
            get { return _class ??= new Class(GetType()); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public virtual bool Equals(Object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }
    }

    /// <summary>The runtime type of an object (Intent(Context, Class) resolves it back to the type).</summary>
    public sealed class Class : Object
    {
        internal Class(Type type)
        {
            StandInType = type;
        }

        internal Type StandInType { get; }

        public override string ToString()
        {
            return "class " + StandInType.FullName;
        }
    }
}
