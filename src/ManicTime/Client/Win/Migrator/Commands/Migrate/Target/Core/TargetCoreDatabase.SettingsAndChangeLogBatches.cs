using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using Shared.Storage;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        public TargetCoreDatabase(SqlDocumentDatabase documentDatabase, ISqlTimelineDatabaseProvider databaseProvider)
        {
            this.documentDatabase = documentDatabase;
            this.databaseProvider = databaseProvider;
        }

        /// <summary>
        /// The view timeline key becomes the document's key, the source address its associated
        /// key, the schema name its content type and the plugin properties its data.
        /// </summary>
        private static bool CreateViewTimelineDocument(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo,
            out string key, out string associatedResourceKey, out string resourceLocation, out Dictionary<string, object> data)
        {
            return TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo,
                out key, out associatedResourceKey, out resourceLocation, out data);
        }

        public Task SaveSettingsAsync(IDatabaseTransaction transaction, object clientSettings, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.SaveSettingsMethod();

            return this.documentDatabase.CreateAsync(transaction, clientSettings, cancellationToken);
        }

        /// <summary>
        /// One batch is one content row and one change row, both numbered by the offset.
        /// </summary>
        public async Task SaveChangeLogBatch(
            IDatabaseTransaction transaction, string changeLogKey, int offset, byte[] data, CancellationToken cancellationToken)
        {
            await CreateContentRowAsync(transaction, changeLogKey, offset, data, cancellationToken).ConfigureAwait(false);
            await CreateChangeRowAsync(transaction, changeLogKey, offset, offset, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps the last offset written under the change log's key in the sequence table.
        /// </summary>
        public Task SaveLastChangeLog(
            IDatabaseTransaction transaction, string changeLogKey, RandomSequence timestamp, int offset, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.SaveLastChangeLogMethod(changeLogKey, timestamp);

            return SetSequenceAsync(transaction, changeLogKey, offset, cancellationToken);
        }

        /// <summary>
        /// Runs the given SQL with its one value bound to @value.
        /// </summary>
        public Task<int> ExecuteAsync(IDatabaseTransaction transaction, string sql, int value, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.ExecuteMethod(sql);

            return transaction.CommandAsync(sql, new[] { DbQueryParameter.Create("value", value) }, cancellationToken);
        }
    }
}
