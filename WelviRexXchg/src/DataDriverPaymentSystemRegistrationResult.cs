/*
 * Reply to a payment-system registration carrying a RegistrationUrl string and a Result code. Its
 * OnSerializing callback stamps Tags.DriverPaymentSystemRegistrationResult into the inherited Tag
 * field.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverPaymentSystemRegistrationResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverPaymentSystemRegistrationResult.ToString();
        }

        #endregion

        public string RegistrationUrl;

        public DriverPaymentSystemRegistrationResult Result;
    }
}
