/*
 * Handles the answer to an order info request, the request that the command-result handler also
 * sends. On OK, the order list is refreshed and the data goes either to the driver calculations
 * details window or into session data. On OrderNotFound, the order is removed and its confirm
 * dialogs are closed. Any other result is logged, shown as a generic error, and clears the details
 * window. Run returns null on every path.
 */
using System.Linq;
using System.Reflection;

using BradeLin.Common;
using BradeLin.Desktop;

using WelviRex.Xchg;

using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public class OrderInfoAcquisitionResultProcessor : CommonProcessor<DataOrderInfoAcquisitionResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null; //-->>

            switch (_queryData.Result)
            {
                case OrderInfoAcquisitionResult.OK: //==>
                    {
                        SessionData.RefreshOrdersList();

                        // When the details window reports that it used the data, the session's
                        // order is not changed by this message.
                        if (DriverCalcsDetailsWindow.OnDetailsData(_queryData))
                        {
                            goto Exit;
                        }

                        SessionData.I?.OrderChanging(_queryData);
                    }
                    goto Exit;

                case OrderInfoAcquisitionResult.OrderNotFound: //==>
                    {
                        // The cached order is looked up under the list lock before removal. This
                        // only decides whether the change event and the details reset below are
                        // needed.
                        OrdersList lasts = SessionData.I?.Orders;
                        DataOrder order = null;

                        if (lasts?.SyncRoot != null)
                        {
                            lock (lasts.SyncRoot)
                            {
                                order = lasts.FirstOrDefault(
                                    o => o.OrderId == _queryData.OrderId);
                            }
                        }

                        SessionData.I?.OrderRemoving(_queryData.OrderId);

                        OrderAssignmentConfirmDialog.OrderIsNotProcessed(
                            _queryData.OrderId);

                        OrderAssignmentConfirmDialog.Close(_queryData.OrderId);
                        OrderSelectionConfirmDialog.Close(_queryData.OrderId);

                        // When the id was not cached, no change event is raised and the details
                        // window is left as it is, although the dialogs were still closed.
                        if (order != null)
                        {
                            SessionData.I?.RaiseOnDataChanged(false);
                            DriverCalcsDetailsWindow.OnDetailsData(null);
                        }
                    }
                    goto Exit;
            }

            // Only OK and OrderNotFound have cases. Every other result reaches this logging, the
            // generic error and the details window reset.
            Logger.Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");

            Global.I?.SetStatusAndShowMessage(Resource.String.GenericError, true);

            DriverCalcsDetailsWindow.OnDetailsData(null);
           
        Exit:

            return null;
        }
    }
}
