/*
 * Asks for the registration parameters of the provider named by ProviderId. The OnSerializing
 * callback stamps Tags.DriverRegistrationParametersQuery into Tag.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverRegistrationParametersQuery : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverRegistrationParametersQuery.ToString();
        }

        #endregion
        
        public string ProviderId;
    }
}
