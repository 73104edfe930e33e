/*
 * Applies the server's answer to a driver info request. ResultOk copies the profile (if present),
 * order types, homes, cars and rate total into SessionData and refreshes the chat posting
 * notification. ResultNotLogged hands off to ProcessNotAuthenticated and returns. Other codes are
 * logged and show an unknown-reason status. Every path except not-logged raises the session
 * data-changed event.
 */
using System;
using System.Reflection;
using BradeLin.Common;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    //  результат запроса данных о водителе
    public class DriverInfoAcquisitionResultProcessor : CommonProcessor<DataDriverInfoAcquisitionResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);
            // Both singletons must exist, or nothing is applied.
            if (Global.I == null || SessionData.I == null) return null;
            switch (_queryData.Result)
            {
                case DriverInfoAcquisitionResult.ResultOk:
                    if (SessionData.I != null)
                    {
                        if (_queryData.Profile != null)
                        {
                            SessionData.I.Profile = _queryData.Profile;
                        }
                        // A missing or empty array becomes null, as in the authentication handler.
                        SessionData.I.OrderTypes = _queryData.OrderTypes?.Length > 0 ? new(_queryData.OrderTypes) : null;
                        SessionData.I.Homes = _queryData.Homes?.Length > 0 ? new(_queryData.Homes) : null;
                        SessionData.I.Cars = _queryData.Cars?.Length > 0 ? new(_queryData.Cars) : null;
                        SessionData.I.RateTotal = _queryData.RateTotal;
                    }
                    ManageChats.I?.SetupChatPostingDisabledNotification();  // сообщение о запрете водителю передачи диспетчеру
                    break;
                    
                case DriverInfoAcquisitionResult.ResultNotLogged:
                    Global.I?.ProcessNotAuthenticated();
                    return null;

                default:
                    Logger.Add(string.Format("{0}.{1}: {2}",
                        GetType().FullName, MethodBase.GetCurrentMethod().Name, _queryData.Result));
                    // An unknown code here only shows a status and does not end the session. It
                    // still falls through to RaiseOnDataChanged.
                    Global.I?.SetStatusAndShowMessage(Resource.String.unknown_reason);
                    break;
            }
            SessionData.I?.RaiseOnDataChanged();
            return null;
        }
    }
}
