/*
 * On a broadcast order, refreshes the orders list and then applies the received data to the local
 * order through OrderChanging, doing nothing unless both singletons exist.
 */
using BradeLin.Common;
using WelviRex.Xchg;

namespace BradeLin.SolvoTia.Processors
{
    /// <summary>
    /// заказ по имени сервера
    /// </summary>
    public class OrderBroadcastedToDriverProcessor : CommonProcessor<DataOrderBroadcastedToDriver, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);
            if (Global.I == null || SessionData.I == null) return null;
            SessionData.RefreshOrdersList();
            SessionData.I?.OrderChanging(_queryData);   // изменить статус
            return null;
        }
    }
}
