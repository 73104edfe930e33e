/*
 * Holds one MessageId; just before serialization its callback writes Tags.ConfirmationProceeded as
 * text into the inherited Tag field, so callers never set the tag by hand.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataConfirmationProceeded : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.ConfirmationProceeded.ToString();
        }

        #endregion

        public string MessageId;
    }
}
