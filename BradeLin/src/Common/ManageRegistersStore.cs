/*
 * Caches server registers per provider, register type, town and language in a SQLite table, and
 * tracks which register hashes the client holds and when each register was last requested.
 * StoreRegister serializes a collection to UTF-8 JSON and replaces the row for its key in one
 * transaction; LoadRegister reads that row back and records the stored hash only when the result
 * has items. The Send methods build DataRegistersQuery messages for Global.I, and the per-register
 * request timestamps let callers skip a repeat request within an hour.
 */
using  System;
using  System.Collections;
using  System.Collections.Generic;
using  System.Linq;
using  System.Text;
using  Newtonsoft.Json;
using  SQLite.Net;
using  SQLite.Net.Attributes;
using  BradeLin.Common.Registers;
using  BradeLin.SolvoTia.RegisterMessages;
using  WelviRex;
using  WelviRex.App.Enums;
using  WelviRex.Exceptions;
using  WelviRex.Xchg;
using  EvbeBexConfig;

namespace BradeLin.Common
{   public class RegistersStore
    {   [PrimaryKey]    public  string          PROVIDER                { get; set; }
        /// <summary>
        /// The four primary-key columns together identify one cached register; a null town is saved
        /// and queried as an empty string, so both paths hit the same row.
        /// </summary>
        [PrimaryKey]    public  RegisterTypes   REGISTERTYPE            { get; set; }
        [PrimaryKey]    public  string          TOWN                    { get; set; }
        [PrimaryKey]    public  SysLangs        LANGUAGE                { get; set; }
                        /// <summary>
                        /// Hash stored with the data, copied into the in-memory hash map when the
                        /// row loads with items.
                        /// </summary>
                        public  string          HASH                    { get; set; }
        [NotNull]       public  DateTime        STOREDATE               { get; set; }
                        /// <summary>
                        /// UTF-8 JSON text of the register; StoreRegister writes no row at all for
                        /// an empty register.
                        /// </summary>
                        public  byte []         STOREDDATA              { get; set; }
    }

    #region SQLiteExecutors
    public static class ManageRegistersStore
    {
        #region PublicMethods
        /// <summary>
        /// Passes false to ReCreateTable and does nothing when there is no database instance.
        /// </summary>
        public static void InitializeTables ()
        {   SQLiteDB.I?.ReCreateTable<RegistersStore> ( false );
        }

        /// <summary>
        /// Returns default(T), which is null under the class constraint, when no service id is set,
        /// when no row or no data exists, or when reading fails.
        /// </summary>
        public  static  T   LoadRegister<T> ( RegisterTypes registerType , SysLangs language = SysLangs.RU , string town = null , bool setHash = true )   where   T : class , ICollection
        {   if  ( ! ( Global.I?.Service?.Id is Guid ) )
            {   return  default ( T );
            }
            // The hash is cleared first, so a load that finds nothing, finds an empty list or
            // throws leaves the register recorded with a null hash.
            if  ( setHash )
            {   SetHash ( registerType , (string) null );
            }
            try
            {   using   ( DB db = new DB () )
                {   List<RegistersStore>    registersStore = db.Connection?.Query<RegistersStore>  (   @"
select *
from RegistersStore
where PROVIDER = ? and REGISTERTYPE = ? and TOWN = ? and LANGUAGE = ?
" ,
                        Global.I?.Service?.Id.ToString () , registerType , town ?? "" , language );
                    // The query filters on the full primary key, so at most one row comes back.
                    if  ( registersStore == null  ||  registersStore.Count <= 0 )
                    {   return  default ( T );
                    }
                    RegistersStore  firstRS = registersStore.FirstOrDefault ();
                    byte [] dataBlock = firstRS?.STOREDDATA;
                    if  ( dataBlock == null  ||  dataBlock.Length == 0 )
                    {   return  default ( T );
                    }
                    string  jsonString = Encoding.UTF8.GetString ( dataBlock );
                    T   result = JsonConvert.DeserializeObject<T> ( jsonString );
                    // The stored hash is adopted only when the deserialized collection has at
                    // least one item; a null or empty result keeps the null set above.
                    if  ( setHash )
                    {   SetHash ( registerType , result != null  &&  result.Count > 0 ? firstRS.HASH : null );
                    }
                    return  result;
                }
            }
            catch   ( Exception exception )
            {   if  ( ! Global.ProcessSQLiteException ( exception ) )
                {   Logger.Exception ( exception );
                }
                return  default ( T );
            }
        }

        /// <summary>
        /// Replaces the cached copy of one register: the old row is always deleted, and a new row
        /// is inserted only when the register has items. Unlike LoadRegister, failures are passed
        /// on to the caller after SQLite error handling.
        /// </summary>
        public  static  void    StoreRegister ( RegisterTypes registerType , ICollection<object> register , Dictionary<RegisterTypes , string> hashes , SysLangs language = SysLangs.RU , string town = null )
        {   if  ( ! ( Global.I?.Service?.Id is Guid ) )
            {   return;
            }
            // Null and default-valued members are left out of the JSON; a null or empty register
            // yields a null block.
            try
            {   byte []     dataBlock = register != null  &&  register.Count > 0 ? Encoding.UTF8.GetBytes ( JsonConvert.SerializeObject ( register
                                                                                                                                        , new JsonSerializerSettings
                                                                                                                                          {   DefaultValueHandling = DefaultValueHandling.Ignore
                                                                                                                                            , NullValueHandling = NullValueHandling.Ignore
                                                                                                                                           }
                                                                                                                                       )
                                                                                                             ) : null;
                using   ( DB db = new DB () )
                {   db.Connection?.BeginTransaction ();
                    // Delete and insert run inside one transaction, and the commit is reached only
                    // after both succeed.
                    db.Connection?.Execute  (   @"
delete from RegistersStore
where PROVIDER = ? and REGISTERTYPE = ? and TOWN = ? and LANGUAGE = ?
" ,
                        Global.I.Service.Id.ToString () , registerType , town ?? "" , language
                                            );
                    // An empty register ends here with only the delete committed, which clears the
                    // cache for that key.
                    if  ( dataBlock == null )
                    {   db.Connection?.Commit ();
                        return;
                    }
                    string  hash;
                    // A missing hashes map and a missing entry both store a null hash.
                    if  ( hashes != null )
                    {   hashes.TryGetValue ( registerType , out hash );
                    }
                    else
                    {   hash = null;
                    }
                    RegistersStore  rs = new RegistersStore
                                        {   PROVIDER    = Global.I.Service.Id.ToString ()
                                        ,   REGISTERTYPE = registerType
                                        ,   TOWN        = town ?? ""
                                        ,   LANGUAGE    = language
                                        ,   HASH        = hash
                                        ,   STOREDATE   = DateTime.Now
                                        ,   STOREDDATA  = dataBlock
                                       };
                    // An insert that reports zero rows raises InvalidParameter listing the key
                    // values; the catch below processes it and rethrows.
                    if  ( db.Connection?.Insert ( rs ) <= 0 )
                    {   throw   new InvalidParameter    (   $@"Cannot store data:
PROVIDER: {Global.I.Service.Id}
REGISTERTYPE: {registerType}
TOWN: {town ?? ""}
LANGUAGE: {language}
"
                                                        );
                    }
                    db.Connection?.Commit ();
                }
            }
            catch   ( Exception exception )
            {   Global.ProcessSQLiteException ( exception );
                // Rethrown after ProcessSQLiteException, so callers see every failure whatever
                // that call returns.
                throw;
            }
        }

        /// <summary>
        /// Remove then Add under the lock replaces any previous entry; the catch only logs if Add
        /// still finds the key.
        /// </summary>
        public  static  void    SetHash ( RegisterTypes registerType , string hash )
        {   lock    ( _lock )
            {   RegistersData.RegisterHashes.Remove ( registerType );
                try
                {   RegistersData.RegisterHashes.Add ( registerType , hash );
                }
                catch ( ArgumentException exception )
                {   Logger.Exception ( exception );
                }
            }
        }

        /// <summary>
        /// Looks up the register's hash in a supplied map, treating a null map or a missing key as
        /// a null hash.
        /// </summary>
        public  static  void    SetHash ( RegisterTypes registerType , Dictionary<RegisterTypes , string> hashes )
        {   string  hash;
            if  ( hashes != null )
            {   hashes.TryGetValue ( registerType , out hash );
            }
            else
            {   hash = null;
            }
            SetHash ( registerType , hash );
        }

        /// <summary>
        /// Forgets all request timestamps, so any register may be requested again at once.
        /// </summary>
        public  static  void    Initialize ()
        {   lock    ( _requestSendTimestamp )
            {   _requestSendTimestamp.Clear ();
            }
        }

        /// <summary>
        /// Asks for the hashes of every RegisterTypes value in the current language and town; no
        /// request timestamps are recorded.
        /// </summary>
        public  static  void    SendRegistersAcquireHashes ()
        {   DataRegistersQuery  dataRegistersQuery = new DataRegistersQuery
                                {   Requested   = Enum.GetValues ( typeof ( RegisterTypes ) ).Cast<RegisterTypes> ().ToArray ()
                                ,   HashesOnly  = true
                                ,   Lang        = Global.Language
                                ,   TownName    = Global.TownName
                                };
            Global.I?.ClientSendMessage ( dataRegistersQuery );
        }

        /// <summary>
        /// The global town name is used only when neither a town id nor a town name is given, e.g.
        /// (0, null) sends Global.TownName while (12, null) sends id 12 with no name.
        /// </summary>
        public  static  void    SendRegistersAcquireData ( RegisterTypes [] registers , int townId = 0 , string townName = null , int streetId = 0 )
        {   if  ( townId == 0  &&  string.IsNullOrWhiteSpace ( townName ) )
            {   townName = Global.TownName;
            }
            DataRegistersQuery  dataRegistersQuery = new DataRegistersQuery
                                {   Requested   = registers
                                ,   HashesOnly  = false
                                ,   Lang        = Global.Language
                                ,   TownId      = townId
                                ,   TownName    = townName
                                ,   StreetId    = streetId
                                };
            Global.I?.ClientSendMessage ( dataRegistersQuery );
            // A timestamp is set for each requested register after the message is handed over, for
            // CheckCanSendRequest.
            Array.ForEach ( registers , SetRequestTimestamp );
        }

        public  static  void    SendRegisterAcquireData ( RegisterTypes register , int townId = 0 , string townName = null , int streetId = 0 )
        {   SendRegistersAcquireData ( new RegisterTypes [] { register } , townId , townName , streetId );
        }

        /// <summary>
        /// Sends only when the register has not been requested within the last hour.
        /// </summary>
        public  static  void    SendRegisterAcquireDataIfCan ( RegisterTypes register , int townId = 0 , string townName = null , int streetId = 0 )
        {   if  ( CheckCanSendRequest ( register ) )
            {   SendRegisterAcquireData ( register , townId , townName , streetId );
            }
        }

        private static  void    SetRequestTimestamp ( RegisterTypes register )
        {   lock ( _requestSendTimestamp )
            {   _requestSendTimestamp [ register ] = DateTime.Now;
            }
        }

        /// <summary>
        /// True when the register was never requested, when the stored time lies in the future (the
        /// clock moved back), or when more than 60 minutes have passed; e.g. after a request at
        /// 10:00, a check at 10:30 gives false and one at 11:01 gives true.
        /// </summary>
        public  static  bool    CheckCanSendRequest ( RegisterTypes register )
        {   DateTime    timestamp;
            lock    ( _requestSendTimestamp )
            {   if  ( ! _requestSendTimestamp.TryGetValue ( register , out timestamp ) )
                {   return  true;
                }
            }
            if  ( timestamp > DateTime.Now  ||  ( DateTime.Now - timestamp ).TotalMinutes > 60 )
            {   return  true;
            }
            return  false;
        }
        #endregion PublicMethods

        #region PrivateData
        private static  readonly    object                              _lock = new object ();
        /// <summary>
        /// Last request time per register; the dictionary itself is the lock object for every read
        /// and write.
        /// </summary>
        private static  readonly    Dictionary<RegisterTypes , DateTime>   _requestSendTimestamp = new Dictionary<RegisterTypes , DateTime> ();
        #endregion  PrivateData
    }
    #endregion  SQLiteExecutors
}
