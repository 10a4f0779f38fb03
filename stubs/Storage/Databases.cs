// Stand-in for the client's shared library: SQL databases and their transactions.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Sqlite;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// One open transaction on its own connection; disposing it without Commit rolls it back.
    /// </summary>
    public interface IDatabaseTransaction : IDisposable
    {
        void Commit();

        /// <summary>
        /// Inserts each row's values, in order, into all the columns of the table.
        /// </summary>
        Task InsertAsync(string table, IEnumerable<DbRow> rows, CancellationToken cancellationToken);

        /// <summary>
        /// Runs the SQL and gives the number of rows it changed.
        /// </summary>
        Task<int> CommandAsync(string sql, IEnumerable<DbQueryParameter> parameters, CancellationToken cancellationToken);
    }

    public class DbRow
    {
        private DbRow(object[] values)
        {
            Values = values;
        }

        public object[] Values { get; }

        public static DbRow Create(params object[] values) => new DbRow(values);
    }

    /// <summary>
    /// A value bound to @Name in the SQL.
    /// </summary>
    public class DbQueryParameter
    {
        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        public static DbQueryParameter Create(string name, object value) => new DbQueryParameter(name, value);
    }
}

namespace Shared.Storage.Databases.Sql
{
    public interface ISqlDatabase
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }

    public class ConnectionOptions
    {
        private ConnectionOptions(string connectionString, TimeSpan? timeout)
        {
            ConnectionString = connectionString;
            Timeout = timeout;
        }

        public string ConnectionString { get; }

        /// <summary>
        /// How long a command waits for a locked database; null keeps SQLite's default.
        /// </summary>
        public TimeSpan? Timeout { get; }

        /// <summary>
        /// The password is not applied: the SQLite here has no encryption, so a password would stop
        /// the database from opening.
        /// </summary>
        public static ConnectionOptions Create(string connectionString, string password, TimeSpan? timeout) =>
            new ConnectionOptions(connectionString, timeout);
    }

    public static class SqlDatabaseFactory
    {
        public static ISqlDatabase Create(SqliteSqlDatabaseProvider provider, ConnectionOptions options) =>
            new SqlDatabase(provider, options);

        private class SqlDatabase : ISqlDatabase
        {
            private readonly SqliteSqlDatabaseProvider _provider;
            private readonly ConnectionOptions _options;

            public SqlDatabase(SqliteSqlDatabaseProvider provider, ConnectionOptions options)
            {
                _provider = provider;
                _options = options;
            }

            public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken) =>
                Task.FromResult(_provider.BeginTransaction(_options));
        }
    }
}
