/*
 * Carries the driver's DefaultCarId setting. Its OnSerializing callback writes
 * Tags.DriverParameters into the inherited Tag field.
 */
namespace WelviRex.Xchg
{
    using System.Runtime.Serialization;

    public class DataDriverParameters : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverParameters.ToString();
        }

        #endregion

        public int DefaultCarId;
    }
}
