/*
 * Adapts the chat message list to IUIListItemView. For a valid position it passes the
 * RstChatsToShow at that index to ChatListItem.Create, reusing the recycled view when it is a
 * ChatListItem, and returns an empty row for a null entry.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterChats;

namespace BradeLin.Desktop
{
    internal sealed class ChatListItems : IUIListItemView
    {
        private readonly Context _context;

        public ChatListItems(Context context)
        {
            _context = context;
        }


        #region IUIListItemView
        View IUIListItemView.GetView(IEnumerable<object> items, int position, View convertView,
            ViewGroup parent)
        {
            // A null list or an out-of-range position gives no view.
            if (items == null || position < 0 || position >= items.Count())
                return null;

            // The items are read by index as a List<RstChatsToShow>.
            List<RstChatsToShow> chatItems = items as List<RstChatsToShow>;
            var item = chatItems[position];
            return item != null
                ? ChatListItem.Create(convertView as ChatListItem, item, _context)
                : new BaseListViewLinearLayout(_context);
        }
        #endregion

    }
}
