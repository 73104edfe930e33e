/*
 * Request for the driver's profile data in the given language. The OnSerializing callback stamps
 * Tags.DriverInfoAcquisition into Tag.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverInfoAcquisition : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverInfoAcquisition.ToString();
        }

        #endregion

        public SysLangs Lang;
    }
}
