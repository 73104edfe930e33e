/*
 * Shows one address line of an order as a horizontal row holding a single label, with an optional
 * upper-cased district prefix. SetValue stores trimmed copies of both parts, builds the text and
 * hides the whole row when nothing is left to show. Text size follows UIStyle.TextSize. It is
 * applied on construction and on every attach, and while attached the row is subscribed to
 * UIStyle.OnStyleChanged so later style changes resize the text; detaching unsubscribes.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using BradeLin.Common;
using BradeLin.UI;
using static BradeLin.UI.UIStyle;

namespace BradeLin.Desktop
{
    [Register(nameof(UIAddressRow))]
    internal sealed class UIAddressRow : UILinearLayout, IStylized
    {
        readonly UILabelField _addressLabel;
        string _address;
        /// <summary>
        /// Keeps ApplyStyle from being subscribed to OnStyleChanged twice if OnAttachedToWindow
        /// runs again before a detach.
        /// </summary>
        bool _attached;
        string _district;

        public UIAddressRow(Context context, string district, string address)
            : base(context, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
        {
            Orientation = Android.Widget.Orientation.Horizontal;
            _addressLabel = new UILabelField(context)
            {AutoLinkMask = Global.I?.UserData?.ShowAutoLinks ?? false ? MatchOptions.All : default(MatchOptions)};
            AddView(_addressLabel);
            SetValue(district, address);
            ApplyStyle();
            SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
        }

        public void ApplyStyle() => _addressLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);

        public void SetValue(string district = null, string address = null)
        {
            _district = district?.Trim() ?? "";
            _address = address?.Trim() ?? "";
            // For district " North " and address "Main St 5" the text becomes "NORTH: Main St 5";
            // with an empty address it becomes "NORTH:" after the final Trim.
            var label = (string.IsNullOrWhiteSpace(_district) ? "" : _district + ": ");
            _addressLabel.PureText = (label.ToUpper() + _address).Trim();
            // Gone rather than Invisible, so an empty address takes no space in the parent layout.
            Visibility = string.IsNullOrWhiteSpace(_addressLabel.PureText) ? ViewStates.Gone : ViewStates.Visible;
        }

        protected override void OnAttachedToWindow()
        {
            ApplyStyle();
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }

            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }
    }
}
