/*
 * Shows one order's status as an icon beside a text label, with side padding, and in portrait
 * orientation places a horizontal delimiter ahead of them. The label's text size follows
 * UIStyle.TextSize through ApplyStyle, and SetValue lets the same row be refilled with another
 * order's status.
 */
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;
using WelviRex.Xchg;

namespace BradeLin.Desktop {
    internal sealed class UIOrderStatusRow: UILinearLayout, UIStyle.IStylized {
        private readonly UIHorizontalDelimiter _horizontalDelimiter;
        private readonly UIImageView _statusIco;
        private readonly UILabelField _statusLabel;

        public UIOrderStatusRow(WelviRex.Xchg.DataOrder order, Context context, bool delimiter = true)
            : base(context, -2, -1) {
            var container = new UILinearLayout(context) {
                Orientation = Android.Widget.Orientation.Horizontal
            };
            container.SetGravity(GravityFlags.Left | GravityFlags.CenterVertical);
            _statusLabel = new UILabelField(context) {
                PureText = DataOrderExtended.StatusText(order)
            };
            _statusLabel.SetPadding(UIConstants.OrderLeftIndentPX, 0, 0, 0);
            // The icon is a fixed square of OrderStatusIconSizePX, and its image comes from
            // StatusImage, the same source SetValue uses.
            _statusIco = new UIImageView(context, -1, DataOrderExtended.StatusImage(order), false, false,
                new ViewGroup.LayoutParams(UIConstants.OrderStatusIconSizePX,
                    UIConstants.OrderStatusIconSizePX));
            _statusIco.SetPadding(0, UIConstants.ImageViewVerticalIndentPX, 0, 0);
            // Runs once _statusLabel exists, so the initial text size matches the current style.
            ApplyStyle();
            _horizontalDelimiter = new UIHorizontalDelimiter(context, 1);
            // The context must be a UIActivity; any other context makes the cast yield null and
            // this property access throws.
            if ((context as UIActivity)!.CurrentOrientation == Android.Content.Res.Orientation.Portrait) {
                AddView(new UIHorizontalDelimiter(context, 1));
            }
            _horizontalDelimiter.Visibility = delimiter ? ViewStates.Visible : ViewStates.Gone;
            container.AddView(_statusIco);
            container.AddView(_statusLabel);
            AddView(container);
            SetPadding(UIConstants.OrderLeftIndentPX, 0, UIConstants.OrderLeftIndentPX, 0);
        }

        /// <summary>
        /// Write-only; toggles _horizontalDelimiter the same way the constructor's delimiter
        /// argument does.
        /// </summary>
        public bool ShowDelimiter { set => _horizontalDelimiter.Visibility = value ? ViewStates.Visible : ViewStates.Gone; }

        public void ApplyStyle() {
            _statusLabel?.SetTextSize(ComplexUnitType.Sp, UIStyle.TextSize);
        }

        public void SetValue(DataOrder order) {
            _statusLabel.PureText = DataOrderExtended.StatusText(order);
            _statusIco.SetImageResource(DataOrderExtended.StatusImage(order));
            // Forces the row visible, whatever visibility it had before.
            this.Visibility = ViewStates.Visible;
        }
    }

}
