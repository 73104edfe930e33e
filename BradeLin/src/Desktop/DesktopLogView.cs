/*
 * Shows the session's messages in a desktop page, with a "no items" label and a popup menu that
 * deletes all messages. Messages come from SessionData.I.MessagesToShow into a UIListView whose
 * rows MessageListItems builds. PageSelected fills the list and hooks the container click and the
 * list long-click. OtherPageSelected clears the items and unhooks both handlers. OnDataChanged
 * rebuilds the list view only when the last message id or the count changed, and scrolls to the
 * bottom if the user was already there; _lastMessageId is the state that ties these calls
 * together.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.Common;
using static BradeLin.UI.UIStyle;
using EvbeBexConfig;

namespace BradeLin.Desktop
{
    /// <summary>
    ///     Message log view.
    /// </summary>
    public class DesktopLogView : DesktopInnerView
    {
        private readonly EventHandler<AdapterView.ItemLongClickEventArgs> _itemLongClick;
        private readonly ActivityDesktop _mainView;
        private readonly UITextView _txtNoItems;
        private readonly UILinearLayout _view;
        private readonly EventHandler _viewClick;
        private UIListView _lstMessages;
        /// <summary>
        /// MSGID of the last message seen at the last rebuild or page selection; set to an empty
        /// string when there is no last message.
        /// </summary>
        private string _lastMessageId = "";

        public DesktopLogView(ActivityDesktop mainView)
        {
            _mainView = mainView;
            _view = new UILinearLayout(mainView);
            _lstMessages = new UIListView(mainView)
            {
                ItemView = new MessageListItems(mainView)
            };
            _txtNoItems = new UITextView(mainView, Resource.String.CommonList_NoItems)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.Center
            };

            // Контекстное меню
            var contextMenu = new UIPopupMenu(mainView, Resource.String.MessagesMenu_Title, new List<IUIPopupMenuItem>
            {
                new MenuItem(Resource.Drawable.Delete, Resource.String.MessagesMenu_DeleteAllItems, new UIPopupMenuAction(
                    delegate
                    {
                        // The clear runs only after the user confirms; OnDataChanged then re-reads
                        // the messages so the list and the no-items label follow.
                        UIDialogYesNo.Show(Resource.String.Messages_AllMessagesDeleteConfirm, delegate
                        {
                            ManageMessages.I?.Clear();
                            OnDataChanged();
                        });
                    }))
            });

            // The menu opens only when the list holds at least one item; a null or empty Items
            // does nothing.
            _viewClick = new EventHandler(delegate
            {
                if (_lstMessages.Items?.Any() == true)
                {
                    contextMenu.Run(_view);
                }
            });
            // A long press on a row is forwarded as a container click, so it opens the same menu
            // under the same condition.
            _itemLongClick = new EventHandler<AdapterView.ItemLongClickEventArgs>(delegate { _view.CallOnClick(); });
            _view.SetGravity(GravityFlags.Top);
            _view.AddView(_txtNoItems);
            _view.AddView(_lstMessages);
        }

        public override View View => _view;

        public override string Title => !string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText)
                                                    ? SessionData.I?.CurrentStopText : Global.ResourceGetString(Resource.String.Tab_Messages);

        public override void OnDataChanged()
        {
            // PageSelected takes the same lock, because both methods replace or refill
            // _lstMessages and write _lastMessageId.
            lock (this)
            {
                base.OnDataChanged();
                // Position and count are read from the old list before it is replaced; they decide
                // the scroll at the end.
                var lastVisItemPosition = _lstMessages.LastVisiblePosition;
                var lastVisPSize = _lstMessages.Count;
                var items = SessionData.I?.MessagesToShow;
                var lastMsg = items?.LastOrDefault();
                var msgToShowCount = items?.Count ?? 0;
                // Early return only when nothing changed: the last id matches (or there are no
                // messages) and the count equals the old list's count. Example: stored id "A", 5
                // messages, old count 5 gives a return; a removal that leaves id "A" with 4
                // messages rebuilds; a new last id rebuilds even if the count stayed 5.
                if (lastMsg?.MSGID == _lastMessageId || msgToShowCount == 0)
                {
                    if (msgToShowCount == lastVisPSize)
                    { 
                        return;
                    }
                }
                _lastMessageId = lastMsg?.MSGID ?? "";
                // The list view is replaced rather than refreshed in place. The long-click handler
                // is moved from the old instance to the new one.
                _lstMessages.ItemLongClick -= _itemLongClick;
                _view.RemoveView(_lstMessages);
                _lstMessages = new UIListView(_mainView)
                {
                    ItemView = new MessageListItems(_mainView),
                    Items = items
                };
                _lstMessages.ItemLongClick += _itemLongClick;
                _view.AddView(_lstMessages);
                // The user counts as being at the bottom when the last visible row was the old
                // list's last row. Example: old count 10, last visible 9 gives 9 >= 9 and a
                // scroll; last visible 6 leaves the new list at its top.
                if (lastVisItemPosition >= lastVisPSize - 1)
                {
                    _lstMessages.ToBottom();
                }
                ShowNoItems();
            }
        }

        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();
                var items = SessionData.I?.MessagesToShow;
                var lastMsg = items?.LastOrDefault();
                // A new last id is stored. If the id matches the stored one, the stored id is
                // cleared instead, so the next OnDataChanged skips the early return and rebuilds.
                _lastMessageId = lastMsg != null && lastMsg.MSGID != _lastMessageId ? lastMsg.MSGID : "";
                _lstMessages.Items = items;
                _lstMessages.ToBottom();
                ShowNoItems();
                // OtherPageSelected removes this subscription, so the two calls must stay paired.
                _view.Click += _viewClick;
                // Removing before adding keeps exactly one long-click subscription on the current
                // list, even if PageSelected runs again.
                _lstMessages.ItemLongClick -= _itemLongClick;
                _lstMessages.ItemLongClick += _itemLongClick;
            }
        }

        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            if (_lstMessages?.Items != null)
            {
                // Dropping the items releases the rows while another page is shown; PageSelected
                // sets them again.
                _lstMessages.Items = null;
            }
            if (_view != null)
            {
                _view.Click -= _viewClick;
            }
            if (_lstMessages != null)
            {
                _lstMessages.ItemLongClick -= _itemLongClick;
            }
        }

        private void ShowNoItems()
        {
            // Nothing is updated unless the activity exists and is running.
            if (!(_mainView?.IsRunning ?? false))
            {
                return;
            }
            // A null Items counts as non-empty through "?? true", so the label appears only for a
            // non-null, empty list.
            _txtNoItems.Visibility = (_lstMessages?.Items?.Any() ?? true) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
