// Stand-in for SQL Server Compact (System.Data.SqlServerCe): its command, over SQLite.
// The query text stays as the caller wrote it; two SQL Server Compact forms that SQLite lacks are
// translated when the command runs:
//   OFFSET <n> ROWS FETCH NEXT <m> ROWS ONLY  ->  LIMIT <m> OFFSET <n>
//   IN @Name, with an array (or other list) bound to Name  ->  IN (@Name0,@Name1,...)
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex OffsetFetch = new Regex(@"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY\b", RegexOptions.IgnoreCase);

        // Holds the parameters as the caller adds them; each run builds a new SQLite command from
        // them and the translated text.
        private readonly SqliteCommand _parameters = new SqliteCommand();
        private SqliteCommand _command;
        private SqlCeConnection _connection;

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlCeConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() => _command?.Cancel();

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        public override int ExecuteNonQuery() => Translate().ExecuteNonQuery();

        public override object ExecuteScalar() => Translate().ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Translate().ExecuteReader(behavior);

        private SqliteCommand Translate()
        {
            _command?.Dispose();
            _command = _connection.Inner.CreateCommand();
            _command.Transaction = (SqliteTransaction)DbTransaction;
            _command.CommandTimeout = CommandTimeout;
            var sql = OffsetFetch.Replace(CommandText, "LIMIT $2 OFFSET $1");
            foreach (SqliteParameter parameter in _parameters.Parameters)
            {
                var name = parameter.ParameterName.TrimStart('@', ':', '$');
                if (parameter.Value is IEnumerable list && !(parameter.Value is string) && !(parameter.Value is byte[]))
                {
                    var names = new List<string>();
                    foreach (var item in list)
                    {
                        names.Add("@" + name + names.Count);
                        _command.Parameters.AddWithValue(names[names.Count - 1], item);
                    }

                    sql = Regex.Replace(sql, @"\bIN\s+@" + Regex.Escape(name) + @"\b", "IN (" + string.Join(",", names) + ")", RegexOptions.IgnoreCase);
                }
                else
                {
                    _command.Parameters.AddWithValue("@" + name, parameter.Value);
                }
            }

            _command.CommandText = sql;
            return _command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _command?.Dispose();
                _parameters.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
