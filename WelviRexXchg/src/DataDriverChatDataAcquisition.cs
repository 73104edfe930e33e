/*
 * One chat request whose fields can combine several actions: fetching the archive dates, fetching
 * one archive day, fetching today's messages, marking the message ids in Readed, and sending
 * NewMessage. Tag is set to Tags.DriverChatDataAcquisition on serialization.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;

    public class DataDriverChatDataAcquisition : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverChatDataAcquisition.ToString();
        }

        #endregion

        public DateTime? ArchiveDate;
        public bool ArchiveDatesAcquisition;

        public DriverChatMessage NewMessage;

        public int NewMessageRecipientDriverSign;

        public int[] Readed;
        public bool TodayMessagesAcquisition;
    }
}
