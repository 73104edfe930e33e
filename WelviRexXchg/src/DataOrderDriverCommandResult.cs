/*
 * Pairs a Command and OrderId with a Result code and Reason string; serializing it stamps Tag with
 * the OrderDriverCommandResult name.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderDriverCommandResult : DataTag
    {
        public OrderDriverCommands Command;
        public int OrderId;
        public string Reason;
        public OrderDriverCommandResult Result;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.OrderDriverCommandResult.ToString();
        }
    }
}
