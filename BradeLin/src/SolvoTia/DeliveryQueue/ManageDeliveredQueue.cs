using System;
using SQLite.Net;
using BradeLin.Common;
using WelviRex.Xchg;
using EvbeBexConfig;

namespace BradeLin.SolvoTia.DeliveryQueue
{
    /// <summary>
    /// Records the IDs of received messages so that a repeated message can be recognised.
    /// </summary>
    public static class ManageDeliveredQueue
    {
        /// <summary>
        /// Returns true when the message should be processed: it is not a ConfirmProceeded of a
        /// known class, or its ID has not been seen before. Returns false when MSGID already exists
        /// (constraint) or no row was written. Other errors are passed on and rethrown.
        /// </summary>
        public static bool Store(DataTransport message)
        {
            if (message.Command != Commands.ConfirmProceeded)
                return true;

            if (message.MessageClass == MessageClasses.Unknown)
                return true;

            try
            {
                using (var db = new DB())
                {
                    var l = new RstDelivered
                    {
                        RECEIVED = DateTime.Now,
                        MSGID = message.MessageId
                    };

					try
					{
						if ((db.Connection?.Insert(l) ?? 0) <= 0)
                        	return false;
					}
					catch (SQLiteException ex) when (ex.Result == SQLite.Net.Interop.Result.Constraint)
					{
						return false; // дубликат
					}
                }
            }
            catch (Exception ex)
            {
                Global.ProcessSQLiteException(ex);
                throw;
            }
            
            return true;
        }

        public static void InitializeTables()
        {
            var conn = SQLiteDB.I?.Connection;
            SQLiteDB.I?.ReCreateTable<RstDelivered>();

            // IDs older than three days are purged here. A repeat that arrives later than that is
            // accepted again.
            var before = DateTime.Now.AddDays(-3);

            try
            {
                conn?.Execute(@"
delete from RstDelivered
where RECEIVED < ?
", before);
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
                SQLiteDB.I?.ReCreateTable<RstDelivered>(true);
            }
        }
    }
}
