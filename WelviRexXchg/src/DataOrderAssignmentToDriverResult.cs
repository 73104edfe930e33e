/*
 * Extends DataOrder with a Reason string and a Result code, chaining both serialization callbacks
 * to the base.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderAssignmentToDriverResult : DataOrder
    {
        public string Reason;
        public OrderAssignmentToDriverResult Result;

        [OnDeserialized]
        internal new void OnDeserializedMethod(StreamingContext context)
        {
            base.OnDeserializedMethod(context);
        }

        [OnSerializing]
        internal new void OnSerializingMethod(StreamingContext context)
        {
            base.OnSerializingMethod(context);
            // Follows the base call so this tag overrides any Tag the base handler set.
            Tag = Tags.OrderAssignmentToDriverResult.ToString();
        }
    }
}
