// Stands in for the SQLite.Net library (SQLite.Net.Interop.Result); the work is handed on to sqlite-net-pcl.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// SQLite primary result codes, by their SQLite numbers; only the codes the app checks are named.
    /// </summary>
    public enum Result
    {
        Full = 13,
        Constraint = 19
    }
}
