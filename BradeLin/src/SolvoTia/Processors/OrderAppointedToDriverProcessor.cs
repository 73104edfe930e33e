/*
 * Passes the data of an order-appointed-to-driver message to SessionData.I.OrderAppointion, does
 * nothing when Global.I or SessionData.I is null, and always returns null.
 */
using BradeLin.Common;

using WelviRex.Xchg;

namespace BradeLin.SolvoTia.Processors
{
    public class OrderAppointedToDriverProcessor : CommonProcessor<DataOrderAppointedToDriver, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null; //-->>

            SessionData.I?.OrderAppointion(_queryData);

            return null;
        }
    }
}
