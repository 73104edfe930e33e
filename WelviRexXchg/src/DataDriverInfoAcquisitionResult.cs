/*
 * Reply with the driver's profile, additional data, cars, homes, order types and total rating.
 * These are the same profile fields that DataDriverAuthenticationResult carries, here with their
 * own Result code. Tag is set to Tags.DriverInfoAcquisitionResult on serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;
    using ManageRegisters;

    public class DataDriverInfoAcquisitionResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverInfoAcquisitionResult.ToString();
        }

        #endregion

        public DriverAdd Additional;

        public Car[] Cars;

        public DriverHome[] Homes;

        public DriverOrderTypes[] OrderTypes;

        public Driver Profile;

        public double RateTotal;

        public DriverInfoAcquisitionResult Result;
    }
}
