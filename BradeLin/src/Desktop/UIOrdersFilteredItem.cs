/*
 * Draws one strip cell with two stacked text lines, the filter value above and the auto-capture
 * value below, and a 1 px vertical delimiter on its right. Setup sets both texts and strikes each
 * one through when its feature is off, either disabled in user data or not allowed by the service
 * settings. ApplyStyle paints the delimiter in the current text color. It runs on each attach and,
 * while the cell is attached, on every style change.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Desktop
{
    internal sealed class UIOrdersFilteredItem : BaseListViewLinearLayout
    {
        #region Names

        private readonly View _delimiter;

        private readonly UITextView _txtCaptureValue;
        private readonly UITextView _txtFilterValue;

        private bool _attached;

        #endregion

        #region Construction and destruction

        public UIOrdersFilteredItem(UIActivity context, string filter = null, string capture = null) :
            base(context)
        {
            Orientation     = Orientation.Horizontal;
            // The cell is OrdersFilterHeightPX tall, and each text line gets half of it, so an
            // empty line still keeps its slot.
            LayoutParameters = new AbsListView.LayoutParams(-2, UIConstants.OrdersFilterHeightPX);
            // A 1 px wide, full-height line. It gets its color only from ApplyStyle.
            _delimiter = new View(context)
                         {
                             LayoutParameters = new AbsListView.LayoutParams(1, UIConstants.OrdersFilterHeightPX)
                         };
            var layoutTexts = new UILinearLayout(context, -2, -1)
                              {
                                  LayoutParameters = new AbsListView.LayoutParams(-2, UIConstants.OrdersFilterHeightPX)
                              };
            
            _txtFilterValue        = new UITextView(context, filter, false)
                                     {
                                         LayoutParameters =
                                             new AbsListView.LayoutParams(-2, UIConstants.OrdersFilterHeightPX / 2),
                                         Gravity = GravityFlags.Center
                                     };
            _txtFilterValue.SetPadding(UIConstants.ImageViewHorizontalIndentPX, 0, UIConstants.ImageViewHorizontalIndentPX, 0);
            _txtFilterValue.SetTextSize(Android.Util.ComplexUnitType.Sp, 14.0f);
            _txtCaptureValue       = new UITextView(context, capture, false)
                                     {
                                         LayoutParameters =
                                             new AbsListView.LayoutParams(-2, UIConstants.OrdersFilterHeightPX / 2),
                                         Gravity = GravityFlags.Center
                                     };
            _txtCaptureValue.SetPadding(UIConstants.ImageViewHorizontalIndentPX, 0, UIConstants.ImageViewHorizontalIndentPX, 0);
            _txtCaptureValue.SetTextSize(Android.Util.ComplexUnitType.Sp, 14.0f);

            layoutTexts.AddView(_txtFilterValue);
            layoutTexts.AddView(_txtCaptureValue);
            AddView(layoutTexts);
            AddView(_delimiter);

            // Calling Setup here applies the strike-through state to the initial texts straight
            // away.
            Setup(filter, capture);
        }

        #endregion

        #region Publics

        public void ApplyStyle()
        {
            // While detached this does nothing, so the color is set on the next attach.
            if (!_attached) return;
            _delimiter?.SetBackgroundColor(UIStyle.TextColor);
        }

        protected override void OnAttachedToWindow()
        {
            if (!_attached)
            {
                _attached = true;
                UIStyle.OnStyleChanged += ApplyStyle;
            }

            ApplyStyle();
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UIStyle.OnStyleChanged -= ApplyStyle;
            _attached = false;
        }

        #region Настраивает элемент в состояние соответствующее настройкам фильтра.

        internal void Setup(string filter, string capture)
        {
            // A null filter text leaves the upper line blank.
            _txtFilterValue.Text = filter;
            
            if (!(Global.I?.UserData?.IsFilterEnabled ?? false) || !(ServiceSettings.I?.DriverCanFiltrateOrders ?? false))
            {
                // OR-ing in and masking out only the strike flag keeps the text's other paint
                // flags intact.
                _txtFilterValue.PaintFlags |= PaintFlags.StrikeThruText;
            }
            else
            {
                _txtFilterValue.PaintFlags &= ~PaintFlags.StrikeThruText;
            }
            
            _txtCaptureValue.Text = capture;

            // Example: auto-capture is enabled in user data but the service disallows it, so the
            // capture line is still struck through.
            if (!(Global.I?.UserData?.IsAutoCaptureEnabled ?? false) ||
                !(ServiceSettings.I?.DriverCanAutoCaptureOrders ?? false))
            {
                _txtCaptureValue.PaintFlags |= PaintFlags.StrikeThruText;
            }
            else
            {
                _txtCaptureValue.PaintFlags &= ~PaintFlags.StrikeThruText;
            }
        }

        #endregion

        #endregion
    }
}
