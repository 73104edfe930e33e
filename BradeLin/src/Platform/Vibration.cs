/*
 * Wraps the device vibrator behind one lazily created instance and picks the vibrate call by
 * Android version. Failures are logged rather than thrown. Whether a vibrator exists is read once,
 * and Vibrate and Stop do nothing without one.
 */
using System;
using Android.OS;
using BradeLin.Common;

namespace BradeLin.Platform
{
    public class Vibration
	{
        #region Singleton
        static readonly object _lock = new object();
        static Vibration _instance;
        Vibration() {
            // A missing vibrator service counts as unavailable.
            _available = SystemServices.Vibrator?.HasVibrator ?? false;
        }
        public static Vibration I {
            get {
                if (_instance == null)
                    lock (_lock)
                    {
                        // Checked again inside the lock so that threads racing past the outer
                        // check create only one instance.
                        if (_instance == null)
                            _instance = new Vibration();
                    }
                return _instance;
            }
        }
        #endregion Singleton

        readonly bool _available;

        public void Vibrate(int durationMilliseconds) {

            if (!_available || durationMilliseconds <= 0)
                return;

            var sdkInt = Build.VERSION.SdkInt;

            try {
                // API level 26 and later take a one-shot effect at default amplitude, while older
                // versions take the plain duration.
                if (sdkInt >= BuildVersionCodes.O) {
                    using(var effect = VibrationEffect.CreateOneShot(durationMilliseconds, VibrationEffect.DefaultAmplitude))
                        SystemServices.Vibrator?.Vibrate(effect);
                } else {
                    SystemServices.Vibrator?.Vibrate(durationMilliseconds);
                }
            }
            catch (Exception ex) {
                EvbeBexConfig.Logger.Exception(ex);
            }
        }

        public void Stop() {

            if (!_available)
                return;

            try {
                SystemServices.Vibrator?.Cancel();
            }
            catch (Exception ex) {
                EvbeBexConfig.Logger.Exception(ex);
            }
        }
    }
}
