/*
 * Shows a popup that asks for a billing amount in the service currency. Send rejects zero or
 * negative input, converts the amount to hundredths, and asks for a yes/no confirmation. Yes
 * finishes the host activity with Ok and, once the current activity is running, sends the
 * passenger-pickup command with the car class and amount. No or Cancel finishes it with Canceled.
 * The button handlers are attached only in ShowAtLocation and removed in Dismiss, so they are live
 * only while the popup is shown.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using BradeLin.UI;
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterMessages;

using WelviRex.App;
using WelviRex.Xchg;

namespace BradeLin.Desktop
{
    internal sealed class OwnOrderBillingDialog : UIPopupWindow
    {
        private readonly UIButton _btnCancel;
        private readonly UIButton _btnSend;
        private readonly EventHandler _cancelClick;
        private readonly EventHandler _sendClick;

        /// <summary>
        /// Here the buttons and handlers stay null, which is why Dismiss checks the buttons before
        /// unsubscribing.
        /// </summary>
        public OwnOrderBillingDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public OwnOrderBillingDialog(UIActivity context, WelviRex.App.Enums.CarClasses carClass) : base(context)
        {
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.WrapContent;
            SetBackgroundDrawable(UIStyle.WindowMask);

            var layout = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, -1)
            {
                Background = new UIRoundedCorners(UIConstants.BorderSizePX)
            };
            layout.SetPadding(UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX);
            layout.AddView(new UIViewPagerPageHeader(context, Resource.String.dsOwnOrderQuest));
            // A null ServiceSettings.I leaves empty parentheses, since a null string concatenates
            // as empty.
            string amountLabel = Global.ResourceGetString(Resource.String.toBillingAmount) + " (" + ServiceSettings.I?.CurrencyCode + ")";
            layout.AddView(new UILabelField(context, amountLabel, false, ViewGroup.LayoutParams.MatchParent));
            var edtAmount = new UIFloatNumberEditBox(context, 0f);
            layout.AddView(edtAmount);
            _btnSend = new UIButton(context, Resource.String.btnSend, null, false);
            _btnCancel = new UIButton(context, Resource.String.btnCancel, null, false);

            // Each button is half the work width minus the indent and is pinned to the left or
            // right edge, leaving a gap between them.
            var btnSendParams = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / 2 - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent);
            btnSendParams.AddRule(LayoutRules.AlignParentLeft);
            var btnCancelParams = new RelativeLayout.LayoutParams(UIActivity.WorkWidthPX / 2 - UIConstants.MenuVerticalIndentPX, ViewGroup.LayoutParams.WrapContent);
            btnCancelParams.AddRule(LayoutRules.AlignParentRight);
            var horzLayout = new UIRelativeLayout(context, -1);
            horzLayout.SetPadding(horzLayout.PaddingLeft, UIConstants.GroupDelimiterSizePX, horzLayout.PaddingRight, horzLayout.PaddingBottom);
            horzLayout.AddView(_btnSend, btnSendParams);
            horzLayout.AddView(_btnCancel, btnCancelParams);
            layout.AddView(horzLayout);

            ContentView = layout;
            Focusable = true;
            _cancelClick = (s, a) =>
            {
                Dismiss();
                context.SetResult(Android.App.Result.Canceled);
                context.Finish();
            };

            _sendClick = (s, a) =>
            {
                // Invalid input shows a message and leaves the popup open, so the user can correct
                // the amount.
                if (edtAmount.ValueFloat <= 0)
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.msgCanNotBeZero);
                    return;
                }
                // Dismissing first also unsubscribes both buttons, so the confirmation cannot be
                // triggered twice from this popup.
                Dismiss();
                // Going through decimal gives hundredths, for example 12.5 becomes 1250; anything
                // past the second decimal is truncated, so 12.345 becomes 1234.
                int amount = (int)((decimal)edtAmount.ValueFloat * 100);
                string message = MessageBuilder.CommandsOwnOrderBillingConfirmationString(amount);
                UIDialogYesNo.Show(message, (s1, a1) =>
                {
                    context.SetResult(Android.App.Result.Ok);
                    context.Finish();
                    if (NorviVik.Constants.TestingMode && NorviVik.Constants.DebugGPSEmulation)
                    {
                        Global.I?.Location?.EmulationSwitch(true);
                    }
                    // The command waits, up to about 3.1 seconds, for the current activity to
                    // report running after this one finishes.
                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        Java.Lang.Thread.Sleep(100);
                        for (int i = 0; Global.I != null && !(Global.I?.CurrentActivity?.IsRunning ?? false) && i < 30; ++i)
                        {
                            Java.Lang.Thread.Sleep(100);
                        }
                        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.PassengerPickup, carClass, false, amount);
                    });
                }, (s1, a1) =>
                {
                    context.SetResult(Android.App.Result.Canceled);
                    context.Finish();
                });
            };
        }

        /// <summary>
        /// With a null parent nothing is shown and no handlers are attached.
        /// </summary>
        public override void ShowAtLocation(global::Android.Views.View parent)
        {
            if (parent == null)
            {
                return;
            }
            _btnCancel.Click += _cancelClick;
            _btnSend.Click += _sendClick;
            base.ShowAtLocation(parent);
        }

        public override void Dismiss()
        {
            if (_btnCancel != null)
            {
                _btnCancel.Click -= _cancelClick;
            }
            if (_btnSend != null)
            {
                _btnSend.Click -= _sendClick;
            }
            base.Dismiss();
        }
    }
}
