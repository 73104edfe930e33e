/*
 * Request to register with a payment system for the chosen account type and cellular phone.
 * Tags.DriverPaymentSystemRegistration is written into Tag just before serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;
    using App.Enums;

    public class DataDriverPaymentSystemRegistration : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverPaymentSystemRegistration.ToString();
        }

        #endregion

        public PaymentAccountTypes AccountType;

        public string CellularPhone;
    }
}
