// Stands in for the Android framework (Java.Lang): own code written from the app's callers.
using System;

namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public interface IAppendable : Android.Runtime.IJavaObject, IDisposable
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? throw new NullPointerException();
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public abstract class AbstractStringBuilder : Object, IAppendable
    {
        internal readonly System.Text.StringBuilder Buffer;

        internal AbstractStringBuilder(string text)
        {
            Buffer = new System.Text.StringBuilder(text ?? "");
        }

        public override string ToString()
        {
            lock (Buffer) return Buffer.ToString();
        }
    }

    /// <summary>A synchronised text buffer, as java.lang.StringBuilder's callers expect of it here.</summary>
    public sealed class StringBuilder : AbstractStringBuilder, ICharSequence
    {
        public StringBuilder() : base("")
        {
        }

        public StringBuilder(string str) : base(str ?? throw new NullPointerException())
        {
        }

        /// <summary>A null string appends "null", as in Java.</summary>
        public StringBuilder Append(string str)
        {
            // Java's own StringBuilder takes no lock; StringBuffer is its synchronised one.
            lock (Buffer) Buffer.Append(str ?? "null");
            return this;
        }
    }

    public static class Math
    {
    }

    public class Throwable : System.Exception, Android.Runtime.IJavaObject, IDisposable
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        /// <summary>No Java throwables wrap managed exceptions here: the throwable is the exception.</summary>
        public static System.Exception ToException(Throwable e)
        {
            return e;
        }

        public void Dispose()
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException()
        {
        }

        public SecurityException(string message) : base(message)
        {
        }
    }

    internal sealed class NullPointerException : RuntimeException
    {
    }

    /// <summary>Figures of the managed runtime this process runs on.</summary>
    public class Runtime : Object
    {
        private Runtime()
        {
        }

        public static Runtime GetRuntime()
        {
            // This gives a new object on every call, where Java returns one shared Runtime.
            return new Runtime();
        }

        public int AvailableProcessors()
        {
            return System.Environment.ProcessorCount;
        }

        public long MaxMemory()
        {
            // The figure comes from the .NET garbage collector, not from a Java heap.
            return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        }

        public long TotalMemory()
        {
            // GC.GetTotalMemory counts the bytes now allocated, which is closer to Java's
            // totalMemory() minus freeMemory() than to totalMemory() alone.
            return GC.GetTotalMemory(false);
        }
    }

    public class Thread : Object
    {
        private static IUncaughtExceptionHandler _defaultHandler;

        private Thread()
        {
        }

        /// <summary>Kept for the app; managed exceptions reach the app through AndroidEnvironment and AppDomain instead.</summary>
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler
        {
            get { return _defaultHandler; }
            set { _defaultHandler = value; }
        }

        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(millis));
        }

        public interface IUncaughtExceptionHandler : Android.Runtime.IJavaObject, IDisposable
        {
            void UncaughtException(Thread t, Throwable e);
        }
    }
}

namespace Java.Interop
{
    /// <summary>The app imports this namespace and uses nothing from it.</summary>
    internal static class StandInNamespace
    {
    }
}
