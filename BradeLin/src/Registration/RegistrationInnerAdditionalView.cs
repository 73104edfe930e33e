/*
 * Builds the extra-details page of driver registration and saves it back. The constructor stacks
 * labelled editors for four phones, working period, gender, a note and the registrar name in a
 * linear layout inside a scroll view. Each editor starts from the matching value of the activity's
 * DataDriverRegistration. CanRegister checks the phone boxes in a fixed order, SetEnabled switches
 * every editor together, and RegistrationDataSave copies the current values into a given data
 * object. All three rely on the fields the constructor fills.
 */
using Android.Text;
using Android.Views;
using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIConstants;
using BradeLin.UI.Application;
using WelviRex;
using WelviRex.App;
using WelviRex.Xchg;

namespace BradeLin.Registration
{
  public class RegistrationInnerAdditionalView : RegistrationInnerView
  {
    /// <summary>
    /// Reads the initial values once, from mainView.RegistrationData. Later edits stay in the
    /// editors until RegistrationDataSave copies them out.
    /// </summary>
    public RegistrationInnerAdditionalView(ActivityRegistration mainView)
    {
      DataDriverRegistration regData = mainView.RegistrationData;
      UILinearLayout viewLinear = new UILinearLayout(mainView, WRAP_CONTENT, MATCH_PARENT);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelContactPhone));
      // ServiceSettings.I?.PhoneMask is null when no settings instance exists, and that null is
      // passed on to every phone box.
      _edtContactPhone = new UIMaskedPhoneEditBox(mainView, regData.ContactPhone, ServiceSettings.I?.PhoneMask);
      viewLinear.AddView(_edtContactPhone);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelHomePhone));
      _edtHomePhone = new UIMaskedPhoneEditBox(mainView, regData.HomePhone, ServiceSettings.I?.PhoneMask);
      viewLinear.AddView(_edtHomePhone);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelAddPhone1));
      _edtAddPhone1 = new UIMaskedPhoneEditBox(mainView, regData.AddPhone1, ServiceSettings.I?.PhoneMask);
      viewLinear.AddView(_edtAddPhone1);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelAddPhone2));
      _edtAddPhone2 = new UIMaskedPhoneEditBox(mainView, regData.AddPhone2, ServiceSettings.I?.PhoneMask);
      viewLinear.AddView(_edtAddPhone2);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelWorkingPeriod));
      _edtWorkingPeriod = new UINumberEditBox(mainView, regData.WorkingPeriod, 0, true);
      viewLinear.AddView(_edtWorkingPeriod);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.DriverGender));
      _selGender = new UIComboBoxGender(mainView, (int)regData.Gender, Resource.String.DriverGender_);
      viewLinear.AddView(_selGender);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelNote));
      _edtNote = new UIMultiLineEditBox(mainView, MATCH_PARENT, regData.DrvNote, 1024);
      viewLinear.AddView(_edtNote);

      viewLinear.AddView(new UILabelField(mainView, Resource.String.LabelRegistrarFIO));
      _edtRegistrar = new UINameEditBox(mainView, regData.Registrar);
      viewLinear.AddView(_edtRegistrar);

      // The scroll view holds the whole field list so it can scroll when it is taller than the
      // screen. _view only wraps the scroll view and is what View returns.
      UIScrollView _viewScroll = new UIScrollView(mainView, MATCH_PARENT);
      _viewScroll.AddView(viewLinear);

      _view = new UILinearLayout(mainView, WRAP_CONTENT, MATCH_PARENT);
      _view.AddView(_viewScroll);
    }

    public override View View { get => _view; }
    /// <summary>
    /// Reads the string through _view.Resources, so it depends on the constructor having built
    /// _view.
    /// </summary>
    public override string Title => _view.Resources.GetString(Resource.String.TitleDriverAdditionalInformation);

    /// <summary>
    /// An empty or whitespace phone passes; only a box with text that is not Filled fails. Checks
    /// run contact, home, add 1, add 2, and the first failure wins. For example, if contact is
    /// empty and home is half typed, the home message is shown, focusTo is the home box, and the
    /// result is false.
    /// </summary>
    public override bool CanRegister(out View focusTo)
    {
      if (!string.IsNullOrWhiteSpace(_edtContactPhone.RawText) && !_edtContactPhone.Filled)
      {
        Global.I?.SetStatusAndShowMessage(Resource.String.EditBoxContactPhoneInvalid);
        focusTo = _edtContactPhone;
        return false;
      }
      if (!string.IsNullOrWhiteSpace(_edtHomePhone.RawText) && !_edtHomePhone.Filled)
      {
        Global.I?.SetStatusAndShowMessage(Resource.String.EditBoxHomePhoneInvalid);
        focusTo = _edtHomePhone;
        return false;
      }
      if (!string.IsNullOrWhiteSpace(_edtAddPhone1.RawText) && !_edtAddPhone1.Filled)
      {
        Global.I?.SetStatusAndShowMessage(Resource.String.EditBoxAddPhone);
        focusTo = _edtAddPhone1;
        return false;
      }
      if (!string.IsNullOrWhiteSpace(_edtAddPhone2.RawText) && !_edtAddPhone2.Filled)
      {
        Global.I?.SetStatusAndShowMessage(Resource.String.EditBoxAddPhone2);
        focusTo = _edtAddPhone2;
        return false;
      }
      // Reached only when every phone is empty or completely filled, so there is nothing to focus.
      focusTo = null;
      return true;
    }

    // установить статус доступности элементов редактирования (используется в момент пакетной передачи данных)
    public override void SetEnabled(bool enabled)
    {
      _edtContactPhone.Enabled = enabled;
      _edtHomePhone.Enabled = enabled;
      _edtAddPhone1.Enabled = enabled;
      _edtAddPhone2.Enabled = enabled;
      _edtWorkingPeriod.Enabled = enabled;
      _selGender.Enabled = enabled;
      _edtNote.Enabled = enabled;
      _edtRegistrar.Enabled = enabled;
    }

    // записать резултат 
    public override void RegistrationDataSave(DataDriverRegistration data)
    {
      // Writes into the object passed in, in place; the activity's own RegistrationData changes
      // only if that same object is given.
      DataDriverRegistration regData = data;

      // Stores RawText, the same property CanRegister checks, not the displayed text.
      regData.ContactPhone = _edtContactPhone?.RawText;
      regData.HomePhone = _edtHomePhone?.RawText;
      regData.AddPhone1 = _edtAddPhone1?.RawText;
      regData.AddPhone2 = _edtAddPhone2?.RawText;
      // Falls back to 0 when the box yields no integer.
      regData.WorkingPeriod = _edtWorkingPeriod?.ValueInt32 ?? 0;

      // Falls back to Gender.unknown when nothing is selected.
      regData.Gender = _selGender?.SelectedValue ?? WelviRex.App.Enums.Gender.unknown;
      regData.DrvNote = _edtNote?.Text;
      regData.Registrar = _edtRegistrar?.Text;
    }

    private readonly UILinearLayout _view;
    private readonly UIMaskedPhoneEditBox _edtContactPhone;
    private readonly UIMaskedPhoneEditBox _edtHomePhone;
    private readonly UIMaskedPhoneEditBox _edtAddPhone1;
    private readonly UIMaskedPhoneEditBox _edtAddPhone2;
    private readonly UINumberEditBox _edtWorkingPeriod;
    private readonly UIComboBoxGender _selGender;
    private readonly UIEditBox _edtNote;
    private readonly UIEditBox _edtRegistrar;
  }
}
