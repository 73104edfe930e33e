/*
 * Chat page of the desktop pager. A message list fills the space above a send footer, and the
 * footer is built only if writing was allowed when the page was constructed. Messages come from
 * SessionData.I.ChatsToShow. OnDataChanged swaps in a new list view when the last message id or
 * the count changes. PageSelected attaches every event handler and OtherPageSelected removes them,
 * so input reacts only while the page is shown. Send passes the trimmed text and a recipient sign,
 * where 0 means everyone, to ManageChats.I.Send. A menu on the body can store a chat clean time in
 * user data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterChats;
using static BradeLin.UI.UIHelpers;
using Math = System.Math;

namespace BradeLin.Desktop
{
    public class DesktopChatView : DesktopInnerView
    {
        private readonly UILinearLayout _body;
        /// <summary>
        /// Handlers are kept in fields so that OtherPageSelected can remove the same delegate
        /// instances that PageSelected added.
        /// </summary>
        private readonly EventHandler _bodyClick;
        private readonly UIButton _btnSend;
        private readonly EventHandler _btnSendClickEventHandler;
        private readonly UIMultiLineEditBox _edtMessageText;
        private readonly UINumberEditBox _edtRecipientSign;
        private readonly UIImageView _icoRecipientSignClear;
        private readonly EventHandler _icoRecipientSignClearEventHandler;
        private readonly EventHandler<AdapterView.ItemLongClickEventArgs> _itemLongClick;
        private readonly ActivityDesktop _mainView;
        private readonly EventHandler<TextChangedEventArgs> _textChangedEventHandler;
        private readonly UITextView _txtNoItems;
        private readonly UILinearLayout _view;
        /// <summary>
        /// Recomputed by SetEnabled. It gates the Send button and the send handler.
        /// </summary>
        private bool _chatEnabled;
        /// <summary>
        /// MSGID of the last message the list was built with, or 0.
        /// </summary>
        private int _lastMessageId;
        /// <summary>
        /// Not readonly, because OnDataChanged replaces the list view.
        /// </summary>
        private UIListView _lstMessages;
        /// <summary>
        /// True while this page is shown. A list view built in OnDataChanged gets the long-press
        /// handler only then.
        /// </summary>
        private bool _selected;

        public DesktopChatView(ActivityDesktop mainView)
        {
            _mainView = mainView;

            // Writing needs loaded session data, the DriverCanWriteToChat setting, and the
            // profile's CHATENABLED equal to 0.
            _chatEnabled = SessionData.I != null && SessionData.I.Loaded &&
                            ServiceSettings.I.DriverCanWriteToChat &&
                                SessionData.I.Profile.CHATENABLED == 0;

            _view = new UILinearLayout(mainView, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);

            _edtMessageText = new UIMultiLineEditBox(mainView, 2);
            // Measured early so its height can size the clear icon below.
            _edtMessageText.Measure(0, 0);

            _btnSend = new UIButton(mainView, Resource.String.const_struct_name_send, buttonType: ButtonType.Standard)
            {
                Enabled = false
            };

            var recLayout = new UILinearLayout(mainView, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent)
            {
                Orientation = Orientation.Horizontal
            };
            recLayout.SetGravity(GravityFlags.CenterVertical);
            // The clear icon is square, with a side equal to the message box height minus its top
            // padding.
            int icoRecipientSignClearSize = _edtMessageText.MeasuredHeight - _edtMessageText.PaddingTop;
            _icoRecipientSignClear = new UIImageView(mainView, LinearLayout.LayoutParams.MatchParent, Resource.Drawable.ic_close, true, true,
                new LinearLayout.LayoutParams(icoRecipientSignClearSize, icoRecipientSignClearSize));
            _icoRecipientSignClear.SetPadding(UIConstants.ImageViewHorizontalIndentPX, 0, 0, 0);
            _icoRecipientSignClear.Measure(0, 0);
            // The sign box takes the work width minus the icon width, plus half of the message
            // box's right padding.
            _edtRecipientSign = new UINumberEditBox(mainView, 0, 0, true)
            {
                LayoutParameters = new ViewGroup.LayoutParams(
                    UIActivity.WorkWidthPX - _icoRecipientSignClear.MeasuredWidth + _edtMessageText.PaddingRight / 2, ViewGroup.LayoutParams.WrapContent)
            };
            _edtRecipientSign.SetHint(Resource.String.const_struct_name_chat_destination_enter_sign_hint);
            recLayout.AddView(_edtRecipientSign);
            recLayout.AddView(_icoRecipientSignClear);

            // The footer exists only if chat is enabled at construction. A later SetEnabled can
            // enable or disable its fields but cannot add it.
            UILinearLayout footer = _chatEnabled ? new UILinearLayout(mainView, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent) : null;
            int footerHeight = 0;
            if (footer != null)
            {
                footer.AddView(new UIHorizontalDelimiter(mainView, 1));
                footer.AddView(new UIBlankSpace(mainView, UIConstants.GroupDelimiterSizePX));
                footer.AddView(_btnSend);
                footer.AddView(new UILabelField(mainView, Resource.String.const_struct_name_chat_destination_sign, false));
                footer.AddView(recLayout);
                footer.AddView(new UILabelField(mainView, Resource.String.const_struct_name_chat_message, false));
                footer.AddView(_edtMessageText);
                footer.SetPadding(footer.PaddingLeft, 0, footer.PaddingRight, footer.PaddingBottom);
                // Measured so the body can take exactly the height the footer leaves.
                footer.Measure(0, 0);
                footerHeight = footer.MeasuredHeight;
            }

            // Body height is work height minus pager header minus footer, so 1600 − 120 − 500
            // gives 980 px.
            _body = new UILinearLayout(mainView, UIActivity.WorkHeightPX - mainView.Pager.HeaderHeight - footerHeight,
                LinearLayout.LayoutParams.MatchParent);
            _lstMessages = new UIListView(mainView, LinearLayout.LayoutParams.MatchParent)
            {
                ItemView = new ChatListItems(mainView),
                StackFromBottom = true
            };
            _txtNoItems = new UITextView(mainView, Resource.String.noItems)
            {
                LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent),
                Visibility = ViewStates.Gone,
                Gravity = GravityFlags.Center
            };
            var contextMenu = new UIPopupMenu(mainView, Resource.String.title_Options, new List<IUIPopupMenuItem>
            {
                new MenuItem(Resource.Drawable.ic_delete, Resource.String.title_ClearScreen, new UIPopupMenuAction(() =>
                {
                    UIDialogYesNo.Show(Resource.String.msg_ClearScreen,
                        (_, clickArgs) =>
                        {
                            if (Global.I?.UserData != null)
                            {
                                // The clean time is the later of the newest message's CREATED and
                                // now, or just now when there are no messages.
                                DateTime lastChatTime = SessionData.I?.ChatsToShow?.LastOrDefault()?.CREATED ?? DateTime.Now;
                                Global.I.UserData.LastChatCleanTime = new DateTime(Math.Max(lastChatTime.Ticks, DateTime.Now.Ticks));
                                Global.I?.UserDataSave();
                            }

                            // The page is refreshed even when no user data was available to save.
                            OnDataChanged();
                        },
                        null, null,
                        Resource.String.title_Yes,
                        Resource.String.title_No);
                }), null)
            });

            // A tap hides the keyboard and opens the clear-screen menu, but only when the list has
            // items.
            _bodyClick = (_, _) =>
            {
                _view.SoftKeyboardHide();
                if (_lstMessages.Items?.Any() ?? false)
                    contextMenu.Run(_view);
            };

            // A long press on an SOS message sent by another driver opens the SOS alert. Any other
            // long press, including one on the driver's own SOS, is passed on as a body tap.
            _itemLongClick = (_, args) =>
            {
                _view.SoftKeyboardHide();
                List<RstChatsToShow> chatItems = _lstMessages.Items as List<RstChatsToShow>;
                if (chatItems?[args.Position] is RstChatsToShow message && message.MSGTYPE == WelviRex.App.Enums.MessageType.SOS &&
                    SessionData.I?.Loaded == true && message.DRIVERFROMID != SessionData.I?.Profile?.RID)
                {
                    DriverChatSOSAlert.Show(message, false);
                    return;
                }

                _body.CallOnClick();
            };

            _body.AddView(_txtNoItems);
            _body.AddView(_lstMessages);
            _view.SetGravity(GravityFlags.Top);
            _view.AddView(_body);
            if (footer != null)
                _view.AddView(footer);


            _textChangedEventHandler = (_, _) =>
            {
                bool btnSendEnabled = !string.IsNullOrWhiteSpace(_edtMessageText.Text);
                // A recipient sign equal to the driver's own call sign blocks sending. A sign of 0
                // means everyone.
                if (btnSendEnabled && _edtRecipientSign.ValueInt32 != 0 && SessionData.I?.Loaded == true &&
                    _edtRecipientSign.ValueInt32 == SessionData.I?.Profile?.DRVSIGN)
                    btnSendEnabled = false;

                // Send stays off while chat is disabled, even when the text is valid.
                _btnSend.Enabled = btnSendEnabled && _chatEnabled;
            };

            _btnSendClickEventHandler = (_, _) =>
            {
                // SetEnabled never changes _btnSend, so the flag is checked again when the button
                // is pressed.
                if (!_chatEnabled) return;

                if (Global.I?.ClientOnline != true)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.err_ClientIsOffline, false);
                    return;
                }

                if (!string.IsNullOrWhiteSpace(_edtMessageText.Text))
                {
                    ManageChats.I?.Send(_edtMessageText.Text.Trim(), _edtRecipientSign.ValueInt32);
                    // While the page is shown, clearing the text raises TextChanged, which turns
                    // Send off again.
                    _edtMessageText.Text = null;
                }
            };
                

            _icoRecipientSignClearEventHandler = (_, _) =>
            {
                // Setting the value to 0 makes the recipient everyone again.
                _edtRecipientSign.ValueInt32 = 0;
            };
        }

        public override View View => _view;

        /// <summary>
        /// The title shows the current stop text when there is any, otherwise the chat title.
        /// </summary>
        public override string Title =>
            !string.IsNullOrWhiteSpace(SessionData.I?.CurrentStopText)
                ? SessionData.I?.CurrentStopText
                : Global.ResourceGetString(Resource.String.title_Chat);

        private void SetEnabled()
        {
            // Nothing changes once the activity is no longer running.
            if (_mainView?.IsRunning != true) return;
            _chatEnabled = SessionData.I != null && SessionData.I.Loaded &&
                           ServiceSettings.I.DriverCanWriteToChat &&
                               SessionData.I.Profile?.CHATENABLED == 0;
            if (_edtMessageText != null) _edtMessageText.Enabled = _chatEnabled;
            if (_edtRecipientSign != null) _edtRecipientSign.Enabled = _chatEnabled;
            if (_icoRecipientSignClear != null) _icoRecipientSignClear.Enabled = _chatEnabled;
            // When chat is disabled, any typed text and recipient sign are cleared as well.
            if (_chatEnabled == false)
            {
                if (_edtMessageText != null) _edtMessageText.Text = null;
                if (_edtRecipientSign != null) _edtRecipientSign.Text = null;
            }
        }

        private void ShowNoItems()
        {
            if (_mainView?.IsRunning != true) return;
            // When the list or its Items is null, the ?? gives true and the placeholder stays
            // hidden. It shows only for a non-null, empty Items.
            _txtNoItems.Visibility = _lstMessages?.Items?.Any() ?? true ? ViewStates.Gone : ViewStates.Visible;
        }

        public override void OnDataChanged()
        {
            // This method and PageSelected lock on the same instance, so a rebuild cannot
            // interleave with selecting the page.
            lock (this)
            {
                base.OnDataChanged();

                // Both values are read before the swap, to tell whether the user was at the
                // bottom.
                int lastVisiblePosition = _lstMessages.LastVisiblePosition;
                int count = _lstMessages.Count;

                List<RstChatsToShow> newItems = SessionData.I?.ChatsToShow;
                RstChatsToShow lastMsg = newItems?.LastOrDefault();
                int newItemsCount = newItems?.Count ?? 0;

                // Returns when the count matches and either the last MSGID is unchanged or the
                // list is empty. For example, 20 items ending in id 57 while 20 are shown and 57
                // is stored causes no rebuild.
                if ((lastMsg?.MSGID == _lastMessageId || newItemsCount == 0) &&
                    (newItemsCount == count))
                    return;

                _lastMessageId = lastMsg?.MSGID ?? 0;

                // The list view is swapped for a new one rather than updated in place. While the
                // page is shown, the long-press handler attached in PageSelected goes with it.
                _body.RemoveView(_lstMessages);
                _lstMessages = new UIListView(_mainView, LinearLayout.LayoutParams.MatchParent)
                {
                    ItemView = new ChatListItems(_mainView),
                    Items = newItems,
                    StackFromBottom = true
                };
                if (_selected)
                    _lstMessages.ItemLongClick += _itemLongClick;
                _body.AddView(_lstMessages);
                // Scrolls down only if the last row was visible before. With 20 items that means a
                // last visible position of 19 or more. A user who had scrolled up gets no ToBottom
                // call.
                if (lastVisiblePosition >= count - 1)
                    _lstMessages.ToBottom();

                SetEnabled();
                ShowNoItems();
            }
        }

        public override void PageSelected()
        {
            lock (this)
            {
                base.PageSelected();

                List<RstChatsToShow> newItems = SessionData.I?.ChatsToShow;
                RstChatsToShow lastMsg = newItems?.LastOrDefault();
                // Stores the last MSGID only when it differs from the stored one, and 0 otherwise.
                // The next OnDataChanged then rebuilds unless the list is empty.
                _lastMessageId = lastMsg != null && lastMsg.MSGID != _lastMessageId ? lastMsg.MSGID : 0; 

                _lstMessages.Items = newItems;
                _lstMessages.ToBottom();
                SetEnabled();
                ShowNoItems();
                // Opening the page marks the chats read.
                ManageChats.I?.SetRead();
                _body.Click += _bodyClick;
                _lstMessages.ItemLongClick += _itemLongClick;
                _selected = true;
                _edtRecipientSign.TextChanged += _textChangedEventHandler;
                _edtMessageText.TextChanged += _textChangedEventHandler;
                _btnSend.Click += _btnSendClickEventHandler;
                _icoRecipientSignClear.Click += _icoRecipientSignClearEventHandler;
                // Focus goes to the message box only when writing is allowed.
                if (_chatEnabled)
                    _edtMessageText.RequestFocus();
            }
        }

        public override void OtherPageSelected()
        {
            base.OtherPageSelected();
            _selected = false;
            
            // The chats are marked read again when leaving the page.
            ManageChats.I?.SetRead();

            // Dropping the items empties the list while the page is hidden. PageSelected loads
            // them again.
            if (_lstMessages?.Items != null)
                _lstMessages.Items = null;

            if (_body != null)
                _body.Click -= _bodyClick;

            // Only the current list view loses the handler. Views replaced earlier have already
            // been removed from the body.
            if (_lstMessages != null)
                _lstMessages.ItemLongClick -= _itemLongClick;

            if (_edtRecipientSign != null)
                _edtRecipientSign.TextChanged -= _textChangedEventHandler;

            if (_edtMessageText != null)
                _edtMessageText.TextChanged -= _textChangedEventHandler;

            if (_btnSend != null) 
                _btnSend.Click -= _btnSendClickEventHandler;

            if (_icoRecipientSignClear != null)
                _icoRecipientSignClear.Click -= _icoRecipientSignClearEventHandler;
        }
    }
}
