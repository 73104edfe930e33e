/*
 * Builds the system settings page: a navigator picker, three checkboxes (geo distance service,
 * speed-limit check, call-method choice) and buttons for changing the password, topping up the
 * balance and registering a bank card. Checkbox states are mirrored into private fields by their
 * handlers. ApplyChanges writes those fields and the navigator selection to Global.I.UserData,
 * while the buttons act at once rather than waiting for apply. Values from ServiceSettings.I
 * decide which controls are enabled and whether the speed-limit choice is saved at all.
 */
using BradeLin.UI;
using BradeLin.UI.Application;

namespace BradeLin.Settings
{
    public class SettingsSystemView : SettingsInnerView
    {
        /// <summary>
        /// Unlike the checkboxes, the navigator choice is not mirrored into a field; its
        /// SelectedValue is read directly in ApplyChanges.
        /// </summary>
        private readonly UIComboBoxNavigator _selNavigator;
        private bool _useGeoService;
        private bool _checkSpeedLimit;
        private bool _selectCallMethod;
        private readonly UILinearLayout _view;

        public SettingsSystemView(ActivitySettings mainView)
        {
            _view = new UILinearLayout(mainView);
            _view.SetGravity(Android.Views.GravityFlags.Top);

            var tabTable = new UILinearLayout(mainView);
            tabTable.SetGravity(Android.Views.GravityFlags.Top);

            _selNavigator = new UIComboBoxNavigator(mainView, Resource.Array.Navigators);

            // Starts from the stored value, or false when Global.I or UserData is null; the
            // checkbox handler then keeps the field in step.
            _useGeoService = Global.I?.UserData?.UseGeoDistanceService ?? false;
            var UseGeoService = new UICheckBox(mainView, _useGeoService, Resource.String.StrUseGeoDistanceService, (s, a) => { _useGeoService = a.IsChecked; });

            // The initial state is read from Global.I.CheckSpeedLimit, while ApplyChanges writes
            // to Global.I.UserData.CheckSpeedLimit.
            _checkSpeedLimit = Global.I?.CheckSpeedLimit ?? false;
            var CheckSpeedLimit = new UICheckBox(mainView, _checkSpeedLimit, Resource.String.StrSpeedLimit, (s, a) => { _checkSpeedLimit = a.IsChecked; })
            {
                // When the service setting turns the speed-limit check on, the box is disabled and
                // ApplyChanges skips saving it. A null ServiceSettings.I counts as false, so the
                // box stays enabled.
                Enabled = !(BradeLin.Common.ServiceSettings.I?.CheckSpeedLimit ?? false)
            };

            _selectCallMethod = Global.I?.UserData?.SelectCallMethod ?? false;
            var SelectCallMethod = new UICheckBox(mainView, _selectCallMethod, Resource.String.StrChoiceCallMethod, (s, a) => { _selectCallMethod = a.IsChecked; });

            var btnModifyPassword = new UIButton(mainView, Resource.String.StrModifyPassword,
                (s, a) =>
                {
                    // Each click creates a new dialog anchored to the activity's container.
                    var dlg = new SettingsPasswordDialog(mainView);
                    dlg.ShowAtLocation(mainView.Container);
                });

            var btnUnallocatedMoney = new UIButton(mainView, Resource.String.StrSaveOnBalance,
                (s, a) =>
                {
                    // Each click creates a new Payment and starts a balance top-up right away,
                    // independent of ApplyChanges.
                    BradeLin.Payments.Payment payment = new BradeLin.Payments.Payment(mainView, mainView.Container);
                    payment.BalanceReplenishment();
                });
            var btnBankCard = new UIButton(mainView, Resource.String.StrBankCard,
                (s, a) =>
                {
                    BradeLin.Payments.Payment payment = new BradeLin.Payments.Payment(mainView, mainView.Container);
                    payment.Registration();
                });

            var ps = BradeLin.Common.ServiceSettings.I?.PaymentSystemsAvailable;
            // With a null list, ps?.Count > 0 is false, so both buttons are disabled. Top-up also
            // needs DriverCanReplenishBalanceByBankCard. For example, two payment systems with
            // that flag false enable only the bank-card button.
            btnUnallocatedMoney.Enabled = ps?.Count > 0 && (BradeLin.Common.ServiceSettings.I?.DriverCanReplenishBalanceByBankCard ?? false);
            btnBankCard.Enabled = ps?.Count > 0;

            tabTable.AddView(new UILabelField(mainView, Resource.String.StrNavigator));
            tabTable.AddView(_selNavigator);

            // Gaps between groups are multiples of GroupDelimiterSizePX: twice after the
            // navigator, four times before the buttons.
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX * 2));

            tabTable.AddView(UseGeoService);
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
            tabTable.AddView(CheckSpeedLimit);
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));

            tabTable.AddView(SelectCallMethod);
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX * 4));
            
            tabTable.AddView(btnModifyPassword);
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX * 2));
            tabTable.AddView(btnUnallocatedMoney);
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX * 2));
            tabTable.AddView(btnBankCard);

            var sv = new UIScrollView(mainView, -1);
            sv.AddView(tabTable);
            _view.AddView(sv);
        }

        public override Android.Views.View View => _view;

        public override string Title => _view.Resources.GetString(Resource.String.LabelSystem);

        public override void ApplyChanges()
        {
            base.ApplyChanges();
            // Nothing is saved without user data, so edits are then discarded.
            if (Global.I?.UserData != null)
            {
                Global.I.UserData.Navigator = _selNavigator.SelectedValue;
                Global.I.UserData.UseGeoDistanceService = _useGeoService;
                Global.I.UserData.SelectCallMethod = _selectCallMethod;
                // Uses the same test as the checkbox's Enabled rule, so a value from a disabled
                // box is never stored.
                if (!(BradeLin.Common.ServiceSettings.I?.CheckSpeedLimit ?? false))
                {
                    Global.I.UserData.CheckSpeedLimit = _checkSpeedLimit;
                }
            }
        }
    }
}
