/*
 * Keeps in-memory copies of reference registers (car colours, makers, models, classes, order
 * types, towns, streets, tariffs, auto stops) and keeps them in step with the server through
 * ManageRegistersStore. Initialize prepares the store, asks the server for register hashes and
 * loads the locally stored copies. AcquisitionProcess then handles each server reply: a reply with
 * hashes only leads to requests for the registers whose hash differs, and a full reply is stored
 * and copied into the properties. The Find extension methods look up one record and, on a miss,
 * ask the store to fetch the register again. A lookup can therefore return null now and succeed
 * after that data arrives. Streets for towns other than the current one are cached per town in
 * RegisterStreets under a lock.
 */
using System;
using System.Collections.Generic;

using BradeLin.Common.GeoServices;

using WelviRex;
using WelviRex.App;
using WelviRex.Exceptions;
using WelviRex.Xchg;

namespace BradeLin.Common.Registers
{
    /// <summary>
    /// Holds the in-memory copies of the reference registers and keeps them in step with what the
    /// server sends.
    /// </summary>
    public static class RegistersData
    {
        #region Properties

        public static ManageRegisters.CarColor[] CarColors { get; private set; }
        public static ManageRegisters.CarMaker[] CarMakers { get; private set; }
        public static ManageRegisters.CarModel[] CarModels { get; private set; }
        public static ManageDictionaries.CarClass[] CarClasses { get; private set; }
        public static ManageDictionaries.OrderType[] OrderTypes { get; private set; }
        public static ManageDictionaries.Town[] Towns { get; private set; }
        public static ManageDictionaries.Street[] Streets { get; private set; }
        public static ManageRegisters.Tariff[] Tariffs { get; private set; }
        public static ManageRegisters.AutoStop[] AutoStops { get; private set; }

        /// <summary>
        /// Last known hash per register type. When a server reply has a key that is missing here,
        /// or a different value, that register is requested again.
        /// </summary>
        public static Dictionary<RegisterTypes, String> RegisterHashes { get; }
        /// <summary>
        /// Street arrays keyed by town id for towns other than ServiceSettings.I.Town. Every read
        /// and write locks on this dictionary. An entry may be null when nothing was stored locally
        /// for that town.
        /// </summary>
        public static Dictionary<Int32, ManageDictionaries.Street[]> RegisterStreets { get; }

        #endregion Properties

        #region Registers search

        /// <summary>
        /// Returns null when the array is null or holds no matching RID, and then asks the store to
        /// refetch the register. The other Find overloads follow the same pattern, so callers must
        /// always handle null.
        /// </summary>
        public static ManageRegisters.CarColor Find(this ManageRegisters.CarColor[] data, Int32 recordId)
        {
            ManageRegisters.CarColor result = (data == null ? null : Array.Find(data, x => x.RID == recordId));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.CarColors);

            return (result);
        }
        public static ManageRegisters.CarMaker Find(this ManageRegisters.CarMaker[] data, Int32 recordId)
        {
            ManageRegisters.CarMaker result = (data == null ? null : Array.Find(data, x => x.RID == recordId));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.CarMakers);

            return (result);
        }
        public static ManageRegisters.CarModel Find(this ManageRegisters.CarModel[] data, Int32 recordId)
        {
            ManageRegisters.CarModel result = (data == null ? null : Array.Find(data, x => x.RID == recordId));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.CarModels);

            return (result);
        }

        public static ManageDictionaries.CarClass Find(this ManageDictionaries.CarClass[] data, WelviRex.App.Enums.CarClasses recordId)
        {
            // Dictionary registers keep one row per language, so a row matches only when both its
            // code and Global.Language match.
            ManageDictionaries.CarClass result = (data == null ? null : Array.Find(data, x => x.CD == recordId && x.LANG == Global.Language));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.CarClasses);

            return (result);
        }
        public static ManageDictionaries.OrderType Find(this ManageDictionaries.OrderType[] data, WelviRex.App.Enums.OrderTypes recordId)
        {
            ManageDictionaries.OrderType result = (data == null ? null : Array.Find(data, x => x.CD == recordId && x.LANG == Global.Language));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.OrderTypes);

            return (result);
        }
        public static ManageRegisters.Tariff Find(this ManageRegisters.Tariff[] data, Int32 recordId)
        {
            ManageRegisters.Tariff result = (data == null ? null : Array.Find(data, x => x.RID == recordId));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.Tariffs);

            return (result);
        }
        public static ManageRegisters.AutoStop Find(this ManageRegisters.AutoStop[] data, Int32 recordId)
        {
            ManageRegisters.AutoStop result = (data == null ? null : Array.Find(data, x => x.RID == recordId));
            // Auto stops are per town. The refetch uses the town id and name from settings, or -1
            // and a null name when there are no settings.
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.AutoStops, ServiceSettings.I?.Town ?? -1, ServiceSettings.I?.TownName);

            return (result);
        }

        public static ManageDictionaries.Town Find(this ManageDictionaries.Town[] data, Int32 recordId)
        {
            ManageDictionaries.Town result = (data == null ? null : Array.Find(data, x => x.CD == recordId && x.LANG == Global.Language));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.Towns);

            return (result);
        }
        /// <summary>
        /// A street is looked up first in the array passed in. On a miss, the current-town case
        /// with townId 0 just requests a refetch. Any other town goes through the per-town cache in
        /// RegisterStreets.
        /// </summary>
        public static ManageDictionaries.Street Find(this ManageDictionaries.Street[] data, Int32 recordId, Int32 townId = 0, String townName = null)
        {
            ManageDictionaries.Street result = (data == null ? null : Array.Find(data, x => x.CD == recordId && x.LANG == Global.Language));
            if (result != null)
                return (result);

            // A blank townName or one equal to Global.TownName (ignoring case) counts as the
            // current town. For example, townId 0 with a null name requests Streets for town 0
            // under Global.TownName and returns null. A current town with townId 12 falls through
            // to the per-town cache.
            if (String.IsNullOrWhiteSpace(townName) || townName.Equals(Global.TownName, StringComparison.OrdinalIgnoreCase))
            {
                if (townId == 0)
                {
                    ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.Streets, townId, String.IsNullOrWhiteSpace(townName) ? Global.TownName : townName);
                    return (null);
                }
            }

            // Resolving the name through Find(Towns, …) can itself trigger a Towns refetch when
            // townId is not in Towns.
            if (String.IsNullOrWhiteSpace(townName) && Towns != null)
            {
                ManageDictionaries.Town town = Find(Towns, townId);
                townName = town?.NM ?? "";
            }

            if (String.IsNullOrWhiteSpace(townName))
                townName = "";

            ManageDictionaries.Street[] street;
            // The first lookup for a town loads its locally stored streets, which may be null, and
            // caches that result. It then asks the server for the town once. The cached entry
            // stops later calls from repeating the unconditional request, and the lock stops two
            // threads from adding the same key.
            lock (RegisterStreets)
            {
                if (!RegisterStreets.TryGetValue(townId, out street))
                {
                    street = ManageRegistersStore.LoadRegister<ManageDictionaries.Street[]>(RegisterTypes.Streets, Global.Language, townId.ToString(), false);
                    RegisterStreets.Add(townId, street);
                    ManageRegistersStore.SendRegisterAcquireData(RegisterTypes.Streets, townId, townName);
                }
            }

            // Even when the town's array is cached, a missing code still sends the conditional
            // refetch.
            result = (street == null ? null : Array.Find(street, x => x.CD == recordId && x.LANG == Global.Language));
            if (result == null)
                ManageRegistersStore.SendRegisterAcquireDataIfCan(RegisterTypes.Streets, townId, townName);

            return (result);
        }

        #endregion Registers search

        #region Registers acquisition handler

        /// <summary>
        /// A hashes-only reply carries only the server's hashes, which are compared locally. Any
        /// other reply carries register content to store.
        /// </summary>
        public static void AcquisitionProcess(DataRegistersData data)
        {
            if (data.HashesOnly)
                RequestIrrelevantData(data);
            else
                StoreAcquiredData(data);
        }
        /// <summary>
        /// Example: a local Tariffs hash of "a" against a server hash of "b", or no local Tariffs
        /// entry at all, sends SendRegisterAcquireData(Tariffs, data.TownId, data.TownName).
        /// Registers whose hashes are equal are skipped.
        /// </summary>
        private static void RequestIrrelevantData(DataRegistersData data)
        {
            foreach (KeyValuePair<RegisterTypes, String> reg in data.RegisterHashes)
            {
                if (!RegisterHashes.TryGetValue(reg.Key, out String value) || value != reg.Value)
                    ManageRegistersStore.SendRegisterAcquireData(reg.Key, data.TownId, data.TownName);
            }
        }
        /// <summary>
        /// Returns at once without settings, because the Streets and AutoStops branches compare
        /// against ServiceSettings.I.Town. Only the registers listed in data.Requested are handled.
        /// An unknown type throws InvalidParameter, and any registers later in the list are then
        /// not stored.
        /// </summary>
        private static void StoreAcquiredData(DataRegistersData data)
        {
            if (ServiceSettings.I == null)
                return;
            if (data == null)
                return;

            Dictionary<RegisterTypes, String> hashes = data.RegisterHashes;
            SysLangs lang = data.Lang;
            foreach (RegisterTypes reqReg in data.Requested)
                switch (reqReg)
                {
                    case RegisterTypes.CarColors:
                        // The assignment inside the argument updates the in-memory property, and
                        // StoreRegister is handed the same array. SetHash then records the hash
                        // from this reply.
                        ManageRegistersStore.StoreRegister(reqReg, CarColors = data.CarColors, hashes);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.CarMakers:
                        ManageRegistersStore.StoreRegister(reqReg, CarMakers = data.CarMakers, hashes);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.CarModels:
                        ManageRegistersStore.StoreRegister(reqReg, CarModels = data.CarModels, hashes);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.CarClasses:
                        // Registers that depend on language are stored under the language of the
                        // reply, not Global.Language.
                        ManageRegistersStore.StoreRegister(reqReg, CarClasses = data.CarClasses, hashes, lang);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.OrderTypes:
                        ManageRegistersStore.StoreRegister(reqReg, OrderTypes = data.OrderTypes, hashes, lang);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.Towns:
                        ManageRegistersStore.StoreRegister(reqReg, Towns = data.Towns, hashes, lang);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.Streets:
                        // Streets are stored under the town id for any town. Only a reply for the
                        // current town replaces Streets and records the hash; other towns go into
                        // RegisterStreets without a hash update.
                        ManageRegistersStore.StoreRegister(reqReg, data.Streets, hashes, lang, data.TownId.ToString());
                        if (data.TownId == ServiceSettings.I.Town)
                        {
                            Streets = data.Streets;
                            ManageRegistersStore.SetHash(reqReg, hashes);
                        }
                        else
                        {
                            lock (RegisterStreets)
                            {
                                RegisterStreets[data.TownId] = data.Streets;
                            }
                        }
                        break;
                    case RegisterTypes.Tariffs:
                        ManageRegistersStore.StoreRegister(reqReg, Tariffs = data.Tariffs, hashes);
                        ManageRegistersStore.SetHash(reqReg, hashes);
                        break;
                    case RegisterTypes.AutoStops:
                        // Auto stops for other towns are stored, but they are neither kept in
                        // memory nor hashed.
                        ManageRegistersStore.StoreRegister(reqReg, data.AutoStops, hashes, lang, data.TownId.ToString());
                        if (data.TownId == ServiceSettings.I.Town)
                        {
                            AutoStops = data.AutoStops;
                            ManageRegistersStore.SetHash(reqReg, hashes);
                        }
                        break;
                    default:
                        throw new InvalidParameter(String.Format("Unexpected Requested register: '{0}'", reqReg));
                }
        }

        #endregion Registers acquisition handler

        #region Initialization

        /// <summary>
        /// Both dictionaries must exist before any Find or reply handler runs, because
        /// RegisterStreets is used as a lock object and RegisterHashes is read on every hashes-only
        /// reply.
        /// </summary>
        static RegistersData()
        {
            RegisterHashes = new Dictionary<RegisterTypes, String>();
            RegisterStreets = new Dictionary<Int32, ManageDictionaries.Street[]>();
        }
        /// <summary>
        /// The store must be initialized before the hash request and before any LoadRegister call.
        /// Replies to the hash request arrive through AcquisitionProcess.
        /// </summary>
        public static void Initialize()
        {
            ManageRegistersStore.Initialize();
            ManageRegistersStore.SendRegistersAcquireHashes();
            LoadData();
        }
        private static void LoadData()
        {
            // Without a logged-in user who has a provider id and login, or without settings,
            // nothing is loaded. The properties stay null, and each Find returns null and asks for
            // a refetch.
            if (Global.I?.CurrentUser?.ProviderId == null ||
                Global.I?.CurrentUser?.Login == null ||
                ServiceSettings.I == null)
            {
                return;
            }

            SysLangs lang = Global.Language;
            // Car colours, makers, models and tariffs are always loaded with SysLangs.RU. Classes,
            // order types, towns, streets and auto stops use the current language.
            CarColors = ManageRegistersStore.LoadRegister<ManageRegisters.CarColor[]>(RegisterTypes.CarColors, SysLangs.RU, null, true);
            CarMakers = ManageRegistersStore.LoadRegister<ManageRegisters.CarMaker[]>(RegisterTypes.CarMakers, SysLangs.RU, null, true);
            CarModels = ManageRegistersStore.LoadRegister<ManageRegisters.CarModel[]>(RegisterTypes.CarModels, SysLangs.RU, null, true);
            CarClasses = ManageRegistersStore.LoadRegister<ManageDictionaries.CarClass[]>(RegisterTypes.CarClasses, lang, null, true);
            OrderTypes = ManageRegistersStore.LoadRegister<ManageDictionaries.OrderType[]>(RegisterTypes.OrderTypes, lang, null, true);
            Towns = ManageRegistersStore.LoadRegister<ManageDictionaries.Town[]>(RegisterTypes.Towns, lang, null, true);
            // Streets and auto stops are keyed by the current town id as a string, the same key
            // StoreAcquiredData stores them under.
            Streets = ManageRegistersStore.LoadRegister<ManageDictionaries.Street[]>(RegisterTypes.Streets, lang, ServiceSettings.I?.Town.ToString(), true);
            Tariffs = ManageRegistersStore.LoadRegister<ManageRegisters.Tariff[]>(RegisterTypes.Tariffs, SysLangs.RU, null, true);
            AutoStops = ManageRegistersStore.LoadRegister<ManageRegisters.AutoStop[]>(RegisterTypes.AutoStops, lang, ServiceSettings.I?.Town.ToString(), true);
        }

        #endregion Initialization
    }
}
