// Stands in for the Android framework (Android.Locations): own code written from the app's callers.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public interface ILocationListener : Android.Runtime.IJavaObject, IDisposable
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
        public float Speed { get; set; }
        public float Accuracy { get; set; }
        public bool IsFromMockProvider { get; internal set; }

        internal Location Copy()
        {
            return new Location(Provider) { Latitude = Latitude, Longitude = Longitude, Time = Time, Speed = Speed, Accuracy = Accuracy, IsFromMockProvider = IsFromMockProvider };
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"Location[{Provider} {Latitude:F6},{Longitude:F6} acc={Accuracy} t={Time} vel={Speed}]");
        }
    }

    /// <summary>
    /// Providers "gps" and "network", on unless the host switches them off; listeners get fixes fed by the host
    /// (AndroidHost.FeedLocation) on the UI loop until they are removed.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private readonly object _sync = new object();
        private readonly Dictionary<string, bool> _enabled = new Dictionary<string, bool> { [GpsProvider] = true, [NetworkProvider] = true };
        private readonly Dictionary<string, Location> _last = new Dictionary<string, Location>();
        private readonly List<(string provider, ILocationListener listener)> _listeners = new List<(string, ILocationListener)>();

        internal LocationManager()
        {
        }

        public bool IsProviderEnabled(string provider)
        {
            // A null provider gives false here, whereas Android throws IllegalArgumentException.
            lock (_sync) return provider != null && _enabled.TryGetValue(provider, out var on) && on;
        }

        public Location GetLastKnownLocation(string provider)
        {
            lock (_sync) return provider != null && _last.TryGetValue(provider, out var l) ? l.Copy() : null;
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            // minTimeMs and minDistanceM are ignored, so every fix the host feeds reaches the
            // listener; Android throttles updates by them.
            lock (_sync)
            {
                if (!_enabled.ContainsKey(provider ?? "")) throw new ArgumentException("provider doesn't exist: " + provider);
                _listeners.RemoveAll(l => l.listener == listener && l.provider == provider);
                _listeners.Add((provider, listener));
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_sync) _listeners.RemoveAll(l => l.listener == listener);
        }

        /// <summary>
        /// This does nothing here, whereas Android changes a test provider's enabled state; in this
        /// code only StandInSetEnabled changes the state.
        /// </summary>
        public void SetTestProviderEnabled(string provider, bool enabled)
        {
        }

        public bool SendExtraCommand(string provider, string command, Bundle extras)
        {
            // This is always false here; Android returns the provider's own answer.
            return false;
        }

        private List<ILocationListener> ListenersOf(string provider)
        {
            var list = new List<ILocationListener>();
            lock (_sync)
                foreach (var (p, l) in _listeners)
                    if (p == provider) list.Add(l);
            return list;
        }

        private bool StillListening(string provider, ILocationListener listener)
        {
            lock (_sync) return _listeners.Contains((provider, listener));
        }

        internal void StandInFeed(string provider, double latitude, double longitude, float speed)
        {
            var fix = new Location(provider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Speed = speed,
                Accuracy = 5,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            lock (_sync)
            {
                if (!IsProviderEnabled(provider)) return;
                _last[provider] = fix;
            }
            AndroidHost.Post(() =>
            {
                foreach (var listener in ListenersOf(provider))
                    if (StillListening(provider, listener))
                        listener.OnLocationChanged(fix.Copy());
            });
        }

        internal void StandInSetEnabled(string provider, bool enabled)
        {
            lock (_sync)
            {
                if (_enabled.TryGetValue(provider, out var was) && was == enabled) return;
                _enabled[provider] = enabled;
            }
            AndroidHost.Post(() =>
            {
                foreach (var listener in ListenersOf(provider))
                    if (StillListening(provider, listener))
                    {
                        if (enabled) listener.OnProviderEnabled(provider);
                        else listener.OnProviderDisabled(provider);
                    }
            });
        }
    }
}
