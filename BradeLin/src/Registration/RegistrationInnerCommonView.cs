/*
 * Builds the account page of the registration wizard, checks its fields and stores them. The
 * constructor fills the boxes from the activity's RegistrationData, may prefill the work phone
 * from the device number, and adds a registrar box only in simplified registration. CanRegister
 * checks the fields in page order and stops at the first failure, showing a status message and
 * returning the box to focus. RegistrationDataSave copies the box texts back into a
 * DataDriverRegistration, and SetEnabled switches all the boxes together.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.Xchg;
using R = BradeLin.Resource;

namespace BradeLin.Registration
{
    /// <summary>
    /// Account page: login, password twice, names, work phone, plus a registrar field that appears
    /// only in simplified registration.
    /// </summary>
    public class RegistrationInnerCommonView : RegistrationInnerView
    {
        /// <summary>
        /// Allows Latin and Cyrillic letters, digits, underscore, @ and dot. Because of the *
        /// quantifier an empty login also matches, and the empty check before it catches that case.
        /// </summary>
        private static readonly Regex _loginVerify = new Regex(@"^[a-zA-Zа-яА-Я0-9_@\.]*$", RegexOptions.Singleline | RegexOptions.Compiled);
        private readonly UIEditBox _edtFirstName;
        private readonly UIEditBox _edtLastName;
        private readonly UIEditBox _edtLogin;
        private readonly UIEditBox _edtMiddleName;
        private readonly UIEditBox _edtPassword;
        /// <summary>
        /// Stays null when simplified registration is off while the page is built, and is never
        /// created later.
        /// </summary>
        private readonly UIEditBox _edtRegistrar;
        private readonly UIEditBox _edtRetypePassword;
        private readonly UIMaskedPhoneEditBox _edtWorkPhone;
        private readonly UILinearLayout _view;


        /// <summary>
        /// Both password boxes start from the same stored password, so a user coming back to the
        /// page sees them already matching.
        /// </summary>
        public RegistrationInnerCommonView(ActivityRegistration mainView)
        {
            var r = mainView.RegistrationData;
            var l = new UILinearLayout(mainView, -2, -1)
            {
                new UILabelField(mainView, R.String.arcwview_Login_label, false, -1),
                (_edtLogin = new UINameEditBox(mainView, r.Login, 0, null)),
                new UILabelField(mainView, R.String.arcwview_Password_label, false, -1),
                (_edtPassword = new UIPasswordEditBox(mainView, r.Password, 0, null)),
                new UILabelField(mainView, R.String.arcwview_RetypePassword_label, false, -1),
                (_edtRetypePassword = new UIPasswordEditBox(mainView, r.Password, 0, null)),
                new UILabelField(mainView, R.String.arcwview_FirstName_label, false, -1),
                (_edtFirstName = new UINameEditBox(mainView, r.FirstName, 64, null)),
                new UILabelField(mainView, R.String.arcwview_LastName_label, false, -1),
                (_edtLastName = new UINameEditBox(mainView, r.LastName, 64, null)),
                new UILabelField(mainView, R.String.arcwview_MiddleName_label, false, -1),
                (_edtMiddleName = new UINameEditBox(mainView, r.MiddleName, 64, null)),

            };
            // Prefills the work phone from the device number only when no phone is stored and a
            // mask exists.
            if (string.IsNullOrWhiteSpace(r.WorkPhone) &&
                !string.IsNullOrWhiteSpace(NorviVik.Platform.MyPhoneNumber) &&
                !string.IsNullOrWhiteSpace(ServiceSettings.I?.PhoneMask))
            {
                // Keeps only the digits, so a number written as +7 (916) 123-45-67 becomes
                // 79161234567 before it is cut to the mask length.
                String pn = new string(NorviVik.Platform.MyPhoneNumber.Where(char.IsDigit).ToArray());
                // Each '9' in the mask stands for one digit. The device number keeps only its last
                // that many digits. For example, a mask with 10 nines and device digits
                // 79161234567 give 9161234567.
                int cm = ServiceSettings.I?.PhoneMask?.Count(x => x == '9') ?? 0;
                // A device number with no more digits than the mask is kept whole. A mask with no
                // nines gives cm 0, which cuts any nonempty digit string down to an empty one.
                if (cm < pn.Length)
                    pn = pn.Substring(pn.Length - cm);
                // The prefill goes into the shared RegistrationData itself, not only into the box,
                // so the value is stored there before RegistrationDataSave runs.
                r.WorkPhone = pn;
            }
            l.Add(new UILabelField(mainView, R.String.arcwview_WorkPhone_label, false, -1))
             .Add(_edtWorkPhone = new UIMaskedPhoneEditBox(mainView, r.WorkPhone, ServiceSettings.I?.PhoneMask));
            // The setting is read only while the page is built, so a later change to it does not
            // add or remove the registrar box.
            if (ServiceSettings.I?.DriverSimplifiedRegistration ?? false)
            {
                l.Add(new UILabelField(mainView, R.String.arcrview_Registrar_label, false, -1))
                 .Add(_edtRegistrar = new UINameEditBox(mainView, r.Registrar, 0, null));
            }

            _view = new UILinearLayout(mainView, -2, -1)
            {
                new UIScrollView(mainView, -1)
                {
                    l,
                },
            };
        }


        public override View View => _view;

        public override string Title => _view.Resources.GetString(R.String.acrwview_page_title);


        /// <summary>
        /// The first failed check wins, so an empty login is reported even when the passwords also
        /// differ. focusTo is null only when the method returns true.
        /// </summary>
        public override bool CanRegister(out View focusTo)
        {
            // In testing mode an empty password is replaced with "1" in both boxes so validation
            // can continue.
            if (NorviVik.Constants.TestingMode && string.IsNullOrWhiteSpace(_edtPassword.Text))
            {
                _edtPassword.Text = "1";
                _edtRetypePassword.Text = "1";
            }
            if (string.IsNullOrWhiteSpace(_edtLogin.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_Login_error_status);
                focusTo = _edtLogin;
                return false;
            }
            // Rejects a login that holds any character outside the allowed set, such as a space or
            // a hyphen, and reports it with the same message as an empty login.
            if (!_loginVerify.Match(_edtLogin.Text).Success)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_Login_error_status);
                focusTo = _edtLogin;
                return false;
            }
            // A password made only of whitespace is rejected here, before the restriction check
            // sees it.
            if (string.IsNullOrWhiteSpace(_edtPassword.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_error_status);
                focusTo = _edtPassword;
                return false;
            }
            // Result values not listed here fall through and count as a valid password.
            switch (WelviRex.App.PasswordRestrictions.Check(_edtLogin.Text, _edtPassword.Text, ServiceSettings.I?.DriverPasswordsStrictRequirements ?? false, NorviVik.Constants.TestingMode))
            {
                case WelviRex.App.Enums.PasswordCheckResult.SpecialCharsNotAllowed:
                    Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_specialCharsNotAllowed_error_status);
                    focusTo = _edtPassword;
                    return false;
                case WelviRex.App.Enums.PasswordCheckResult.PasswordTooShort:
                    Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_tooShort_error_status);
                    focusTo = _edtPassword;
                    return false;
                case WelviRex.App.Enums.PasswordCheckResult.PasswordTooLong:
                    Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_tooLong_error_status);
                    focusTo = _edtPassword;
                    return false;
                case WelviRex.App.Enums.PasswordCheckResult.PasswordTooSimple:
                    Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_tooSimple_error_status);
                    focusTo = _edtPassword;
                    return false;
                case WelviRex.App.Enums.PasswordCheckResult.PasswordContainsLogin:
                    Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_containsLogin_error_status);
                    focusTo = _edtPassword;
                    return false;
                case WelviRex.App.Enums.PasswordCheckResult.PasswordContainsCommonPatterns:
                    Global.I?.SetStatusAndShowMessage(R.String.acrwview_Password_containsCommonPatterns_error_status);
                    focusTo = _edtPassword;
                    return false;
            }
            // The second box is looked at only after the first password has passed all its checks,
            // so a mismatch is the last password error reported.
            if (string.IsNullOrWhiteSpace(_edtRetypePassword.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_RetypePassword_error_status);
                focusTo = _edtRetypePassword;
                return false;
            }
            // The comparison is ordinal and case sensitive, and leading or trailing spaces make
            // two entries differ.
            if (_edtPassword.Text != _edtRetypePassword.Text)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_Passwords_dont_match_error_status);
                focusTo = _edtRetypePassword;
                return false;
            }
            if (string.IsNullOrWhiteSpace(_edtFirstName.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_FirstName_error_status);
                focusTo = _edtFirstName;
                return false;
            }
            if (string.IsNullOrWhiteSpace(_edtLastName.Text))
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_LastName_error_status);
                focusTo = _edtLastName;
                return false;
            }
            // The phone is judged by the masked box's Filled flag rather than by the length of its
            // text.
            if (!_edtWorkPhone.Filled)
            {
                Global.I?.SetStatusAndShowMessage(R.String.acrwview_WorkPhone_error_status);
                focusTo = _edtWorkPhone;
                return false;
            }
            // Middle name and registrar are never checked, so either may be empty when this
            // returns true.
            focusTo = null;
            return true;
        }

        public override void SetEnabled(bool enabled)
        {
            _edtLogin.Enabled = enabled;
            _edtPassword.Enabled = enabled;
            _edtRetypePassword.Enabled = enabled;
            _edtFirstName.Enabled = enabled;
            _edtLastName.Enabled = enabled;
            _edtMiddleName.Enabled = enabled;
            _edtWorkPhone.Enabled = enabled;
            // _edtRegistrar exists only in simplified registration, so it is checked for null
            // before use.
            if (_edtRegistrar != null)
                _edtRegistrar.Enabled = enabled;
        }

        /// <summary>
        /// Overwrites each field from its box, including the password. A box that is null gives a
        /// null value, except for the registrar.
        /// </summary>
        public override void RegistrationDataSave(DataDriverRegistration data)
        {
            data.Login = _edtLogin?.Text;
            data.Password = _edtPassword?.Text;
            data.FirstName = _edtFirstName?.Text;
            data.LastName = _edtLastName?.Text;
            data.MiddleName = _edtMiddleName?.Text;
            // RawText is stored, not Text, so the mask's formatting is not saved with the number.
            data.WorkPhone = _edtWorkPhone?.RawText;
            // Without a registrar box the registrar value already in data is left as it is.
            if (_edtRegistrar != null)
                data.Registrar = _edtRegistrar?.Text;
        }
    }
}
