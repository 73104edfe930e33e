/*
 * Builds a popup menu of contact actions for an order. It can offer an item to cancel driving now,
 * one call item per dispatch phone, and up to two client-call items for the main and auxiliary
 * phones. Client calls go through server commutation when that setting is on; otherwise they go
 * through CallClient, which may first ask whether the car has arrived. Between Run and Dismiss the
 * menu listens for order data changes and closes itself on the UI thread once the session's
 * current order no longer matches its order. Dismiss also raises a session data-changed
 * notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeLin.Taximeter.Calculations;
using BradeLin.Taximeter;
using BradeLin.UI;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.Common;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;
using MelneRia;
using WelviRex.App.Enums;

namespace BradeLin.Desktop
{
    internal sealed class ContactingMenu : UIPopupMenu
    {
        public ContactingMenu(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
          : base(javaReference, transfer) { }

        /// <summary>
        /// Kept in a field so Dismiss can unsubscribe the same instance that Run subscribed.
        /// </summary>
        readonly UICurrentOrderView.OrderDataChangedEventHandler _orderDataChangedEventHandler;

        public ContactingMenu(UIActivity context, DataOrder order)
          : base(context, Resource.String.ContactFormHeader, new List<IUIPopupMenuItem>())
        {
            // Items is cast back to a List so entries can be appended; the cast throws if Items is
            // not a List.
            var items = (List<IUIPopupMenuItem>)Items;

            // Added only when there is an order; the activity is finished before the
            // WeAreNotGoingNow command is sent.
            if (order != null)
                items.Add(new MenuItem(Resource.Drawable.Wait, Resource.String.CancelDrivingNowCommand, () =>
                {
                    Global.I?.SetStatusAndShowMessage(Resource.String.SentPleaseWait, false);
                    context.SetResult(Result.Ok);
                    context.Finish();
                    SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.WeAreNotGoingNow, order.OrderId, 0, 0);
                }));

            // Each dispatch number gets its own item labelled with that number, and each lambda
            // captures its own phone from the query.
            if (ServiceSettings.I?.DispatchPhones != null)
                items.AddRange(from phone in ServiceSettings.I.DispatchPhones
                               select new MenuItem(Resource.Drawable.Phone, Resource.String.PhoneDispatch, () =>
                               {
                                   Global.I?.PhoneCall(phone);
                                   context.SetResult(Result.Ok);
                                   context.Finish();
                               })
                               { Text = phone });

            // The main-phone item needs all of these: an order not created by desktop dispatch,
            // permission for the driver to call the client, and use of the main phone. It also
            // needs either a non-blank number or server commutation, since the server dials in
            // that case. The label is trimmed, so a missing phone still shows the client name.
            if (order != null && order.Source != OrderSources.DesktopDispatch && order.DriverCanCallClient && order.OrderUsePhoneMain)
                if (!String.IsNullOrWhiteSpace(order.ClientPhone) || (ServiceSettings.I?.DriverToClientCommutationByServer ?? false))
                    items.Add(new MenuItem(Resource.Drawable.Driver, Resource.String.CallClient, () =>
                    {
                        if (ServiceSettings.I?.DriverToClientCommutationByServer ?? false)
                        {
                            Global.I?.SetStatusAndShowMessage(Resource.String.SentPleaseWait, false);
                            context.SetResult(Result.Ok);
                            context.Finish();
                            // The false flag selects the main phone; the auxiliary item below
                            // passes true.
                            SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.ClientDialingUsingByServer, order.OrderId, false);
                        }
                        else
                            CallClient(context, order, false);
                    })
                    { Text = (order.ClientPhone + ' ' + order.ClientName).Trim() });

            // Same conditions as the main-phone item, applied to the auxiliary number, whose label
            // is marked " [2] ".
            if (order != null && order.Source != OrderSources.DesktopDispatch && order.DriverCanCallClient && order.OrderUsePhoneAux)
                if (!String.IsNullOrWhiteSpace(order.ClientPhoneAux) || (ServiceSettings.I?.DriverToClientCommutationByServer ?? false))
                    items.Add(new MenuItem(Resource.Drawable.Driver, Resource.String.CallClient, () =>
                    {
                        if (ServiceSettings.I?.DriverToClientCommutationByServer ?? false)
                        {
                            Global.I?.SetStatusAndShowMessage(Resource.String.SentPleaseWait, false);
                            context.SetResult(Result.Ok);
                            context.Finish();
                            SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.ClientDialingUsingByServer, order.OrderId, true);
                        }
                        else
                            CallClient(context, order, true);
                    })
                    { Text = (order.ClientPhoneAux + " [2] " + order.ClientName).Trim() });

            Items = items;

            // Ignored while the menu is not running. The unlocked read of _finishing is a fast
            // exit, and the re-check under the lock lets only one caller set it and post Dismiss.
            // The flag is never cleared, so this path dismisses at most once.
            _orderDataChangedEventHandler = new UICurrentOrderView.OrderDataChangedEventHandler(() =>
            {
                if (!IsRunning)
                    return;
                var order1 = SessionData.I?.CurrentOrder;
                if (order1 == null || order == null || order1.OrderId != order.OrderId)
                {
                    if (_finishing)
                        return;
                    lock (this) if (_finishing)
                            return;
                        else
                            _finishing = true;
                    Global.RunOnUiThread(Dismiss);
                }
            });
        }

        /// <summary>
        /// With a null parent the menu is not shown and the order-change handler is not subscribed.
        /// </summary>
        public override void Run(View parent)
        {
            if (parent == null)
                return;
            UICurrentOrderView.OnOrderDataChanged += _orderDataChangedEventHandler;
            base.Run(parent);
        }

        public override void Dismiss()
        {
            UICurrentOrderView.OnOrderDataChanged -= _orderDataChangedEventHandler;
            base.Dismiss();
            SessionData.I?.RaiseOnDataChanged(false);
        }

        /// <summary>
        /// Volatile, so the unlocked read in the order-change handler sees a value set under the
        /// lock by another thread.
        /// </summary>
        private volatile bool _finishing;

        /// <summary>
        /// Returns silently when no call method can be chosen and the platform cannot place calls,
        /// and shows a message when the selected number is blank. On the first pass, the arrival
        /// question is asked when four things hold: arrival has not been sent, the taximeter is
        /// neither running nor finished, the order is New, and either the continue-after-start
        /// setting is off or the sub-state is past BeforeStartWaiting. Either answer re-enters with
        /// the last argument false, so the question is asked once and the call then proceeds.
        /// Answering yes also marks arrival and sends CarArrived as Important.
        /// </summary>
        private static void CallClient(UIActivity context, DataOrder order, bool usePhoneAux, bool alreadyWithClientDialog = true)
        {
            if (!(Global.I?.UserData?.SelectCallMethod ?? false) && !NorviVik.Platform.CanDoPhoneCall)
                return;
            var phone = usePhoneAux ? order?.ClientPhoneAux : order?.ClientPhone;
            if (String.IsNullOrWhiteSpace(phone))
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.PhoneIsNotFilled, true);
                return;
            }
            if (alreadyWithClientDialog && !order.CarArrivedSent && !TaximeterCalculate.IsRunningOrFinished && order.Stt == OrderStt.New)
                if (!(ServiceSettings.I?.DriverCanContinueProcessOrderAfterStarts ?? false) || order.SubStt > OrderSubStt.BeforeStartWaiting)
                {
                    UIDialogYesNo.Show
                    (
                        Resource.String.DialogConfirmationCarArrived,
                        (s, a) =>
                        {
                            order.CarArrivedSent = true;
                            SessionData.I?.SendOrderDriverCommand(OrderDriverCommands.CarArrived, order.OrderId, 0, 0, MessageClasses.Important);
                            CallClient(context, order, usePhoneAux, false);
                        },
                        (s, a) => CallClient(context, order, usePhoneAux, false)
                    );
                    return;
                }
            // The activity is finished with Ok only after a call has been started.
            Global.I?.PhoneCall(phone);
            context.SetResult(Result.Ok);
            context.Finish();
        }
    }
}
