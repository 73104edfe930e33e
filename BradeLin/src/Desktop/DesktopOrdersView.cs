/*
 * A view-pager page that lists the orders in SessionData.I.OrdersToShow. The page title shows the
 * current stop text or a count of the listed orders. On a data change the list is replaced unless
 * the last order and the count are unchanged. Scrolling keeps the newest order in view according
 * to the user's OrdersListLastOnBottom setting. Selecting the page loads the orders, and leaving
 * it clears the list.
 */
using System.Linq;
using Android.Views;
using BradeLin.Common;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    public class DesktopOrdersView : DesktopOrdersBaseView
    {
        #region Конструкторы

        public DesktopOrdersView(ActivityDesktop mainView) : base(mainView)
        {
            _lstOrders = new UI.UIListView(mainView) { ItemView = new OrdersListItem(mainView) };
            NoItemsResource = Resource.String.NoActiveOrders;
            _view.AddView(_lstOrders);
        }

        #endregion

        #region Свойства

        /// <summary>
        /// The stop text wins when present; otherwise the count leaves out one null entry, so 5
        /// items with a null give 4, whatever the number of nulls.
        /// </summary>
        public override string Title
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SessionData.I.CurrentStopText))
                    return SessionData.I.CurrentStopText;
                return Global.ResourceGetString(Resource.String.OnTheLine) + " ("
                    + (_lstOrders == null || _lstOrders.Items == null ? 0 : _lstOrders.Items.Count() - (_lstOrders.Items.Any(x => x == null) ? 1 : 0)) + ")";
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Captures the scroll position and row count before the items are replaced, so the
        /// autoscroll decision uses the old list.
        /// </summary>
        public override void OnDataChanged()
        {
            int last = _lstOrders.LastVisiblePosition;
            int first = _lstOrders.FirstVisiblePosition;
            int lastcount = _lstOrders.Count;

            var orders = SessionData.I.OrdersToShow;
            // если DataOrder пусто, то последний заказ = 0
            var order = orders == null ? null : orders.LastOrDefault(x => x != null);
            var cnt = orders == null ? 0 : orders.Count;
            // Skips the refresh when the last non-null order id and the count are both unchanged.
            if (order != null && _lastOrderId == order.OrderId && cnt == lastcount)
                return;

            _lastOrderId = order != null ? order.OrderId : 0;
            _lstOrders.Items = orders;
            // последняя строка всегда видна
            if (Global.I.UserData.OrdersListLastOnBottom)
            {
                // Scrolls to the bottom only if the last row was already visible; for example,
                // with 10 old rows that means the last visible position was 9 or more.
                if (last >= lastcount - 1)
                    _lstOrders.ToBottom();
            }
            else if (first <= 0)
                _lstOrders.ToTop();

            base.OnDataChanged();
        }

        public override void PageSelected()
        {
            base.PageSelected();

            var orders = SessionData.I.OrdersToShow;
            _lstOrders.Items = orders;
            var order = orders != null ? orders.LastOrDefault(x => x != null) : null; // если DataOrder пусто, то последний заказ = 0
            // The id is kept only if it differs from the stored one, and otherwise reset to 0; for
            // example, stored 7 and last 7 give 0, so the next OnDataChanged will not skip.
            _lastOrderId = (order != null) && (order.OrderId != _lastOrderId) ? order.OrderId : 0;
            // последняя строка всегда видна
            if (Global.I.UserData.OrdersListLastOnBottom)
                _lstOrders.ToBottom();
            else
                _lstOrders.ToTop();
            ShowNoItems();
            Global.I.SetCurrentViewIsOrderView(true);
        }

        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            // Dropping the items while another page is shown means PageSelected always reloads
            // them.
            _lstOrders.Items = null;
            Global.I.SetCurrentViewIsOrderView(false);
        }

        #endregion
    }
}
