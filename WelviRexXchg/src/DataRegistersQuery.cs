/*
 * Holds Requested register types, a HashesOnly flag, Lang, and town and street ids with a
 * TownName; serializing it stamps Tag with the RegistersQuery name.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataRegistersQuery : DataTag
    {
        public bool HashesOnly;
        public SysLangs Lang;
        public RegisterTypes[] Requested;
        public int StreetId;
        public int TownId;
        public string TownName;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.RegistersQuery.ToString();
        }
    }
}
