/*
 * Builds the log list's rows. It expects items to be a List<RstMessages>, returns null for a
 * position out of range and an empty layout for a null entry, and otherwise returns a reused or
 * new MessageListItem.
 */
using Android.Content;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;

namespace BradeLin.Desktop
{
    internal sealed class MessageListItems : IUIListItemView
    {
        private readonly Context _context;

        public MessageListItems(Context context)
        {
            _context = context;
        }

        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView, ViewGroup parent)
        {
            if (items == null || position < 0 || position >= items.Count())
            {
                return null;
            }
            // The cast throws InvalidCastException if items is any other type.
            var i = ((List<RstMessages>)items)[position];
            if (i == null)
            {
                return new BaseListViewLinearLayout(_context);
            }
            return MessageListItem.Create(convertView as MessageListItem, i, _context);
        }
    }
}
