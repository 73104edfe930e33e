/*
 * Password-change request carrying the current and the new password, each only as a hash plus seed
 * pair, together with the Login. Tag is set to Tags.DriverChangePassword when the object is
 * serialized.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverChangePassword : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverChangePassword.ToString();
        }

        #endregion

        public string Login;

        public string NewPasswordHash;

        public string NewPasswordSeed;

        public string PasswordHash;

        public string PasswordSeed;
    }
}
