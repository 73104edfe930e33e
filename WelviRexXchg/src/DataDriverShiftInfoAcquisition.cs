/*
 * Requests details of the shift with DriverShiftId in the given language. The callback sets Tag to
 * Tags.DriverShiftInfoAcquisition before serialization.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverShiftInfoAcquisition : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverShiftInfoAcquisition.ToString();
        }

        #endregion

        public int DriverShiftId;

        public SysLangs Lang;
    }
}
