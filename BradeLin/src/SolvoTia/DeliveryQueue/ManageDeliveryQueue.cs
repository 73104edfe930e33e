using System;
using System.Text;
using BradeLin.Common;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.DeliveryQueue
{
    /// <summary>
    /// Keeps outgoing messages in SQLite until they are deleted by ID, and resends the ones
    /// belonging to the current provider and login.
    /// </summary>
    public static class ManageDeliveryQueue
    {
        /// <summary>
        /// Only ConfirmProceeded messages of a known class are queued. Resent messages are skipped,
        /// since their MSGID is already in the table as the primary key.
        /// </summary>
        public static void Store(DataTransport message)
        {
            if (message.Command != Commands.ConfirmProceeded)
                return;

            if (message.MessageClass == MessageClasses.Unknown)
                return;
            
            if (message.ReSent)
                return;

            var provider = Global.I?.CurrentUser?.ProviderId;
            var login = Global.I?.CurrentUser?.Login;
            // Rows are keyed by provider and login, so nothing is queued while no user is known.
            if (provider == null || login == null)
                return;

            try
            {
                using (var db = new DB())
                {
                    var l = new RstDelivery
                    {
                        PROVIDER = provider.ToUpper(),
                        LOGIN = login.ToUpper(),
                        MSGCOMMAND = (int)message.Command,
                        MSGCLASS = (int)message.MessageClass,
                        CREATED = DateTime.Now,
                        LASTTRY = DateTime.Now
                    };
                    
                    // IDs are stored upper-cased and Delete upper-cases its argument too, so the
                    // caller's letter case does not matter.
                    l.MSGID = message.MessageId.ToUpper();
                    l.STOREDDATA = Encoding.UTF8.GetBytes(message.Data);

                    db.Connection?.Insert(l);
                }
            }
            catch (Exception ex)
            {
                Global.ProcessSQLiteException(ex);
                throw;
            }
        }

        public static void Delete(string messageId)
        {
            try
            {
                using (var db = new DB())
                {
                    db.Connection?.Delete<RstDelivery>(new[] { messageId.ToUpper() });
                }
            }
            catch (Exception ex)
            {
                Global.ProcessSQLiteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Resends the rows in creation order and stops as soon as the client goes offline. Rows
        /// are not removed here; they stay until Delete is called. Thread aborts are ignored and
        /// other errors are logged, not rethrown.
        /// </summary>
        public static void ResendQueue()
        {
            if (Global.I?.ClientOnline != true)
                return;

            var provider = Global.I?.CurrentUser?.ProviderId;
            var login = Global.I?.CurrentUser?.Login;
            if (provider == null || login == null)
                return;

            try
            {
                using (var db = new DB())
                {
                    var sql = @"
select *
from RstDelivery
where PROVIDER = ? and LOGIN = ?
order by CREATED
";
                    var rows = db.Connection?.Query<RstDelivery>(sql, provider.ToUpper(), login.ToUpper());
                    if (rows == null || rows.Count <= 0)
                        return;

                    foreach (var r in rows)
                    {
                        if (Global.I?.ClientOnline != true)
                            break;

                        var data = Encoding.UTF8.GetString(r.STOREDDATA);
                        var c = (MessageClasses) r.MSGCLASS;
                        var i = r.MSGID;

                        var t = DataTransportManager.CreateMessage(data, c, i, true);
						Global.I?.ClientSend(t, false);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex) when (ex.InnerException is System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        public static void InitializeTables()
        {
            var conn = SQLiteDB.I?.Connection;
            SQLiteDB.I?.ReCreateTable<RstDelivery>();

            // Queued rows older than 60 days are dropped at startup.
            var before = DateTime.Now.AddDays(-60);

            try
            {
                conn?.Execute(@"
delete from RstDelivery
where CREATED < ?
", before, DateTime.Now);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex) when (ex.InnerException is System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                
                //--- таблица устарела - сформируем заново
                SQLiteDB.I?.ReCreateTable<RstDelivery>(true);
            }
        }
    }
}
