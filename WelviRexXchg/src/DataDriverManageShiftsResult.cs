/*
 * Reply to a shift operation. It names the Operation it answers and gives a Result code, a Reason,
 * the resulting DriverShift, and car-class lists for the shift and for own orders. The callback
 * stamps Tags.DriverManageShiftsResult.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;
    using App.Enums;
    using ManageDriverShifts;

    public class DataDriverManageShiftsResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverManageShiftsResult.ToString();
        }

        #endregion

        public DriverManageShiftsOperations Operation;

        public CarClasses[] OwnOrderCarClasses;

        public string Reason;

        public DriverManageShiftsResult Result;

        public DriverShift Shift;

        public CarClasses[] ShiftCarClasses;
    }
}
