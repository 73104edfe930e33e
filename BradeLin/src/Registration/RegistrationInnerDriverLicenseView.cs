/*
 * Builds a registration tab with two text boxes for the driver's licence and its category,
 * prefilled from the activity's registration data and placed in a scroll view. CanRegister checks
 * the licence box first and then the category box, shows a message through Global.I for the first
 * empty one and returns that box as the control to focus. SetEnabled toggles both boxes.
 * RegistrationDataSave copies their text into a DataDriverRegistration, so edits reach the data
 * only when it is called.
 */
using Android.Views;
using BradeLin.UI;
using WelviRex;
using WelviRex.Xchg;

namespace BradeLin.Registration
{
    /// <summary>
    /// Представление для регистрации ВУ.
    /// </summary>
    public class RegistrationInnerDriverLicenseView : RegistrationInnerView
    {
        private readonly UIEditBox _edtDrvCategory;
        private readonly UIEditBox _edtDrvLicense;
        private readonly UILinearLayout _view;

        public RegistrationInnerDriverLicenseView(ActivityRegistration mainView)
        {
            // The boxes are seeded once here from the activity's current data. Later changes to
            // that data are not reflected until a new view is built.
            DataDriverRegistration data = mainView.RegistrationData;

            // блок регистрации
            UILinearLayout block = new UILinearLayout(mainView, UIConstants.WrapContent) { };

            // водительское удостоверение
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationDrvLic));
            _edtDrvLicense =
                new UINameEditBox(mainView, data.DrvLicense, 256);
            block.AddView(_edtDrvLicense);

            // категория ВУ
            block.AddView(new UILabelField(mainView, Resource.String.RegistrationDrvCat));
            _edtDrvCategory = new UINameEditBox(mainView, data.DrvCategory, 10);
            block.AddView(_edtDrvCategory);

            // The field block sits in a scroll view so the fields can still be reached when they
            // do not fit the available height.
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

        /// <summary>
        /// The title is resolved through the root view's resources, so it depends on _view, which
        /// the constructor always sets.
        /// </summary>
        public override string Title => _view.Resources.GetString(Resource.String.RegistrationTitleDriverLicense);

        /// <summary>
        /// Возвращает истину в случае корректных данных.
        /// </summary>
        public override bool CanRegister(out View focusTo)
        {
            // The licence is checked before the category, so with both empty only the licence
            // message appears and focus goes to the licence box. Text made only of whitespace
            // counts as empty.
            if (string.IsNullOrWhiteSpace(_edtDrvLicense.Text))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationDrvLicNo, true);
                focusTo = _edtDrvLicense;
                return false;
            }

            if (string.IsNullOrWhiteSpace(_edtDrvCategory.Text))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationDrvLicCat, true);
                focusTo = _edtDrvCategory;
                return false;
            }

            // focusTo is null only when every check has passed.
            focusTo = null;
            return true;
        }

        /// <summary>
        /// Устанавливает доступность элементов управления.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            _edtDrvLicense.Enabled = enabled;
            _edtDrvCategory.Enabled = enabled;
        }

        /// <summary>
        /// Сохраняет данные с вкладки в данных регистрации.
        /// </summary>
        public override void RegistrationDataSave(DataDriverRegistration data)
        {
            // Text is stored as typed, without trimming, so surrounding spaces reach the
            // registration data.
            data.DrvLicense = _edtDrvLicense?.Text;
            data.DrvCategory = _edtDrvCategory?.Text;
        }
    }
}
