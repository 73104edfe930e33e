/*
 * Builds the orders settings tab. It has two checkboxes, for links in automatically formed
 * messages and for comments in the order list, and two up/down radio groups that choose where new
 * orders and new preliminary orders appear in their lists. The controls start from
 * Global.I.UserData, their handlers update private fields, and ApplyChanges writes those fields
 * back.
 */
using Android.Views;
using Android.Widget;
using BradeLin.UI;

namespace BradeLin.Settings
{
    /// <summary>
    /// Закладка настроек заказов
    /// </summary>
    public class SettingsOrdersView : SettingsInnerView
    {
        /// <summary>
        /// The outer layout returned as View; it holds a scroll view that wraps all the controls.
        /// </summary>
        private readonly UILinearLayout _view;
        /// <summary>
        /// The edited values live here until ApplyChanges; a true list flag means new items go to
        /// the bottom.
        /// </summary>
        private bool _ordersListLastOnBottom;
        private bool _preliminaryOrdersListLastOnBottom;
        private bool _showAutoLinks;
        private bool _showCommentsInList;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mainView">Экран, к которому относится закладка</param>
        public SettingsOrdersView(ActivitySettings mainView)
        {
            _view = new UILinearLayout(mainView, -2, -1);
            _view.SetGravity(GravityFlags.Top);
            UILinearLayout layoutText = new UILinearLayout(mainView, -2, -1);
            layoutText.SetGravity(GravityFlags.Top);

            // Галка Показывать ссылки в автоматически сформированных сообщениях
            UICheckBox cbShowAutoLinks = new UICheckBox(mainView, false, Resource.String.setting_show_auto_links, (s, a) => _showAutoLinks = a.IsChecked);
            // Галка Показывать комментарии в списке заказов
            UICheckBox cbShowCommentInList = new UICheckBox(mainView, false, Resource.String.setting_show_comment_in_order_list, (s, a) => _showCommentsInList = a.IsChecked);

            // Строка Положение нового заказа в списке
            UILabelField lfOrdersListLastOnBottom = new UILabelField(mainView, Resource.String.setting_orders_new_list_posittion, false, -1);
            UIRadioButtonGroup rbgOLLOB = new UIRadioButtonGroup(mainView);
            // A button acts only when it becomes checked. An event for a button going unchecked
            // therefore leaves the field as set by the button that was just checked.
            UIRadioButton rbOLLOBUp = new UIRadioButton(mainView, Resource.String.setting_orders_up, (s, a) => { if (a.IsChecked) _ordersListLastOnBottom = false; });
            UIRadioButton rbOLLOBDown = new UIRadioButton(mainView, Resource.String.setting_orders_down, (s, a) => { if (a.IsChecked) _ordersListLastOnBottom = true; });
            rbgOLLOB.AddView(rbOLLOBUp);
            rbgOLLOB.AddView(rbOLLOBDown);
            // The field is assigned before Checked is set, so any handler raised by setting
            // Checked writes back the same value. A missing UserData reads as false.
            _showAutoLinks = Global.I?.UserData?.ShowAutoLinks == true;
            cbShowAutoLinks.Checked = _showAutoLinks;
            _showCommentsInList = Global.I?.UserData?.ShowCommentsInList == true;
            cbShowCommentInList.Checked = _showCommentsInList;
            _ordersListLastOnBottom = Global.I?.UserData?.OrdersListLastOnBottom == true;
            // Exactly one button of the pair is checked from the stored flag; false, including
            // missing data, selects "up".
            rbOLLOBUp.Checked = !_ordersListLastOnBottom;
            rbOLLOBDown.Checked = _ordersListLastOnBottom;

            // Строка Положение нового предварительного заказа в списке
            UILabelField lfPreliminaryOrdersListLastOnBottom = new UILabelField(mainView, Resource.String.setting_orders_new_preliminary_list_posittion, false, -1);
            UIRadioButtonGroup rbgPOLLOB = new UIRadioButtonGroup(mainView);
            UIRadioButton rbPOLLOBUp = new UIRadioButton(mainView, Resource.String.setting_orders_up, (s, a) => { if (a.IsChecked) _preliminaryOrdersListLastOnBottom = false; });
            UIRadioButton rbPOLLOBDown = new UIRadioButton(mainView, Resource.String.setting_orders_down, (s, a) => { if (a.IsChecked) _preliminaryOrdersListLastOnBottom = true; });
            rbgPOLLOB.AddView(rbPOLLOBUp);
            rbgPOLLOB.AddView(rbPOLLOBDown);
            // Seeded the same way as the orders list flag, so missing data selects "up" here too.
            _preliminaryOrdersListLastOnBottom = Global.I?.UserData?.PreliminaryOrdersListLastOnBottom == true;
            rbPOLLOBUp.Checked = !_preliminaryOrdersListLastOnBottom;
            rbPOLLOBDown.Checked = _preliminaryOrdersListLastOnBottom;

            layoutText.AddView(cbShowAutoLinks);
            layoutText.AddView(cbShowCommentInList);
            layoutText.AddView(new UIBlankSpace(mainView, UIConstants.BaseLayoutHorizontalIndentPX));
            layoutText.AddView(lfOrdersListLastOnBottom);
            layoutText.AddView(new UIHorizontalDelimiter(mainView, 1));
            layoutText.AddView(rbgOLLOB);
            layoutText.AddView(new UIBlankSpace(mainView, UIConstants.BaseLayoutHorizontalIndentPX));
            layoutText.AddView(lfPreliminaryOrdersListLastOnBottom);
            layoutText.AddView(new UIHorizontalDelimiter(mainView, 1));
            layoutText.AddView(rbgPOLLOB);
            // Wrapping the column in a scroll view lets the tab scroll when it is taller than the
            // screen.
            UIScrollView svMain = new UIScrollView(mainView, -1);
            svMain.AddView(layoutText);
            _view.AddView(svMain);
        }

        /// <inheritdoc cref="SettingsInnerView.View"/>
        public override View View => _view;

        /// <inheritdoc cref="SettingsInnerView.Title"/>
        public override string Title => _view.Resources.GetString(Resource.String.setting_orders_title);

        #region Member Functions

        /// <inheritdoc cref="SettingsInnerView.ApplyChanges"/>
        public override void ApplyChanges()
        {
            // The base class's ApplyChanges runs before this tab writes its own values.
            base.ApplyChanges();

            // Without UserData the edits are dropped and nothing is saved.
            if (Global.I?.UserData == null) return;

            Global.I.UserData.ShowAutoLinks = _showAutoLinks;
            Global.I.UserData.ShowCommentsInList = _showCommentsInList;
            Global.I.UserData.OrdersListLastOnBottom = _ordersListLastOnBottom;
            Global.I.UserData.PreliminaryOrdersListLastOnBottom = _preliminaryOrdersListLastOnBottom;
        }
        #endregion
    }
}
