/*
 * Asks for the driver's balance operations between From and To in the given language. The callback
 * stamps Tags.DriverCalcsAcquisition into Tag just before serialization.
 */
namespace WelviRex.Xchg
{
    using System;
    using System.Runtime.Serialization;

    public class DataDriverCalcsAcquisition : DataTag
    {
        #region Serialization callback methods

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.DriverCalcsAcquisition.ToString();
        }

        #endregion

        public DateTime From;

        public SysLangs Lang;

        public DateTime To;
    }
}
