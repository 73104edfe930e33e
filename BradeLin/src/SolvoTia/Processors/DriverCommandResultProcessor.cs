/*
 * Handles the server's answer to a driver command. Success is silent, while Error is logged, shown
 * as the generic server error and stored in the message log under the reply's tag. Unlike the
 * neighbouring processors it raises no data-changed event, and it returns null.
 */
using System;
using BradeLin.Common;
using WelviRex.Xchg;
using static EvbeBexConfig.Logger;
using System.Reflection;

namespace BradeLin.SolvoTia.Processors
{
    public class DriverCommandResultProcessor : CommonProcessor<DataDriverCommandResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null || SessionData.I == null) return null;

            switch (_queryData.Result)
            {
                // Nothing is shown on success, and any result code not listed here is ignored in
                // the same way.
                case DriverCommandResult.Success:
                    break;
                case DriverCommandResult.Error:
                    {
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        ManageMessages.I?.StoreInput(BradeLin.Resource.String.internalServerError, _queryData.Tag, true);
                        break;
                    }
            }

            return null;
        }
    }
}
