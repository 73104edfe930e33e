/*
 * Builds one chat-message row for a list. The row is a rounded, bordered box that holds the
 * message text, which is selectable and has links detected, and a smaller caption naming the other
 * party and the send time. Create reuses a recycled row when one is passed in and fills it from a
 * RstChatsToShow. It pads the row so the signed-in profile's messages sit on one side and everyone
 * else's on the other. It rebuilds the background only when the message type or color scheme has
 * changed. ApplyStyle follows the shared style-change event only while the row is attached to a
 * window.
 */
using Android.Content;
using Android.Graphics;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelviRex.App.Enums;
using EvbeBexConfig;
using BradeLin.Common;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterChats;
using static BradeLin.UI.UIStyle;

namespace BradeLin.Desktop
{
    internal sealed class ChatListItem : BaseListViewLinearLayout, IStylized
    {
        private readonly UILinearLayout _container;
        private readonly UITextView _msgTxt;
        private readonly UITextView _dtText;

        /// <summary>
        /// True only between attach and detach. While it is false, ApplyStyle returns at once, so
        /// style changes reach only rows that are on screen.
        /// </summary>
        private bool _attached;
        /// <summary>
        /// These two hold the color scheme and message type the current background was built with.
        /// Create compares them so it does not rebuild the background on every bind.
        /// </summary>
        private ColorSchemes _colorScheme;
        private MessageType _type;
        /// <summary>
        /// The message here only chooses the first background. Create fills the text, caption,
        /// padding and typeface.
        /// </summary>
        private ChatListItem(Context context, RstChatsToShow message) : base(context)
        {
            _container = new UILinearLayout(context, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);

            _container.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX,
                UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);

            _msgTxt = new UITextView(context) 
            { 
                AutoLinkMask = MatchOptions.All
            };
            _msgTxt.SetTextIsSelectable(true);
            _dtText = new UITextView(context);

            _container.AddView(_msgTxt);
            _container.AddView(_dtText);
            AddView(_container);
            // The blank space is added after the box, inside the row, so it leaves a gap between
            // rows.
            AddView(new UIBlankSpace(context, UIConstants.BaseLayoutHorizontalIndentPX));

            _type = message.MSGTYPE;
            _colorScheme = CurrentScheme;
            _container.Background = new UIRoundedCorners(ChatMessageColor(message), BorderColor, UIConstants.BorderSizePX);
        }

        public void ApplyStyle()
        {
            if (!_attached) return;
            _msgTxt?.SetTextSize(ComplexUnitType.Sp, TextSize);
            _msgTxt?.SetTextColor(TextColor);
            // The caption uses 80% of the current text size, so 15 sp gives 12 sp, in the
            // disabled-text color.
            _dtText?.SetTextSize(ComplexUnitType.Sp, TextSize * 0.8f);
            _dtText?.SetTextColor(TextColorDisabled);
        }

        protected override void OnAttachedToWindow()
        {
            // The guard stops a second attach from adding ApplyStyle to OnStyleChanged twice.
            // ApplyStyle still runs on every attach.
            if (!_attached)
            {
                _attached = true;
                OnStyleChanged += ApplyStyle;
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Unsubscribing here stops the shared style event from reaching rows that are no
            // longer on screen.
            OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        public static ChatListItem Create(ChatListItem convertView, RstChatsToShow message, Context context)
        {
            // A recycled view is reused only when it is a ChatListItem with a built container.
            // Otherwise a new row is made from this message.
            ChatListItem view = convertView?._container != null ? convertView : new ChatListItem(context, message);
            // Without Global.I the row is returned as it is, with its text left unset.
            if (Global.I == null) return view;

            // If the signed-in profile sent this message, the caption names the recipient. It uses
            // the 'All' string when DRIVERTOID ≤ 0 and USERTOID < 0, otherwise the user name, or
            // the driver name when the user name is blank. Other messages name the sender the same
            // way.
            string author =
                SessionData.I?.Loaded == true && message.DRIVERFROMID == SessionData.I?.Profile?.RID 
                    ? (message.DRIVERTOID <= 0 && message.USERTOID < 0 
                        ? Global.ResourceGetString(Resource.String.const_struct_value_All_)
                        : 
                        !string.IsNullOrWhiteSpace(message.USERTONAME)
                            ? message.USERTONAME
                            : message.DRIVERTONAME
                        )
                    : !string.IsNullOrWhiteSpace(message.USERFROMNAME)
                        ? message.USERFROMNAME
                        : message.DRIVERFROMNAME;

            // Messages from today show only "HH:mm:ss" in brackets after the name. Older ones use
            // "dd.MM.yyyy HH:mm:ss".
            author += $" ({message.CREATED.ToString(message.CREATED.Date == System.DateTime.Today ? "HH:mm:ss" : "dd.MM.yyyy HH:mm:ss")})";

            view._msgTxt.Text = message.MSGTEXT;
            view._dtText.Text = author;

            // The row keeps WorkWidthPX × MessageContainerSizeCoefficient of the width. The rest
            // becomes right padding for own messages and left padding for others, so a width of
            // 1000 with a coefficient of 0.8 leaves 200 px.
            var screenWidthMaxPart = System.Convert.ToInt32(UIActivity.WorkWidthPX * UIConstants.MessageContainerSizeCoefficient);
            if (SessionData.I?.Loaded == true && message.DRIVERFROMID == SessionData.I?.Profile?.RID)
                view.SetPadding(0, 0, UIActivity.WorkWidthPX - screenWidthMaxPart, 0);
            else
                view.SetPadding(UIActivity.WorkWidthPX - screenWidthMaxPart, 0, 0, 0);

            // Unread messages are bold in both views. Setting Normal otherwise matters because a
            // recycled row may have been bold before.
            view._msgTxt.SetTypeface(null, message.Unread ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            view._dtText.SetTypeface(null, message.Unread ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            
            if (view._type != message.MSGTYPE || view._colorScheme != CurrentScheme)
            {
                view._type = message.MSGTYPE;
                view._colorScheme = CurrentScheme;
                view._container.Background = new UIRoundedCorners(ChatMessageColor(message), BorderColor, UIConstants.BorderSizePX);
            }

            return view;
        }
    }
}
