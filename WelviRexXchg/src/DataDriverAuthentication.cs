/*
 * Login request carrying the credentials as a password hash plus seed, the app and OS versions,
 * device details, platform, provider and language. Tag is set to Tags.DriverAuthentication as
 * serialization starts.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverAuthentication : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverAuthentication.ToString();
        }

        #endregion

        public string AppVersion;

        public string Device;

        public int DeviceAvailableMemory;

        public string DeviceId;

        public int DeviceProcessors;

        public int DeviceTotalMemory;

        public bool InitialLogin;

        public SysLangs Lang;

        public string Login;

        public string OSVersion;

        /// <summary>
        /// Travels together with PasswordSeed; this class has no plaintext password field at all.
        /// </summary>
        public string PasswordHash;

        public string PasswordSeed;

        public string PlatformSerial;

        public string PlatformTp;

        public string ProviderId;
    }
}
