/*
 * Feedback about a message of a given MessageType that can also name a driver command or an order
 * command. Both commands are nullable and stay null when absent. Tag becomes
 * Tags.DriverMessageFeedback on serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverMessageFeedback : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverMessageFeedback.ToString();
        }

        #endregion

        public DriverCommands? Command;

        public DriverMessageType MessageType;

        public OrderDriverCommands? OrderCommand;
    }
}
