/*
 * Builds the stop grid's tiles. It expects items to be a List of ManageRegisters.AutoStop, returns
 * null for a position out of range and an empty layout for a null entry, and otherwise returns a
 * reused or new StopListItem; any other list type makes the cast throw.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using BradeLin.UI;

namespace BradeLin.Desktop
{
    internal sealed class StopListItems : IUIListItemView
    {
        private readonly UIActivity _context;

        public StopListItems(UIActivity context)
        {
            _context = context;
        }

        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
        {
            if (items == null || position < 0 || position >= items.Count())
            {
                return null;
            }
            var i = ((List<ManageRegisters.AutoStop>)items)[position];
            if (i == null)
            {
                return new BaseListViewLinearLayout(_context);
            }
            return StopListItem.Create(convertView as StopListItem, i, _context);
        }
    }
}
