/*
 * Base class for one page in the registration pager. Each page supplies its view, title, check,
 * enable switch and a step that copies its fields into the shared data. It may also override the
 * empty hooks the activity forwards.
 */
using Android.App;
using Android.Content;
using Android.Views;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Registration
{
  public abstract class RegistrationInnerView : IUIPagerInnerView
  {
    public abstract View View { get; }
    public abstract string Title{ get; }

    /// <summary>
    /// Returns false, with the control to focus, when this page blocks registration.
    /// </summary>
    public abstract bool CanRegister(out View focusTo);
    public abstract void SetEnabled(bool enabled);
    public abstract void RegistrationDataSave(DataDriverRegistration data);

    public virtual void PageSelected(){}
    public virtual void OtherPageSelected(){}
    public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) {}
    public virtual void OnStart() {}
    public virtual void OnRestart() {}
    public virtual void OnResume() {}
    public virtual void OnPause() {}
    public virtual void OnStop() {}
    public virtual void OnDestroy() {}
  }
}
