/*
 * Lazily fetches Android system service handles from the application context and caches each one
 * in a static field for the life of the process. Every getter uses the same double-checked pattern
 * on one shared lock: return the cached value if set; otherwise lock, check again, call
 * GetSystemService and convert the Java object with JavaCast. A failed lookup returns null and
 * leaves the field empty, so the next access tries again. WakeLock builds on PowerManager, so it
 * can only be created when PowerManager resolves.
 */
using Android.OS;
using Android.OS.Storage;
using Android.Runtime;


namespace BradeLin.Common
{
  internal static class SystemServices
  {
    #region Variables

    /// <summary>
    /// One lock serves all services. When a getter calls another getter, as WakeLock does, it
    /// re-enters the lock on the same thread, which Monitor allows.
    /// </summary>
    private static readonly object _lock = new object ();


    private static Android.OS.PowerManager _powerManager = null;
    /// <summary>
    /// The bare catch turns any exception from the lookup or the cast into a null result, so
    /// callers must check for null.
    /// </summary>
    public static Android.OS.PowerManager PowerManager
    {
      get
      {
        if (_powerManager != null)
          return _powerManager;
        else
        {
          lock (_lock)
          {
            if (_powerManager != null)
              return _powerManager;
            else
            {
              try
              {
                // JavaCast converts the returned Java object into the managed PowerManager wrapper
                // type.
                _powerManager = Android.App.Application.Context.GetSystemService (Android.Content.Context.PowerService).JavaCast<Android.OS.PowerManager> ();
                return _powerManager;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.PowerManager


    private static Android.OS.PowerManager.WakeLock _wakeLock = null;
    /// <summary>
    /// A single shared wake lock built with the Full, AcquireCausesWakeup and OnAfterRelease flags
    /// and the tag BradeLin::WakeUpLock. The getter only creates it; acquiring and releasing are
    /// left to callers. Because all callers get the same object, one caller's release affects the
    /// others.
    /// </summary>
    public static Android.OS.PowerManager.WakeLock WakeLock
    {
      get
      {
        if (_wakeLock != null)
          return _wakeLock;
        else
        {
          lock (_lock)
          {
            if (_wakeLock != null)
              return _wakeLock;
            else
            {
              try
              {
                // PowerManager is read while _lock is held. If it returns null, _wakeLock stays
                // null and null is returned, so a later access retries.
                _wakeLock = PowerManager?.NewWakeLock (WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup |
                    WakeLockFlags.OnAfterRelease, "BradeLin::WakeUpLock");
                return _wakeLock;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.WakeLock


    private static Android.App.KeyguardManager _keyguardManager = null;
    /// <summary>
    /// The same lazy lookup for KeyguardService, returning null on failure.
    /// </summary>
    public static Android.App.KeyguardManager KeyguardManager
    {
      get
      {
        if (_keyguardManager != null)
          return _keyguardManager;
        else
        {
          lock (_lock)
          {
            if (_keyguardManager != null)
              return _keyguardManager;
            else
            {
              try
              {
                _keyguardManager = Android.App.Application.Context.GetSystemService (Android.Content.Context.KeyguardService).JavaCast<Android.App.KeyguardManager> ();
                return _keyguardManager;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.KeyguardManager


    private static Android.App.ActivityManager _activityManager = null;
    /// <summary>
    /// The ActivityService handle, cached after the first successful lookup.
    /// </summary>
    public static Android.App.ActivityManager ActivityManager
    {
      get
      {
        if (_activityManager != null)
          return _activityManager;
        else
        {
          lock (_lock)
          {
            if (_activityManager != null)
              return _activityManager;
            else
            {
              try
              {
                _activityManager = Android.App.Application.Context.GetSystemService (Android.Content.Context.ActivityService).JavaCast<Android.App.ActivityManager> ();
                return _activityManager;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.ActivityManager


    private static Android.Net.ConnectivityManager _connectivityManager = null;
    /// <summary>
    /// The ConnectivityService handle; after the first success, the cached manager is reused for
    /// the whole process.
    /// </summary>
    public static Android.Net.ConnectivityManager ConnectivityManager
    {
      get
      {
        if (_connectivityManager != null)
          return _connectivityManager;
        else
        {
          lock (_lock)
          {
            if (_connectivityManager != null)
              return _connectivityManager;
            else
            {
              try
              {
                _connectivityManager = Android.App.Application.Context.GetSystemService (Android.Content.Context.ConnectivityService).JavaCast<Android.Net.ConnectivityManager> ();
                return _connectivityManager;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.ConnectivityManager


    private static Android.OS.Vibrator _vibrator = null;
    /// <summary>
    /// The VibratorService handle; a lookup that throws yields null rather than an exception.
    /// </summary>
    public static Android.OS.Vibrator Vibrator
    {
      get
      {
        if (_vibrator != null)
          return _vibrator;
        else
        {
          lock (_lock)
          {
            if (_vibrator != null)
              return _vibrator;
            else
            {
              try
              {
                _vibrator = Android.App.Application.Context.GetSystemService (Android.Content.Context.VibratorService).JavaCast<Android.OS.Vibrator> ();
                return _vibrator;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.Vibrator


    private static Android.Views.InputMethods.InputMethodManager _inputMethodManager = null;
    /// <summary>
    /// The InputMethodService handle, resolved from the application context rather than from an
    /// activity.
    /// </summary>
    public static Android.Views.InputMethods.InputMethodManager InputMethodManager
    {
      get
      {
        if (_inputMethodManager != null)
          return _inputMethodManager;
        else
        {
          lock (_lock)
          {
            if (_inputMethodManager != null)
              return _inputMethodManager;
            else
            {
              try
              {
                _inputMethodManager = Android.App.Application.Context.GetSystemService (Android.Content.Context.InputMethodService).JavaCast<Android.Views.InputMethods.InputMethodManager> ();
                return _inputMethodManager;
              }//try
              catch
              {
                return null;
              }//catch
            }//else
          }//lock
        }//else
      }//get
    }//static SystemServices.InputMethodManager

    #endregion
  }//class SystemServices
}//namespace BradeLin.Common
