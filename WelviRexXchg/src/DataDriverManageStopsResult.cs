/*
 * Reply to a stop operation with the Operation it refers to, a Result code and a free-text Reason.
 * Tags.DriverManageStopsResult is stamped into Tag on serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverManageStopsResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverManageStopsResult.ToString();
        }

        #endregion

        public DriverManageStopsOperations Operation;

        public string Reason;

        public DriverManageStopsResult Result;
    }
}
