/*
 * Builds each row of the archived-orders list as a UIOrderDetailView for the order at the given
 * position. A recycled row view that already holds an order is refilled with SetupData. Otherwise
 * a new view is created with order status shown and a click handler that may open
 * DriverClientRelationsDialog. Both paths then apply full-width layout and the same top and bottom
 * padding.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.App.Enums;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    internal sealed class ArchiveOrdersListItem : IUIListItemView
    {
        private readonly Context _context;

        public ArchiveOrdersListItem(Context context)
        {
            _context = context;
        }
        
        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
        {
            // Returns null for a null list or an index outside 0 to count-1. Count() may walk the
            // whole sequence on each call.
            if (items == null || position < 0 || position >= items.Count())
            {
                return null;
            }

            // items must really be a DataOrder[], and convertView must be null or a
            // UIOrderDetailView; otherwise these casts throw InvalidCastException.
            var orders = (DataOrder[])items;
            var order = orders[position];
            UIOrderDetailView view = null;

            // A recycled view whose Order is null is not reused, and a new view is built in its
            // place.
            if (((UIOrderDetailView)convertView)?.Order != null)
            {
                view = (UIOrderDetailView)convertView;
                view.SetupData(
                    order, 
                    _context, 
                    false,
                    false);
            }
            else
            {
                view = new UIOrderDetailView(
                    order,
                    _context,
                    false,
                    false,
                    false,
                    false,
                    false,
                    new OrderClickDelegate(
                        data =>
                        {
                            // The relation dialog opens only when the service setting allows it,
                            // the order did not come from the driver, and a client is present. It
                            // is anchored to the row view.
                            if ((ServiceSettings.I?.DriverCanSetClientRelation ?? false) &&
                                data != null &&
                                data.Source != OrderSources.Driver &&
                                data.ClientPresent)
                            {
                                var clientRelationDialog = new DriverClientRelationsDialog((UIActivity)_context, data);
                                clientRelationDialog.ShowAtLocation(view);
                            }
                        }));
                
                // Status display is turned on only for new views. Reused views keep the setting
                // they were created with.
                view.ShowOrderStatus(true);
            }

            view.LayoutParameters = new AbsListView.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);
            
            view.SetPadding(
                0, 
                UIConstants.BaseLayoutHorizontalIndentPX, 
                0,
                UIConstants.BaseLayoutHorizontalIndentPX);

            return view;
        }
    }
}
