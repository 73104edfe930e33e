/*
 * Keeps a per-order snapshot of taximeter calculations in a local SQLite table, keyed by service
 * id and order id, so an interrupted order can be resumed. Start resets the writer state and then
 * does one of two things: it returns a snapshot it restored, or it inserts an empty row for the
 * order. In both cases it launches a background writer thread. SaveChanges only serializes the
 * data into a shared pending string. The writer thread stores that string when an immediate store
 * was asked for, or when at least 30 seconds have passed since its last write. Stop flushes any
 * pending string and waits for the thread to exit. _lock guards the pending string and its timing
 * fields, while _lockStore serializes every write to the table.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using BradeLin.Common;
using WelviRex.Xchg;
using EvbeBexConfig;
using NorviVik;
using MelneRia;
using OrderCalculations;
using Newtonsoft.Json;
using BradeLin.Taximeter.Calculations;

namespace BradeLin.Taximeter.Calculations
{
    public class ManageTaximeterCalcStore
    {
        /// <summary>
        /// The single shared instance; it tracks one order at a time.
        /// </summary>
        public static readonly ManageTaximeterCalcStore I = new ManageTaximeterCalcStore();

        /// <summary>
        /// _lock guards the pending snapshot, the order id and the timing fields, while _lockStore
        /// serializes database writes so the writer thread and callers never interleave a drop and
        /// an insert.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _lockStore = new object();

        /// <summary>
        /// True from just before the writer thread starts until its loop ends; Start and Stop spin
        /// on it so a new writer is not launched while the previous one is still alive.
        /// </summary>
        private volatile bool _asyncRunning = false;
        /// <summary>
        /// Latest serialized snapshot not yet written; the writer takes it and sets this back to
        /// null.
        /// </summary>
        private volatile string _data;
        /// <summary>
        /// Time of the writer's last take; MinValue makes the first pending snapshot due at once,
        /// because the 30-second interval has surely elapsed.
        /// </summary>
        private DateTime _previousSave = DateTime.MinValue;
        private volatile bool _needStoreImmediately = false;
        /// <summary>
        /// Zero means no order is tracked, and the writer loop exits when it sees zero.
        /// </summary>
        private volatile int _orderId;
        /// <summary>
        /// Service id captured in Start and used as the PROVIDER key by Store, which skips writing
        /// while it is blank.
        /// </summary>
        private string _provider;

        /// <summary>
        /// Does nothing when SQLiteDB.I is null.
        /// </summary>
        public static void InitializeTables() =>
            SQLiteDB.I?.ReCreateTable<TaximeterCalcStore>(false);

        /// <summary>
        /// Returns the restored calculations when tryRestore finds a readable snapshot; otherwise
        /// it creates an empty row for the order and returns null. In both cases it starts the
        /// writer unless the taximeter state is Finished.
        /// </summary>
        public OrderTaximeterCalculations Start(int orderId, bool tryRestore = false)
        {
            // Zero is the "no order" marker, so it cannot be started.
            if (orderId == 0)
                throw new ArgumentException(nameof(orderId));

            // Stop flushes the previous order's pending snapshot; the extra wait covers a writer
            // still finishing its last pass.
            Stop();
            while (_asyncRunning)
                Thread.Sleep(100);

            _provider = Global.I?.Service?.Id.ToString();
            _orderId = orderId;
            _data = null;
            _needStoreImmediately = false;
            _previousSave = DateTime.MinValue;

            // Restore reads with the _orderId just set, so it looks for this order's row under the
            // current service id.
            if (tryRestore)
            {
                var result = Restore();
                if (result != null)
                {
                    RunStoreAsync();
                    return result;
                }
            }

            lock (_lockStore)
            {
                // Drop takes _lockStore as well; Monitor locks are reentrant, so this nesting on
                // one thread does not block, and deleting first keeps the insert from colliding
                // with an existing row.
                Drop(orderId);
                try
                {
                    using (var db = new DB())
                    {
                        var row = new TaximeterCalcStore
                        {
                            PROVIDER = _provider,
                            ORDERID = orderId,
                            STOREDDATA = null
                        };
                        // Insert returns the number of rows added; a null connection counts as 0
                        // and is reported as a failure.
                        var res = db.Connection?.Insert(row) ?? 0;
                        if (res <= 0)
                            throw new WelviRex.Exceptions.InvalidParameter($"Cannot insert data:\r\nPROVIDER: {Global.I?.Service?.Id}\r\nORDERID: {orderId}\r\n");
                    }
                }
                catch (Exception ex)
                {
                    // The exception is passed to the global SQLite handler and then rethrown to
                    // the caller.
                    Global.ProcessSQLiteException(ex);
                    throw;
                }
            }

            RunStoreAsync();
            return null;
        }

        public void Stop()
        {
            // Copies the pending snapshot under the lock, then writes outside it, so SaveChanges
            // is not blocked during database work.
            int orderId;
            string data;
            lock (_lock)
            {
                orderId = _orderId;
                data = _data;
            }
            Store(orderId, data);
            lock (_lock)
            {
                _orderId = 0;
                _data = null;
                _needStoreImmediately = false;
                _previousSave = DateTime.MinValue;
            }
            // This waits after _lock is released, so the writer loop can finish its pass, see
            // _orderId as 0 and exit.
            while (_asyncRunning)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Only records the snapshot, and the writer thread persists it later. Nothing happens when
        /// no order is active or data is null. Null and default-valued members are left out of the
        /// JSON. A later call replaces an unwritten earlier snapshot, and its flag replaces the
        /// earlier flag too, so a true request followed by a false one leaves no immediate store
        /// pending.
        /// </summary>
        public void SaveChanges(OrderTaximeterCalculations data, bool needStoreImmediately = false)
        {
            if (_orderId == 0)
                return;
            if (data is null)
                return;
            var str = JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
            lock (_lock)
            {
                _data = str;
                _needStoreImmediately = needStoreImmediately;
            }
        }

        /// <summary>
        /// Writes one snapshot for orderId under the captured provider. It first tries an update of
        /// the existing row and falls back to delete plus insert. Passes where nothing is due call
        /// this with orderId 0 and null data, and it returns without touching the database.
        /// </summary>
        private void Store(int orderId, string data)
        {
            // Cleared even when nothing is written, so a request made with no data does not stay
            // pending.
            _needStoreImmediately = false;
            if (orderId == 0)
                return;
            if (data is null)
                return;
            if (string.IsNullOrWhiteSpace(_provider))
                return;
            // Example: a 100-byte JSON is stored as is and a 500-byte one is compressed; readers
            // tell the two apart with IsCompressed.
            var blob = Encoding.UTF8.GetBytes(data);
            if (blob.Length > 128)
                blob = CompressionUtils.Compress(blob);

            lock (_lockStore)
            {
                try
                {
                    using (var db = new DB())
                    {
                        var row = new TaximeterCalcStore
                        {
                            PROVIDER = _provider,
                            ORDERID = orderId,
                            STOREDDATA = blob
                        };
                        // Used when no row matched the update or the update hit a constraint. It
                        // removes any row for the order and inserts a fresh one. A null connection
                        // gives a null result, which does not compare as <= 0, so no exception is
                        // raised in that case.
                        void NotUpdated()
                        {
                            Drop(orderId);
                            var res = db.Connection?.Insert(row);
                            if (res <= 0)
                                throw new WelviRex.Exceptions.InvalidParameter($"Cannot update & insert data:\r\nPROVIDER: {Global.I?.Service?.Id}\r\nORDERID: {orderId}\r\n");
                        }
                        try
                        {
                            // Update matches the row by its primary key; a result of 0 means no
                            // row existed, for example after Drop removed it.
                            var res = db.Connection?.Update(row);
                            if (res <= 0)
                                NotUpdated();
                        }
                        catch (SQLiteException e)
                        when (e.Result == SQLite.Net.Interop.Result.Constraint)
                        {
                            NotUpdated();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.ProcessSQLiteException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// No writer is started once the taximeter state is Finished, so snapshots saved after that
        /// reach the table only through Stop.
        /// </summary>
        private void RunStoreAsync()
        {
            if (TaximeterCalculate.State == TaximeterState.Finished)
                return;
            // Set before the thread starts, so a Start or Stop waiting on it cannot miss a thread
            // that has not begun running yet.
            _asyncRunning = true;
            new Thread(() =>
            {
                try
                {
                    // Runs until Stop or Start sets _orderId to 0, and each pass takes at most one
                    // snapshot.
                    while (_orderId != 0)
                    {
                        var orderId = 0;
                        string data = null;
                        lock (_lock)
                        {
                            if (_data != null)
                            {
                                // Example: with a save every second and no immediate flag, a
                                // snapshot is written about every 30 seconds; a save with
                                // needStoreImmediately is written on the next pass, within about a
                                // second.
                                if (_needStoreImmediately
                                || (DateTime.Now - _previousSave).TotalSeconds >= 30)
                                {
                                    orderId = _orderId;
                                    data = _data;
                                    // Clearing the pending snapshot here keeps the same snapshot
                                    // from being written twice.
                                    _data = null;
                                    _previousSave = DateTime.Now;
                                }
                            }
                        }
                        try
                        {
                            // When nothing was due, orderId is 0 and Store returns at once.
                            Store(orderId, data);
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and the loop goes on, so one failed write does not
                            // end the writer.
                            Logger.Exception(ex);
                        }
                        Thread.Sleep(1000);
                    }
                }
                finally
                {
                    // Runs even if the loop throws, so waiters in Start and Stop are always
                    // released.
                    _asyncRunning = false;
                }
            }).Start();
        }

        /// <summary>
        /// Reports whether a readable snapshot exists for orderId under the current service id,
        /// using the same decoding steps as Restore. Any failure, an empty blob, or JSON that
        /// deserializes to null yields false.
        /// </summary>
        public static bool OrderDataPresent(int orderId)
        {
            if (Global.I == null || Global.I.Service == null)
                return false;
            try
            {
                using (var connect = new DB())
                {
                    var data = connect.Connection?.Query<TaximeterCalcStore>(@"
select *
from TaximeterCalcStore
where PROVIDER = ? and ORDERID = ?
", new object[] { Global.I?.Service?.Id, orderId });
                    if (data == null || data.Count <= 0)
                        return false;
                    var row = data.FirstOrDefault();
                    var blob = row?.STOREDDATA;
                    if (blob == null || blob.Length == 0)
                        return false;
                    // IsCompressed separates blobs compressed on write from short ones stored as
                    // plain UTF-8.
                    blob = CompressionUtils.IsCompressed(blob) ? CompressionUtils.Decompress(blob) : blob;
                    if (blob == null || blob.Length == 0)
                        return false;
                    var str = Encoding.UTF8.GetString(blob);
                    var result = JsonConvert.DeserializeObject<OrderTaximeterCalculations>(str);
                    return result != null;
                }
            }
            catch (Exception ex)
            {
                if (!Global.ProcessSQLiteException(ex))
                    Logger.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the snapshot for the current _orderId. It returns null when there is no row, when
        /// the row has the empty placeholder Start inserts, or when anything fails, and that null
        /// makes Start begin fresh.
        /// </summary>
        private OrderTaximeterCalculations Restore()
        {
            try
            {
                using (var connect = new DB())
                {
                    var data = connect.Connection?.Query<TaximeterCalcStore>(@"
select *
from TaximeterCalcStore
where PROVIDER = ? and ORDERID = ?
", new object[] { Global.I?.Service?.Id, _orderId });
                    if (data == null || data.Count <= 0)
                        return null;
                    var row = data.FirstOrDefault();
                    var blob = row?.STOREDDATA;
                    if (blob == null || blob.Length == 0)
                        return null;
                    blob = CompressionUtils.IsCompressed(blob) ? CompressionUtils.Decompress(blob) : blob;
                    if (blob == null || blob.Length == 0)
                        return null;
                    var str = Encoding.UTF8.GetString(blob);
                    var result = JsonConvert.DeserializeObject<OrderTaximeterCalculations>(str);
                    return result;
                }
            }
            catch (Exception ex)
            {
                if (!Global.ProcessSQLiteException(ex))
                    Logger.Exception(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the snapshots stored under the current service id that decode. Rows with an
        /// empty blob are skipped, and a row that throws while decoding is logged and skipped. It
        /// returns null when there are no rows or the query fails.
        /// </summary>
        public static List<OrderTaximeterCalculations> Load()
        {
            try
            {
                using (var connect = new DB())
                {
                    var data = connect.Connection?.Query<TaximeterCalcStore>(@"
select *
from TaximeterCalcStore
where PROVIDER = ?
", new object[] { Global.I?.Service?.Id });
                    if (data == null || data.Count <= 0)
                        return null;
                    var result = new List<OrderTaximeterCalculations>(data.Count);
                    foreach (var blob in data.Select(row => row.STOREDDATA)
                        .Where(data => data != null && data.Length > 0))
                    {
                        try
                        {
                            var bytes = CompressionUtils.IsCompressed(blob) ? CompressionUtils.Decompress(blob) : blob;
                            if (blob == null || blob.Length == 0)
                                continue;
                            var str = Encoding.UTF8.GetString(bytes);
                            var row = JsonConvert.DeserializeObject<OrderTaximeterCalculations>(str);
                            result.Add(row);
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                if (!Global.ProcessSQLiteException(ex))
                    Logger.Exception(ex);
                return null;
            }
        }

        public void Drop(int orderId) =>
            Drop(new List<int>() { orderId });

        /// <summary>
        /// Deletes the rows of the given orders under the current service id; an empty list deletes
        /// nothing, and database errors go to the global handler and are rethrown.
        /// </summary>
        public void Drop(List<int> orderIds)
        {
            lock (_lockStore)
            {
                try
                {
                    using (var db = new DB())
                    {
                        foreach (var item in orderIds)
                        {
                            // When the connection is null the item is skipped without error.
                            var connection = db.Connection;
                            if (connection is null)
                                continue;
                            connection.Execute(@"
delete from TaximeterCalcStore
where PROVIDER = ? and ORDERID = ?
", new object[] { Global.I?.Service?.Id, item });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.ProcessSQLiteException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the local row for the order with calculations received from the server, using
        /// the same 128-byte compression rule as Store. The row is keyed by the current service id
        /// rather than the provider captured in Start. A null order or blank calculations text does
        /// nothing.
        /// </summary>
        public void UpdateFromServer(DataOrder order)
        {
            if (string.IsNullOrWhiteSpace(order?.TaximeterCalculations))
                return;
            lock (_lockStore)
            {
                // Deleting first lets the insert succeed whether or not a row already existed.
                Drop(order.OrderId);
                var blob = Encoding.UTF8.GetBytes(order.TaximeterCalculations);
                if (blob.Length > 128)
                    blob = CompressionUtils.Compress(blob);
                try
                {
                    using (var db = new DB())
                    {
                        var row = new TaximeterCalcStore
                        {
                            PROVIDER = Global.I?.Service?.Id.ToString(),
                            ORDERID = order.OrderId,
                            STOREDDATA = blob
                        };
                        var res = db.Connection?.Insert(row) ?? 0;
                        if (res <= 0)
                            throw new WelviRex.Exceptions.InvalidParameter($"Cannot insert data:\r\nPROVIDER: {Global.I?.Service?.Id}\r\nORDERID: {order.OrderId}\r\n");
                    }
                }
                catch (Exception ex)
                {
                    Global.ProcessSQLiteException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends one DataOrderInfoAcquisition request per stored order of the current service id,
        /// marked not archived and carrying the platform language; errors are logged, not thrown.
        /// </summary>
        public void Actualize()
        {
            if (Global.I == null || Global.I.Service == null)
                return;
            try
            {
                using (var db = new DB())
                {
                    var data = db.Connection?.Query<TaximeterCalcStore>(@"
select *
from TaximeterCalcStore
where PROVIDER = ?
", new object[] { Global.I?.Service?.Id })
                        .Select(item => new DataOrderInfoAcquisition
                        {
                            Archived = false,
                            Lang = NorviVik.Platform.Language,
                            OrderId = item.ORDERID
                        });
                    // Null only when the connection is null, because the ?. operator then skips
                    // both the query and the Select.
                    if (data == null)
                        return;
                    foreach (var item in data)
                        Global.I?.ClientSendMessage(item);
                }
            }
            catch (Exception ex)
            {
                if (!Global.ProcessSQLiteException(ex))
                    Logger.Exception(ex);
            }
        }
    }

    /// <summary>
    /// One row per provider and order; both properties carry the PrimaryKey attribute, and the
    /// queries, Drop and Update identify a row by this pair.
    /// </summary>
    public class TaximeterCalcStore
    {
        [SQLite.Net.Attributes.PrimaryKey]
        public string PROVIDER { get; set; }


        [SQLite.Net.Attributes.PrimaryKey]
        public int ORDERID { get; set; }

        /// <summary>
        /// UTF-8 JSON of the calculations, compressed when longer than 128 bytes; null in the
        /// placeholder row that Start inserts.
        /// </summary>
        public byte[] STOREDDATA { get; set; }
    }
}
