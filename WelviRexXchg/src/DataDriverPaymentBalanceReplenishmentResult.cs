/*
 * Reply to a top-up with the Amount, the Fee, the Funded sum, the resulting Balance and a Result
 * code, all amounts as long. The callback stamps Tags.DriverPaymentBalanceReplenishmentResult into
 * Tag.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverPaymentBalanceReplenishmentResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverPaymentBalanceReplenishmentResult.ToString();
        }

        #endregion

        public long Amount;

        public long Balance;

        public long Fee;

        public long Funded;

        public DriverPaymentBalanceReplenishmentResult Result;
    }
}
