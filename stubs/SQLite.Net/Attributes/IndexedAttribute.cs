// Stands in for the SQLite.Net library (SQLite.Net.Attributes); the work is handed on to sqlite-net-pcl.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Puts the column into the index Name (default "table_column"); Order sorts the columns of one index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexedAttribute : Attribute
    {
        public IndexedAttribute()
        {
        }

        public IndexedAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
