// Stands in for the SQLite.Net library (SQLite.Net.Attributes); the work is handed on to sqlite-net-pcl.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Marks a key column; several marked columns make one composite primary key, in declaration order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }
}
