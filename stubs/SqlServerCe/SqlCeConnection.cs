// Stand-in for SQL Server Compact (System.Data.SqlServerCe): its connection, over SQLite.
// SQL Server Compact does not run on this platform, so a .sdf file here is an SQLite database.
// SQLite has no password: the Password part of the connection string is ignored, and a password
// check only finds whether the file opens as a database.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get => _connectionString;
            set => _connectionString = value;
        }

        public override string Database => string.Empty;

        // The connection string looks like Data Source="<path>";Persist Security Info=False;Password="...".
        public override string DataSource => (string)new DbConnectionStringBuilder { ConnectionString = _connectionString }["Data Source"];

        public override string ServerVersion => Inner?.ServerVersion;

        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        public override void Open()
        {
            // FailIfMissing: a missing database fails instead of being created.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource, FailIfMissing = true }.ConnectionString);
            try
            {
                Inner.Open();
                // Opening does not read the file; this query fails on a file that is not a database.
                using (var command = Inner.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master";
                    command.ExecuteScalar();
                }
            }
            catch
            {
                Inner.Dispose();
                Inner = null;
                throw;
            }
        }

        public override void Close() => Inner?.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
