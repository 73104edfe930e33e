/*
 * Builds a popup where the driver enters idle wait minutes, distance in kilometres and trip
 * duration minutes for an order. The values are sent as an IdleDialog command in metres and
 * seconds. Fields are prefilled from the live taximeter segment or from the order's fact or
 * planned figures. When settings enable the taximeter for all orders, the popup also offers a
 * switch to the taximeter or shows why switching is unavailable. Handlers are attached in
 * ShowAtLocation and removed in Dismiss, and every button path except the unavailable-taximeter
 * message finishes the hosting activity.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using BradeLin.Taximeter.Calculations;
using BradeLin.Taximeter;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.Common;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.Desktop
{
    internal sealed class IdleDialog : UIPopupWindow
    {
        public IdleDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
          : base(javaReference, transfer) { }

        readonly UIButton _btnSwitchToTaximeter, _btnSend, _btnCancel;
        readonly EventHandler _switchToTaximeterClick, _sendClick, _cancelClick;

        public IdleDialog(UIActivity context, DataOrder order)
          : base(context)
        {
            // The live segment is used only when the taximeter runs for information, can run, and
            // belongs to this same order; otherwise calc is null and only order values are used.
            var calc = TaximeterCalculate.ForInformation && TaximeterCalculate.State != TaximeterState.CannotRunning && TaximeterCalculate.OrderId == order.OrderId
                ? TaximeterCalculate.CurrentCalculatedSegment
                : null;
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
            var lblWait = new UILabelField(context, Resource.String.IdlingMinutesLabel);
            // The order's wait is divided by 60 for display in minutes; Send multiplies by 60
            // again.
            var edtWait = new UINumberEditBox(context, order.FactWait / 60, 0);
            var lblDistance = new UILabelField(context, Resource.String.IdlingDistanceLabel);
            // Source order is the taximeter total if positive, then the fact distance if positive,
            // then the planned distance. Metres are shown as kilometres to one decimal, e.g. 12345
            // becomes 12.3. A null calc makes the first comparison false. The field is editable
            // only when the service setting allows it.
            var edtDistance = new UIFloatNumberEditBox(context, (float)Math.Round((calc?.TotalDistance > 0 ? calc.TotalDistance : (order.FactDistance > 0 ? order.FactDistance : order.PlannedDistance)) / 1000d, 1), 0)
            {
                Enabled = ServiceSettings.I?.DriverCanEnterOrderTimeAndDistance ?? false
            };
            var lblDuration = new UILabelField(context, Resource.String.IdlingDurationLabel);
            // Fact duration is used if positive, otherwise planned duration, shown in minutes and
            // editable under the same setting as distance.
            var edtDuration = new UINumberEditBox(context, (order.FactDuration > 0 ? order.FactDuration : order.PlannedDuration) / 60, 0)
            {
                Enabled = ServiceSettings.I?.DriverCanEnterOrderTimeAndDistance ?? false
            };

            _btnSwitchToTaximeter = new UIButton(context, Resource.String.StartTaximeterButton);
            _btnSend = new UIButton(context, Resource.String.ApplyButton);
            _btnCancel = new UIButton(context, Resource.String.CancelButton);
            int btnColWidth = UIActivity.WorkWidthPX >> 1;
            var prmsSend = new RelativeLayout.LayoutParams(btnColWidth - UIConstants.MenuVerticalIndentPX, WindowManagerLayoutParams.WrapContent);
            prmsSend.AddRule(LayoutRules.AlignParentLeft);
            var prmsCancel = new RelativeLayout.LayoutParams(btnColWidth - UIConstants.MenuVerticalIndentPX, WindowManagerLayoutParams.WrapContent);
            prmsCancel.AddRule(LayoutRules.AlignParentRight);
            var btnsLayout = new UIRelativeLayout(context);
            btnsLayout.SetPadding(btnsLayout.PaddingLeft, UIConstants.GroupDelimiterSizePX, btnsLayout.PaddingRight, btnsLayout.PaddingBottom);
            btnsLayout.AddView(_btnSend, prmsSend);
            btnsLayout.AddView(_btnCancel, prmsCancel);

            mainLayout.AddView(lblWait);
            mainLayout.AddView(edtWait);
            mainLayout.AddView(lblDistance);
            mainLayout.AddView(edtDistance);
            mainLayout.AddView(lblDuration);
            mainLayout.AddView(edtDuration);

            // The switch area appears only when both the taximeter and its use for all orders are
            // enabled. It shows the button when switching is possible, otherwise a text built from
            // the current switchability.
            if (ServiceSettings.I?.UseTaximeter ?? false)
                if (ServiceSettings.I?.TaximeterRunsForAllOrders ?? false)
                {
                    mainLayout.AddView(new UIHorizontalDelimiter(context));
                    mainLayout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX));
                    if (TaximeterCalculate.CanBeSwitchedTo)
                        mainLayout.AddView(_btnSwitchToTaximeter);
                    else
                    {
                        var txt = MessageBuilder.TaximeterAvailabilityString(TaximeterCalculate.Switchability);
                        var lblSwitchability = new UITextView(context, txt, false);
                        mainLayout.AddView(lblSwitchability);
                    }
                }

            mainLayout.AddView(btnsLayout);

            ContentView = mainLayout;
            Focusable = true;

            // When the taximeter is not running for information, a message with a sound is shown
            // and the popup stays open. Otherwise the popup closes before the confirmation: yes
            // finishes with Ok and sends YesTaximeter, and no finishes with Canceled.
            _switchToTaximeterClick = (s, a) =>
            {
                if (!TaximeterCalculate.ForInformation)
                {
                    Global.I?.ShowMessageDialog(Resource.String.SorryTaximeterThisOrderNotAvalilable, Songs.TaximeterNotAvailable);
                    return;
                }
                Dismiss();
                UIDialogYesNo.Show(
                    MessageBuilder.CommandsIdleDialogSwitchToTaximeterString(),
                    (s1, a1) =>
                    {
                        context.SetResult(Result.Ok);
                        context.Finish();
                        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.YesTaximeter, order.OrderId);
                    },
                    (s1, a1) =>
                    {
                        context.SetResult(Result.Canceled);
                        context.Finish();
                    }
                );
            };
            _cancelClick = (s, a) =>
            {
                Dismiss();
                context.SetResult(Result.Canceled);
                context.Finish();
            };
            // The popup and activity close before the command is built from the still-readable
            // edit boxes. Kilometres times 1000 give metres, truncated by the int cast, e.g. 12.5
            // becomes 12500; minutes times 60 give seconds.
            _sendClick = (s, a) =>
            {
                Dismiss();
                context.SetResult(Result.Ok);
                context.Finish();
                var dataCmd = new DataOrderDriverCommand
                {
                    Command = OrderDriverCommands.IdleDialog,
                    OrderId = order.OrderId,
                    FactDistance = (int)(edtDistance.ValueFloat * 1000),
                    FactWait = edtWait.ValueInt32 * 60,
                    FactDuration = edtDuration.ValueInt32 * 60
                };
                Global.I?.ClientSendMessage(dataCmd, MessageClasses.None);
            };
        }

        /// <summary>
        /// With a null parent nothing is shown and none of the three handlers is attached.
        /// </summary>
        public override void ShowAtLocation(Android.Views.View parent)
        {
            if (parent == null)
                return;
            _btnSwitchToTaximeter.Click += _switchToTaximeterClick;
            _btnCancel.Click += _cancelClick;
            _btnSend.Click += _sendClick;
            base.ShowAtLocation(parent);
        }

        /// <summary>
        /// Also runs when the switch button opens its confirmation, so all handlers are detached
        /// before that question appears. A session data-changed notification is raised afterwards.
        /// </summary>
        public override void Dismiss()
        {
            if (_btnSwitchToTaximeter != null) _btnSwitchToTaximeter.Click -= _switchToTaximeterClick;
            if (_btnCancel != null) _btnCancel.Click -= _cancelClick;
            if (_btnSend != null) _btnSend.Click -= _sendClick;
            base.Dismiss();
            SessionData.I?.RaiseOnDataChanged(false);
        }
    }
}
