/*
 * Handles the server's reply to a driver payment-system registration request. After base.Run has
 * processed the message, the result code in _queryData selects the branch. Success opens the
 * returned registration address through an Android view intent started from the current activity.
 * Already-registered and error results show a message dialog, and any other code is logged and
 * reported as an internal server error. Every path returns null.
 */
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.Xchg;
using static EvbeBexConfig.Logger;
using System.Reflection;
using Android.Content;
using Android.Net;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public class DriverPaymentSystemRegistrationResultProcessor : CommonProcessor<DataDriverPaymentSystemRegistrationResult, DataTag>
    {
        /// <summary>
        /// On success, opens the server-given registration address in an outside viewer.
        /// </summary>
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            // Without the global instance no dialog or activity is reachable, so the result is
            // dropped before any branch runs.
            if (Global.I == null) return null;

            switch (_queryData.Result)
            {
                case DriverPaymentSystemRegistrationResult.Success:
                    {
                        var activity = Global.I?.CurrentActivity;
                        // A missing or unusable address, or no app to open it, ends up here and
                        // shows an alert instead of crashing.
                        try
                        {
                            // If no activity is current, the address is not opened and nothing is
                            // reported.
                            using (var intent = new Intent(Intent.ActionView).SetData(Uri.Parse(_queryData.RegistrationUrl)))
                                activity?.StartActivity(intent);
                        }
                        catch (global::System.Exception ex)
                        {
                            // The failure is logged first so the cause is kept, even though the
                            // driver only sees the generic alert.
                            Exception(ex);
                            Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.paymentsRegistrationErrorAlert, true);
                        }
                        break;
                    }
                case DriverPaymentSystemRegistrationResult.AlreadyRegistered:
                    {
                        Global.I?.ShowMessageDialog(BradeLin.Resource.String.paymentsRegistrationAlready, Songs.receivedMessageIsDelivered);
                        break;
                    }
                case DriverPaymentSystemRegistrationResult.Error:
                    {
                        Global.I?.ShowMessageDialog(BradeLin.Resource.String.paymentsRegistrationInternalError, Songs.error);
                        break;
                    }
                default:
                    {
                        // Logs the class name, method name and raw result, for example a text
                        // ending in DriverPaymentSystemRegistrationResultProcessor.Run followed by
                        // the unexpected value.
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
            }
            return null;
        }
    }

}
