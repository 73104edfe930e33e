/*
 * Builds one message row: a padded container holding selectable text, with web URLs linked, and a
 * timestamp. Its background is colored by message group and drawn with the current color scheme.
 * Create reuses a recycled row, fills the text and date, and pushes the bubble left or right by
 * message direction. It rebuilds the background only when the group or scheme changed. Text size
 * and color come from ApplyStyle, which follows UIStyle.OnStyleChanged only while the row is
 * attached to a window.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using System;
using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;
using BradeLin.SolvoTia.RegisterMessages;
using EvbeBexConfig;

namespace BradeLin.Desktop
{
    internal sealed class MessageListItem : BaseListViewLinearLayout, IStylized
    {
        private readonly UILinearLayout _container;
        /// <summary>
        /// True between attach and detach; ApplyStyle does nothing otherwise.
        /// </summary>
        private bool _attached;
        /// <summary>
        /// _group and _colorScheme record what the current background was built for; Create
        /// compares them to skip rebuilding it.
        /// </summary>
        private MessageGroups _group;
        private readonly UITextView _msgTxt;
        private readonly UITextView _dtText;
        private ColorSchemes _colorScheme;

        private MessageListItem(Context context, RstMessages message) : base(context)
        {
            _container = new UILinearLayout(context);
            _container.SetPadding(UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX, UIConstants.BaseLayoutHorizontalIndentPX);
            _msgTxt = new UITextView(context)
            {
                AutoLinkMask = MatchOptions.WebUrls
            };
            _msgTxt.SetTextIsSelectable(true);
            _dtText = new UITextView(context);
            _container.AddView(_msgTxt);
            _container.AddView(_dtText);
            AddView(_container);
            AddView(new UIBlankSpace(context, UIConstants.BaseLayoutHorizontalIndentPX));
            _group = message.GROUP;
            _colorScheme = UIStyle.CurrentScheme;
            _container.Background = new UIRoundedCorners(UIStyle.LogMessageColor(_group), UIStyle.BorderColor, UIConstants.BorderSizePX, UIRoundedCorners.Corners.none);
        }

        public void ApplyStyle()
        {
            if (!_attached)
            {
                return;
            }
            _msgTxt?.SetTextSize(ComplexUnitType.Dip, UIStyle.TextSize);
            _msgTxt?.SetTextColor(UIStyle.TextColor);
            // The date uses 0.8 of the base size; for example, a TextSize of 20 gives 16 dip.
            _dtText?.SetTextSize(ComplexUnitType.Dip, UIStyle.TextSize * 0.8f);
            _dtText?.SetTextColor(UIStyle.TextColorDisabled);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                // The handler is subscribed once per attach. The removal on detach uses a new
                // delegate for the same method and instance, which C# delegate removal treats as
                // equal.
                UIStyle.OnStyleChanged += new UIStyle.StyleChangedEventHandler(ApplyStyle);
            }
            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= new UIStyle.StyleChangedEventHandler(ApplyStyle);
            _attached = false;
        }

        public static MessageListItem Create(MessageListItem convertView, RstMessages message, Context context)
        {
            // _container is set in the constructor, so any recycled MessageListItem is reused;
            // only a null convertView leads to a new row.
            var result = convertView?._container != null ? convertView : new MessageListItem(context, message);
            result._msgTxt.Text = message.MSGTEXT;
            // Messages from today show only the time, for example "09:15:30"; older ones add the
            // date in front.
            result._dtText.Text = message.CREATED.ToString(message.CREATED.Date == DateTime.Today ? "HH:mm:ss" : "dd.MM.yyyy HH:mm:ss");
            // w is the bubble width and the rest of the work width becomes padding. Example: width
            // 1000 with a coefficient of 0.8 gives w 800 and 200 px of padding. Output messages
            // get it on the right, so the bubble sits left; all others get it on the left.
            var w = Convert.ToInt32(UIActivity.WorkWidthPX * UIConstants.MessageContainerSizeCoefficient);
            if (message.DIRECTION == ManageMessages.Direction.Output)
            {
                result.SetPadding(0, 0, UIActivity.WorkWidthPX - w, 0);
            }
            else
            {
                result.SetPadding(UIActivity.WorkWidthPX - w, 0, 0, 0);
            }
            // A recycled row keeps its background when both the group and the scheme still match.
            if (result._group == message.GROUP && result._colorScheme == UIStyle.CurrentScheme)
            {
                return result;
            }
            result._group = message.GROUP;
            result._colorScheme = UIStyle.CurrentScheme;
            result._container.Background = new UIRoundedCorners(UIStyle.LogMessageColor(result._group), UIStyle.BorderColor, UIConstants.BorderSizePX, UIRoundedCorners.Corners.none);
            return result;
        }
    }
}
