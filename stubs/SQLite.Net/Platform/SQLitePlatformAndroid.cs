// Stands in for the SQLite.Net library (SQLite.Net.Platform.XamarinAndroid); the work is handed on to sqlite-net-pcl.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.XamarinAndroid
{
    /// <summary>
    /// Selects the native SQLite; sqlite-net-pcl loads its bundled e_sqlite3 for the running machine.
    /// </summary>
    public class SQLitePlatformAndroid : ISQLitePlatform
    {
    }
}
