using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
            return GetSettingValue<int?>(name, cancellationToken);
        }

        private T GetSettingValue<T>(string name, CancellationToken cancellationToken)
        {
            using (var connection = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Value] FROM [ApplicationSettings] WHERE [Name] = @Name";
                return connection.ExecuteScalar<T>(sql, new KeyValuePair<string, object>("Name", name));
            }
        }

        /// <summary>
        /// Reads the server settings kept as JSON under the given name of the ApplicationSettings
        /// table: the servers' default display date and the servers, each by its old id and whether
        /// it is enabled. A server takes the id that the migration gave it; a server that the
        /// migration did not map is left out. A setting never stored gives no date and no servers.
        /// </summary>
        public Tuple<int?, SettingsServerDto[]> GetServerSettings(string settingName, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            var json = GetSettingValue<string>(settingName, cancellationToken);
            var settings = json == null ? new JObject() : JObject.Parse(json);
            var servers = (settings["Servers"] ?? new JArray())
                .Where(x => migrationInfo.SourceServerIdToTargetServerIdMap.ContainsKey((int)x["ServerId"]))
                .Select(x => new SettingsServerDto
                {
                    ServerId = migrationInfo.SourceServerIdToTargetServerIdMap[(int)x["ServerId"]],
                    Enabled = (bool?)x["Enabled"] == true
                })
                .ToArray();
            return Tuple.Create((int?)settings["DefaultDisplayFromDate"], servers);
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
        private SourceDatabaseReader BusyIndicator => this;

        private IDisposable RequestIndication(Type requester) => ScopeFactory.Begin(requester.Name, null);

        /// <summary>
        /// A name as an SQL string literal, its quotes doubled.
        /// </summary>
        private static string SanitizeName(string name) => "'" + name.Replace("'", "''") + "'";

        private static string SanitizeKey(string key) => SanitizeName(key);

        private static JsonSerializerSettings GetJsonSettings() => JsonSettingsProvider.GetSettings();
    }
}
