/*
 * One shift operation request: the Command, the car, home and order it concerns, the requested
 * State, and a GPS latitude and longitude with an optional acquisition time.
 * Tags.DriverManageShiftsOperation is written into Tag before serialization.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;
    using App.Enums;

    public class DataDriverManageShiftsOperation : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverManageShiftsOperation.ToString();
        }

        #endregion

        public DateTime? Acquired;

        public int CarId;

        public DriverManageShiftsOperations Command;

        public double GPSlat;

        public double GPSlon;

        public int HomeId;

        public int OrderId;

        public DriverShiftStt State;
    }
}
