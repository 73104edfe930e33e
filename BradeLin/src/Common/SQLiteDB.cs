/*
 * Owns one shared SQLite connection to BradeLin.db3 in the app data folder, together with a single
 * lock object that guards it. SQLiteDB.I creates the instance on first use, or after Dispose has
 * cleared the connection. Construction checks the file's integrity, rebuilds a damaged file and
 * then asks each store manager to set up its tables. DB is the per-use handle: constructing it
 * takes the shared lock, and disposing it rolls back any open transaction and releases the lock,
 * so work done through a DB inside a using block is serialized across threads.
 */
using System;

using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;

using BradeLin.SolvoTia.DeliveryQueue;

using EvbeBexConfig;
using NorviVik;


namespace BradeLin.Common
{
  public class SQLiteDB
  {
    #region Variables

    /// <summary>
    /// Double-checked creation: the outer test skips locking once a live connection exists, and the
    /// inner test stops two threads that both saw null from building two instances. A null
    /// Connection also triggers a rebuild, which is how the connection returns after Dispose.
    /// </summary>
    public static SQLiteDB I
    {
      get
      {
        if (_instance == null || _instance.Connection == null)
        {
          lock (_lock)
          {
            if (_instance == null || _instance.Connection == null)
              _instance = new SQLiteDB ();
          }//lock
        }//if
        return _instance;
      }//get
    }// SQLiteDB.I

    private static SQLiteDB _instance = null;

    private static readonly object _lock = new object ();
    public object Lock => _lock;

    public SQLiteConnection Connection { get; private set; } = null;

    #endregion


    #region Constructors

    private SQLiteDB ()
    {
      lock (_lock)
      {
        if (Connection == null)
        {
          if (!NorviVik.Platform.Initialized)
            BradeLin.Platform.Platform.Setup ();

          var dbFilePath = NorviVik.Platform.PathCombine (NorviVik.Platform.AppDataFolder, "BradeLin.db3");

          // Stays empty if opening the file or the check throws a SQLiteException, which is then
          // handled below as a failed integrity check.
          var check = string.Empty;
          try
          {
            Connection = new SQLiteConnection (new SQLitePlatformAndroid (), dbFilePath);
            check = Connection.ExecuteScalar<string> ("PRAGMA integrity_check");
          }
          catch (SQLiteException e)
          {
            if (!Global.ProcessSQLiteException (e))
              Logger.Exception (e);
          }
          catch (System.Threading.ThreadAbortException)
          {
            // Thread aborts are rethrown without logging; any other unexpected exception is logged
            // and rethrown, which ends construction.
            throw;
          }
          catch (Exception e) when (e.InnerException is System.Threading.ThreadAbortException)
          {
            throw;
          }
          catch (Exception e)
          {
            Logger.Exception (e);
            throw;
          }

          // Any answer other than ok, including the empty string left by a caught SQLiteException,
          // drops the old connection, deletes the file and opens a new empty database, so stored
          // data is lost in that case.
          if (!string.Equals (check, "OK", StringComparison.OrdinalIgnoreCase))
          {
            Logger.Error ("SQLite data integrity check failed: " + check);

            if (Connection != null)
            {
              try
              {
                Connection?.Dispose ();
              }
              catch (Exception e)
              {
                Logger.Exception (e);
              }
            }

            try
            {
              NorviVik.Platform.FileDelete (dbFilePath);
            }
            catch (Exception e)
            {
              Logger.Exception (e);
            }

            Connection = new SQLiteConnection (new SQLitePlatformAndroid (), dbFilePath);
          }

          // Set before InitializeTables so that any use of SQLiteDB.I during table setup returns
          // this instance instead of building another one; Monitor locks are reentrant on the same
          // thread.
          _instance = this;

          InitializeTables ();
        }//if
      }//lock
    }//SQLiteDB

    #endregion


    #region Public functions

    /// <summary>
    /// Creates the table for T, dropping it first when drop is true. If that throws a
    /// SQLiteException, the table is dropped and created again regardless of drop, which discards
    /// its rows; a failure of that retry is only logged.
    /// </summary>
    public void ReCreateTable<T> (bool drop = false)
    {
      try
      {
        if (drop)
          Connection?.DropTable<T> ();
        Connection?.CreateTable<T> ();
      }//try
      catch (SQLiteException e)
      {
        if (!Global.ProcessSQLiteException (e))
          Logger.Exception (e);
        try
        {
          Connection?.DropTable<T> ();
          Connection?.CreateTable<T> ();
        }//try
        catch (Exception e1)
        {
          if (!Global.ProcessSQLiteException (e1))
            Logger.Exception (e1);
        }//catch
      }//catch
      catch (System.Threading.ThreadAbortException)
      {
        throw;
      }
      catch (Exception e) when (e.InnerException is System.Threading.ThreadAbortException)
      {
        throw;
      }
      catch (Exception e)
      {
        Logger.Exception (e);
        throw;
      }//catch
    }//SQLiteDB.ReCreateTable


    /// <summary>
    /// Closes the connection under the shared lock and sets it to null, so the next SQLiteDB.I
    /// access builds a fresh instance.
    /// </summary>
    public void Dispose ()
    {
      lock (_lock)
      {
        if (Connection != null)
        {
          try
          {
            Connection?.Dispose ();
          }//try
          catch (Exception e)
          {
            Logger.Exception (e);
          }//catch
          Connection = null;
        }//if
      }//lock
    }//SQLiteDB.Dispose


    private static void InitializeTables ()
    {
      ManageDeliveryQueue.InitializeTables ();
      ManageDeliveredQueue.InitializeTables ();

      ManageRegistersStore.InitializeTables ();

      BradeLin.Taximeter.Calculations.ManageTaximeterCalcStore.InitializeTables ();

      ManageMessages.InitializeTables ();

      ManageChats.InitializeTables ();
    }//SQLiteDB.InitializeTables

    #endregion
  }//class SQLiteDB


  /// <summary>
  /// Scoped access to the shared connection: the constructor blocks until it holds SQLiteDB's lock.
  /// Dispose must run on the same thread, because Monitor.Exit requires the thread that owns the
  /// lock.
  /// </summary>
  public class DB : IDisposable
  {
    #region Variables

    private readonly object _lock = null;
    private bool _locked = false;

    /// <summary>
    /// Resolved through SQLiteDB.I on every read, so it follows a rebuilt instance.
    /// </summary>
    public SQLiteConnection Connection => SQLiteDB.I?.Connection;

    #endregion


    #region Constructors

    public DB ()
    {
      _lock = SQLiteDB.I.Lock;
      System.Threading.Monitor.Enter (_lock);
      _locked = true;
    }//DB

    #endregion


    #region Public functions

    public void Dispose ()
    {
      // A transaction still open at disposal is rolled back, so changes must be committed before
      // the handle is disposed.
      if (Connection != null && Connection.IsInTransaction)
      {
        try
        {
          Connection.Rollback ();
        }//try
        catch (Exception e)
        {
          Logger.Exception (e);
        }//catch
      }

      // _locked makes a second Dispose do nothing, instead of exiting a monitor that is no longer
      // held.
      if (_locked)
      {
        System.Threading.Monitor.Exit (_lock);
        _locked = false;
      }//if
    }//DB.Dispose

    #endregion
  }//class DB
}//namespace BradeLin.Common
