// Stands in for the SQLite.Net library (SQLite.Net.Attributes); the work is handed on to sqlite-net-pcl.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttribute : Attribute
    {
    }
}
