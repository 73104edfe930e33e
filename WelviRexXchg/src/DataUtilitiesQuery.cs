/*
 * Holds a Requested UtilityTypes value, a Location, Lang, town and street ids and names, and a
 * House string; serializing it stamps Tag with the UtilitiesQuery name.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataUtilitiesQuery : DataTag
    {
        public string House;
        public SysLangs Lang;
        public ManageLocation.CurrentLocation Location;
        public UtilityTypes Requested;
        public int StreetId;
        public string StreetName;
        public int TownId;
        public string TownName;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.UtilitiesQuery.ToString();
        }
    }
}
