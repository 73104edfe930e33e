/*
 * Chat reply with the archive dates and one archive day's messages, and today's messages split
 * into read and unread arrays, plus a Result code. ArchiveDatesAcquisition,
 * TodayMessagesAcquisition and NewMessageRecipientDriverSign reuse the request's names.
 * Tags.DriverChatDataAcquisitionResult is stamped into Tag on serialization.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;

    public class DataDriverChatDataAcquisitionResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverChatDataAcquisitionResult.ToString();
        }

        #endregion

        public DateTime? ArchiveDate;

        public DateTime[] ArchiveDates;
        public bool ArchiveDatesAcquisition;

        public DriverChatMessage[] ArchiveMessages;

        public int NewMessageRecipientDriverSign;

        public DriverChatDataAcquisitionResult Result;
        public bool TodayMessagesAcquisition;

        public bool TodayMessagesAddNew;

        public DriverChatMessage[] TodayMessagesReaded;

        public DriverChatMessage[] TodayMessagesUnreaded;
    }
}
