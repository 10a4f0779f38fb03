// Stand-in for the client's shared library: the SQLite side of the storage (connections,
// transactions, the document database's provider and the sequence table).
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string Create(string path, string password, bool createIfMissing);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string path, string password, bool createIfMissing)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path, FailIfMissing = !createIfMissing };
            if (!string.IsNullOrEmpty(password))
            {
                builder.Password = password;
            }

            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// The storage's own database: StorageConfigurationService sets the connection string from the
    /// settings, and the document database and the schema set-up open it from here.
    /// </summary>
    public interface ISqliteDatabaseProvider
    {
        string ConnectionString { get; set; }

        IDatabaseTransaction BeginTransaction();
    }

    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        public string ConnectionString { get; set; }

        public IDatabaseTransaction BeginTransaction() => new SqliteDatabaseTransaction(ConnectionString);
    }

    /// <summary>
    /// Opens the database that ConnectionOptions names, for SqlDatabaseFactory.
    /// </summary>
    public class SqliteSqlDatabaseProvider
    {
        public IDatabaseTransaction BeginTransaction(ConnectionOptions options)
        {
            var builder = new SqliteConnectionStringBuilder { ConnectionString = options.ConnectionString };
            if (options.Timeout.HasValue)
            {
                builder.DefaultTimeout = (int)options.Timeout.Value.TotalSeconds;
            }

            return new SqliteDatabaseTransaction(builder.ConnectionString);
        }
    }

    public sealed class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        private readonly SqliteConnection _connection;
        private readonly SqliteTransaction _transaction;

        public SqliteDatabaseTransaction(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
            _connection.Open();
            _transaction = _connection.BeginTransaction();
        }

        public void Commit() => _transaction.Commit();

        public async Task InsertAsync(string table, IEnumerable<DbRow> rows, CancellationToken cancellationToken)
        {
            foreach (var row in rows)
            {
                var parameters = row.Values.Select((value, i) => DbQueryParameter.Create("p" + i, value)).ToArray();
                var sql = $"INSERT INTO {table} VALUES ({string.Join(", ", parameters.Select(p => "@" + p.Name))})";
                await CommandAsync(sql, parameters, cancellationToken).ConfigureAwait(false);
            }
        }

        public Task<int> CommandAsync(string sql, IEnumerable<DbQueryParameter> parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var command = CreateCommand(sql, parameters))
            {
                return Task.FromResult(command.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// Reads all rows of the query, each as its column values.
        /// </summary>
        internal List<object[]> Query(string sql, IEnumerable<DbQueryParameter> parameters)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            }

            return rows;
        }

        public void Dispose()
        {
            _transaction.Dispose();
            _connection.Dispose();
        }

        private SqliteCommand CreateCommand(string sql, IEnumerable<DbQueryParameter> parameters)
        {
            var command = new SqliteCommand(sql, _connection, _transaction);
            foreach (var parameter in parameters)
            {
                command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value);
            }

            return command;
        }
    }
}

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseProvider
    {
        private readonly ISqliteDatabaseProvider _databaseProvider;

        public SqliteDocumentDatabaseProvider(ISqliteDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        public IDatabaseTransaction BeginTransaction() => _databaseProvider.BeginTransaction();
    }
}

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>
    /// Named counters in the [sequence] table (name, value); a name starts at 1.
    /// </summary>
    public class SqliteSequence
    {
        public async Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("name", name) };
            var updated = await transaction
                .CommandAsync("UPDATE [sequence] SET value = value + 1 WHERE name = @name", parameters, cancellationToken)
                .ConfigureAwait(false);
            if (updated == 0)
            {
                await transaction
                    .CommandAsync("INSERT INTO [sequence] (name, value) VALUES (@name, 1)", parameters, cancellationToken)
                    .ConfigureAwait(false);
            }

            return System.Convert.ToInt32(((SqliteDatabaseTransaction)transaction).Query("SELECT value FROM [sequence] WHERE name = @name", parameters)[0][0]);
        }
    }
}
