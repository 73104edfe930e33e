using WelviRex.Xchg;

namespace BradeLin.SolvoTia.Processors.System
{
    /// <summary>
    /// Replies to each ConfirmProceeded message of a known class with a confirmation carrying its
    /// MessageId. Anything else gets no reply.
    /// </summary>
    public class ConfirmProceededMessage : CommonProcessor<DataTag, DataConfirmationProceeded>
    {
        public override DataTransport Run(DataTransport message)
        {
            base.Run(message);

            if (message.Command != Commands.ConfirmProceeded)
                return null;

            if ( message.MessageClass == MessageClasses.Unknown)
                return null;

            _answerData = new DataConfirmationProceeded
            {
                MessageId = _incomingMessage.MessageId
            };

            // The reply is sent directly. Run always returns null.
            var answer = CreateAnswer(MessageClasses.Unknown);
            Global.I?.ClientSend(answer, false);
            
            return null;
        }
    }
}
