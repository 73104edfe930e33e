/*
 * A Type code plus Values keyed by ServerMessageValues, one string per key; serializing stamps Tag
 * with the ServerMessage name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataServerMessage : DataTag
    {
        public ServerMessageTypes Type;
        public Dictionary<ServerMessageValues, string> Values;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.ServerMessage.ToString();
        }
    }
}
