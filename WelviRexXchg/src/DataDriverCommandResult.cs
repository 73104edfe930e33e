/*
 * Reply to a driver command with a Result code and a free-text Reason. Tag is set to
 * Tags.DriverCommandResult as serialization begins.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverCommandResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverCommandResult.ToString();
        }

        #endregion

        public string Reason;

        public DriverCommandResult Result;
    }
}
