/*
 * Reply holding the From and To period, the operations found as DataDriverCalc entries and a
 * Result code. Tags.DriverCalcsAcquisitionResult is written into Tag when serialization begins.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;

    public class DataDriverCalcsAcquisitionResult : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverCalcsAcquisitionResult.ToString();
        }

        #endregion

        public DateTime From;
        public DataDriverCalc[] Operations;

        public DriverCalcsAcquisitionResult Result;

        public DateTime To;
    }
}
