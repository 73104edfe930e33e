/*
 * One chat message as carried in the chat request and reply. It has a text, type, actuality value,
 * order id and creation time, with driver and user ids and names for both sender and recipient.
 */
namespace WelviRex.Xchg
{
    using System;
    using App.Enums;

    public class DriverChatMessage
    {
        public int Actuality;

        public DateTime Created;

        public int DriverFromId;

        public string DriverFromName;

        public int DriverToId;

        public string DriverToName;

        public int MessageId;

        public string MessageText;

        public MessageType MessageType;

        public int OrderId;

        public int UserFromId;

        public string UserFromName;

        public int UserToId;

        public string UserToName;
    }
}
