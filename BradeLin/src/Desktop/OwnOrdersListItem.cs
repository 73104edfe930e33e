/*
 * Supplies the list row for each of the driver's own orders, and reuses a recycled row when that
 * row already shows an order.
 */
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Класс элемента своего заказа в списке на рабочем столе.
    /// </summary>
    sealed class OwnOrdersListItem : IUIListItemView
    {
        readonly UIActivity _context;

        public OwnOrdersListItem(UIActivity context)
        {
            _context = context;
        }

        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
        {
            // A null list or an out-of-range position gives no view.
            if ((items == null) || (position < 0) || (position >= items.Count()))
                return null;

            // The items are indexed as a List of DataOrder.
            var list = (List<DataOrder>)items;
            var order = list[position];

            UIOwnOrderDetailView view;

            // A recycled row that already holds an order is refilled with SetupData; otherwise a
            // new row is built and set to show the order status.
            if (((UIOwnOrderDetailView)convertView)?.Order != null)
            {
                view = (UIOwnOrderDetailView)convertView;
                view.SetupData(order, _context, false, true);
            }
            else
            {
                view = new UIOwnOrderDetailView(order, _context);
                view.ShowOrderStatus(true);
            }

            view.LayoutParameters = new AbsListView.LayoutParams(-1, -2);
            view.SetPadding(0, UIConstants.BaseLayoutHorizontalIndentPX, 0, UIConstants.BaseLayoutHorizontalIndentPX);
            return view;
        }
    }
}
