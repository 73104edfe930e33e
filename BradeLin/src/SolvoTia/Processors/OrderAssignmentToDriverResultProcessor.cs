/*
 * Reacts to the server's verdict on an order assignment, including automatic assignments and
 * refusals from the server side. Confirmed records an output message and updates the order in the
 * session. Outcomes that mean the order is no longer the driver's remove it, mark it not
 * processed, close both confirm dialogs, notify listeners and tell the driver. Balance,
 * start-time, no-homes and cannot-perform refusals send a shift avocation request and tell the
 * driver the reason. Every code that is handled ends by resetting CapturedOrderId to 0.
 */
using System;
using System.Reflection;
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.App.Enums;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    // получение результата запроса на подтверждении назначения заказа водителю
    // автоматически назначенные заказы
    // отказ от заказа со стороны сервера
    public class OrderAssignmentToDriverResultProcessor : CommonProcessor<DataOrderAssignmentToDriverResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);
            // Both singletons must exist. Otherwise nothing happens, including the CapturedOrderId
            // reset at the end.
            if (Global.I == null || SessionData.I == null) return null;
            switch (_queryData.Result)
            {
                // назначение состоялось
                case OrderAssignmentToDriverResult.Confirmed:
                    // Stores an output message tagged with the request tag, then passes the whole
                    // result to OrderChanging to update the local order.
                    ManageMessages.I?.StoreOutput(Resource.String.order_assigned_to_you, _queryData.Tag);
                    SessionData.I?.OrderChanging(_queryData);
                    break;

                // заказ ранее назначен другому водителю
                case OrderAssignmentToDriverResult.AssignedToOtherDrv:
                case OrderAssignmentToDriverResult.DeclinedByServer:
                case OrderAssignmentToDriverResult.AlreadyConfirmed:
                {
                    // The local order is removed first. Next the assignment dialog is told the
                    // order was not processed, both dialogs for that id are closed, and listeners
                    // are notified before the driver sees the message.
                    SessionData.I?.OrderRemoving(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.OrderIsNotProcessed(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                    OrderSelectionConfirmDialog.Close(_queryData.OrderId);
                    SessionData.I?.RaiseOnDataChanged();
                    // The stored line combines the localized failure text, the order id and the
                    // tag, for example "text: 123 (tag)". The status bar gets only the localized
                    // text.
                    var st = string.Format("{0}: {1} ({2})",
                        Global.ResourceGetString(Resource.String.assignment_has_failed), _queryData.OrderId, _queryData.Tag);
                    Global.I?.SetStatusAndShowMessage(Resource.String.assignment_has_failed);
                    ManageMessages.I?.StoreInput(st, _queryData.Tag);
                    break;
                }
                // нет назначения ни на какое место или не закончилась загрузка
                case OrderAssignmentToDriverResult.NoAssignmentToAnyHomes:
                    // The shift avocation request goes out before the ban check, whichever branch
                    // follows.
                    SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.AcquiringShiftAvocation);
                    // нет доступа, возможно заблокирован
                    if (SessionData.I?.Profile?.FORBIDEND != null)
                    {
                        // A non-null FORBIDEND on the current profile is treated as a ban. Driver
                        // info is requested again, and a ban message is shown and stored. Without
                        // it, a generic server error is reported.
                        SessionData.I?.SendDriverInfoAcquisition(false);
                        var s = MessageBuilder.DriverBannedString();
                        Global.I?.SetStatusAndShowMessage(s);
                        ManageMessages.I?.StoreInput(s, _queryData.Tag);
                    }
                    // неизвестная ошибка на сервере
                    else
                    {
                        Global.I?.SetStatusAndShowMessage(Resource.String.error_on_server);
                        ManageMessages.I?.StoreInput(Resource.String.error_on_server, _queryData.Tag);
                    }
                    break;
                case OrderAssignmentToDriverResult.DeclinedBalanceTooLow:
                    SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.AcquiringShiftAvocation);
                    // The low-balance text comes from MessageBuilder. It is shown in the status
                    // bar and stored as input with the tag.
                    var Rate = MessageBuilder.BalanceTooLowString();
                    Global.I?.SetStatusAndShowMessage(Rate);
                    ManageMessages.I?.StoreInput(Rate, _queryData.Tag);
                    break;
                case OrderAssignmentToDriverResult.DeclinedStartTimeElapsed:
                    SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.AcquiringShiftAvocation);
                    // The order stays in the session here, and no dialog is closed.
                    Global.I?.SetStatusAndShowMessage(Resource.String.pickup_time_has_expired);
                    ManageMessages.I?.StoreInput(Resource.String.pickup_time_has_expired, _queryData.Tag);
                    break;
                // заказа нет или он уже не назначен
                case OrderAssignmentToDriverResult.DeclinedORderHasNoRecipient:
                {
                    // The same cleanup sequence as the other-driver case, with an absent-order
                    // message.
                    SessionData.I?.OrderRemoving(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.OrderIsNotProcessed(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                    OrderSelectionConfirmDialog.Close(_queryData.OrderId);
                    SessionData.I?.RaiseOnDataChanged();
                    Global.I?.SetStatusAndShowMessage(Resource.String.order_is_absent);
                    ManageMessages.I?.StoreInput(Resource.String.order_is_absent, _queryData.Tag);
                    break;
                }
                // из-за невыполнения сервисных условий заказ передан другому экипажу
                case OrderAssignmentToDriverResult.DeclinedOrderRecipientCondition:
                {
                    // The same cleanup again, with a message that the order went to another
                    // vehicle.
                    SessionData.I?.OrderRemoving(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.OrderIsNotProcessed(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                    OrderSelectionConfirmDialog.Close(_queryData.OrderId);
                    SessionData.I?.RaiseOnDataChanged();
                    Global.I?.SetStatusAndShowMessage(Resource.String.order_to_another_vihecle);
                    ManageMessages.I?.StoreInput(Resource.String.order_to_another_vihecle, _queryData.Tag);
                    break;
                }
                // водитель не может выполнить заказ
                case OrderAssignmentToDriverResult.DriverCanNotPerformOrder:
                    // Only marked as not processed. The order stays in the session and the dialogs
                    // stay open before the avocation request.
                    OrderAssignmentConfirmDialog.OrderIsNotProcessed(_queryData.OrderId);
                    SessionData.I?.SendDriverManageShiftsOperations(DriverManageShiftsOperations.AcquiringShiftAvocation);
                    // MessageBuilder turns the server-supplied Reason into the shown and stored
                    // text.
                    var reason = MessageBuilder.DriverCanNotPerformOrderString(_queryData.Reason);
                    Global.I?.SetStatusAndShowMessage(reason);
                    ManageMessages.I?.StoreInput(reason, _queryData.Tag);
                    break;
                // заказ отменён
                case OrderAssignmentToDriverResult.OrderCanceled:
                {
                    // A cancelled order gets the full cleanup: removal, dialog closing and a
                    // listener refresh.
                    SessionData.I?.OrderRemoving(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.OrderIsNotProcessed(_queryData.OrderId);
                    OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                    OrderSelectionConfirmDialog.Close(_queryData.OrderId);
                    SessionData.I?.RaiseOnDataChanged();
                    Global.I?.SetStatusAndShowMessage(Resource.String.order_canceled);
                    ManageMessages.I?.StoreInput(Resource.String.order_canceled, _queryData.Tag);
                    break;
                }
                default:
                    // нет доступа, возможно заблокирован
                    if (SessionData.I?.Profile?.FORBIDEND != null)
                    {
                        // An unknown code is first checked for a ban, the same way as the no-homes
                        // case.
                        SessionData.I?.SendDriverInfoAcquisition(false);
                        var s = MessageBuilder.DriverBannedString();
                        Global.I?.SetStatusAndShowMessage(s);
                        ManageMessages.I?.StoreInput(s, _queryData.Tag);
                    }
                    else
                    {
                        // If no ban, the code is logged and an unknown reason is shown and stored.
                        // A non-archived order info request for this order id is then sent in the
                        // platform language.
                        Logger.Add(string.Format("{0}.{1}: {2}",
                            GetType().FullName, MethodBase.GetCurrentMethod().Name, _queryData.Result));
                        Global.I?.SetStatusAndShowMessage(Resource.String.unknown_reason);
                        ManageMessages.I?.StoreInput(Resource.String.unknown_reason, _queryData.Tag);
                        var g = new DataOrderInfoAcquisition
                        {
                            Archived = false,
                            Lang = NorviVik.Platform.Language,
                            OrderId = _queryData.OrderId
                        };
                        Global.I?.ClientSendMessage(g);
                    }
                    break;
            }
            // Runs after every handled code, success included. It dereferences SessionData.I
            // directly, relying on the entry check.
            SessionData.I.CapturedOrderId = 0;  // сбросить статус попытки назначения
            return null;
        }
    }
}
