// Stands in for the SQLite.Net library (SQLite.Net.SQLiteException); the work is handed on to sqlite-net-pcl.
using System;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// A failure reported by SQLite, with its primary result code.
    /// </summary>
    public class SQLiteException : Exception
    {
        internal SQLiteException(Result result, string message, Exception innerException)
            : base(message, innerException)
        {
            Result = result;
        }

        public Result Result { get; private set; }
    }
}
