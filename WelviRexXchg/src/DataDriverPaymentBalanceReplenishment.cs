/*
 * Request to top up the balance by Amount, which is a long like the other money values in these
 * messages. Tag is set to Tags.DriverPaymentBalanceReplenishment on serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverPaymentBalanceReplenishment : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverPaymentBalanceReplenishment.ToString();
        }

        #endregion

        public long Amount;
    }
}
