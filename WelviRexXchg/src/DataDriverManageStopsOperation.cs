/*
 * Asks for one DriverManageStopsOperations value to be applied to the stop with StopId. Tag is set
 * to Tags.DriverManageStopsOperation when serialization starts.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverManageStopsOperation : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverManageStopsOperation.ToString();
        }

        #endregion

        public DriverManageStopsOperations Operation;

        public int StopId;
    }
}
