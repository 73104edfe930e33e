/*
 * Sends one DriverCommands value for an order id. The client relation is nullable, so it stays
 * null when the sender leaves it out. The callback stamps Tags.DriverCommand into Tag.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;
    using App.Enums;

    public class DataDriverCommand : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverCommand.ToString();
        }

        #endregion

        public DriverCommands Command;

        public int OrderId;

        public DriverClientRelations? RelationType;
    }
}
