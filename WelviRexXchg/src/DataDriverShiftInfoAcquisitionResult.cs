/*
 * Reply for one shift with its id, a Result code and nullable StartDt and EndDt, each left out of
 * the JSON when null under DataTransportManager's settings. Tag becomes
 * Tags.DriverShiftInfoAcquisitionResult.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;

    public class DataDriverShiftInfoAcquisitionResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverShiftInfoAcquisitionResult.ToString();
        }

        #endregion

        public int DriverShiftId;

        public DateTime? EndDt;

        public DriverShiftInfoAcquisitionResult Result;

        public DateTime? StartDt;
    }
}
