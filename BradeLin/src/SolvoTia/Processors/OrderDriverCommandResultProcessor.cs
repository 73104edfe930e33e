/*
 * Handles the server's answer to a command the driver sent for an order. Each known result has its
 * own case, and each case ends at Exit. Several cases remove the order from session data, mark it
 * not processed, close its confirm dialogs and raise the change event. Several others ask for
 * fresh shift information. Almost every case shows a status message and stores the text in the
 * message log under the message's tag. Results with no case fall through to a shared block. On
 * every path past the null guard, Exit resets SessionData.I.CapturedOrderId to 0.
 */
using Android.Content;

using System.Linq;
using System.Reflection;

using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.SolvoTia.RegisterMessages;

using WelviRex.App.Enums;
using WelviRex.Xchg;

using EvbeBexConfig;

using NorviVik;

namespace BradeLin.SolvoTia.Processors
{
    public class OrderDriverCommandResultProcessor : CommonProcessor<DataOrderDriverCommandResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null; //-->>

            // Every case ends with goto Exit, so no case falls into the shared handling after the
            // switch.
            switch (_queryData.Result)
            {
                case OrderDriverCommandResult.OK: //==>
                    {
                        // On OK the order is kept. It is only looked up under the list lock to
                        // build a status-changed text, and nothing is shown if it is not cached.
                        OrdersList lasts = SessionData.I?.Orders;
                        DataOrder order = null;

                        if (lasts?.SyncRoot != null)
                        {
                            lock (lasts.SyncRoot)
                            {
                                order =
                                    lasts.FirstOrDefault(o => o.OrderId == _queryData.OrderId);
                            }
                        }

                        if (order != null)
                        {
                            string text = MessageBuilder.OrderStatusChangedString(order);

                            // This text is stored under the AutomaticallyGeneratedMessage tag, not
                            // the tag of the incoming message, and it is shown without the
                            // status-setting call that the other cases use.
                            ManageMessages.I?.StoreInput(
                                text, Tags.AutomaticallyGeneratedMessage.ToString(), true);

                            Global.I?.ShowMessage(text, false);
                        }
                    }
                    goto Exit;

                // These three results share one path. The order is dropped locally, its dialogs
                // are closed and the change event is raised before the message is shown.
                case OrderDriverCommandResult.Refused: //==>
                case OrderDriverCommandResult.ChangedBySystem:
                case OrderDriverCommandResult.OKWithoutData:
                    {
                        SessionData.I?.OrderRemoving(_queryData.OrderId);

                        OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                            _queryData.OrderId);

                        OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                        OrderSelectionConfirmDialog.Close(_queryData.OrderId);

                        SessionData.I?.RaiseOnDataChanged(false);

                        // The stored text adds the order id and command to the resource string.
                        // For example, order 123 gives "<driver_cmd_OK text>: 123 (<command>)".
                        // The status line shows only the plain resource string.
                        string text =
                            $"{Global.ResourceGetString(Resource.String.driver_cmd_OK)}: " +
                            $"{_queryData.OrderId} ({_queryData.Command})";

                        Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_OK, true);

                        ManageMessages.I?.StoreInput(
                            text, _queryData.Tag, true);
                    }
                    goto Exit;

                // After an auto-stop, shift information is requested first, and then the profile
                // decides which message is shown.
                case OrderDriverCommandResult.OKAndAutoStop: //==>
                    {
                        SessionData.I?.SendDriverManageShiftsOperations(
                            DriverManageShiftsOperations.ReceiveInfo);

                        // A non-null FORBIDEND is treated as a ban. Driver info is requested again
                        // and the banned text replaces the auto-stop text.
                        if (SessionData.I?.Profile?.FORBIDEND != null)
                        {
                            SessionData.I?.SendDriverInfoAcquisition(false);

                            string text = MessageBuilder.DriverBannedString();

                            Global.I?.SetStatusAndShowMessage(text, true);

                            ManageMessages.I?.StoreInput(text, _queryData.Tag, true);
                        }
                        else
                        {
                            Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_5, true);

                            ManageMessages.I?.StoreInput(
                                Resource.String.driver_cmd_5, _queryData.Tag, true);
                        }
                    }
                    goto Exit;

                // NotEnoughBalance, IsAlreadyTaken and DriverRatingIsLow follow the same pattern:
                // request shift info, then show and store a message. None of them touches the
                // cached order or its dialogs.
                case OrderDriverCommandResult.NotEnoughBalance: //==>
                    {
                        SessionData.I?.SendDriverManageShiftsOperations(
                            DriverManageShiftsOperations.ReceiveInfo);

                        string text = MessageBuilder.BalanceTooLowString();

                        Global.I?.SetStatusAndShowMessage(text, true);

                        ManageMessages.I?.StoreInput(text, _queryData.Tag, true);
                    }
                    goto Exit;

                case OrderDriverCommandResult.IsAlreadyTaken: //==>
                    {
                        SessionData.I?.SendDriverManageShiftsOperations(
                            DriverManageShiftsOperations.ReceiveInfo);

                        Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_3, true);

                        ManageMessages.I?.StoreInput(
                            Resource.String.driver_cmd_3, _queryData.Tag, true);
                    }
                    goto Exit;

                // RefusedAndOrderDeleted, OrderNotFound and OrderNotAvailableReadState repeat the
                // removal sequence of the Refused group. Only the resource string shown differs.
                case OrderDriverCommandResult.RefusedAndOrderDeleted: //==>
                    {
                        SessionData.I?.OrderRemoving(_queryData.OrderId);

                        OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                            _queryData.OrderId);

                        OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                        OrderSelectionConfirmDialog.Close(_queryData.OrderId);

                        SessionData.I?.RaiseOnDataChanged(false);

                        Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_1, true);

                        ManageMessages.I?.StoreInput(
                            Resource.String.driver_cmd_1, _queryData.Tag, true);
                    }
                    goto Exit;

                case OrderDriverCommandResult.OrderNotFound: //==>
                    {
                        SessionData.I?.OrderRemoving(_queryData.OrderId);

                        OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                            _queryData.OrderId);

                        OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                        OrderSelectionConfirmDialog.Close(_queryData.OrderId);

                        SessionData.I?.RaiseOnDataChanged(false);

                        Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_OrderNotFound, true);

                        ManageMessages.I?.StoreInput(
                            Resource.String.driver_cmd_OrderNotFound, _queryData.Tag, true);
                    }
                    goto Exit;

                // The order is marked not processed, but it is neither removed nor are its dialogs
                // closed. The text is built from the reason sent by the server.
                case OrderDriverCommandResult.DriverCanNotPerform: //==>
                    {
                        OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                            _queryData.OrderId);

                        SessionData.I?.SendDriverManageShiftsOperations(
                            DriverManageShiftsOperations.ReceiveInfo);

                        string text =
                            MessageBuilder.DriverCanNotPerformOrderString(_queryData.Reason);

                        Global.I?.SetStatusAndShowMessage(text, true);

                        ManageMessages.I?.StoreInput(text, _queryData.Tag, true);
                    }
                    goto Exit;

                // The order stays cached, and a fresh non-archived info request for it is sent, so
                // its state comes back through the order info result handler.
                case OrderDriverCommandResult.OrderAlreadyAssigned: //==>
                    {
                        SessionData.I?.SendDriverManageShiftsOperations(
                            DriverManageShiftsOperations.ReceiveInfo);

                        string text =
                            MessageBuilder.DriverCanNotPerformOperationString(_queryData.Reason);

                        Global.I?.SetStatusAndShowMessage(text, true);

                        ManageMessages.I?.StoreInput(text, _queryData.Tag, true);

                        DataOrderInfoAcquisition query = new DataOrderInfoAcquisition
                        {
                            Archived = false,
                            Lang = NorviVik.Platform.Language,
                            OrderId = _queryData.OrderId
                        };

                        Global.I?.ClientSendMessage(query);
                    }
                    goto Exit;

                case OrderDriverCommandResult.OrderNotAvailableReadState: //==>
                    {
                        SessionData.I?.OrderRemoving(_queryData.OrderId);

                        OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                            _queryData.OrderId);

                        OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                        OrderSelectionConfirmDialog.Close(_queryData.OrderId);

                        SessionData.I?.RaiseOnDataChanged(false);

                        Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_7, true);

                        ManageMessages.I?.StoreInput(
                            Resource.String.driver_cmd_7, _queryData.Tag, true);
                    }
                    goto Exit;

                case OrderDriverCommandResult.DriverRatingIsLow: //==>
                    {
                        SessionData.I?.SendDriverManageShiftsOperations(
                            DriverManageShiftsOperations.ReceiveInfo);

                        Global.I?.SetStatusAndShowMessage(Resource.String.driver_cmd_Rating, true);

                        ManageMessages.I?.StoreInput(
                            Resource.String.driver_cmd_Rating, _queryData.Tag, true);
                    }
                    goto Exit;

                // This is the only case that neither stores a message in the log nor requests
                // anything from the server.
                case OrderDriverCommandResult.DriverRatingBelowTheClass: //==>
                    {
                        Global.I?.SetStatusAndShowMessage(
                            Resource.String.driver_cmd_Class, true);
                    }
                    goto Exit;

                // The not-allowed message is shown and stored, but no shift or order info is
                // requested.
                case OrderDriverCommandResult.CommandNotAllowed: //==>
                    {
                        Global.I?.SetStatusAndShowMessage(
                            Resource.String.driver_cmd_NotAllowed, true);

                        ManageMessages.I?.StoreInput(
                            Resource.String.driver_cmd_NotAllowed, _queryData.Tag, true);
                    }
                    goto Exit;
            }

            // Results without a case end up here. A banned profile gets the same handling as the
            // banned branch of OKAndAutoStop, and no order info is requested.
            if (SessionData.I?.Profile?.FORBIDEND != null)
            {
                SessionData.I?.SendDriverInfoAcquisition(false);

                string text = MessageBuilder.DriverBannedString();

                Global.I?.SetStatusAndShowMessage(text, true);

                ManageMessages.I?.StoreInput(text, _queryData.Tag, true);
            }
            else
            {
                // For CloseOrder and FinishTrip the unknown result is not logged or shown as an
                // error. The order info request below is still sent for every command.
                if (_queryData.Command != OrderDriverCommands.CloseOrder &&
                    _queryData.Command != OrderDriverCommands.FinishTrip)
                {
                    Logger.Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");

                    Global.I?.SetStatusAndShowMessage(Resource.String.GenericError, true);

                    ManageMessages.I?.StoreInput(
                        Resource.String.GenericError, _queryData.Tag, true);
                }

                // The request asks for the current, non-archived order in the platform language,
                // so the session can pick up the order's real state.
                DataOrderInfoAcquisition query = new DataOrderInfoAcquisition
                {
                    Archived = false,
                    Lang = NorviVik.Platform.Language,
                    OrderId = _queryData.OrderId
                };

                Global.I?.ClientSendMessage(query);
            }

        // Every path after the null guard reaches this label, so the captured order id is cleared
        // whatever the result was.
        Exit:

            SessionData.I.CapturedOrderId = 0;

            return null;
        }
    }
}
