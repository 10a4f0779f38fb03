/*
 * Writes migrated data into the target core database, always inside a transaction the caller
 * passes in. Environment and view-timeline documents and change logs go through the document
 * store, while content rows, change rows and named sequence values are written to SQL tables.
 * Content and change tables are looked up per change log through the timeline database provider,
 * so a change log key chooses which tables receive the rows. Each method opens a trace scope named
 * after its key or values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        /// <summary>
        /// Document store that holds environment documents, view timelines and change logs.
        /// </summary>
        private readonly SqlDocumentDatabase documentDatabase;
        /// <summary>
        /// Maps a change log key to the names of its content and change tables.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider databaseProvider;

        #region Document database

        /// <summary>
        /// Adds one environment document whose id is the given environment id.
        /// </summary>
        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.CreateEnvironmentDocumentMethod(environmentId);

            return this.documentDatabase
                .CreateAsync(transaction, new EnvironmentDocument { id = environmentId }, cancellationToken);
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(
            IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey,
            MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            // When this returns false the timeline is skipped: the caller gets a completed task
            // with null and nothing is written.
            if (!CreateViewTimelineDocument(sourceTimeline, timelineKey, migrationInfo,
                out string key, out string associatedResourceKey, out string resourceLocation,
                out Dictionary<string, object> data))
            {
                return Task.FromResult<ViewTimeline>(null);
            }

            using var trace = TargetCoreDatabaseTraces.CreateViewTimelineMethod(timelineKey);

            // The id, creation time, archived and enabled flags come from the source timeline,
            // while the name, content type, associated resource key and data come from the values
            // built just above. An empty description is stored as null.
            var document = new ViewTimeline
            {
                Id = sourceTimeline.Id,
                Name = key,
                ContentType = resourceLocation,
                CreatedOn = sourceTimeline.CreatedAt,
                Description = string.IsNullOrEmpty(sourceTimeline.Description) ? null : sourceTimeline.Description,
                Archived = sourceTimeline.Archived,
                TimelineKey = sourceTimeline.Key,
                AssociatedResourceKey = associatedResourceKey,
                Enabled = sourceTimeline.Enabled,
                Data = data,
            };

            return this.documentDatabase.CreateAsync(transaction, document, cancellationToken);
        }

        #endregion Document database

        #region Sql table provider

        /// <summary>
        /// Looks the change log up by key and returns null when none exists; SingleOrDefault throws
        /// if more than one document has that key.
        /// </summary>
        public async Task<SqlChangeLog> GetChangeLogAsync(
            IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.GetChangeLogMethod(changeLogKey);

            var changeLog = await this.documentDatabase
                .GetAsync<ChangeLogDto>(transaction, DocumentQuery.All.WithKey(changeLogKey), cancellationToken)
                .ConfigureAwait(false);

            return changeLog.SingleOrDefault();
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.UpdateChangeLogMethod(changeLog);

            return await this.documentDatabase
                .UpdateAsync<ChangeLogDto>(transaction, changeLog, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts one row holding the content id and its bytes into the content table that belongs
        /// to this change log.
        /// </summary>
        public Task CreateContentRowAsync(
            IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.CreateContentRowMethod(changeLogKey);

            var table = this.databaseProvider.GetContentTableFromChangeLog(changeLogKey);

            return transaction.InsertAsync(table,
                new[] { DbRow.Create(contentId, content) },
                cancellationToken);
        }

        public Task CreateChangeRowAsync(
            IDatabaseTransaction transaction, string changeLogkey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using var trace = TargetCoreDatabaseTraces.InsertChangeRowMethod(lastSequence, changeLogkey);

            var tableName = this.databaseProvider.GetChangeTableFromChangeLog(changeLogkey);

            // Only the table name is put into the text, because SQL parameters cannot stand for
            // identifiers; the sequence number and content id go in as parameters.
            var query = $"INSERT INTO {tableName} (sequenceNum, contentId) VALUES (@sequenceNum, @contentId)";

            return transaction.CommandAsync(query,
                new[]
                {
                    DbQueryParameter.Create("sequenceNum", lastSequence),
                    DbQueryParameter.Create("contentId", contentId)
                },
                cancellationToken);
        }

        /// <summary>
        /// Sets a named sequence value: it tries an update first and inserts only when no row was
        /// changed.
        /// </summary>
        public async Task SetSequenceAsync(
            IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            const string updateQuery = "UPDATE [sequence] SET value = @value WHERE name = @name";
            const string insertQuery = "INSERT INTO [sequence] (name, value) VALUES (@name, @value)";

            var updated = await transaction
                .CommandAsync(updateQuery,
                    new[]
                    {
                        DbQueryParameter.Create("name", name),
                        DbQueryParameter.Create("value", value)
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            // A nonzero count means the name already had a row. For example, if the name has no
            // row yet, the update returns 0 and the insert below adds it with the given value; if
            // the row exists, the update returns 1 and the method stops here.
            if (updated != 0)
                return;

            await transaction
                .CommandAsync(insertQuery,
                    new[]
                    {
                        DbQueryParameter.Create("name", name),
                        DbQueryParameter.Create("value", value)
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion Sql table provider
    }
}
