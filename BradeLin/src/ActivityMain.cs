/*
 * Launcher activity that shows one image and, on resume, starts a background thread to get the app
 * ready before opening the login screen. That thread disposes old database and audio instances,
 * clears cached culture and time zone data, and waits for the global object to exist. It then
 * retries service initialization until it succeeds or the activity is stopped. Unless a restart is
 * under way, it keeps the splash up for about two seconds from the start before opening login.
 * Three taps on the image before loading finishes turn on testing mode.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using BradeLin.Platform;
using BradeLin.UI;
using WelviRex.Exceptions;
using EvbeBexConfig;
using NorviVik;
using EvbeBexServerCenter;
using SolvoTia;
using Exception = System.Exception;
using Math = System.Math;

namespace BradeLin
{
  [Activity(MainLauncher = true)]
  public class ActivityMain : UIActivity
  {
    /// <summary>
    /// Tap-count state for the hidden testing switch: each tap moves one step, the third tap sets
    /// testing mode, and Done ignores further taps.
    /// </summary>
    private enum ModeSwitchStt { Start, FirstClick, SecondClick, Done }

    private readonly BradeLinServices _taxiServices = new BradeLinServices();
    private ImageView _imageView;
    private EventHandler _imageViewClick;
    /// <summary>
    /// Stops a second initialization thread from starting; only DoInitialize sets and clears it.
    /// </summary>
    private bool _initializing;
    private ModeSwitchStt _modeSwitchStt;
    /// <summary>
    /// Set by DoTermination; the init loop and the checks after it read it to give up.
    /// </summary>
    private bool _stop;

    protected override void OnCreate(Bundle bundle)
    {
      // DoTermination sets _stop, so it is cleared two lines below to let a new initialization
      // run.
      DoTermination();
      Constants.TestingMode = false;
      Constants.DebugNetwork = false;
      Constants.DebugGPSEmulation = false;
      _stop = false;
      _modeSwitchStt = ModeSwitchStt.Start;
      Startup.Initialization.Do(true);
      base.OnCreate(bundle);
    }

    protected override void OnResume()
    {
      base.OnResume();
      if (!IsRunning) return;
      Global.I?.ClientStop(false);
      _modeSwitchStt = ModeSwitchStt.Start;
      // The check outside the lock is a shortcut; DoInitialize checks the flag again under a lock.
      if (!_initializing) new Thread(DoInitialize).Start();
    }

    protected override void OnDestroy()
    {
      // Full cleanup only when an exit was requested; otherwise services are left running.
      if (Global.I is {ExitRequested: true}) DoTermination();
      if (_imageView != null) _imageView.Click -= _imageViewClick;
      base.OnDestroy();
    }

    private void DoInitialize()
    {
      if (_initializing) return;
      // Double-checked flag: only one thread gets past the locked test and sets it.
      lock (this)
        if (_initializing)
          return;
        else
          _initializing = true;
      Common.SQLiteDB.I?.Dispose();
      AudioPlayer.I?.Dispose();
      CleanupTimeData();
      DateTime reg = DateTime.Now;
      while (Global.I == null) Thread.Sleep(100);
      Global.I?.StartApplication();
      SetStatus(Resource.String.StatusWaitingGPS);
      bool loaded = false;
      // Each failure only updates the status text and loops again at once, with no pause between
      // attempts.
      while (!_stop && !loaded)
      {
        try
        {
          _taxiServices.Init();
          loaded = true;
        }
        catch (ServerError)
        {
          SetStatus(Resource.String.StatusErrorInRequest);
        }
        catch (NetworkError)
        {
          SetStatus(Resource.String.StatusNetworkError);
        }
        catch (Exception ex)
        {
          Logger.Exception(ex);
          SetStatus(Resource.String.StatusErrorLoadingData);
        }

        // If Init threw, a true result from Load also ends the loop.
        if (!loaded) loaded = _taxiServices.Load();
      }

      if (_stop)
      {
        _initializing = false;
        return;
      }

      // Done also freezes the tap switch, so taps after loading no longer count.
      _modeSwitchStt = ModeSwitchStt.Done;
      if (!(Global.I?.Restarting ?? false))
      {
        DateTime now = DateTime.Now;
        // Pads the splash to about two seconds. After 0.7 s, the cast gives 0 and it sleeps 2000
        // ms, so the total reaches about 2.7 s; after 1.5 s it sleeps 1000 ms. If the clock moved
        // backwards, it does not wait.
        if (now >= reg && (now - reg).TotalSeconds < 2) Thread.Sleep((2 - (int) (now - reg).TotalSeconds) * 1000);
      }


      // Checked again because termination may have happened during the pause.
      if (_stop)
      {
        _initializing = false;
        return;
      }

      _initializing = false;
      StartActivity(typeof(ActivityLogin));
    }

    private void DoTermination()
    {
      // Set first, so a running init loop stops even when the checks below return early.
      _stop = true;
      if (!NorviVik.Platform.Initialized) return;
      if (Global.I == null) return;
      _taxiServices.Abort();
      MaintenanceLog.Abort();
      MaintenanceFeedback.Abort();
      Common.SQLiteDB.I?.Dispose();
      AudioPlayer.I?.Dispose();
      Global.I?.UserLoginStatus(false);
    }

    /// <summary>
    /// Drops cached culture and time zone data so later date and time work uses current system
    /// settings.
    /// </summary>
    private static void CleanupTimeData()
    {
      Thread.CurrentThread.CurrentCulture?.ClearCachedData();
      Thread.CurrentThread.CurrentUICulture?.ClearCachedData();
      CultureInfo.CurrentCulture?.ClearCachedData();
      CultureInfo.CurrentUICulture?.ClearCachedData();
      CultureInfo.InvariantCulture?.ClearCachedData();
      CultureInfo.DefaultThreadCurrentCulture?.ClearCachedData();
      CultureInfo.DefaultThreadCurrentUICulture?.ClearCachedData();
      TimeZoneInfo.ClearCachedData();
    }

    protected override void SetupView()
    {
      _modeSwitchStt = ModeSwitchStt.Start;
      _imageView = new ImageView(this);
      _imageView.SetImageResource(Resource.Drawable.yellowmiddle);
      _imageView.SetScaleType(ImageView.ScaleType.FitCenter);
      _imageViewClick = (s, a) =>
      {
        switch (_modeSwitchStt)
        {
          case ModeSwitchStt.Start:
            _modeSwitchStt = ModeSwitchStt.FirstClick;
            break;
          case ModeSwitchStt.FirstClick:
            _modeSwitchStt = ModeSwitchStt.SecondClick;
            break;
          case ModeSwitchStt.SecondClick:
            _modeSwitchStt = ModeSwitchStt.Done;
            // Later screens read this flag, for example the demo-data long press on the
            // registration button.
            Constants.TestingMode = true;
            break;
        }
      };
      _imageView.Click += _imageViewClick;
      base.SetupView(_imageView);
    }
  }
  [Application(Debuggable = false)]
  public class BradeLinApplication : Application
  {
    /// <summary>
    /// Constructor the Android runtime needs to wrap an existing Java instance.
    /// </summary>
    public BradeLinApplication(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public override void OnCreate()
    {
      RegisterActivityLifecycleCallbacks(new BradeLinLifecycleHandler());
    }
  }
}
