/*
 * Reacts to an order being taken away from a driver. It finds the cached order, removes it from
 * session data and closes any open confirm dialogs for it. If the order belonged to the logged-in
 * driver, it tells the driver and may put the driver on an automatic stop. The cached order is
 * read before removal because the later checks need its driver, status and preorder flag. Run
 * returns null on every path.
 */
using System.Linq;

using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.SolvoTia.RegisterMessages;

using WelviRex.App.Enums;
using WelviRex.Xchg;

using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public class OrderDisappointedFromDriverProcessor : CommonProcessor<DataOrderDisappointedFromDriver, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null; //-->>

            OrdersList lasts = SessionData.I?.Orders;
            DataOrder order = null;

            // The lookup holds the list's SyncRoot lock, and it is skipped when there is no list
            // or lock, so order stays null.
            if (lasts?.SyncRoot != null)
            {
                lock (lasts.SyncRoot)
                {
                    order = lasts.FirstOrDefault(
                        o => o.OrderId == _queryData.OrderId);
                }
            }

            // These steps run even when the order was not in the cached list, so dialogs opened
            // for that id are still cleared.
            SessionData.I?.OrderRemoving(_queryData.OrderId);

            OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                _queryData.OrderId);

            OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
            OrderSelectionConfirmDialog.Close(_queryData.OrderId);

            if (order != null)
            {
                // The order counts as the driver's own only when the session is loaded and the
                // order's DriverId equals the profile RID; otherwise only the change event is
                // raised.
                bool isCurrentOrder =
                       SessionData.I?.Loaded == true &&
                       order.DriverId == SessionData.I?.Profile?.RID;

                if (isCurrentOrder)
                {
                    string text = MessageBuilder.OrderNotBelongToDriverString(
                        _queryData, order, _queryData.DisappointmentSource);

                    // While the order is still in automatic car search, the driver gets a sound
                    // and a status message. In every other state, the text is stored in the
                    // message log and shown in a dialog.
                    if (order.Stt == OrderStt.SearchIsInProgress &&
                        order.SubStt == OrderSubStt.CarSearchAuto)
                    {
                        Platform.AudioPlayer.I?.Play(EvbeBexConfig.Songs.Offered_the_order, false, false);

                        Global.I?.SetStatusAndShowMessage(text, false);
                    }
                    else
                    {
                        ManageMessages.I?.StoreInput(
                            text, _queryData.Tag, false);

                        Global.I?.ShowMessageDialog(text, EvbeBexConfig.Songs.Offered_the_order, true);
                    }
                }

                // The change event is raised only for an order found in the cache, whether or not
                // it was the driver's own.
                SessionData.I?.RaiseOnDataChanged(false);

                if (isCurrentOrder)
                {
                    // Preorders still in WasAssigned are skipped. For example, a non-preorder
                    // order passes whatever its status, while a preorder in WasAssigned never
                    // reaches the auto-stop. The Closed check uses the status carried by the
                    // message, not the cached order's status.
                    if (!order.Preorder ||
                        order.Stt != OrderStt.WasAssigned)
                    {
                        if (_queryData.Stt.EventType() == OrderEvents.Closed)
                        {
                            if (ServiceSettings.I?.DriverCanSetToStop == true)
                            {
                                DesktopStopsView.PutOnAutoStop(
                                    PutAutoStopSource.ClosedOrder);
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
