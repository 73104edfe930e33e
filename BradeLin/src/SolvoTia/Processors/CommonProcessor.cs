/*
 * Base for handlers that turn the JSON Data of an incoming transport message into a typed request
 * R, and build and send a typed answer A. Run deserializes the request and stores the message.
 * Subclasses override Run, call the base first, then read _queryData. CreateAnswer serializes
 * _answerData into an Answer-command transport, and SendAnswer passes that to the global client.
 */
using Newtonsoft.Json;
using System;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.Processors
{
    public abstract class CommonProcessor<R, A>
    {
        protected R _queryData;
        protected A _answerData;
        protected DataTransport _incomingMessage;

        public virtual DataTransport Run(DataTransport message)
        {
            // If deserialization throws, the exception is logged and the method returns before
            // _incomingMessage is set, so that field keeps the earlier message.
            try { _queryData = JsonConvert.DeserializeObject<R>(message.Data); }
            catch (Exception e) { Logger.Exception(e); return null; }
            _incomingMessage = message;
            // Both paths return null.
            return null;
        }

        protected virtual DataTransport CreateAnswer(MessageClasses messageClass = MessageClasses.Regular, string messageId = null)
        {
            // A null or whitespace messageId gets a fresh GUID. Null and default-valued members of
            // _answerData are left out of the JSON.
            var answer = new DataTransport
            {
                Command = Commands.Answer,
                MessageClass = messageClass,
                Created = DateTime.Now,
                MessageId = string.IsNullOrWhiteSpace(messageId) ? Guid.NewGuid().ToString() : messageId,
                Data = JsonConvert.SerializeObject(_answerData, new JsonSerializerSettings()
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                })
            };
            return answer;
        }

        protected virtual void SendAnswer(MessageClasses messageClass = MessageClasses.Regular, string messageId = null)
        {
            var answer = CreateAnswer(messageClass, messageId);
            // With no global instance, the answer is built but not sent.
            Global.I?.ClientSend(answer);
        }
    }
}
