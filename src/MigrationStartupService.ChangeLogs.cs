/*
 * Migrates one source timeline's change history into the target timeline's change log inside the
 * caller's transaction. Entity documents are read first, then folders, then activities in batches.
 * The id and name maps filled by each read are passed to the later reads. Every resulting change
 * goes through the shared context's QueueChange. While one activity batch is built, the previous
 * batch is copied in the background by CopyChangeLogsAsync, and that copy is awaited before the
 * next one starts. Afterwards the remaining queue is written, the change log's sequences and
 * position are updated, and the result is returned as the change log plus the collected entity
 * keys.
 */
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns null without touching the target when startIndex is 0. Otherwise it returns the
    /// change log as stored after the update, and the entity keys that the queued changes added to
    /// the context.
    /// </summary>
    private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLogsAsync(
        Timeline timeline,
        IDatabaseTransaction transaction,
        SourceTimeline sourceTimeline,
        int startIndex,
        int endIndex,
        Dictionary<int, int> timelineIdMap,
        CancellationToken cancellationToken)
    {
        // These args travel inside the context, so the background copy tasks see the same
        // transaction and token as this method.
        var args = new TimelineMigrationArgs
        {
            Transaction = transaction,
            Owner = this,
            Timeline = timeline,
            CancellationToken = cancellationToken
        };

        using (ScopeFactory.Begin(StringTable.Get(19646), null))
        {
            var changeContext = new ChangeLogMigrationContext();
            changeContext.Context = args;
            Logger.Info(StringTable.Get(19625), timeline.TimelineKey.Value.ToString());

            // This early exit happens after the log line but before any read, so nothing is queued
            // or saved for index 0.
            if (startIndex == 0)
            {
                return null;
            }

            // The offset is multiplied before the integer division so that precision is kept. For
            // a scale S, startIndex 2 and endIndex 8 give S*2/8, a quarter of S.
            changeContext.ProgressReporter = progressReport.GetReporter(startIndex, StateCodes.GetScale(3) * startIndex / endIndex);

            var sqlChangeLog = await targetCoreDatabase.GetChangeLogAsync(transaction, timeline.Id, cancellationToken).ConfigureAwait(false);

            changeContext.SqlChangeLog = sqlChangeLog;
            var entityIdMap = new Dictionary<int, int>();
            var activityIdMap = new Dictionary<int, int>();
            var groupIdMap = new Dictionary<int, int>();
            var nameMap = new Dictionary<int, string>();
            changeContext.PendingChanges = new ConcurrentQueue<Change>();
            // Key lookups ignore case, while nameIndex uses the default case-sensitive comparer.
            var keyIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var nameIndex = new Dictionary<string, int>();
            changeContext.LastChangeId = 0;
            changeContext.ProcessedCount = 0;
            changeContext.EntityKeys = new List<EntityKeyItem>();
            Action<Change> changeAction = changeContext.QueueChange;

            // This must run before the folder and activity reads, because it fills entityIdMap,
            // activityIdMap, nameMap and keyIndex, which those later calls consume.
            var entityChanges = ReadDocumentsForTargetTimelineReadWrite(sourceTimeline.SchemaName, timeline.GetVersionToken(), entityIdMap, activityIdMap, nameMap, keyIndex, cancellationToken);

            // The first and last sequences, plus the highest change key as position, seed the
            // folder read. Position stays 0 when there are no documents.
            RandomSequence randomSequence = entityChanges.FirstOrDefault()?.Sequence;
            RandomSequence secondRandomSequence = entityChanges.LastOrDefault()?.Sequence;
            int position = entityChanges.Any()
                ? entityChanges.Max(ChangeBatchDelegates.Instance.ComputeChangeKey)
                : 0;
            EnumerableHelper.Each(entityChanges, changeAction);

            var sourceChanges = ReadFoldersForTargetTimeline(sourceTimeline.SchemaName, sourceTimeline.Id, entityIdMap, secondRandomSequence, position, cancellationToken);

            // An earlier first sequence is kept, while the last sequence and the position move
            // forward only if folders produced changes. With no documents and folders [a..b], the
            // pair becomes (a, b).
            randomSequence = randomSequence ?? sourceChanges.FirstOrDefault()?.Sequence;
            secondRandomSequence = sourceChanges.LastOrDefault()?.Sequence ?? secondRandomSequence;
            position = sourceChanges.Any()
                ? sourceChanges.Max(ChangeBatchDelegates.Instance.ComputeChangeGroupKey)
                : position;
            EnumerableHelper.Each(sourceChanges, changeAction);

            // The scope is open whenever no batch is being built. Each iteration closes it, then
            // reopens it after scheduling the save. Setting it to null keeps the finally block
            // from disposing it twice if building throws.
            IDisposable lockScope = ScopeFactory.Begin(StringTable.Get(19678), null);
            Task saveTask = null;
            try
            {
                foreach (var activityBatch in EnumerableHelper.Batch(sourceDatabaseReader.GetActivities(sourceTimeline.Id, cancellationToken), StateCodes.GetCode(17)))
                {
                    lockScope.Dispose();
                    lockScope = null;

                    using (ScopeFactory.Begin(StringTable.Get(19648), null))
                    {
                        var activityChanges = BuildChangeList(
                            sourceTimeline.SchemaName,
                            timeline.GetVersionToken(),
                            activityBatch,
                            entityIdMap,
                            activityIdMap,
                            groupIdMap,
                            nameMap,
                            keyIndex,
                            nameIndex,
                            timelineIdMap,
                            secondRandomSequence,
                            position,
                            cancellationToken);

                        // The first timestamp is used only if neither earlier read set a start.
                        // The end and the position always advance to this batch.
                        randomSequence = randomSequence ?? activityChanges.First().Timestamp;
                        secondRandomSequence = activityChanges.Last().Timestamp;
                        position = activityChanges.Max(ChangeBatchDelegates.Instance.ComputeChangeOrderKey);
                        EnumerableHelper.Each(activityChanges, changeAction);
                    }

                    using (ScopeFactory.Begin(StringTable.Get(19698), null))
                    {
                        // Awaiting the previous copy here allows at most one CopyChangeLogsAsync
                        // to run, overlapping only with the building of the next batch.
                        if (saveTask != null)
                        {
                            await saveTask.ConfigureAwait(false);
                        }
                    }

                    // The token only keeps the task from starting if it is already cancelled. A
                    // running copy observes cancellation through the args.
                    saveTask = Task.Run(changeContext.CopyChangeLogsAsync, cancellationToken);
                    lockScope = ScopeFactory.Begin(StringTable.Get(19678), null);
                }
            }
            finally
            {
                lockScope?.Dispose();
            }

            // The last batch's copy has to finish before the final flush reads PendingChanges and
            // LastChangeId.
            using (ScopeFactory.Begin(StringTable.Get(19698), null))
            {
                if (saveTask != null)
                {
                    await saveTask.ConfigureAwait(false);
                }
            }

            using (ScopeFactory.Begin(StringTable.Get(19597), null))
            {
                // Writes whatever is still queued, in chunks of the change log's batch size. The
                // first item of the result becomes the new LastChangeId.
                var saveResult = await MigrateChangeLog(
                    changeContext.LastChangeId,
                    changeContext.PendingChanges,
                    Convert.ToInt32(changeContext.SqlChangeLog.BatchSize),
                    true,
                    transaction,
                    changeContext.SqlChangeLog.ChangeLog.Name,
                    cancellationToken).ConfigureAwait(false);

                changeContext.LastChangeId = saveResult.Item1;
            }

            changeContext.ProgressReporter(startIndex);

            // A null start means none of the three reads produced a change, so the stored
            // sequences and position are left as they are.
            if (randomSequence != null)
            {
                var updatedChangeLog = new SqlChangeLog(
                    changeContext.SqlChangeLog.ChangeLog
                        .WithSequences(randomSequence, secondRandomSequence, null)
                        .WithPosition(position),
                    changeContext.SqlChangeLog.Id);

                changeContext.SqlChangeLog = await targetCoreDatabase.UpdateChangeLogAsync(transaction, updatedChangeLog, cancellationToken).ConfigureAwait(false);
            }

            // The extra statement runs only when at least one change id was assigned.
            if (changeContext.LastChangeId > 0)
            {
                await targetCoreDatabase.ExecuteAsync(
                    transaction,
                    StringTable.Get(19683) + changeContext.SqlChangeLog.ChangeLog.Name + StringTable.Get(19473),
                    changeContext.LastChangeId,
                    cancellationToken).ConfigureAwait(false);
            }

            // The entity keys are copied into an array, so the caller does not share the context's
            // list.
            return Tuple.Create(changeContext.SqlChangeLog.ChangeLog, changeContext.EntityKeys.ToArray());
        }
    }
}
