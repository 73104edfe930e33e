/*
 * Repeats every DataUtilitiesQuery field except Location and adds AutoStops, a PointNearly array
 * and a Result code; serializing it stamps Tag with the UtilitiesResult name.
 */
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataUtilitiesResult : DataTag
    {
        public ManageRegisters.AutoStop[] AutoStops;
        public string House;
        public SysLangs Lang;
        public PointNearly[] Points;
        public UtilityTypes Requested;
        /// <summary>
        /// Defaults to ServerError, the enum's zero value.
        /// </summary>
        public UtilitiesQueryResult Result;
        public int StreetId;
        public string StreetName;
        public int TownId;
        public string TownName;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.UtilitiesResult.ToString();
        }
    }
}
