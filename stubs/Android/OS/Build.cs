// Stands in for the Android framework (Android.OS: Build, Environment, PowerManager, Vibrator, VibrationEffect): own code written from the app's callers.
using System;
using Android.StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        Q = 29,
    }

    public static class Build
    {
        public static string Brand { get; } = "standin";
        public static string Model { get; } = "Android stand-in";
        public static string Serial { get; } = "unknown";

        /// <summary>
        /// Returns the fixed value with no permission check here; Android checks the caller's
        /// phone-state permission first.
        /// </summary>
        public static string GetSerial()
        {
            return Serial;
        }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.Q;
            public static string Release { get; } = "10";
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads { get; } = "Download";
        public static string DirectoryPictures { get; } = "Pictures";
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 0x1,
        Full = 0x1a,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000,
    }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        /// <summary>The device is not in power-save mode and the app is exempt from battery optimisation.</summary>
        public bool IsPowerSaveMode
        {
            get { return false; }
        }

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            return true;
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            // The level, flags and tag are ignored here.
            return new WakeLock();
        }

        /// <summary>Counts acquisitions like a reference-counted lock; holds nothing.</summary>
        public class WakeLock : Java.Lang.Object
        {
            private int _count;

            internal WakeLock()
            {
            }

            public bool IsHeld
            {
                get { lock (this) return _count > 0; }
            }

            public void Acquire()
            {
                lock (this) _count++;
            }

            public void Release()
            {
                lock (this)
                {
                    if (_count == 0) throw new Java.Lang.RuntimeException("WakeLock under-locked");
                    _count--;
                }
            }
        }
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        private VibrationEffect(long milliseconds)
        {
            Milliseconds = milliseconds;
        }

        internal long Milliseconds { get; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude)
        {
            // Amplitude is ignored and neither value is checked here; Android throws for a
            // non-positive length, or for an amplitude outside 1 to 255 that is not
            // DefaultAmplitude.
            return new VibrationEffect(milliseconds);
        }
    }

    /// <summary>Records the last vibration; nothing shakes.</summary>
    public class Vibrator : Java.Lang.Object
    {
        internal Vibrator()
        {
        }

        public bool HasVibrator
        {
            get { return true; }
        }

        internal DateTime StandInUntil { get; private set; }

        public void Vibrate(long milliseconds)
        {
            StandInUntil = DateTime.UtcNow.AddMilliseconds(milliseconds);
        }

        public void Vibrate(VibrationEffect effect)
        {
            Vibrate(effect.Milliseconds);
        }

        public void Cancel()
        {
            StandInUntil = DateTime.MinValue;
        }
    }
}
