/*
 * Payload of an OrderId and WaitingDuration; the serializing callback sets Tag to the
 * OrderAssignmentToDriver name, replacing any prior value.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderAssignmentToDriver : DataTag
    {
        public int OrderId;
        public int WaitingDuration;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.OrderAssignmentToDriver.ToString();
        }
    }
}
