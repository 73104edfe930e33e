/*
 * Wraps a single Parameters object; the serializing callback sets Tag to the
 * ParametersBroadcastedToDriver name, replacing any prior value.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataParametersBroadcastedToDriver : DataTag
    {
        public DataDriverProviderParameters Parameters;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.ParametersBroadcastedToDriver.ToString();
        }
    }
}
