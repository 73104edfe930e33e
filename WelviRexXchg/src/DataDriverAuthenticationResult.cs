/*
 * Reply to a login with the Result code, the driver's profile, cars, homes, order types and total
 * rating, provider parameters, and client and server version data. The OnSerializing callback
 * stamps Tags.DriverAuthenticationResult into Tag.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;
    using ManageRegisters;

    public class DataDriverAuthenticationResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverAuthenticationResult.ToString();
        }

        #endregion

        public DriverAdd Additional;

        public Car[] Cars;

        public bool ClientUpdateAvailable;

        public DriverHome[] Homes;

        public bool InitialLogin;

        public string Login;

        public string MinimalClientVersion;

        public MobileClientParams MobileClientParams;

        public DriverOrderTypes[] OrderTypes;

        /// <summary>
        /// A nested settings object with no Tag of its own; in this document it travels only inside
        /// this field.
        /// </summary>
        public DataDriverProviderParameters Parameters;

        public Driver Profile;

        public double RateTotal;

        public DriverAuthenticationResult Result;

        public string ServerVersion;
    }
}
