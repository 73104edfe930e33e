/*
 * Shows a popup with three choices for an own order. Accept asks for confirmation. Yes finishes
 * the host activity with Ok and sends the passenger-pickup command after waiting for the current
 * activity to run; No finishes it with Canceled. Billing replaces this popup with the amount-entry
 * dialog for the same car class. Cancel dismisses the popup and finishes the host activity with
 * Canceled.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Graphics.Drawables;

using BradeLin.UI;
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterMessages;

using WelviRex.App;
using WelviRex.Xchg;

using NorviVik;

#pragma warning disable CA1416

namespace BradeLin.Desktop
{
    internal sealed class OwnOrderDialog : UIPopupWindow
    {
        public OwnOrderDialog(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal OwnOrderDialog(UIActivity context, WelviRex.App.Enums.CarClasses carClass) : base(context)
        {
            Width = ViewGroup.LayoutParams.MatchParent;
            Height = ViewGroup.LayoutParams.WrapContent;
            SetBackgroundDrawable(UIStyle.WindowMask);

            var layout = new UILinearLayout(context, ViewGroup.LayoutParams.WrapContent, -1)
            {
                Background = new UIRoundedCorners(UIConstants.BorderSizePX)
            };
            layout.SetPadding(UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX, UIConstants.MenuVerticalIndentPX);
            var tvQuestion = new UITextView(context, Resource.String.dsOwnOrderQuest, false)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
                Gravity = GravityFlags.Center
            };
            var btnAccept = new UIButton(context, Resource.String.dsOwnOrderAgreement, (s, a) =>
            {
                // Only the confirmation answers dismiss this popup; until then it stays open
                // underneath the yes/no dialog.
                UIDialogYesNo.Show(Resource.String.dsOwnOrderConfirm, (s1, a1) =>
                {
                    Dismiss();
                    context.SetResult(Result.Ok);
                    context.Finish();
                    if (NorviVik.Constants.TestingMode && NorviVik.Constants.DebugGPSEmulation)
                    {
                        Global.I?.Location?.EmulationSwitch(true);
                    }
                    // The same wait as in the billing dialog: 100 ms, then up to 30 more 100 ms
                    // polls until the current activity is running or Global.I is null.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        Java.Lang.Thread.Sleep(100);
                        for (int i = 0; Global.I != null && !(Global.I?.CurrentActivity?.IsRunning ?? false) && i < 30; ++i)
                        {
                            Java.Lang.Thread.Sleep(100);
                        }
                        // Passes true and no amount, whereas the billing path passes false with
                        // the entered amount in hundredths.
                        SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.PassengerPickup, carClass, true);
                    });
                }, (s1, a1) =>
                {
                    Dismiss();
                    context.SetResult(Result.Canceled);
                    context.Finish();
                });
            });
            var btnBilling = new UIButton(context, Resource.String.dsOwnOrderBilling, (s, a) =>
            {
                Dismiss();
                // The host activity is not finished here; the billing dialog takes over and sets
                // the result itself.
                new OwnOrderBillingDialog(context, carClass).ShowAtLocation(context?.Container);
            });
            var btnCancel = new UIButton(context, Resource.String.btnCancel, (s, a) =>
            {
                Dismiss();
                context.SetResult(Result.Canceled);
                context.Finish();
            });

            layout.AddView(tvQuestion);
            layout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX * 3));
            layout.AddView(btnAccept);
            layout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX * 3));
            layout.AddView(btnBilling);
            layout.AddView(new UIBlankSpace(context, UIConstants.GroupDelimiterSizePX * 3));
            layout.AddView(btnCancel);

            ContentView = layout;
            Focusable = true;
        }
    }
}
