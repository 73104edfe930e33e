/*
 * Driver registration screen: a pager of form pages above a register button. A service setting
 * picks the page set, and every lifecycle event is forwarded to each page. Form data is collected
 * from the pages and saved on pause, on instance-state save and before registering. Registering
 * checks each page, asks for confirmation, then sends the data on a worker thread. It waits up to
 * five minutes for a matching result, which the data processor signals through volatile fields.
 * Accepted, waiting or suspended results store the login; in the end the form is enabled again and
 * the client stopped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using BradeLin.UI;
using WelviRex.Xchg;
using NorviVik;
using EvbeBexServerCenter;
using SolvoTia;
using GarvoNo;
using Math = Java.Lang.Math;
using Thread = System.Threading.Thread;

namespace BradeLin.Registration
{
  [Activity]
  public class ActivityRegistration : UIActivity
  {
    public UIViewPager Pager{ get; private set; }
    public RegistrationInnerView CurrentPage => Pager?.CurrentPage as RegistrationInnerView;

    private UIButton _btnRegister;
    private EventHandler<View.LongClickEventArgs> _btnRegisterLongClick;
    private UILinearLayout _footer;

    /// <summary>
    /// Written by AcceptedDataProcessor on the client side and read by the registration thread;
    /// volatile so the waiting loop sees the update.
    /// </summary>
    private volatile DriverRegistrationResult _registrationResult;
    private volatile bool _serverAnswerAccepted;
    
    public DataDriverRegistration RegistrationData{ get; private set; }

    public ActivityRegistration()
    {
      // Loaded in the constructor so the data exists before SetupView builds the pages.
      RegistrationData = StoredDataDriverRegistrationManager.Load();
    }

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
      if (Global.I == null)
      {
        Finish();
        return;
      }
      BradeLinServices.Clear();
    }

    protected override void OnStart()
    {
      if (Pager?.Pages != null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.OnStart();
      base.OnStart();
    }

    protected override void OnRestart()
    {
      if (Pager?.Pages != null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.OnRestart();
      base.OnRestart();
    }

    protected override void OnResume()
    {
      base.OnResume();
      if (!IsRunning)
      {
        // This pattern is true when Global.I is null or an exit was requested; in both cases the
        // screen closes.
        if (Global.I is not {ExitRequested: false}) Finish();
        return;
      }

      try
      {
        if (Global.I is not {ExitRequested: false})
        {
          Finish();
          return;
        }
        // Stops any client left from an earlier attempt before the form is enabled again.
        Global.I?.ClientStop(false);
        SetEnabled( true);
        if (Pager?.Pages != null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.OnResume();
      }
      catch
      {
        // Any failure while resuming closes the screen.
        Finish();
      }
    }

    protected override void OnPause()
    {
      if (Pager?.Pages != null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.OnPause();
      // Pages copy their fields in first, so the saved data holds what was typed.
      RegistrationDataSave();
      base.OnPause();
    }

    protected override void OnStop()
    {
      Global.I?.ClientStop(false);
      if (Pager?.Pages != null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.OnStop();
      base.OnStop();
    }

    protected override void OnDestroy()
    {
      if (Pager?.Pages != null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.OnDestroy();
      Global.I?.ClientStop(false);
      if (_btnRegisterLongClick != null) _btnRegister.LongClick -= _btnRegisterLongClick;
      base.OnDestroy();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
      RegistrationDataSave();
      base.OnSaveInstanceState(outState);
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
      // Only the page shown now receives the result.
      if (null == Pager?.Pages||Pager.Pages.Count<=0)return;
      (Pager.CurrentPage as RegistrationInnerView)?.OnActivityResult(requestCode, resultCode, data);
    }

    protected override void SetupView()
    {
      // No view is built when the global object is missing or exiting; OnCreate or OnResume then
      // closes the screen.
      if (Global.I is not {ExitRequested: false}) return;
      int msFooter = 0;
      _btnRegister = new (this, Resource.String.ButtonRegistration, btnRegister);
      if (NorviVik.Constants.TestingMode)
      {
        // Testing-mode long press swaps in demo data. It clears the pages so RegistrationDataSave
        // skips overwriting that data, then recreates the activity to rebuild them.
        _btnRegisterLongClick = (s, a) =>
                                {
                                  RegistrationData = StoredDataDriverRegistrationManager.LoadDemoData();
                                  Pager?.Pages?.Clear();
                                  Recreate();
                                };
        _btnRegister.LongClick += _btnRegisterLongClick;
      }

      UILinearLayout layout = new (this, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
      layout.AddView(new UIGroupHeader(this, Resource.String.RegistrationTitle));
      // Measure(0, 0) asks for the natural height, which is taken from the work height together
      // with the footer's.
      layout.Measure(0, 0);
      msFooter += layout.MeasuredHeight;
      _footer = new (this, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
      _footer.SetPadding(_footer.PaddingLeft, UIConstants.GroupDelimiterSizePX, _footer.PaddingRight, _footer.PaddingBottom);
      _footer.AddView(_btnRegister);
      _footer.Measure(0, 0);
      _footer.SetGravity(GravityFlags.Bottom);
      msFooter += _footer.MeasuredHeight;
      // The pager gets what remains: work height 1000 px, header 80 and footer 120 leave 800 px.
      Pager = new (this, false, WorkHeightPX - msFooter);
      SetupPages();
      SetEnabled(true);
      layout.AddView(Pager);
      layout.AddView(_footer);
      base.SetupView(layout, false);
    }

    private void SetupPages()
    {
      // Simplified registration uses four pages, otherwise thirteen; a missing settings object
      // means the full set.
      if (Common.ServiceSettings.I?.DriverSimplifiedRegistration??false)
      {
        Pager.AddPage(typeof(RegistrationInnerCommonView));
        Pager.AddPage(typeof(RegistrationInnerDriverPhotoView));
        Pager.AddPage(typeof(RegistrationInnerCarView));
        Pager.AddPage(typeof(RegistrationInnerCarPhotoSideView));
      }
      else
      {
        Pager.AddPage(typeof(RegistrationInnerCommonView));
        Pager.AddPage(typeof(RegistrationInnerPassportView));
        Pager.AddPage(typeof(RegistrationInnerDriverLicenseView));
        Pager.AddPage(typeof(RegistrationInnerAdditionalView));
        Pager.AddPage(typeof(RegistrationInnerDriverPhotoView));
        Pager.AddPage(typeof(RegistrationInnerDriverLicensePhotoFrontView));
        Pager.AddPage(typeof(RegistrationInnerDriverLicensePhotoBackView));
        Pager.AddPage(typeof(RegistrationInnerCarView));
        Pager.AddPage(typeof(RegistrationInnerCarPhotoSideView));
        Pager.AddPage(typeof(RegistrationInnerCarPhotoFrontView));
        Pager.AddPage(typeof(RegistrationInnerCarPhotoCabinView));
        Pager.AddPage(typeof(RegistrationRegCertPhotoFrontSide));
        Pager.AddPage(typeof(RegistrationRegCertPhotoBackSide));
      }
    }

    private void btnRegister(object sender, EventArgs eventArgs)
    {
      RegistrationDataSave();
      // Saved before the checks, so the fields are kept even when a page rejects them.
      if (!CanRegister()) return;
      UIDialogYesNo.Show(Resource.String.RegistrationConfirmation, (s, a) =>
                                                                   {
                                                                     DoRegistration();
                                                                   });
    }

    private void DoRegistration()
    {
      // A disabled button means a registration is already running, so a second confirmation does
      // nothing.
      if (!_btnRegister.Enabled) return;
      SetEnabled(false);
      _serverAnswerAccepted = false;
      RegistrationData.ProviderId = Global.I?.Service?.Id.ToString();
      // Kept before the thread starts so testing mode can store it after the answer.
      string password = RegistrationData.Password;
      try
      {
        Global.I?.ClientStart(300000);
        Global.I?.ClientSetDataProcessor(AcceptedDataProcessor);
        new Thread(_Register).Start();
        return;

        void _Register()
        {
          int count = 0;
          // Waits at most 300 steps of 10 ms, about 3 s, for the client to start and come online.
          // The message is sent afterwards even if it never did.
          while ((!(Global.I?.ClientOnline??false)||!(Global.I?.ClientStarted??false))&&count<300) // waiting for server
          {
            Thread.Sleep(10);
            count++;
          }
          Global.I?.ClientSendMessage(RegistrationData);
          DateTime start = DateTime.Now;
          // Ends when the processor flags an answer, the client stops, or five minutes pass.
          while (!_serverAnswerAccepted && (Global.I?.ClientStarted??false))
          {
            DateTime now = DateTime.Now;
            if (!(Global.I?.ClientError??false) && now >= start && (int) (now - start).TotalSeconds >= 1) Global.I?.SetStatus(Resource.String.StatusSendingData);
            // A clock that moved backwards fails this test and takes the timeout branch.
            if (now >= start && (now - start).TotalMilliseconds < 300000)
            {
              Thread.Sleep(100);
              continue;
            }
            Global.I?.SetStatusAndShowMessage(Resource.String.StatusTimeout);
            break;
          }

          if (_serverAnswerAccepted)
          {
            new RegistrationResult(_registrationResult).Show();
            // Only these three results store the login; any other result leaves user data
            // unchanged.
            switch (_registrationResult)
            {
              case DriverRegistrationResult.Suspended:
              case DriverRegistrationResult.WaitingForModerator:
              case DriverRegistrationResult.Accepted:
                if (Global.I != null)
                {
                  Global.I.UserData.Login = RegistrationData.Login;
                  // Only testing mode keeps the password; otherwise it is cleared.
                  if (NorviVik.Constants.TestingMode)
                  {
                    Global.I.UserData.Password = password;
                    Global.I.UserData.KeepPassword = true;
                  }
                  else Global.I.UserData.Password = null;
                }
                UserDataSave();
                break;
            }
          }
          // The button belongs to the UI thread, but this code runs on the worker thread.
          RunOnUiThread(() =>
                        {
                          SetEnabled(true);
                        });
          Global.I?.ClientStop(false);
        }
      }
      catch
      {
        // Reached only if starting the client or thread throws; the thread itself never runs this.
        SetEnabled(true);
        Global.I?.ClientStop(false);
      }
    }

    /// <summary>
    /// Called with incoming client messages and returns null every time. It flags an answer only
    /// when the tag is the registration result and the login matches the one sent. Data that cannot
    /// be deserialized is logged and ignored.
    /// </summary>
    private DataTransport AcceptedDataProcessor(DataTransport message)
    {
      DataDriverRegistrationResult reg;
      try
      {
        reg = JsonConvert.DeserializeObject<DataDriverRegistrationResult>(message.Data);
      }
      catch (Exception exception)
      {
        EvbeBexConfig.Logger.Exception(exception);
        EvbeBexConfig.Logger.Add($"Deserialized data:\r\n{message.Data}");
        return null;
      }
      if (reg.Tag!=Tags.DriverRegistrationResult.ToString()) return null;
      if (reg.Login!=RegistrationData.Login) return null;
      _registrationResult = reg.Result;
      // The result is written before the flag, so the waiting thread sees it once the flag is set.
      _serverAnswerAccepted = true;
      return null;
    }

    /// <summary>
    /// Checks pages in order and stops at the first failure, showing that page and focusing the
    /// control it names.
    /// </summary>
    private bool CanRegister()
    {
      if (Pager?.Pages != null)
        for (int index = 0; index < Pager.Pages.Count; index++)
          if (!((RegistrationInnerView)Pager.Pages![index]).CanRegister(out View focusTo))
          {
            Pager.SetCurrentItem(index, false);
            focusTo?.RequestFocus();
            return false;
          }

      Global.I?.SetStatus();
      return true;
    }

    private void SetEnabled(bool enabled)
    {
      if (Pager?.Pages != null)
        foreach (IUIPagerInnerView view in Pager.Pages)
          ((RegistrationInnerView)view)?.SetEnabled(enabled);
      _btnRegister.Enabled = enabled;
    }

    private void RegistrationDataSave()
    {
      // In testing mode with no pages, saving is skipped so the demo data is not overwritten.
      if (NorviVik.Constants.TestingMode && !(Pager?.Pages?.Count > 0)) return;
      if (Pager?.Pages!=null) foreach (IUIPagerInnerView view in Pager.Pages) ((RegistrationInnerView)view)?.RegistrationDataSave(RegistrationData);
      StoredDataDriverRegistrationManager.Save();
    }
  }
}
