/*
 * Adds no fields to DataOrder; its callbacks forward to the base handlers, and serialization then
 * replaces Tag with the OrderBroadcastedToDriver name.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderBroadcastedToDriver : DataOrder
    {
        [OnDeserialized]
        internal new void OnDeserializedMethod(StreamingContext context)
        {
            base.OnDeserializedMethod(context);
        }

        [OnSerializing]
        internal new void OnSerializingMethod(StreamingContext context)
        {
            base.OnSerializingMethod(context);
            Tag = Tags.OrderBroadcastedToDriver.ToString();
        }
    }
}
