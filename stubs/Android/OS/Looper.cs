// Stands in for the Android framework (Android.OS: Looper, Handler): own code written from the app's callers.
using System;
using Android.StandIn;

namespace Android.OS
{
    /// <summary>Only the main looper exists: the host's UI thread and its FIFO queue.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Looper Main = new Looper();

        private Looper()
        {
        }

        public static Looper MainLooper
        {
            get { return Main; }
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        internal Looper Looper { get; }

        /// <summary>Queues the action on the UI loop; disposing the handler afterwards does not drop it.</summary>
        public bool Post(Action action)
        {
            AndroidHost.Post(action);
            return true;
        }
    }
}
