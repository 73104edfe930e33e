/*
 * Applies provider parameters pushed by the server through Global, then raises the session's
 * data-changed event with false. If Global or SessionData is missing, the message is ignored.
 */
using BradeLin.Common;
using WelviRex.Xchg;

namespace BradeLin.SolvoTia.Processors
{
    public class ParametersBroadcastedToDriverProcessor : CommonProcessor<DataParametersBroadcastedToDriver, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null;

            Global.I?.SetupProviderParameters(_queryData.Parameters);
            SessionData.I?.RaiseOnDataChanged(false);

            return null;
        }
    }
}
