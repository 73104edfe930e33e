/*
 * Reply to DataDriverRegistrationParametersQuery with the password strictness flag, whether
 * simplified registration is on, phone formatting fields and a Result code. The phone fields are
 * named as in DataDriverProviderParameters. Tag becomes Tags.DriverRegistrationParametersData on
 * serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverRegistrationParametersData : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverRegistrationParametersData.ToString();
        }

        #endregion
        
        public bool DriverPasswordsStrictRequirements;

        public bool DriverSimplifiedRegistration;

        public string PhoneMask;

        public string PhoneMobilePrefix;

        public string PhonePrefix;

        public int PhoneStationaryDigits;

        public DriverRegistrationParametersQueryResult Result;
    }
}
