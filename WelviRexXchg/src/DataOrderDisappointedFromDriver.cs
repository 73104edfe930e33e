/*
 * DataOrder plus a DisappointmentSource value from the app enums; deserialization forwards to the
 * base handler, serialization runs the base handler and then sets Tag to
 * OrderDisappointedFromDriver.
 */
using System.Runtime.Serialization;
using WelviRex.App.Enums;

namespace WelviRex.Xchg
{
    public class DataOrderDisappointedFromDriver : DataOrder
    {
        public OrderDriverDisappointmentSources DisappointmentSource;

        [OnDeserialized]
        internal new void OnDeserializedMethod(StreamingContext context)
        {
            base.OnDeserializedMethod(context);
        }

        [OnSerializing]
        internal new void OnSerializingMethod(StreamingContext context)
        {
            base.OnSerializingMethod(context);
            Tag = Tags.OrderDisappointedFromDriver.ToString();
        }
    }
}
