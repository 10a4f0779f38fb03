using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The queries of the reader's parts on an old database's connection. Every form runs through
    /// Records, which binds the parameters by name (a value of null is bound as NULL) and keeps the
    /// command and its data reader open until enumeration ends or the enumerator is disposed.
    /// </summary>
    public static class Connection
    {
        public static SqlCeConnection OpenSqlCeConnection(this string connectionString)
        {
            var connection = new SqlCeConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// The SQL Server Compact stand-in's database takes its tables from the old database as it
        /// was made; there is no schema step to run on it.
        /// </summary>
        public static void EnsureDatabaseSchema(this SqlCeConnection connection)
        {
        }

        /// <summary>
        /// Each row as its values in column order, database NULL as DBNull.
        /// </summary>
        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            return Records(connection, sql, parameters).Select(GetValues);
        }

        /// <summary>
        /// A type with a simple value (string, number, date) takes the first column. Any other type
        /// is built by its constructor with the most parameters whose names are all columns of the
        /// row (compared without case), and its writable properties named as columns are set; other
        /// columns are left out.
        /// </summary>
        public static IEnumerable<T> Query<T>(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            return Records(connection, sql, parameters).Select(Map<T>);
        }

        /// <summary>
        /// The first column of the first row, or the type's default when no row comes back.
        /// </summary>
        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            return connection.Query(sql, parameters).Select(row => row[0]).FirstOrDefault().ToValue<T>();
        }

        public static SqlCeRowReader ExecuteReader(this SqlCeConnection connection, string sql)
        {
            return new SqlCeRowReader(Records(connection, sql, new KeyValuePair<string, object>[0]));
        }

        public static IEnumerable<object[]> ExecuteCursorQuery(this SqlCeConnection connection, string sql) => connection.Query(sql);

        internal static object[] GetValues(IDataRecord record)
        {
            var values = new object[record.FieldCount];
            record.GetValues(values);
            return values;
        }

        private static IEnumerable<IDataRecord> Records(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var pair in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@" + pair.Key;
                    parameter.Value = pair.Value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        yield return reader;
                    }
                }
            }
        }

        private static T Map<T>(IDataRecord record)
        {
            var type = typeof(T);
            if (Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type) != TypeCode.Object)
            {
                return record.GetValue(0).ToValue<T>();
            }

            var columns = Enumerable.Range(0, record.FieldCount).Select(record.GetName).ToArray();
            string Column(string name) => columns.FirstOrDefault(column => string.Equals(column, name, StringComparison.OrdinalIgnoreCase));

            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => Column(p.Name) != null))
                .OrderByDescending(c => c.GetParameters().Length)
                .First();
            var item = constructor.Invoke(constructor.GetParameters()
                .Select(p => record[Column(p.Name)].ToType(p.ParameterType))
                .ToArray());

            foreach (var column in columns)
            {
                var property = type.GetProperty(column, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(item, record[column].ToType(property.PropertyType));
                }
            }

            return (T)item;
        }
    }

    /// <summary>
    /// Rows of one query, read either one at a time (Read, then the indexer by column name) or by
    /// enumerating them as their values; enumerating closes the query at its end.
    /// </summary>
    public sealed class SqlCeRowReader : IEnumerable<object[]>, IDisposable
    {
        private readonly IEnumerator<IDataRecord> records;

        internal SqlCeRowReader(IEnumerable<IDataRecord> records)
        {
            this.records = records.GetEnumerator();
        }

        public object this[string name] => records.Current[name];

        public bool Read() => records.MoveNext();

        public IEnumerator<object[]> GetEnumerator()
        {
            using (this)
            {
                while (Read())
                {
                    yield return Connection.GetValues(records.Current);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => records.Dispose();
    }

    public static class CommandFactory
    {
        public static IEnumerable<object[]> Query(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) => connection.Query(sql, parameters);
    }

    public static class SqlCeUtils
    {
        public static IEnumerator<object[]> ExecuteReaderEnumerator(SqlCeConnection connection, string sql) => connection.Query(sql).GetEnumerator();
    }

    public static class SqlCeExecutor
    {
        public static IEnumerable<object[]> ExecuteSql(SqlCeConnection connection, string sql) => connection.Query(sql);

        public static T GetFieldValue<T>(object value) => value.ToValue<T>();

        public static T GetFieldValueOrDefault<T>(object value, T defaultValue) => value.ToValue(defaultValue);

        /// <summary>
        /// A time stored as an OLE Automation date with its offset from UTC in minutes.
        /// </summary>
        public static DateTimeOffset ToDateTime(double time, double offsetMinutes)
        {
            return new DateTimeOffset(DateTime.FromOADate(time), TimeSpan.FromMinutes(offsetMinutes));
        }
    }
}
