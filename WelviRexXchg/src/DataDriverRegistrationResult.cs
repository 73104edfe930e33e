/*
 * Reply to a registration request with the Login and a Result code. Tags.DriverRegistrationResult
 * is written into the inherited Tag field on serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverRegistrationResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverRegistrationResult.ToString();
        }

        #endregion

        public string Login;

        public DriverRegistrationResult Result;
    }
}
