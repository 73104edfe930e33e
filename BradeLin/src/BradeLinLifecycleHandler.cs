/*
 * Counts activity start, stop, resume and pause callbacks across the whole process in static
 * counters. It reports state by comparing pairs: 3 starts and 2 stops means some activity is
 * visible.
 */
using Android.App;
using Android.OS;

namespace BradeLin
{
  public class BradeLinLifecycleHandler : Java.Lang.Object, Application.IActivityLifecycleCallbacks
  {
    /// <summary>
    /// Counters only grow, and because they are static the properties need no instance.
    /// </summary>
    private static int _Resumed;
    private static int _Paused;
    private static int _Started;
    private static int _Stopped;
    public static bool AppVisible => _Started > _Stopped;
    public static bool AppInForeground => _Resumed > _Paused;
    public static bool AppInBackground => !AppInForeground;

    public void OnActivityCreated(Activity activity, Bundle savedInstanceState) { }
    public void OnActivityDestroyed(Activity activity) { }

    public void OnActivityResumed(Activity activity)
    {
      _Resumed += 1;
    }

    public void OnActivityPaused(Activity activity)
    {
      _Paused += 1;
    }

    public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }

    public void OnActivityStarted(Activity activity)
    {
      _Started += 1;
    }

    public void OnActivityStopped(Activity activity)
    {
      _Stopped += 1;
    }
  }
}
