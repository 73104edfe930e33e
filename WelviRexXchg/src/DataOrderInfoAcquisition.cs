/*
 * Holds an OrderId, an Archived flag and a Lang value; serializing it stamps Tag with the
 * OrderInfoAcquisition name.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataOrderInfoAcquisition : DataTag
    {
        public bool Archived;
        public SysLangs Lang;
        public int OrderId;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.OrderInfoAcquisition.ToString();
        }
    }
}
