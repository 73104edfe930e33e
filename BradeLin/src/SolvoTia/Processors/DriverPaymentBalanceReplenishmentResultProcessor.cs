/*
 * Reports to the driver how a balance top-up request ended. Success shows a dialog whose text
 * MessageBuilder builds from the whole reply. The three known failures show their own localized
 * texts with the error sound. Any other code is logged and shown as the generic server error. The
 * method returns null.
 */
using BradeLin.Common;
using BradeLin.SolvoTia.RegisterMessages;
using WelviRex.Xchg;
using static EvbeBexConfig.Logger;
using System.Reflection;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public class DriverPaymentBalanceReplenishmentResultProcessor : CommonProcessor<DataDriverPaymentBalanceReplenishmentResult, DataTag>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            // Only Global is checked, because this processor never touches the session or raises a
            // data-changed event.
            if (Global.I == null) return null;

            switch (_queryData.Result)
            {
                case DriverPaymentBalanceReplenishmentResult.Success:
                    {
                        Global.I?.ShowMessageDialog(MessageBuilder.PaymentsBalanceReplenishmentSuccessString(_queryData), Songs.receivedMessageIsDelivered);
                        break;
                    }
                case DriverPaymentBalanceReplenishmentResult.Error:
                    {
                        Global.I?.ShowMessageDialog(BradeLin.Resource.String.paymentsReplenishmentError, Songs.error);
                        break;
                    }
                case DriverPaymentBalanceReplenishmentResult.PaymentSystemDisabled:
                    {
                        Global.I?.ShowMessageDialog(BradeLin.Resource.String.paymentsBalancePaymentSystemDisabled, Songs.error);
                        break;
                    }
                case DriverPaymentBalanceReplenishmentResult.PaymentSystemMisconfigured:
                    {
                        Global.I?.ShowMessageDialog(BradeLin.Resource.String.paymentsBalancePaymentSystemMisconfigured, Songs.error);
                        break;
                    }
                // Only unlisted result codes reach this branch, so it is the only one that writes
                // to the log; the named failures are shown but not logged.
                default:
                    {
                        Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {_queryData.Result}");
                        Global.I?.SetStatusAndShowMessage(BradeLin.Resource.String.internalServerError, true);
                        break;
                    }
            }

            return null;
        }
    }
}
