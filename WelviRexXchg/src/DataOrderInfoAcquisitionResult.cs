/*
 * DataOrder plus an Archived flag and Result code; deserializing just forwards to the base,
 * serializing calls the base first and then sets Tag to OrderInfoAcquisitionResult, overriding any
 * base value.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderInfoAcquisitionResult : DataOrder
    {
        public bool Archived;
        public OrderInfoAcquisitionResult Result;

        [OnDeserialized]
        internal new void OnDeserializedMethod(StreamingContext context)
        {
            base.OnDeserializedMethod(context);
        }

        [OnSerializing]
        internal new void OnSerializingMethod(StreamingContext context)
        {
            base.OnSerializingMethod(context);
            Tag = Tags.OrderInfoAcquisitionResult.ToString();
        }
    }
}
