using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Reads one value of the ApplicationSettings key/value table as a number, returning null
        /// when the setting was never stored.
        /// </summary>
        public int? GetSettingValue(string name, CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Value] FROM [ApplicationSettings] WHERE [Name] = @Name";
                return connection.ExecuteScalar<int?>(sql, new KeyValuePair<string, object>("Name", name));
            }
        }

        public Tuple<int?, SettingsServerDto[]> GetServerSettings(string settingName, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        // The parts open their connection under several names; each is the one that
        // OpenConnection opens.
        private SqlCeConnection CreateConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection GetConnectionByProviderType(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection OpenReadConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection GetConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection GetOpenedSqlCeConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        /// <summary>
        /// The compact database that some parts open their connection from is this reader's.
        /// </summary>
        private SourceDatabaseReader sqlCompactDatabase => this;

        /// <summary>
        /// The busy indication around a read is the timing scope that the other parts open.
        /// </summary>
        private SourceDatabaseReader BussyIndicator => this;

        private IDisposable RequestIndication(Type requester) => ScopeFactory.Begin(requester.Name, null);

        /// <summary>
        /// A name as an SQL string literal, its quotes doubled.
        /// </summary>
        private static string SanitizeName(string name) => "'" + name.Replace("'", "''") + "'";

        private static string SanitizeKey(string key) => SanitizeName(key);

        private static JsonSerializerSettings GetJsonSettings() => JsonSettingsProvider.GetSettings();
    }
}
