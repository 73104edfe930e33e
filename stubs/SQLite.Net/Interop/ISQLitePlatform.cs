// Stands in for the SQLite.Net library (SQLite.Net.Interop.ISQLitePlatform); the work is handed on to sqlite-net-pcl.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// The native SQLite a connection runs on. Here that is the one sqlite-net-pcl loads.
    /// </summary>
    public interface ISQLitePlatform
    {
    }
}
