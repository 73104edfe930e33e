/*
 * Handles the answer to an order archive request. An OK result passes the received orders to the
 * current ActivityDriverOrders screen. Any other result is logged with its value and shown as a
 * generic error. Run returns null on every path.
 */
using System.Reflection;

using BradeLin.Desktop;

using WelviRex.Xchg;

using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public class OrderArchiveAcquisitionResultProcessor : CommonProcessor<DataOrderArchiveAcquisitionResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null) return null; //-->>

            switch (_queryData.Result) //<== 
            {
                case OrderArchiveAcquisitionResult.OK: //==>

                    ActivityDriverOrders wnd = Global.I?.CurrentActivity as ActivityDriverOrders;

                    // The cast gives null when another screen is current, and then these checks
                    // are false, so the orders are dropped rather than handed to a missing,
                    // finishing or destroyed screen.
                    if (wnd?.IsRunning == true && wnd?.IsFinishing == false && wnd?.IsDestroyed == false)
                    {
                        wnd.Orders = _queryData.Orders;
                    }

                    goto Exit;
            }

            Logger.Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");

            Global.I?.SetStatusAndShowMessage(Resource.String.GenericError, true);

        Exit:

            return null;
        }
    }
}
