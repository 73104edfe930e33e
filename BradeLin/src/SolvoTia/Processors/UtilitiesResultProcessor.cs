/*
 * Applies the server's reply to a utility lookup. After base.Run has processed the message, any
 * result other than success is logged and shown as an internal server error. On success, the
 * requested utility type picks the action: an auto-stop list hands its first stop to
 * DesktopStopsView, a road quality evaluation passes the whole result to Navigator, and other
 * types do nothing. Every path returns null.
 */
using BradeLin.Common;
using BradeLin.Desktop;
using BradeLin.Platform;
using BradeLin.SolvoTia.RegisterMessages;
using BradeLin.SolvoTia;
using WelviRex.Xchg;
using static EvbeBexConfig.Logger;
using System.Reflection;
using System.Linq;

namespace BradeLin.SolvoTia.Processors
{
    public class UtilitiesResultProcessor : CommonProcessor<DataUtilitiesResult, DataTag>
    {
        /// <summary>
        /// Applies a utility lookup result.
        /// </summary>
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (Global.I == null) return null;

            switch (_queryData.Result)
            {
                case UtilitiesQueryResult.Error:
                // Unknown results are treated as errors.
                default:
                    {
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
                case UtilitiesQueryResult.Success:
                    {
                        // This inner switch is reached only for a successful result, so the
                        // requested-type handlers never see error data.
                        switch(_queryData.Requested)
                        {
                            case UtilityTypes.AutostopList:
                                // Only the first auto stop is used; a null or empty list leaves
                                // the stop unchanged.
                                if (_queryData.AutoStops?.Length> 0) DesktopStopsView.PutOnAutoStop(_queryData.AutoStops.First());
                                break;
                            case UtilityTypes.RoadQualityEvaluation:
                                // The full result object is handed over, not a single field; with
                                // no Navigator instance the call is skipped.
                                Navigator.I?.AcceptLocation(_queryData);
                                break;
                            // Other utility types are accepted with no action.
                            default:
                                break;
                        }
                        break;
                    }
            }

            return null;
        }
    }
}
