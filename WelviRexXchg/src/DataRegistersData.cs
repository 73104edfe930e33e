/*
 * Repeats every DataRegistersQuery field and adds arrays for auto stops, car classes, colors,
 * makers, models, order types, streets, tariffs and towns, plus RegisterHashes and a Result code;
 * serializing stamps Tag with RegistersData.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelviRex.Xchg
{
    public class DataRegistersData : DataTag
    {
        public ManageRegisters.AutoStop[] AutoStops;
        public ManageDictionaries.CarClass[] CarClasses;
        public ManageRegisters.CarColor[] CarColors;
        public ManageRegisters.CarMaker[] CarMakers;
        public ManageRegisters.CarModel[] CarModels;
        public bool HashesOnly;
        public SysLangs Lang;
        public ManageDictionaries.OrderType[] OrderTypes;
        /// <summary>
        /// Keyed by register type, so each type holds at most one hash string.
        /// </summary>
        public Dictionary<RegisterTypes, string> RegisterHashes;
        public RegisterTypes[] Requested;
        public DataRegistersQueryResult Result;
        public int StreetId;
        public ManageDictionaries.Street[] Streets;
        public ManageRegisters.Tariff[] Tariffs;
        public int TownId;
        public string TownName;
        public ManageDictionaries.Town[] Towns;

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            Tag = Tags.RegistersData.ToString();
        }
    }
}
