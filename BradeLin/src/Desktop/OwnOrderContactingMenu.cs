/*
 * Builds the pop-up menu a driver opens on one of their own orders. It offers an order-finish
 * command, one call entry per dispatcher phone and up to two client call entries. Each entry pairs
 * an icon and a caption with an action. The action sends an order command through SessionData and
 * shows a sent message, dials through Global, or goes through CallClient. Without an order, only
 * the dispatcher phones are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Content;
using BradeLin.Common;
using BradeLin.UI;

namespace BradeLin.Desktop
{
    /// <summary>
    /// Класс всплывающего меню для вызова диспетчера и пассажиров по своему заказу.
    /// </summary>
    sealed class OwnOrderContactingMenu : UIPopupMenu
    {
        /// <summary>
        /// Constructor the Android runtime uses to wrap an existing Java instance; it only passes
        /// the handle on.
        /// </summary>
        public OwnOrderContactingMenu(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Перегрузка.
        /// Отображает все варианты вызова.
        /// </summary>
        public OwnOrderContactingMenu(UIActivity context)
            : this(context, null)
        {
        }

        /// <summary>
        /// Отображает все варианты вызова с перечислением телефонов.
        /// </summary>
        public OwnOrderContactingMenu(UIActivity context, WelviRex.Xchg.DataOrder order)
            : base(context, Resource.String.menu_item_orders_own_title, new List<IUIPopupMenuItem>())
        {
            // Items is the empty list passed to the base constructor; it is filled in place and
            // assigned back at the end, so entries keep the order in which they are added.
            var menuItems = (List<IUIPopupMenuItem>)Items;

            if (order != null)
            {
                // The finish command is offered for any non-null order and comes before the phone
                // entries.
                menuItems.Add(new MenuItem(Resource.Drawable.ic_order_24x24,
                    Resource.String.menu_item_orders_own_dispatch_order_finish,
                    new UIPopupMenuAction(
                        () =>
                        {
                            SessionData.I?.SendOrderDriverCommand(WelviRex.Xchg.OrderDriverCommands.OrderFinish, order.OrderId);
                            Global.I?.SetStatusAndShowMessage(Resource.String.msg_sent, false);
                        })));
            }

            // One entry per dispatcher phone, with the number itself as the caption.
            if (ServiceSettings.I?.DispatchPhones != null)
                menuItems.AddRange(ServiceSettings.I.DispatchPhones.Select(phone => new MenuItem(Resource.Drawable.ic_phone_disp_24x24, Resource.String.menu_item_orders_own_call, new UIPopupMenuAction(() => Global.I?.PhoneCall(phone))) { Text = phone }));

            // Orders from the Fast source never get client call entries, and the order must also
            // allow the driver to call the client.
            if (order != null && order.Source != WelviRex.App.Enums.OrderSources.Fast)
            {
                if (order.DriverCanCallClient)
                {
                    if (order.OrderUsePhoneMain)
                    {
                        // An entry is added when the order has this phone or the server can
                        // connect the call; the caption is the phone and the client name, trimmed,
                        // so with no phone it shows just the name.
                        if (!string.IsNullOrWhiteSpace(order.ClientPhone) || (ServiceSettings.I?.DriverToClientCommutationByServer == true))
                        {
                            var phone = (order.ClientPhone + " " + order.ClientName).Trim();
                            menuItems.Add(new MenuItem(Resource.Drawable.ic_order_24x24, Resource.String.menu_item_orders_own_call_client, new UIPopupMenuAction(() =>
                            {
                                // The setting is read again when the entry is tapped, so the path
                                // taken then may differ from the one that added the entry.
                                if (ServiceSettings.I?.DriverToClientCommutationByServer == true)
                                {
                                    SessionData.I?.SendOrderDriverCommand(WelviRex.Xchg.OrderDriverCommands.OrderCommutationDriverToClient, order.OrderId, false);
                                    Global.I?.SetStatusAndShowMessage(Resource.String.msg_sent, false);
                                }
                                else
                                {
                                    CallClient(order, false);
                                }
                            })) { Text = phone });
                        }
                    }
                    if (order.OrderUsePhoneAux)
                    {
                        if (!string.IsNullOrWhiteSpace(order.ClientPhoneAux) || (ServiceSettings.I?.DriverToClientCommutationByServer == true))
                        {
                            // The " [2] " marker in the caption tells the auxiliary phone entry
                            // apart from the main one.
                            var phone_aux = (order.ClientPhoneAux + " [2] " + order.ClientName).Trim();
                            menuItems.Add(new MenuItem(Resource.Drawable.ic_order_24x24, Resource.String.menu_item_orders_own_call_client, new UIPopupMenuAction(() =>
                            {
                                if (ServiceSettings.I?.DriverToClientCommutationByServer == true)
                                {
                                    SessionData.I?.SendOrderDriverCommand(WelviRex.Xchg.OrderDriverCommands.OrderCommutationDriverToClient, order.OrderId, true);
                                    Global.I?.SetStatusAndShowMessage(Resource.String.msg_sent, false);
                                }
                                else
                                {
                                    CallClient(order, true);
                                }
                            })) { Text = phone_aux });
                        }
                    }
                }
            }

            Items = menuItems;
        }

        /// <summary>
        /// Вызов пассажира.
        /// </summary>
        private static void CallClient(WelviRex.Xchg.DataOrder order, bool usePhoneAux)
        {
            // Dials only when the user chose to select a call method or the platform can place
            // calls; otherwise the tap does nothing.
            if (Global.I?.UserData?.SelectCallMethod == true || NorviVik.Platform.CanDoPhoneCall)
            {
                string phone = usePhoneAux ? order?.ClientPhoneAux : order?.ClientPhone;
                if (string.IsNullOrWhiteSpace(phone))
                {
                    // A missing phone for the chosen slot gives a warning instead of a call.
                    Global.I?.SetStatusAndShowMessage(Resource.String.msg_driver_warn_nophone_client, true);
                    return;
                }

                Global.I?.PhoneCall(phone);
            }
        }
    }
}
