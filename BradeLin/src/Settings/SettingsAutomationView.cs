/*
 * Builds a settings page with two three-option radio groups that choose how auto-stops are handled
 * after an order finishes and after a shift ends. The groups start from the user's stored data and
 * are saved back in ApplyChanges. Each button's handler updates a private field only when that
 * button becomes checked, so each field holds the group's latest selection. ApplyChanges calls the
 * base first, then copies both fields into Global.I.UserData; when no user data exists, the
 * choices are dropped.
 */
using BradeLin.UI;

using EvbeBexConfig;
using BradeLin.UI.Application;

namespace BradeLin.Settings
{
    public class SettingsAutomationView : SettingsInnerView
    {
        private readonly UILinearLayout _view;
        /// <summary>
        /// Choice for the order-finish group, set first from stored data and then by whichever
        /// radio button becomes checked.
        /// </summary>
        private PutOnAutoStopTypes _stayAutoStops;
        /// <summary>
        /// Choice for the shift-end group, kept the same way as _stayAutoStops.
        /// </summary>
        private PutOnAutoStopTypes _stayAutoStopsShift;

        public SettingsAutomationView(ActivitySettings mainView)
        {
            _view = new UILinearLayout(mainView);
            _view.SetGravity(Android.Views.GravityFlags.Top);

            var tabTable = new UILinearLayout(mainView);
            tabTable.SetGravity(Android.Views.GravityFlags.Top);

            var LabelOrderClose = new UILabelField(mainView, Resource.String.StrStayAutoStopsAfterOrderCloseTitle);
            var AutoStopsAfterOrderClose = new UIRadioButtonGroup(mainView);
            // The handler acts only on IsChecked true, so when the group unchecks the previous
            // button, that event is ignored and the field ends on the newly selected value.
            var Allow = new UIRadioButton(mainView, Resource.String.StrStayAutoStopsAfterOrderClose, (s, a) => { if(a.IsChecked) _stayAutoStops = PutOnAutoStopTypes.AutoStay; });
            var NotAllow = new UIRadioButton(mainView, Resource.String.StrRouteAutoStopsAfterOrderClose, (s, a) => { if (a.IsChecked) _stayAutoStops = PutOnAutoStopTypes.AutoInRoute; });
            var AllowToChoose = new UIRadioButton(mainView, Resource.String.StrChoiceAutoStopsAfterOrderClose, (s, a) => { if (a.IsChecked) _stayAutoStops = PutOnAutoStopTypes.AlwaysAsk; });
            AutoStopsAfterOrderClose.AddView(Allow);
            AutoStopsAfterOrderClose.AddView(NotAllow);
            AutoStopsAfterOrderClose.AddView(AllowToChoose);

            // Falls back to AlwaysAsk when Global.I or UserData is null, so the ask option starts
            // checked.
            _stayAutoStops = Global.I?.UserData?.PutOnAutoStopAfterOrderFinish ?? PutOnAutoStopTypes.AlwaysAsk;
            // Only the button that matches the loaded value is checked. A stored value outside
            // these three leaves the group with nothing checked, while the field still holds that
            // value.
            Allow.Checked = _stayAutoStops == PutOnAutoStopTypes.AutoStay;
            NotAllow.Checked = _stayAutoStops == PutOnAutoStopTypes.AutoInRoute;
            AllowToChoose.Checked = _stayAutoStops == PutOnAutoStopTypes.AlwaysAsk;

            var LabelShiftClose = new UILabelField(mainView, Resource.String.StrStayAutoStopsAfterShiftCloseTitle);
            var AutoStopsAfterShiftClose = new UIRadioButtonGroup(mainView);
            // The shift group reuses the order-close option strings and differs only in its title
            // label.
            var AllowInShift = new UIRadioButton(mainView, Resource.String.StrStayAutoStopsAfterOrderClose, (s, a) => { if (a.IsChecked) _stayAutoStopsShift = PutOnAutoStopTypes.AutoStay; });
            var NotAllowInShift = new UIRadioButton(mainView, Resource.String.StrRouteAutoStopsAfterOrderClose, (s, a) => { if (a.IsChecked) _stayAutoStopsShift = PutOnAutoStopTypes.AutoInRoute; });
            var AllowToChooseInShift = new UIRadioButton(mainView, Resource.String.StrChoiceAutoStopsAfterOrderClose, (s, a) => { if (a.IsChecked) _stayAutoStopsShift = PutOnAutoStopTypes.AlwaysAsk; });
            AutoStopsAfterShiftClose.AddView(AllowInShift);
            AutoStopsAfterShiftClose.AddView(NotAllowInShift);
            AutoStopsAfterShiftClose.AddView(AllowToChooseInShift);

            // Same fallback as the order group: with no user data, AlwaysAsk is loaded.
            _stayAutoStopsShift = Global.I?.UserData?.PutOnAutoStopAfterShift ?? PutOnAutoStopTypes.AlwaysAsk;
            AllowInShift.Checked = _stayAutoStopsShift == PutOnAutoStopTypes.AutoStay;
            NotAllowInShift.Checked = _stayAutoStopsShift == PutOnAutoStopTypes.AutoInRoute;
            AllowToChooseInShift.Checked = _stayAutoStopsShift == PutOnAutoStopTypes.AlwaysAsk;

            tabTable.AddView(LabelOrderClose);
            tabTable.AddView(new UIHorizontalDelimiter(mainView));
            tabTable.AddView(AutoStopsAfterOrderClose);

            // Blank space separates the order group from the shift group inside the scrolled
            // column.
            tabTable.AddView(new UIBlankSpace(mainView, UIConstants.BaseLayoutHorizontalIndentPX));
            tabTable.AddView(LabelShiftClose);
            tabTable.AddView(new UIHorizontalDelimiter(mainView));
            tabTable.AddView(AutoStopsAfterShiftClose);

            var sv = new UIScrollView(mainView, -1);
            sv.AddView(tabTable);
            _view.AddView(sv);
        }

        public override Android.Views.View View => _view;

        /// <summary>
        /// The title is looked up in resources each time it is read.
        /// </summary>
        public override string Title => _view.Resources.GetString(Resource.String.LabelAutomation);

        public override void ApplyChanges()
        {
            base.ApplyChanges(); 
            // The choices are saved only when user data exists; otherwise they are silently
            // discarded.
            if (Global.I?.UserData != null)
            {
                Global.I.UserData.PutOnAutoStopAfterOrderFinish = _stayAutoStops;
                Global.I.UserData.PutOnAutoStopAfterShift = _stayAutoStopsShift;
            }
        }
    }
}
