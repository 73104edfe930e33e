// Stands in for the SQLite.Net library (SQLite.Net.SQLiteConnection); the work is handed on to sqlite-net-pcl.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLite.Net
{
    // Inside the namespace, so that these names come before sqlite-net-pcl's namespace SQLite,
    // which has attributes of the same names.
    using SQLite.Net.Attributes;
    using SQLite.Net.Interop;

    /// <summary>
    /// One open database file. Statements run on a sqlite-net-pcl connection; this class builds the
    /// table, insert, update and delete statements from the SQLite.Net attributes, so several
    /// [PrimaryKey] columns make one composite key. Dates are stored as UTC ticks and read back with
    /// Kind Utc, as SQLite.Net does; sqlite-net-pcl failures come out as SQLite.Net.SQLiteException.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        private readonly global::SQLite.SQLiteConnection _connection;

        public SQLiteConnection(ISQLitePlatform sqlitePlatform, string databasePath)
        {
            _connection = Run(() => new global::SQLite.SQLiteConnection(databasePath, true));
        }

        public bool IsInTransaction => _connection.IsInTransaction;

        /// <summary>
        /// Creates the table when missing (a table made earlier gets the columns it lacks), then its
        /// [Indexed] indexes; index names are database-wide, so an index name already taken is skipped.
        /// </summary>
        public int CreateTable<T>()
        {
            var map = _connection.GetMapping(typeof(T));
            var keys = KeyColumns(map);

            var columns = map.Columns.Select(c => Quote(c.Name) + " " + global::SQLite.Orm.SqlType(c, true, true)
                + (keys.Contains(c) || c.PropertyInfo.IsDefined(typeof(NotNullAttribute), true) ? " not null" : ""));
            if (keys.Length > 0)
                columns = columns.Concat(new[] { "primary key (" + string.Join(", ", keys.Select(c => Quote(c.Name))) + ")" });
            var count = Run(() => _connection.Execute("create table if not exists " + Quote(map.TableName) + " (\n"
                + string.Join(",\n", columns) + "\n)"));

            Run(() => _connection.CreateTable(typeof(T)));

            var indexes = map.Columns
                .SelectMany(c => c.PropertyInfo.GetCustomAttributes(typeof(IndexedAttribute), true).Cast<IndexedAttribute>()
                    .Select(i => new { Name = i.Name ?? map.TableName + "_" + c.Name, i.Order, Column = c.Name }))
                .GroupBy(i => i.Name);
            foreach (var index in indexes)
                count += Run(() => _connection.Execute("create index if not exists " + Quote(index.Key) + " on " + Quote(map.TableName)
                    + " (" + string.Join(", ", index.OrderBy(i => i.Order).Select(i => Quote(i.Column))) + ")"));
            return count;
        }

        public int DropTable<T>()
        {
            return Run(() => _connection.DropTable(_connection.GetMapping(typeof(T))));
        }

        public int Insert(object obj)
        {
            if (obj == null)
                return 0;
            var map = _connection.GetMapping(obj.GetType());
            var columns = map.Columns;
            return Run(() => _connection.Execute("insert into " + Quote(map.TableName)
                + " (" + string.Join(", ", columns.Select(c => Quote(c.Name))) + ")"
                + " values (" + string.Join(", ", columns.Select(c => "?")) + ")",
                columns.Select(c => Value(c.GetValue(obj))).ToArray()));
        }

        /// <summary>
        /// Writes every other column of the row found by the object's key; returns the rows changed.
        /// </summary>
        public int Update(object obj)
        {
            if (obj == null)
                return 0;
            var map = _connection.GetMapping(obj.GetType());
            var keys = KeyColumns(map);
            if (keys.Length == 0)
                throw new NotSupportedException("Cannot update " + map.TableName + ": it has no PK");
            var columns = map.Columns.Except(keys).ToArray();
            return Run(() => _connection.Execute("update " + Quote(map.TableName)
                + " set " + string.Join(", ", columns.Select(c => Quote(c.Name) + " = ?"))
                + " where " + string.Join(" and ", keys.Select(c => Quote(c.Name) + " = ?")),
                columns.Concat(keys).Select(c => Value(c.GetValue(obj))).ToArray()));
        }

        /// <summary>
        /// Deletes the row with this key: one value, or an array with a value for each key column in
        /// declaration order. Returns the rows deleted.
        /// </summary>
        public int Delete<T>(object primaryKey)
        {
            var map = _connection.GetMapping(typeof(T));
            var keys = KeyColumns(map);
            if (keys.Length == 0)
                throw new NotSupportedException("Cannot delete " + map.TableName + ": it has no PK");
            var values = primaryKey is Array array && !(primaryKey is byte[])
                ? array.Cast<object>().ToArray()
                : new[] { primaryKey };
            if (values.Length != keys.Length)
                throw new ArgumentException("Cannot delete " + map.TableName + ": its key has " + keys.Length + " columns, " + values.Length + " values given", nameof(primaryKey));
            return Run(() => _connection.Execute("delete from " + Quote(map.TableName)
                + " where " + string.Join(" and ", keys.Select(c => Quote(c.Name) + " = ?")),
                values.Select(Value).ToArray()));
        }

        public List<T> Query<T>(string query, params object[] args) where T : class
        {
            var map = _connection.GetMapping(typeof(T));
            var rows = Run(() => _connection.Query(map, query, Values(args)));
            var dates = map.Columns.Where(c => (Nullable.GetUnderlyingType(c.ColumnType) ?? c.ColumnType) == typeof(DateTime)).ToArray();
            foreach (var row in rows)
                foreach (var column in dates)
                    if (column.GetValue(row) is DateTime date)
                        column.SetValue(row, DateTime.SpecifyKind(date, DateTimeKind.Utc));
            return rows.Cast<T>().ToList();
        }

        public int Execute(string query, params object[] args)
        {
            return Run(() => _connection.Execute(query, Values(args)));
        }

        public T ExecuteScalar<T>(string query, params object[] args)
        {
            return Run(() => _connection.ExecuteScalar<T>(query, Values(args)));
        }

        public void BeginTransaction()
        {
            Run(() => _connection.BeginTransaction());
        }

        public void Commit()
        {
            Run(() => _connection.Commit());
        }

        public void Rollback()
        {
            Run(() => _connection.Rollback());
        }

        public void Dispose()
        {
            Run(() => _connection.Dispose());
        }

        /// <summary>
        /// The [PrimaryKey] columns in declaration order.
        /// </summary>
        private static global::SQLite.TableMapping.Column[] KeyColumns(global::SQLite.TableMapping map)
        {
            return map.Columns.Where(c => c.PropertyInfo.IsDefined(typeof(PrimaryKeyAttribute), true)).ToArray();
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        private static object[] Values(object[] args)
        {
            return args?.Select(Value).ToArray();
        }

        /// <summary>
        /// A date is bound as its UTC ticks; sqlite-net-pcl binds every other value itself.
        /// </summary>
        private static object Value(object value)
        {
            return value is DateTime date ? date.ToUniversalTime().Ticks : value;
        }

        private static void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        private static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (global::SQLite.SQLiteException e)
            {
                throw new SQLiteException((Result)((int)e.Result & 0xFF), e.Message, e);
            }
        }
    }
}
