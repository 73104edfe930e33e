/*
 * Wraps the Android location manager as a listener for GPS fixes, and for network fixes when
 * settings allow assisted GPS. It filters each fix and publishes a shared current location, a GPS
 * status, an optional reverse-geocoded address and speed-limit warnings. StartAcquireLocation and
 * RestartAcquireLocation set the _starting/_started flags under a lock on CurrentLocation, then
 * register for updates on the UI thread. Platform callbacks feed _OnLocationChanged, which filters
 * fixes one at a time on the thread pool and then raises events. CheckLocationServices derives the
 * status from the age of the last accepted fix and restarts acquisition after three silent
 * minutes. In testing mode an emulation thread builds fixes itself and passes them through the
 * same filter.
 */
using System;
using System.Linq;
using System.Threading;
using WelviRex;
using NorviVik;
using GarvoNo;
using MelneRia.DateAndTime;

using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;

using AndroidX.Core.Content;
using WelviRex.Xchg;
using BradeLin.Common;
using WelviRex.App.Enums;
using BradeLin.SolvoTia.RegisterMessages;
using Android.Views;
using Android.Text;
using WelviRex.App.GeoInfo;
using EvbeBexConfig;
using BradeLin.Common.GeoServices;

namespace BradeLin.Platform
{
    public class LocationServices : Java.Lang.Object, ILocationListener
    {
        /// <summary>
        /// Taken by every queued work item in _OnLocationChanged, so fixes are filtered and applied
        /// one at a time against the _current* fields. Start/stop transitions lock CurrentLocation
        /// instead.
        /// </summary>
        private readonly object _locationChangedLock = new object();

        private const string locationGPSProvider = LocationManager.GpsProvider;
        private const string locationNetworkProvider = LocationManager.NetworkProvider;

        /// <summary>
        /// Fetched once from the application context. Dispose sets it to null, which is why every
        /// use goes through ?. .
        /// </summary>
        private LocationManager _locationManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService).JavaCast<LocationManager>();
        /// <summary>
        /// Volatile because platform callbacks, thread-pool work and UI-thread lambdas write it,
        /// and Status and CheckLocationServices read it.
        /// </summary>
        private volatile Availability _availability;
        private string _currentAddress;

        private DateTime _currentAddressAcquisition = DateTime.MinValue;
        /// <summary>
        /// Reset value restored by CleanupCurrentLocation. Because it is large, a new fix is not
        /// rejected for being less accurate than a missing current fix.
        /// </summary>
        private float _currentLocationAccuracy = 6372795f;
        private string _currentLocationProvider;
        /// <summary>
        /// Location.Time of the accepted fix, in milliseconds since the Unix epoch. 0 means no
        /// current fix, so the jump check in the filter is skipped.
        /// </summary>
        private long _currentLocationTime;
        /// <summary>
        /// Local time of the last accepted fix, or of the last (re)start. CurrentLocationAvailable
        /// and CheckLocationServices treat a value three minutes or more in the past as stale.
        /// </summary>
        private DateTime _lastLocationChanged = DateTime.MinValue;
        /// <summary>
        /// Set by the first over-limit fix of a violation run and cleared by any fix at or under
        /// the limit. Used for the 5-second grace period.
        /// </summary>
        private DateTime? _lastSpeedViolationTime;
        /// <summary>
        /// Whether the text warning for the current violation run has been shown. Later over-limit
        /// fixes in the same run only play a sound.
        /// </summary>
        private bool _speedViolationMessageShowed;

        /// <summary>
        /// Set once at least one provider has accepted an update request. Cleared by Cleanup and
        /// during a restart.
        /// </summary>
        private volatile bool _started;
        /// <summary>
        /// True from the moment a start or restart is claimed until the UI-thread registration
        /// finishes. StopAcquireLocation also sets it briefly so a concurrent start is refused
        /// until Cleanup resets both flags.
        /// </summary>
        private volatile bool _starting;

        /// <summary>
        /// Shared mutable fix that the filter updates in place. Also the lock object for start/stop
        /// flag transitions. Getters below hand out Clone results rather than this instance.
        /// </summary>
        public ManageLocation.CurrentLocation CurrentLocation { get; } = new ManageLocation.CurrentLocation();
        public DateTime LastLocationAcquisition { get; private set; } = DateTime.MinValue;
        /// <summary>
        /// Updated every time a provider registration succeeds, both on start and on restart.
        /// </summary>
        public DateTime LocationAcquisitionStartTime { get; private set; }

        /// <summary>
        /// Prefers the GPS provider's last known fix. It uses the network provider only when
        /// assisted GPS is allowed and that provider is enabled, and otherwise returns null. During
        /// emulation with a defined point it builds a GPS-labelled fix stamped with the current
        /// time. Any exception yields null. Each caller receives a Java object it must Dispose.
        /// </summary>
        private Location LastKnownLocationManager
        {
            get
            {
                try
                {
                    Location loc;
                    // The emulated branch needs a defined emulation point. Without one, the real
                    // providers are queried even while emulation is enabled.
                    if (!EmulationEnabled || !(_emuCurrentPoint?.Defined ?? false))
                    {
                        if (_locationManager?.IsProviderEnabled(locationGPSProvider) ?? false)
                            loc = _locationManager?.GetLastKnownLocation(locationGPSProvider);
                        else if ((ServiceSettings.I?.DriverCanUseAGPS ?? false) && (_locationManager?.IsProviderEnabled(locationNetworkProvider) ?? false))
                            loc = _locationManager?.GetLastKnownLocation(locationNetworkProvider);
                        else
                            loc = null;
                    }
                    else
                    {
                        loc = new Location("")
                        {
                            Provider = locationGPSProvider,
                            Latitude = _emuCurrentPoint?.lat ?? 0,
                            Longitude = _emuCurrentPoint?.lon ?? 0,
                            Speed = _emuCurrentCarSpeed,
                            Time = DateTimeUtils.UnixTimestampMS(DateTime.Now)
                        };
                    }
                    return loc;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Defaults to false when the Global singleton does not exist, which turns off every
        /// speed-limit check.
        /// </summary>
        private static bool CheckSpeedLimit => Global.I?.CheckSpeedLimit ?? false;

        public bool CurrentLocationAvailable
        {
            get
            {
                // Requires started acquisition, a defined fix and an accepted fix less than three
                // minutes old. A fix 179 seconds old counts; one 180 seconds old does not.
                if (!_started)
                    return false;
                if (!(CurrentLocation?.Defined ?? false))
                    return false;
                if ((DateTime.Now - _lastLocationChanged).TotalMinutes >= 3)
                    return false;
                return true;
            }
        }

        public ManageLocation.CurrentLocation LastKnownLocation
        {
            get
            {
                // Queries the location manager again on every read, so two reads can return
                // different fixes.
                var loc = LastKnownLocationManager;
                if (loc == null)
                    return new ManageLocation.CurrentLocation();
                // Copies coordinates and speed into a new object with 0 as the fourth argument,
                // then disposes the Java object. With no fix, an empty object is returned instead
                // of null.
                var location = new ManageLocation.CurrentLocation(loc.Latitude, loc.Longitude, loc.Speed, 0);
                loc.Dispose();
                return location;
            }
        }

        public DateTime LastKnownLocationAcquisition
        {
            get
            {
                var loc = LastKnownLocationManager;
                if (loc == null)
                    return DateTime.MinValue;
                // Converts the fix's own epoch-millisecond time to local time. MinValue means no
                // last known fix.
                var time = DateTimeUtils.FromMillisecondsSinceUnixEpochToLocal(loc.Time);
                loc.Dispose();
                return time;
            }
        }

        public bool LastKnownLocationAvailable
        {
            get
            {
                if (!_started)
                    return false;
                // Ages the fix by its own timestamp, not by when this class received it, with the
                // same three-minute window as CurrentLocationAvailable.
                if ((DateTime.Now - LastKnownLocationAcquisition).TotalMinutes >= 3)
                    return false;
                return LastKnownLocation?.Defined == true;
            }
        }

        public ManageLocation.CurrentLocation AnyLocation
        {
            get
            {
                // Precedence: a fresh current fix (as a clone), then a fresh last known fix, then
                // an empty location object.
                if (!CurrentLocationAvailable)
                {
                    if (!LastKnownLocationAvailable)
                        return new ManageLocation.CurrentLocation();
                    return LastKnownLocation;
                }

                return CurrentLocation?.Clone;
            }
        }

        public bool AnyLocationAvailable => CurrentLocationAvailable || LastKnownLocationAvailable;

        public string CurrentAddress
        {
            get
            {
                // Hides any stored address once the current fix goes stale, even though
                // _currentAddress is kept.
                if (!CurrentLocationAvailable || _currentAddress == null)
                    return null;
                return _currentAddress;
            }
        }

        public bool GPSIsOn
        {
            get
            {
                // Tests, in order: platform GPS capability, flight mode, fine-location permission,
                // and background-location permission on Android 10 (Q) and later. Then the GPS
                // provider must be enabled, or the network provider when assisted GPS is allowed.
                // This reports whether location can be used, not whether fixes arrive. Exceptions
                // are logged and treated as off.
                try
                {
                    if (!NorviVik.Platform.CanAcquireGPS)
                        return false;

                    if (Global.IsFlyModeOn)
                        return false;

                    if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                        return false;

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q && ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessBackgroundLocation) != Permission.Granted)
                        return false;

                    if (_locationManager?.IsProviderEnabled(locationGPSProvider) != true)
                    {
                        if (ServiceSettings.I?.DriverCanUseAGPS != true || _locationManager?.IsProviderEnabled(locationNetworkProvider) != true)
                            return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    return false;
                }
            }
        }

        public event LocationChangeNotifier LocationChangeEvent;
        public event GPSStatusChangeNotifier GPSStatusChangeEvent;
        public event CurrentAddressChangeNotifier CurrentAddressChangeEvent;

        public GPSStatus Status
        {
            get
            {
                // Maps the platform availability together with fix freshness. Available with a
                // stale fix reports Trying when GPS is usable and Off otherwise.
                switch (_availability)
                {
                    case Availability.Available:
                        if (!CurrentLocationAvailable)
                            return GPSIsOn ? GPSStatus.Trying : GPSStatus.Off;
                        else
                            return GPSStatus.On;
                    case Availability.TemporarilyUnavailable:
                        return GPSStatus.Trying;
                    case Availability.OutOfService:
                    default:
                        return GPSStatus.Off;
                }
            }
        }

        public bool IsInMotion
        {
            get
            {
                // Checks the last known fix before the current one. The threshold 30 / 3.6 ≈ 8.33
                // m/s is 30 km/h in the metres-per-second unit of Android speed, so a fix at 9 m/s
                // counts as moving.
                var location = LastKnownLocationAvailable ? LastKnownLocation : CurrentLocationAvailable ? CurrentLocation?.Clone : null;
                if (!(location?.Defined == true))
                    return false;
                return location.Speed >= 30 / 3.6;
            }
        }

        public void OnLocationChanged(Location location)
        {
            // While emulating, real platform fixes are dropped so only synthetic ones reach the
            // filter.
            if (EmulationEnabled)
                return;

            _OnLocationChanged(location);
        }

        public void OnProviderDisabled(string provider)
        {
            // Re-evaluates overall usability rather than the named provider. Nothing happens while
            // GPS is still usable. Otherwise the fix is cleared, Off is raised and the shift-stop
            // and exit path runs.
            if (!GPSIsOn)
            {
                _availability = Availability.OutOfService;
                CleanupCurrentLocation();
                OnGPSStatusChangeEvent(GPSStatus.Off);
                FinishIfGPSnotAccessible();
            }
        }

        public void OnProviderEnabled(string provider)
        {
            // Enabling a provider can still leave GPS unusable, for example the network provider
            // without assisted-GPS permission. That case is handled exactly like a disabled
            // provider.
            if (!GPSIsOn)
            {
                _availability = Availability.OutOfService;
                CleanupCurrentLocation();
                OnGPSStatusChangeEvent(GPSStatus.Off);
                FinishIfGPSnotAccessible();
            }
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            // Stores the platform value so Status and CheckLocationServices use it. OutOfService
            // also clears the current fix before Off is raised.
            _availability = status;

            GPSStatus _status;
            switch (status)
            {
                case Availability.Available:
                    _status = CurrentLocationAvailable ? GPSStatus.On : GPSIsOn ? GPSStatus.Trying : GPSStatus.Off;
                    break;
                case Availability.TemporarilyUnavailable:
                    _status = GPSStatus.Trying;
                    break;
                case Availability.OutOfService:
                default:
                    CleanupCurrentLocation();
                    _status = GPSStatus.Off;
                    break;
            }
            OnGPSStatusChangeEvent(_status);
        }

        private void _OnLocationChanged(Location location)
        {
            // Checks that can drop a fix cheaply run on the callback thread. Each drop disposes
            // the Java object first.
            if (location == null)
                return;

            if (Global.I == null)
            {
                location.Dispose();
                return;
            }

            // A fix arriving while acquisition is neither started nor starting triggers Cleanup,
            // which unregisters updates and resets state.
            if (!_started && !_starting)
                Cleanup();

            // Without assisted-GPS permission, only fixes labelled with the GPS provider name are
            // kept; the comparison ignores case.
            if (ServiceSettings.I?.DriverCanUseAGPS != true && !string.Equals(location.Provider, locationGPSProvider, StringComparison.OrdinalIgnoreCase))
            {
                location.Dispose();
                return;
            }

            // IsFromMockProvider exists from API 18. Fixes from mock providers are dropped there.
            // Emulated fixes are built directly with new Location rather than coming from a
            // provider.
            if ((int)Build.VERSION.SdkInt >= 18)
            {
                if (location.IsFromMockProvider)
                {
                    location.Dispose();
                    return;
                }
            }

            // Set before the queued filter runs, so a fix that the filter later rejects still
            // updates LastLocationAcquisition and marks availability Available.
            LastLocationAcquisition = DateTime.Now;
            _availability = Availability.Available;

            ThreadPool.QueueUserWorkItem(o =>
            {
                lock (_locationChangedLock)
                {
                    var priorLoc = CurrentLocation?.Clone;
                    // Relative to the accepted fix. With no current fix (_currentLocationTime 0),
                    // this is the whole epoch time, so the 10-second gate is skipped.
                    var timeDiffMs = location.Time - _currentLocationTime;
                    // A fix that arrives within 10 s of the current one is only considered for
                    // rejection; anything older than 10 s always replaces the current fix.
                    if (timeDiffMs <= 10000)
                    {
                        // Within 10 s, a fix is rejected when it is at most 4 s newer or less
                        // accurate, and also is older, from another provider, or less accurate. A
                        // same-provider fix 3 s newer with accuracy 5 against 8 is kept; with
                        // accuracy 12 it is rejected. A network fix 6 s after a GPS fix with
                        // accuracy 5 against 8 passes the outer test and is kept.
                        if (timeDiffMs <= 4000 || location.Accuracy > _currentLocationAccuracy)
                        {
                            if (timeDiffMs < 0 || string.Compare(location.Provider, _currentLocationProvider, StringComparison.OrdinalIgnoreCase) != 0 || location.Accuracy > _currentLocationAccuracy)
                            {
                                // Rejected fixes still run the status check, so the three-minute
                                // restart still fires while only bad fixes arrive.
                                CheckLocationServices();
                                location.Dispose();
                                return;
                            }
                        }
                    }

                    var currentLoc = new Point(location.Latitude, location.Longitude);
                    // A point that reports itself undefined is discarded.
                    if (!currentLoc.Defined)
                    {
                        CheckLocationServices();
                        location.Dispose();
                        return;
                    }

                    // 200 / 3.6 ≈ 55.6 m/s, i.e. 200 km/h. Fixes reporting a higher speed are
                    // discarded.
                    if (location.Speed > 200 / 3.6)
                    {
                        CheckLocationServices();
                        location.Dispose();
                        return;
                    }

                    if (priorLoc?.Defined == true && _currentLocationTime > 0)
                    {
                        // It is divided by 1000 below to give metres per second.
                        var absTimeDiffMs = Math.Abs(location.Time - _currentLocationTime);
                        if (absTimeDiffMs > 0)
                        {
                            var distanceMeters = GeoInfo.LinearDistance(currentLoc, priorLoc);
                            // Speed implied by the jump from the prior fix. 1000 m in 10 000 ms
                            // gives 100 m/s, above 55.6, so the fix is rejected.
                            var impliedSpeed = distanceMeters / (absTimeDiffMs / 1000.0);

                            if (impliedSpeed > 200 / 3.6)
                            {
                                CheckLocationServices();
                                location.Dispose();
                                return;
                            }

                            // Jitter threshold: 15 m between two GPS fixes, 50 m between two fixes
                            // from the same non-GPS provider, and 150 m across providers. A GPS
                            // fix 10 m from the prior GPS position keeps the prior coordinates,
                            // but speed, accuracy, time and provider still come from the new fix.
                            int maxDistanceMeters;
                            if (string.Compare(location.Provider, _currentLocationProvider, StringComparison.OrdinalIgnoreCase) == 0)
                                maxDistanceMeters = string.Compare(location.Provider, locationGPSProvider, StringComparison.OrdinalIgnoreCase) == 0 ? 15 : 50;
                            else
                                maxDistanceMeters = 150;

                            if (distanceMeters < maxDistanceMeters)
                            {
                                location.Latitude = priorLoc.lat;
                                location.Longitude = priorLoc.lon;
                            }
                        }
                    }

                    // Only accepted fixes refresh this timestamp, so CheckLocationServices
                    // measures silence from the last fix that got this far.
                    _lastLocationChanged = DateTime.Now;

                    CurrentLocation?.Set(location.Latitude, location.Longitude, location.Speed);
                    _currentLocationAccuracy = location.Accuracy;
                    _currentLocationTime = location.Time;
                    _currentLocationProvider = location.Provider;

                    // Runs after the state update, so a fresh fix is reported as On.
                    CheckLocationServices();

                    // Address lookups happen only while someone subscribes to address changes.
                    // Otherwise the stored address and its timer are cleared.
                    if (CurrentAddressChangeEvent?.GetInvocationList().Any() == true)
                    {
                        // Requires a prior position, the geo-distance service flag, permission to
                        // see the address and an active shift. The previous position is geocoded,
                        // not the new one.
                        if ((priorLoc?.Defined == true) && (Global.I?.UserData?.UseGeoDistanceService == true) && (ServiceSettings.I?.DriverCanSeeCurrentPositionAddress == true) && (SessionData.I?.IsOnShift == true))
                        {
                            // At most one lookup every 120 s. The timestamp is set before the
                            // request so fixes arriving meanwhile do not start more lookups.
                            if ((DateTime.Now - _currentAddressAcquisition).TotalSeconds >= 120)
                            {
                                _currentAddressAcquisition = DateTime.Now;
                                GoogleGeoService.LocationGeocode(priorLoc, a =>
                                {
                                    // Both callbacks raise the event with CurrentAddress, which is
                                    // null if the fix has gone stale by the time the answer
                                    // arrives.
                                    _currentAddress = a;
                                    CurrentAddressChangeEvent?.Invoke(CurrentAddress);
                                }, () =>
                                {
                                    _currentAddress = null;
                                    CurrentAddressChangeEvent?.Invoke(CurrentAddress);
                                }, 10000, false, false
                                );
                            }
                        }
                        else
                        {
                            _currentAddress = null;
                            _currentAddressAcquisition = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        _currentAddress = null;
                        _currentAddressAcquisition = DateTime.MinValue;
                    }

                    // The speed check runs before subscribers are notified, on this thread-pool
                    // thread and inside the lock.
                    SetAndCheckSpeedLimit();

                    LocationChange();

                    location.Dispose();
                }
            });
        }

        private void LocationChange()
        {
            // Subscribers receive a clone. SessionData's SendDriverCurrentLocation is attached in
            // StartAcquireLocation.
            LocationChangeEvent?.Invoke(CurrentLocation?.Clone);
        }

        public void CheckLocationServices()
        {
            GPSStatus _status;
            // Starting reports Trying and not started reports Off. Otherwise the result depends on
            // availability and fix age. The status event always fires, and when GPS is unusable
            // the shift-stop and exit path also runs.
            if (_starting)
                _status = GPSStatus.Trying;
            else if (_started)
            {
                switch (_availability)
                {
                    case Availability.Available:
                        // After three minutes without an accepted fix, the timestamp is reset to
                        // now so the restart fires at most once per three minutes. Availability
                        // drops to TemporarilyUnavailable and subscribers are notified.
                        if ((DateTime.Now - _lastLocationChanged).TotalMinutes >= 3)
                        {
                            _lastLocationChanged = DateTime.Now;
                            _availability = Availability.TemporarilyUnavailable;
                            _status = GPSStatus.Trying;
                            LocationChange();
                            RestartAcquireLocation();
                        }
                        else
                            _status = CurrentLocationAvailable ? GPSStatus.On : GPSIsOn ? GPSStatus.Trying : GPSStatus.Off;
                        break;
                    case Availability.TemporarilyUnavailable:
                        // Already temporarily unavailable: every further three silent minutes,
                        // subscribers are notified again and another restart is attempted.
                        if ((DateTime.Now - _lastLocationChanged).TotalMinutes >= 3)
                        {
                            _lastLocationChanged = DateTime.Now;
                            LocationChange();
                            RestartAcquireLocation();
                        }
                        _status = GPSStatus.Trying;
                        break;
                    case Availability.OutOfService:
                    default:
                        _status = GPSStatus.Off;
                        break;
                }
            }
            else
                _status = GPSStatus.Off;

            OnGPSStatusChangeEvent(_status);

            if (!GPSIsOn)
                FinishIfGPSnotAccessible();
        }

        private void OnGPSStatusChangeEvent(GPSStatus status)
        {
            // Raised on whatever thread called: platform callback, thread pool or UI thread.
            GPSStatusChangeEvent?.Invoke(status);
        }

        public void StartAcquireLocation()
        {
            // All three singletons must exist, since the subscription and the settings checks
            // below read them.
            if (SessionData.I == null || Global.I == null || ServiceSettings.I == null)
                return;

            // With the background setting on and the app in the background, any running
            // acquisition is stopped instead.
            if (ServiceSettings.I?.TurnOffGPSWhenAppInBackground == true && BradeLinLifecycleHandler.AppInBackground == true)
            {
                StopAcquireLocation();
                return;
            }

            if (_started || _starting)
                return;

            // Double-checked under the lock so only one caller moves to starting. The current fix
            // is cleared before registration begins.
            lock (CurrentLocation)
            {
                if (_started || _starting)
                    return;

                _starting = true;
                _started = false;

                CleanupCurrentLocation();
            }

            if (!GPSIsOn)
            {
                // Cleanup resets the _starting flag set above before the shift-stop and exit path
                // runs.
                Cleanup();
                FinishIfGPSnotAccessible();
                return;
            }

            _availability = Availability.TemporarilyUnavailable;

            // Cleanup removes this subscription again. RestartAcquireLocation does not add it, so
            // one subscription spans restarts.
            LocationChangeEvent += SessionData.I.SendDriverCurrentLocation;

            // Registration runs on the UI thread. Each platform call has its own try, so one
            // failure does not skip the rest.
            Global.RunOnUiThread(() =>
            {
                try
                {
                    _locationManager?.SetTestProviderEnabled(locationGPSProvider, false);
                }
                catch
                {
                }
                try
                {
                    _locationManager?.SetTestProviderEnabled(locationNetworkProvider, false);
                }
                catch
                {
                }

                try
                {
                    Bundle extras = new Bundle();
                    extras.PutBoolean("all", true);
                    // Asks the provider to discard its assistance data ("all" set), via the
                    // standard extra command.
                    _locationManager?.SendExtraCommand(locationGPSProvider, "delete_aiding_data", extras);
                }
                catch
                {
                }

                try
                {
                    Bundle extras = new Bundle();
                    extras.PutBoolean("all", true);
                    _locationManager?.SendExtraCommand(locationNetworkProvider, "delete_aiding_data", extras);
                }
                catch
                {
                }

                try
                {
                    if (_locationManager?.IsProviderEnabled(locationGPSProvider) == true)
                    {
                        // Zero minimum time and zero minimum distance ask for every fix. _started
                        // becomes true only if this request succeeds.
                        _locationManager?.RequestLocationUpdates(locationGPSProvider, 0, 0, this);
                        _lastLocationChanged = DateTime.Now;
                        LocationAcquisitionStartTime = DateTime.Now;
                        _started = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
                // The network provider is registered only when assisted GPS is allowed. A success
                // here alone is enough for _started.
                if (ServiceSettings.I?.DriverCanUseAGPS == true)
                {
                    try
                    {
                        if (_locationManager?.IsProviderEnabled(locationNetworkProvider) == true)
                        {
                            _locationManager?.RequestLocationUpdates(locationNetworkProvider, 0, 0, this);
                            _lastLocationChanged = DateTime.Now;
                            LocationAcquisitionStartTime = DateTime.Now;
                            _started = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                }

                // Cleared only after both requests, so status checks during the UI-thread hop
                // report Trying.
                _starting = false;

                if (_started)
                {
                    var time = (DateTime.Now - LastKnownLocationAcquisition).TotalSeconds;
                    // Seeds the current fix from a last known fix between 0 and 4000 seconds old,
                    // about 66.7 minutes. A 30-minute-old fix (1800 s) is used. Because
                    // _lastLocationChanged is set to now, it counts as fresh for three minutes.
                    if (time > 0 && time <= 4000)
                    {
                        var loc = LastKnownLocationManager;
                        if (loc != null)
                        {
                            _lastLocationChanged = DateTime.Now;
                            CurrentLocation?.Set(loc.Latitude, loc.Longitude, loc.Speed);
                            _currentLocationAccuracy = loc.Accuracy;
                            _currentLocationTime = loc.Time;
                            _currentLocationProvider = loc.Provider;
                            loc.Dispose();
                        }
                    }
                }

                // Reports Trying even after seeding; On only comes from later status checks.
                OnGPSStatusChangeEvent(_started ? GPSStatus.Trying : GPSStatus.Off);
            });
        }

        /// <summary>
        /// Same registration as StartAcquireLocation, but only for running, non-emulated
        /// acquisition. Existing updates are removed first. The session subscription and current
        /// fix are left as they are until reseeding. While the flags are flipped,
        /// CurrentLocationAvailable reads false.
        /// </summary>
        public void RestartAcquireLocation()
        {
            if (SessionData.I == null || Global.I == null || ServiceSettings.I == null)
                return;

            if (ServiceSettings.I?.TurnOffGPSWhenAppInBackground == true && BradeLinLifecycleHandler.AppInBackground == true)
            {
                StopAcquireLocation();
                return;
            }

            if (!_started || _starting || EmulationEnabled)
                return;

            lock (CurrentLocation)
            {
                if (!_started || _starting)
                    return;

                _starting = true;
                _started = false;
            }

            if (!GPSIsOn)
            {
                Cleanup();
                FinishIfGPSnotAccessible();
                return;
            }

            Global.RunOnUiThread(() =>
            {
                try
                {
                    // Removes the existing registrations before re-requesting.
                    _locationManager?.RemoveUpdates(this);
                }
                catch
                {
                }
                try
                {
                    _locationManager?.SetTestProviderEnabled(locationGPSProvider, false);
                }
                catch
                {
                }
                try
                {
                    _locationManager?.SetTestProviderEnabled(locationNetworkProvider, false);
                }
                catch
                {
                }

                try
                {
                    Bundle extras = new Bundle();
                    extras.PutBoolean("all", true);
                    _locationManager?.SendExtraCommand(locationGPSProvider, "delete_aiding_data", extras);
                }
                catch
                {
                }

                try
                {
                    Bundle extras = new Bundle();
                    extras.PutBoolean("all", true);
                    _locationManager?.SendExtraCommand(locationNetworkProvider, "delete_aiding_data", extras);
                }
                catch
                {
                }

                try
                {
                    if (_locationManager?.IsProviderEnabled(locationGPSProvider) == true)
                    {
                        _locationManager?.RequestLocationUpdates(locationGPSProvider, 0, 0, this);
                        _lastLocationChanged = DateTime.Now;
                        LocationAcquisitionStartTime = DateTime.Now;
                        _started = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }
                if (ServiceSettings.I?.DriverCanUseAGPS == true)
                {
                    try
                    {
                        if (_locationManager?.IsProviderEnabled(locationNetworkProvider) == true)
                        {
                            _locationManager?.RequestLocationUpdates(locationNetworkProvider, 0, 0, this);
                            _lastLocationChanged = DateTime.Now;
                            LocationAcquisitionStartTime = DateTime.Now;
                            _started = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Exception(ex);
                    }
                }

                _starting = false;

                if (_started)
                {
                    var time = (DateTime.Now - LastKnownLocationAcquisition).TotalSeconds;
                    // Same 4000-second (about 66.7-minute) window as on start. A fresh last known
                    // fix overwrites the kept fix along with its accuracy, time and provider.
                    if (time > 0 && time <= 4000)
                    {
                        var loc = LastKnownLocationManager;
                        if (loc != null)
                        {
                            _lastLocationChanged = DateTime.Now;
                            CurrentLocation?.Set(loc.Latitude, loc.Longitude, loc.Speed);
                            _currentLocationAccuracy = loc.Accuracy;
                            _currentLocationTime = loc.Time;
                            _currentLocationProvider = loc.Provider;
                            loc.Dispose();
                        }
                    }
                }

                OnGPSStatusChangeEvent(_started ? GPSStatus.Trying : GPSStatus.Off);
            });
        }

        public void StopAcquireLocation()
        {
            // Checked again under the lock. _starting stays true until Cleanup resets it, so a
            // concurrent Start returns early.
            if (!_started)
                return;

            lock (CurrentLocation)
            {
                if (!_started)
                    return;

                _started = false;
                _starting = true;
            }

            Cleanup();
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs before the manager is disposed and its field set to null.
            Cleanup();

            _locationManager?.Dispose();
            _locationManager = null;

            base.Dispose(disposing);
        }

        private void Cleanup()
        {
            // Removal is posted to the UI thread like registration. Everything below runs at once
            // on the calling thread. Removing a handler that is not attached is a no-op in C#.
            Global.RunOnUiThread(() =>
            {
                try
                {
                    _locationManager?.RemoveUpdates(this);
                }
                catch
                {
                }
            });

            if (SessionData.I != null)
                LocationChangeEvent -= SessionData.I.SendDriverCurrentLocation;

            CleanupCurrentLocation();

            _started = false;
            _starting = false;
            _availability = Availability.OutOfService;
            OnGPSStatusChangeEvent(GPSStatus.Off);
        }

        private void CleanupCurrentLocation()
        {
            // Resetting the time to 0 and accuracy to the large value lets the next fix pass the
            // 10-second gate and skip the jump check. The stored address itself is kept and hidden
            // by CurrentAddress.
            CurrentLocation?.Set(0, 0, 0);
            LastLocationAcquisition = DateTime.MinValue;

            _lastLocationChanged = DateTime.MinValue;
            _lastSpeedViolationTime = null;

            _currentAddressAcquisition = DateTime.MinValue;

            _currentLocationAccuracy = 6372795f;
            _currentLocationTime = 0;
            _currentLocationProvider = null;
        }

        private static void FinishIfGPSnotAccessible()
        {
            // On shift, a high-priority shift-stop message is sent with the time, coordinates when
            // defined, and the order id when on an order with a positive id and a status before
            // finished.
            if (SessionData.I?.IsOnShift == true)
            {
                DataDriverManageShiftsOperation dataShiftOperation = new DataDriverManageShiftsOperation()
                {
                    Command = DriverManageShiftsOperations.RegisterShiftStopDriverAppGpsOff,
                    Acquired = DateTime.Now,
                };

                var currentLoc = Global.I?.Location?.CurrentLocation?.Clone;
                if (currentLoc?.Defined == true)
                {
                    dataShiftOperation.GPSlat = currentLoc.lat;
                    dataShiftOperation.GPSlon = currentLoc.lon;
                }

                var currentOrder = SessionData.I?.CurrentOrder;
                if (SessionData.I?.IsOnOrder == true && currentOrder != null && currentOrder.OrderId > 0 && currentOrder != null && currentOrder.Stt < OrderStt.OrderFinished)
                    dataShiftOperation.OrderId = currentOrder.OrderId;

                Global.I?.ClientSendMessage(dataShiftOperation, MessageClasses.MsgPriorityHigh);
            }

            // The stop message goes out regardless of this setting. Only the exit dialog depends
            // on it.
            if (ServiceSettings.I?.DriverCanTurnOffGPS == true)
                return;

            // Both the button and the dismiss callbacks exit the application.
            Global.I?.ShowMessageDialog(Resource.String.errGPSnotAccessible, Songs.WarningCritical, false,
                (object s, DialogClickEventArgs e) =>
                {
                    Global.I?.ExitApplication();
                },
                (object s, EventArgs e) =>
                {
                    Global.I?.ExitApplication();
                }
                );
        }

        /// <summary>
        /// Returns false when GPS may be off or when acquisition is running or starting, and otherwise
        /// whether GPS is currently not usable.
        /// </summary>
        public bool CheckGPSIsNotAccessible()
        {
            if (ServiceSettings.I?.DriverCanTurnOffGPS == true)
                return false;

            // Reads both flags under the same lock used to change them as a pair.
            lock (CurrentLocation)
            {
                if (_started || _starting)
                    return false;
            }

            return !GPSIsOn;
        }

        private void SetAndCheckSpeedLimit()
        {
            // SpeedLimit is written on the object Clone returns, and that object is what the
            // warning message is built from.
            var currentLocation = CurrentLocation?.Clone;
            if (!(currentLocation?.Defined ?? false))
                return;

            currentLocation.SpeedLimit = 0;

            if (!CheckSpeedLimit)
            {
                _lastSpeedViolationTime = null;
                return;
            }

            // Takes the first price zone with any region of three or more points containing the
            // position. Without a match, the out-of-zones limit applies; when that is also
            // missing, 0 disables the check.
            var priceZone = ServiceSettings.I?.PriceZones?.FirstOrDefault<OrderCalculations.OrderPriceZone>(x => x?.Regions?.Where(y => y?.Length >= 3).Any(y => GeoInfo.PointInPolygon(y, currentLocation)) == true);
            var currentSpeedLimit = priceZone?.SpeedLimit ?? ServiceSettings.I?.OutOfZonesSpeedLimit ?? 0;
            if (currentSpeedLimit <= 0)
            {
                _lastSpeedViolationTime = null;
                return;
            }

            currentLocation.SpeedLimit = currentSpeedLimit;

            // A tolerance of 0.1 / 3.6 ≈ 0.028 m/s above the limit is allowed. With a limit of
            // 16.67, a speed of 16.69 passes.
            if (currentLocation.Speed <= currentSpeedLimit + 0.1 / 3.6)
            {
                _lastSpeedViolationTime = null;
                return;
            }

            // The first over-limit fix only starts the run; fixes within the next 5 seconds stay
            // silent.
            if (!_lastSpeedViolationTime.HasValue)
            {
                _lastSpeedViolationTime = DateTime.Now;
                _speedViolationMessageShowed = false;
                return;
            }

            if ((DateTime.Now - _lastSpeedViolationTime.Value).TotalSeconds < 5)
                return;

            // The first warning after the grace period shows text. Each later over-limit fix in
            // the same run only plays the sound.
            if (!_speedViolationMessageShowed)
            {
                Global.I?.ShowMessage(MessageBuilder.DriverSpeedViolationString(currentLocation), Songs.UserActionRequired);
                _speedViolationMessageShowed = true;
            }
            else
                AudioPlayer.I?.Play(Songs.UserActionRequired, false, false);
        }

        #region Эмуляция приема геопосицыи

        /// <summary>
        /// While true, platform fixes are ignored and LastKnownLocationManager builds its fix from
        /// the emulation point.
        /// </summary>
        public bool EmulationEnabled { get; private set; }

        public void EmulationSwitch(bool? enabled = null)
        {
            // Outside testing mode emulation is always forced off, whatever the argument.
            if (!NorviVik.Constants.TestingMode)
            {
                EmulationEnabled = false;
                return;
            }

            if (enabled != null)
            {
                // An explicit value equal to the current state only refreshes the start point when
                // on, and turns emulation off when no point can be found.
                if (EmulationEnabled == enabled.Value)
                {
                    if (EmulationEnabled)
                    {
                        EmulationSetup();
                        if (_emuCurrentPoint == null || !_emuCurrentPoint.Defined)
                            EmulationEnabled = false;
                    }
                    return;
                }
                else
                    EmulationEnabled = enabled.Value;
            }
            else
            {
                // A null argument switches running emulation off. When off, it falls through to
                // enable.
                if (EmulationEnabled)
                {
                    EmulationEnabled = false;
                    return;
                }
            }

            // Enabling needs both singletons and a defined start point before the worker thread
            // starts.
            if (Global.I == null || SessionData.I == null)
            {
                EmulationEnabled = false;
                return;
            }

            EmulationSetup();
            if (_emuCurrentPoint == null || !_emuCurrentPoint.Defined)
            {
                EmulationEnabled = false;
                return;
            }

            EmulationEnabled = true;

            // Each enable starts a new thread. The counter in EmulationProcess makes a new thread
            // wait while an older one is still running.
            new System.Threading.Thread(EmulationProcess).Start();
        }

        public void EmulationStop()
        {
            // A running emulation thread notices the cleared flag within about one second and
            // exits its loop.
            EmulationEnabled = false;
            _emuStartPoint = null;
            _emuFinishPoint = null;
            _emuCurrentPoint = null;
        }

        private void EmulationSetup()
        {
            // An order comes first: start at its From point and head for its To point. Without a
            // From point, the walk starts at the To point with no target.
            var currentOrder = SessionData.I?.CurrentOrder;
            if (currentOrder != null)
            {
                ///  Нам дали какой-либо заказ. Это может быть заказ в торгах/процессе/завершающийся/завершенный

                if (currentOrder.From?.Coordinates?.Defined == true)
                    _emuStartPoint = new Point(currentOrder.From.Coordinates);

                if (currentOrder.To?.Coordinates?.Defined == true)
                    _emuFinishPoint = new Point(currentOrder.To.Coordinates);

                if (!(_emuStartPoint?.Defined ?? false))
                {
                    _emuStartPoint = _emuFinishPoint;
                    _emuFinishPoint = null;
                }

                if (_emuStartPoint?.Defined ?? false)
                {
                    ///  Мы определили приемлемые начальные координиаты в зависимости от текущего состояния заказа. Параметры стартовой и конечной точках установлены
                    _emuCurrentPoint = new Point(_emuStartPoint);
                    // Sets the shared fix directly, bypassing the filter in _OnLocationChanged.
                    CurrentLocation?.Set(_emuCurrentPoint.lat, _emuCurrentPoint.lon, _emuCurrentCarSpeed);
                    return;
                }
            }

            // Next comes the stop point: head there from the previous target or the current point,
            // or sit at the stop when neither is defined.
            var stopCoordinates = SessionData.I?.CurrentStopCoordinates;
            if (stopCoordinates?.Defined == true)
            {
                ///  Мы определили начальные координиаты в зависимости от координат точки стоянки. Параметры стартовой и конечной точках установлены
                if (_emuFinishPoint?.Defined ?? false)
                {
                    _emuStartPoint = _emuFinishPoint;
                    _emuFinishPoint = new Point(stopCoordinates);
                }
                else if (_emuCurrentPoint?.Defined ?? false)
                {
                    _emuStartPoint = new Point(_emuCurrentPoint);
                    _emuFinishPoint = new Point(stopCoordinates);
                }
                else
                {
                    _emuStartPoint = new Point(stopCoordinates);
                    _emuFinishPoint = null;
                }

                _emuCurrentPoint = new Point(_emuStartPoint);
                CurrentLocation?.Set(_emuCurrentPoint.lat, _emuCurrentPoint.lon, _emuCurrentCarSpeed);
                return;
            }

            // Last resort is the region centre, accepted only when both coordinates are nonzero.
            // Otherwise the current point is null, which makes callers disable emulation.
            if (Global.I?.Region?.GPScenter != null && (Global.I?.Region?.GPScenter?.Latitude != 0) && (Global.I?.Region?.GPScenter?.Longitude != 0))
            {
                ///  Мы определили начальные координиаты в зависимости от местоположения портала в регионе. Параметры стартовой и конечной точках установлены
                _emuStartPoint = new Point(Global.I.Region.GPScenter.Latitude, Global.I.Region.GPScenter.Longitude);
                _emuFinishPoint = null;
                _emuCurrentPoint = new Point(_emuStartPoint);
                CurrentLocation?.Set(_emuCurrentPoint.lat, _emuCurrentPoint.lon, _emuCurrentCarSpeed);
                return;
            }

            _emuCurrentPoint = null;
        }

        /// <summary>
        /// Counts EmulationProcess threads that have entered. A thread only emits fixes while it is
        /// the only one running.
        /// </summary>
        private int _emulatorProcessStarted;

        private void EmulationProcess()
        {
            ++_emulatorProcessStarted;
            // Waits in 100 ms steps until older threads have left, giving up if emulation is
            // turned off meanwhile.
            while (EmulationEnabled && _emulatorProcessStarted > 1)
            {
                Thread.Sleep(100);
            }
            if (!EmulationEnabled)
            {
                --_emulatorProcessStarted;
                return;
            }

            Global.I?.SetStatusAndShowMessage(Resource.String.msgEmulateGPSenabled, false);

            // The real fix is cleared so the first emulated fix passes the 10-second gate.
            CleanupCurrentLocation();

            EmulationSetup();
            var rnd = new Random();

            while (EmulationEnabled && _emulatorProcessStarted == 1)
            {
                var startPoint = _emuCurrentPoint;
                if (startPoint == null)
                {
                    EmulationEnabled = false;
                    break;
                }

                // Fixes are emitted only while GPS is usable and acquisition has started.
                // Otherwise the loop just sleeps.
                if (GPSIsOn && _started)
                {
                    if (!CurrentLocation.Defined)
                        EmulationSetup();

                    if (!CurrentLocation.Defined)
                    {
                        EmulationEnabled = false;
                        break;
                    }

                    var currentOrder = SessionData.I?.CurrentOrder;

                    // While an order is executing, the fix stays at the order's From point, or the
                    // current point when From is undefined, with speed 0.
                    if (currentOrder != null && currentOrder.Stt == OrderStt.OrderExecuting)
                    {
                        /// Если заказ в процессе выполнения, то псевдо-координаты всегда на координатах начала пути

                        double lat = startPoint.lat, lon = startPoint.lon;
                        if (currentOrder.From?.Coordinates?.Defined == true)
                        {
                            lat = currentOrder.From.Coordinates.lat;
                            lon = currentOrder.From.Coordinates.lon;
                        }

                        _emuCurrentCarSpeed = 0;
                        var loc = new Location("")
                        {
                            Provider = locationGPSProvider,
                            Latitude = lat,
                            Longitude = lon,
                            Speed = _emuCurrentCarSpeed,
                            Time = DateTimeUtils.UnixTimestampMS(DateTime.Now)
                        };
                        _OnLocationChanged(loc);
                    }
                    else
                    {
                        /// В любом другом случае псевдо-координаты будут на координатах конца пути путы то ничего нет

                        if (currentOrder != null && currentOrder.Stt < OrderStt.OrderExecuting)
                            _emuFinishPoint = currentOrder?.From?.Coordinates?.Defined == true ? new Point(currentOrder.From.Coordinates) : null;
                        else
                            _emuFinishPoint = currentOrder?.To?.Coordinates?.Defined == true ? new Point(currentOrder.To.Coordinates) : null;

                        // The target is the pickup point before execution and the destination
                        // otherwise. With no order the target is null, giving a random walk.
                        if (_emuFinishPoint?.Defined == true)
                        {
                            var originalDist = GeoInfo.LinearDistance(startPoint, _emuFinishPoint);
                            for (var i = 0; EmulationEnabled && i < ApproximationAttempts; ++i)
                            {
                                // rnd.Next(-1000, 1000) returns -1000 to 999, so each offset is at
                                // most about ±0.003 degrees. A draw of 500 gives 0.003 × 500 /
                                // 1000 = 0.0015.
                                var lat = LatitudeIncrementBase * rnd.Next(-LatitudeIncrementMax, LatitudeIncrementMax) / 1000.0;
                                var lon = LongitudeIncrementBase * rnd.Next(-LongitudeIncrementMax, LongitudeIncrementMax) / 1000.0;
                                var newPoint = new Point(startPoint.lat + lat, startPoint.lon + lon);
                                var newDist = GeoInfo.LinearDistance(newPoint, _emuFinishPoint);
                                // Up to five random steps are tried. The first one closer to the
                                // target is taken, and the last attempt is taken regardless.
                                if ((newDist < originalDist) || (i >= ApproximationAttempts - 1))
                                {
                                    /// Крайний вариант - переход к конечной точке

                                    _emuCurrentPoint = newPoint;
                                    // Within 100 m of the target, the target is cleared, though
                                    // the next loop pass recomputes it from the order.
                                    if (newDist < FinishReachedDistanceMeters)
                                    {
                                        _emuStartPoint = startPoint;
                                        _emuFinishPoint = null;
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            var lat = LatitudeIncrementBase * rnd.Next(-LatitudeIncrementMax, LatitudeIncrementMax) / 1000.0;
                            var lon = LongitudeIncrementBase * rnd.Next(-LongitudeIncrementMax, LongitudeIncrementMax) / 1000.0;
                            _emuCurrentPoint = new Point(startPoint.lat + lat, startPoint.lon + lon);
                        }

                        // Next(0, 60000) / 3600 gives 0 to just under 16.67 m/s. A draw of 36000
                        // is 10 m/s.
                        _emuCurrentCarSpeed = rnd.Next(CarSpeedMin, CarSpeedMax) / 3600f;

                        // Emits the point chosen on the previous pass; the point just computed is
                        // emitted on the next pass.
                        var payload = new Location("")
                        {
                            Provider = locationGPSProvider,
                            Latitude = startPoint.lat,
                            Longitude = startPoint.lon,
                            Speed = _emuCurrentCarSpeed,
                            Time = DateTimeUtils.UnixTimestampMS(DateTime.Now)
                        };
                        _OnLocationChanged(payload);
                    }
                }

                // Sleeps in one-second slices so switching emulation off takes effect within a
                // second.
                for (var i = 0; EmulationEnabled && i < EmulationStepsInterval; ++i)
                    Thread.Sleep(1000);
            }

            Global.I?.SetStatusAndShowMessage(Resource.String.msgEmulateGPSdisabled, false);
            // Lets a waiting emulation thread proceed.
            --_emulatorProcessStarted;
        }

        /// <summary>
        /// Route state shared by EmulationSetup and EmulationProcess. The current point also feeds
        /// LastKnownLocationManager.
        /// </summary>
        private Point _emuStartPoint = null;
        private Point _emuFinishPoint = null;
        private Point _emuCurrentPoint = null;
        private float _emuCurrentCarSpeed = 0f;

        /// <summary>
        /// Seconds between emulated steps, slept as one-second slices.
        /// </summary>
        private const int EmulationStepsInterval = 5;
        /// <summary>
        /// Degrees per thousand of the random draw. With a maximum draw of 1000 this gives about
        /// 0.003 degrees per step.
        /// </summary>
        private const double LatitudeIncrementBase = 0.003;
        private const int LatitudeIncrementMax = 1000;
        private const double LongitudeIncrementBase = 0.003;
        private const int LongitudeIncrementMax = 1000;
        private const int CarSpeedMin = 0;
        /// <summary>
        /// Divided by 3600 to give speed; 60 000 / 3600 ≈ 16.67 m/s.
        /// </summary>
        private const int CarSpeedMax = 60_000;
        /// <summary>
        /// Random steps tried per pass before the last one is accepted anyway.
        /// </summary>
        private const int ApproximationAttempts = 5;
        /// <summary>
        /// Distance in metres at which the emulated car counts as having reached its target.
        /// </summary>
        private const double FinishReachedDistanceMeters = 100;
        #endregion
    }
}
