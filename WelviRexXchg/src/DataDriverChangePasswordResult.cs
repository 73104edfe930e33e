/*
 * Reply to a password change holding the Login and a Result code. The OnSerializing callback
 * writes Tags.DriverChangePasswordResult into the inherited Tag field.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverChangePasswordResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverChangePasswordResult.ToString();
        }

        #endregion

        public string Login;

        public DriverChangePasswordResult Result;
    }
}
