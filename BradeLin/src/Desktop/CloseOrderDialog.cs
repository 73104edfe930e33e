/*
 * Builds a popup where the driver enters the final payment for an order and sends a close-order
 * command carrying that amount in hundredths. The entry box is prefilled from the order's fact
 * payment plus loyalty bonuses. The button handlers are created once in the constructor, attached
 * in ShowAtLocation and detached in Dismiss, so clicks only work after a successful show.
 * Cancelling, and either answer to the confirmation question, dismisses the popup and finishes the
 * hosting activity with a result.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System;
using BradeLin.Taximeter.Calculations;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.Common;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.Desktop
{
    internal sealed class CloseOrderDialog : UIPopupWindow
    {
        /// <summary>
        /// Instances made through this constructor have no buttons or handlers, which is why
        /// Dismiss checks the buttons for null.
        /// </summary>
        public CloseOrderDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
          : base(javaReference, transfer) { }

        readonly UIButton _btnSend, _btnCancel;
        /// <summary>
        /// The handlers are kept in fields so Dismiss can remove the same delegate instances that
        /// ShowAtLocation added; a new lambda would not unsubscribe anything.
        /// </summary>
        readonly EventHandler _cancelClick, _sendClick;

        public CloseOrderDialog(UIActivity context, DataOrder order)
          : base(context)
        {
            Width = WindowManagerLayoutParams.MatchParent;
            Height = WindowManagerLayoutParams.WrapContent;
            SetBackgroundDrawable(UIStyle.WindowMask);
            var mainLayout = new UILinearLayout(context, WindowManagerLayoutParams.WrapContent)
            {
                Background = new UIRoundedCorners(UIConstants.BorderSizePX)
            };
            mainLayout.SetPadding(
                UIConstants.MenuVerticalIndentPX,
                UIConstants.MenuVerticalIndentPX,
                UIConstants.MenuVerticalIndentPX,
                UIConstants.MenuVerticalIndentPX
            );
            mainLayout.AddView(new UIViewPagerPageHeader(context, Resource.String.OrderCloseCardTitle));
            var lblAmount = new UILabelField(context, Global.ResourceGetString(Resource.String.Payment) + " (" + ServiceSettings.I?.CurrencyCode + ')');
            // The stored sum is in hundredths and is shown in currency units, e.g. FactPayment
            // 12345 plus LoyalBonuses 500 gives 128.45. With a null order the lifted sum is null,
            // the comparison is false, and the box starts at 0.
            float valueAmt = (float)(((order?.FactPayment + order?.LoyalBonuses) > 0) ?
              ((order?.FactPayment ?? 0) + (order?.LoyalBonuses ?? 0)) / 100d : 0);
            var edtAmount = new UIFloatNumberEditBox(context, valueAmt);
            mainLayout.AddView(lblAmount);
            mainLayout.AddView(edtAmount);

            _btnSend = new UIButton(context, Resource.String.ApplyButton);
            _btnCancel = new UIButton(context, Resource.String.CancelButton);
            // Each button takes half the working width minus the indent, leaving a gap between the
            // left-aligned Apply and the right-aligned Cancel.
            int btnColWidth = UIActivity.WorkWidthPX >> 1;
            var prmsSend = new RelativeLayout.LayoutParams(btnColWidth - UIConstants.MenuVerticalIndentPX, WindowManagerLayoutParams.WrapContent);
            prmsSend.AddRule(LayoutRules.AlignParentLeft);
            var prmsCancel = new RelativeLayout.LayoutParams(btnColWidth - UIConstants.MenuVerticalIndentPX, WindowManagerLayoutParams.WrapContent);
            prmsCancel.AddRule(LayoutRules.AlignParentRight);
            var btnsLayout = new UIRelativeLayout(context);
            btnsLayout.SetPadding(btnsLayout.PaddingLeft, UIConstants.GroupDelimiterSizePX, btnsLayout.PaddingRight, btnsLayout.PaddingBottom);
            btnsLayout.AddView(_btnSend, prmsSend);
            btnsLayout.AddView(_btnCancel, prmsCancel);

            mainLayout.AddView(btnsLayout);

            ContentView = mainLayout;
            Focusable = true;

            _cancelClick = (s, a) =>
            {
                Dismiss();
                context.SetResult(Result.Canceled);
                context.Finish();
            };
            _sendClick = (s, a) =>
            {
                // Zero or negative amounts only raise a status message, and the popup stays open
                // for correction.
                if (edtAmount.ValueFloat <= 0)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.AmountIsNotFilled, true);
                    return;
                }
                // Converts back to hundredths through decimal rather than float arithmetic, e.g.
                // 128.45 becomes 12845; the int cast drops any fraction that remains.
                var amount = (int)((decimal)edtAmount.ValueFloat * 100);
                var conf = MessageBuilder.CommandsCloseOrderDialogConfirmationString(amount);
                // On confirmation the activity is finished first. The taximeter is stopped only
                // when it is running for this same order, and then the close command is sent with
                // the amount.
                EventHandler<Android.Content.DialogClickEventArgs> okClick = (s1, a1) =>
                {
                    Dismiss();
                    context.SetResult(Result.Ok);
                    context.Finish();
                    if (TaximeterCalculate.InProgressForInformation)
                        if (TaximeterCalculate.OrderId == order?.OrderId)
                            TaximeterCalculate.I?.Stop();
                    // With a null order, the command is sent with order id 0.
                    SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.WithClosingDialogOk, order?.OrderId ?? 0, 0, amount);
                };
                // Declining the confirmation does not return to amount entry; it closes the popup
                // and finishes the activity as Canceled.
                EventHandler<Android.Content.DialogClickEventArgs> cancelClick = (s1, a1) =>
                {
                    Dismiss();
                    context.SetResult(Result.Canceled);
                    context.Finish();
                };
                UIDialogYesNo.Show(conf, okClick, cancelClick);
            };
        }

        /// <summary>
        /// With a null parent nothing is shown and no handlers are attached.
        /// </summary>
        public override void ShowAtLocation(Android.Views.View parent)
        {
            if (parent == null)
                return;
            _btnCancel.Click += _cancelClick;
            _btnSend.Click += _sendClick;
            base.ShowAtLocation(parent);
        }

        /// <summary>
        /// Called from every click path as well as externally; handlers are detached before the
        /// base dismissal.
        /// </summary>
        public override void Dismiss()
        {
            if (_btnCancel != null) _btnCancel.Click -= _cancelClick;
            if (_btnSend != null) _btnSend.Click -= _sendClick;
            base.Dismiss();
        }
    }
}
