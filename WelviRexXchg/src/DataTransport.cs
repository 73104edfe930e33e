/*
 * Message envelope: DataTransport holds a Command, creation time, message class, id, resend flag
 * and the payload as an inner JSON string. DataTransportManager builds envelopes, turns them into
 * UTF-8 JSON bytes without default or null values, and parses incoming text back. A typed payload
 * is first serialized to a string with the same settings, and a DataTag payload's OnSerializing
 * callback stamps its Tag then.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using Newtonsoft.Json;

    [DataContract]
    public class DataTransport
    {
        [DataMember]
        public Commands Command;

        [DataMember]
        public DateTime Created;

        [DataMember]
        public string Data;

        [DataMember]
        public MessageClasses MessageClass;

        [DataMember]
        public string MessageId;

        [DataMember]
        public bool ReSent;
    }

    public static class DataTransportManager
    {
        public static readonly object KeeperHook = new object();

        /// <summary>
        /// Built once when the class is first used, so every heartbeat reuses the same bytes and
        /// the same Created time.
        /// </summary>
        public static readonly byte[] Heartbeat = CreateCommand(Commands.Heartbeat);

        public static DataTransport Deserialize(string data)
        {
            return JsonConvert.DeserializeObject<DataTransport>(data);
        }

        public static byte[] Serialize(DataTransport data)
        {
            // Members holding defaults, such as false, 0 or a zero enum value, are omitted and
            // read back as defaults.
            var value = JsonConvert.SerializeObject(data, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore });
            
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] CreateCommand(Commands command, string data = null)
        {
            // Unlike CreateMessage, this returns ready bytes and leaves MessageId unset.
            return Serialize(new DataTransport { Command = command, MessageClass = MessageClasses.Ordinary, Created = DateTime.Now, Data = data });
        }

        public static DataTransport CreateMessage(string data, MessageClasses messageClass = MessageClasses.Ordinary, string messageId = null, bool reSent = false)
        {
            // A null or whitespace id such as "  " gets a fresh GUID. A supplied id is kept, so a
            // resend with reSent true can repeat it.
            return new DataTransport { Command = Commands.Transfer, MessageClass = messageClass, Created = DateTime.Now, MessageId = string.IsNullOrWhiteSpace(messageId) ? Guid.NewGuid().ToString() : messageId, Data = data, ReSent = reSent };
        }

        public static DataTransport CreateMessage(object data, MessageClasses messageClass = MessageClasses.Ordinary, string messageId = null)
        {
            // This overload takes no reSent argument, so its messages always carry ReSent false.
            return CreateMessage(JsonConvert.SerializeObject(data, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore }), messageClass, messageId);
        }
    }
}
