/*
 * Payload holding a From–To range, an Orders array and a Result code; serializing it stamps Tag
 * with the OrderArchiveAcquisitionResult member name.
 */
using System;
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderArchiveAcquisitionResult : DataTag
    {
        public DateTime From;
        public DataOrder[] Orders;
        public OrderArchiveAcquisitionResult Result;
        public DateTime To;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.OrderArchiveAcquisitionResult.ToString();
        }
    }
}
