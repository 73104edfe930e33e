/*
 * Request payload holding a From–To range and language; serializing it first stamps Tag with the
 * OrderArchiveAcquisition member name.
 */
using System;
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderArchiveAcquisition : DataTag
    {
        public DateTime From;
        public SysLangs Lang;
        public DateTime To;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.OrderArchiveAcquisition.ToString();
        }
    }
}
