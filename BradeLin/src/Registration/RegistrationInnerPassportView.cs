/*
 * Builds the passport tab: birthdate, document series and number, issuer, issue date, registration
 * address and actual address, all prefilled from the registration data. The number layout depends
 * on the region. Kazakhstan gets one numeric box. Elsewhere a two-character series box sits beside
 * a number box, both split from the stored PspSN. CanRegister runs its checks in a fixed order and
 * stops at the first failure, showing a message and returning the control to focus.
 * RegistrationDataSave parses both dates and joins series and number back into PspSN.
 */
using System;
using System.Linq;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.UI;
using WelviRex;
using WelviRex.Xchg;

namespace BradeLin.Registration
{
    /// <summary>
    /// Вкладка регистрации для ввода паспортных данных.
    /// </summary>
    public class RegistrationInnerPassportView : RegistrationInnerView
    {
        private readonly UIDatePickerBox _edtBirthdate;
        private readonly UIEditBox _edtPspAddr;
        private readonly UIDatePickerBox _edtPspDate;
        private readonly UIEditBox _edtPspN;
        /// <summary>
        /// Stays null in the Kazakhstan layout. Every later use either checks for null or runs only
        /// after the series text has been found non-empty.
        /// </summary>
        private readonly UIEditBox _edtPspS;
        private readonly UIEditBox _edtPspVendor;
        private readonly UIEditBox _edtRealAddr;
        private readonly UILinearLayout _view;

        public RegistrationInnerPassportView(ActivityRegistration mainView)
        {
            DataDriverRegistration data = mainView.RegistrationData;

            // блок регистрации
            UILinearLayout block = new UILinearLayout(mainView, UIConstants.WrapContent) { };

            // дата рождения
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationBirthdate));
            _edtBirthdate = new UIDatePickerBox(mainView, data.Birthdate, Resource.String.RegistrationBirthdate);
            block.AddView(_edtBirthdate);

            // серия/номер документа
            UILinearLayout panel = new UILinearLayout(mainView, UIConstants.WrapContent)
            {
                Orientation = Orientation.Horizontal
            };
            // A null Global.I counts as not Kazakhstan, which selects the two-box layout.
            if (Global.I?.IsRegionKazakhstan ?? false)
            {
                // только для Казахстана
                block.AddView(new UILabelField(mainView, Resource.String.RegistrationDocFullN));
                _edtPspN =
                    new UINumberEditBox(mainView, data.PspSN, 16);
                panel.AddView(_edtPspN);
            }
            else
            {
                block.AddView(new UILabelField(mainView, Resource.String.RegistrationDocSN));
                // The series is prefilled only when the first two characters of PspSN are not all
                // digits. For example, "AB123456" gives "AB", while "123456789" leaves the series
                // empty. The box is a quarter of the work width wide.
                _edtPspS = new UINameEditBox(mainView,
                    !string.IsNullOrWhiteSpace(data.PspSN)
                    && data.PspSN.Length >= 2
                    && !data.PspSN.Substring(0, 2).All(char.IsDigit)
                        ? data.PspSN.Substring(0, 2) : null, 2)
                { LayoutParameters = new ViewGroup.LayoutParams(UIActivity.WorkWidthPX / 4, UIConstants.WrapContent) };
                panel.AddView(_edtPspS);
                // The number box receives the rest after a non-digit prefix, the whole string when
                // it starts with two digits, or nothing when PspSN is blank or shorter than two
                // characters. For example, "AB123456" gives "123456", "123456789" stays whole, and
                // "7" is dropped.
                _edtPspN =
                    new UINumberEditBox(mainView,
                        !string.IsNullOrWhiteSpace(data.PspSN)
                        && data.PspSN.Length >= 2
                            ? (!data.PspSN.Substring(0, 2).All(char.IsDigit)
                                ? data.PspSN.Substring(2)
                                : data.PspSN)
                            : null, 14);
                panel.AddView(_edtPspN);
            }
            block.AddView(panel);

            // документ выдан
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationDocVendor));
            _edtPspVendor = new UINameWrappedEditBox(mainView, data.PspVendor, 256);
            block.AddView(_edtPspVendor);

            // дата выдачи
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationDocDate));
            _edtPspDate = new UIDatePickerBox(mainView, data.PspDate, Resource.String.RegistrationDocDate);
            block.AddView(_edtPspDate);

            // адрес регистрации
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationPspAddr));
            _edtPspAddr = new UINameWrappedEditBox(mainView, data.PspAddr, 256);
            block.AddView(_edtPspAddr);

            // фактический адрес
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationRealAddr));
            _edtRealAddr = new UINameWrappedEditBox(mainView, data.RealAddr, 256);
            block.AddView(_edtRealAddr);

            UIScrollView scrollView = new UIScrollView(mainView, UIConstants.MatchParent);
            scrollView.AddView(block);

            // само представление
            _view = new UILinearLayout(mainView, UIConstants.WrapContent, UIConstants.MatchParent) { };
            _view.AddView(scrollView);
        }

        /// <summary>
        /// Возвращает представление.
        /// </summary>
        public override View View => _view;

        public override string Title => _view.Resources.GetString(Resource.String.RegistrationTitlePassport);

        /// <summary>
        /// Возвращает истину, если информация на вкладке корректна.
        /// </summary>
        public override bool CanRegister(out View focusTo)
        {
            if (string.IsNullOrWhiteSpace(_edtBirthdate.Text))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoBirthdate, true);
                focusTo = _edtBirthdate;
                return false;
            }

            DateTime birthdate;
            try
            {
                // Parsing follows the current culture. A future date is turned into a
                // FormatException so it shares the same message and focus path as unparseable
                // text.
                birthdate = DateTime.Parse(_edtBirthdate.Text);
                if (birthdate > DateTime.Today)
                    throw new FormatException();
                // Adding the age span to year 1 makes Year - 1 approximately the number of full
                // years lived. For example, someone born 30 years and 2 months ago gives year 31,
                // which is 30 years.
                DateTime span = new DateTime(1, 1, 1) + (DateTime.Today - birthdate);
                if (span.Year - 1 < 0)
                    throw new FormatException();
            }
            catch (FormatException)
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoBirthdateFormat, true);
                focusTo = _edtBirthdate;
                return false;
            }

            // A filled-in series must be exactly two characters with no digits and no whitespace.
            // An empty series skips this check and changes the required number length below.
            if (!string.IsNullOrWhiteSpace(_edtPspS?.Text)
                && (_edtPspS.Text.Length != 2 || _edtPspS.Text.Any(char.IsDigit) ||
                    _edtPspS.Text.Any(char.IsWhiteSpace)))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoDocOrDocFormat, true);
                focusTo = _edtPspS;
                return false;
            }

            if (Global.I?.IsRegionKazakhstan ?? false)
            {
                // только для Казахстана
                if (string.IsNullOrWhiteSpace(_edtPspN.Text) || _edtPspN.Text.Length != 9 ||
                    !_edtPspN.Text.All(char.IsDigit))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoDocOrDocFormat, true);
                    focusTo = _edtPspN;
                    return false;
                }
            }
            else
            {
                // Elsewhere the number must be 6 digits when a series is given and 9 digits when
                // it is not. For example, "AB" with "123456" passes, and a blank series with
                // "123456789" passes.
                if (string.IsNullOrWhiteSpace(_edtPspN.Text)
                    || _edtPspN.Text.Length != (!string.IsNullOrWhiteSpace(_edtPspS?.Text) ? 6 : 9)
                    || !_edtPspN.Text.All(char.IsDigit))
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoDocOrDocFormat, true);
                    focusTo = _edtPspN;
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(_edtPspVendor.Text))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoDocVendor, true);
                focusTo = _edtPspVendor;
                return false;
            }

            // The issue date must be present and parseable. Unlike the birthdate, it is not
            // compared with today.
            if (string.IsNullOrWhiteSpace(_edtPspDate.Text))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoDocDate, true);
                focusTo = _edtPspDate;
                return false;
            }

            if (!DateTime.TryParse(_edtPspDate.Text, out _))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoDocDateFormat, true);
                focusTo = _edtPspDate;
                return false;
            }

            // Only the registration address is required. The actual address is saved without any
            // check.
            if (string.IsNullOrWhiteSpace(_edtPspAddr.Text))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationNoPspAddr, true);
                focusTo = _edtPspAddr;
                return false;
            }

            focusTo = null;
            return true;
        }

        /// <summary>
        /// Устанавливает доступность элементов управления.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            _edtBirthdate.Enabled = enabled;
            if (_edtPspS != null)
                _edtPspS.Enabled = enabled;
            _edtPspN.Enabled = enabled;
            _edtPspVendor.Enabled = enabled;
            _edtPspDate.Enabled = enabled;
            _edtPspAddr.Enabled = enabled;
            _edtRealAddr.Enabled = enabled;
        }

        /// <summary>
        /// Сохраняет данные с вкладки в данных регистрации.
        /// </summary>
        public override void RegistrationDataSave(DataDriverRegistration data)
        {
            // Missing or unparseable dates are stored as null instead of throwing, so saving works
            // even on data CanRegister would reject.
            if (string.IsNullOrWhiteSpace(_edtBirthdate.Text))
                data.Birthdate = null;
            else
                try
                {
                    data.Birthdate = DateTime.Parse(_edtBirthdate?.Text);
                }
                catch (FormatException)
                {
                    data.Birthdate = null;
                }

            // Series and number are concatenated back into one string. For example, "AB" and
            // "123456" become "AB123456", which the constructor splits the same way. In the
            // Kazakhstan layout only the number box contributes.
            data.PspSN = _edtPspS != null ? _edtPspS?.Text + _edtPspN?.Text : _edtPspN?.Text;
            data.PspVendor = _edtPspVendor?.Text;
            if (string.IsNullOrWhiteSpace(_edtPspDate?.Text))
                data.PspDate = null;
            else
                try
                {
                    data.PspDate = DateTime.Parse(_edtPspDate?.Text);
                }
                catch (FormatException)
                {
                    data.PspDate = null;
                }

            data.PspAddr = _edtPspAddr?.Text;
            data.RealAddr = _edtRealAddr?.Text;
        }
    }
}
