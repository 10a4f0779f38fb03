/*
 * Migrates source change logs into SQL change logs and supplies the selectors that decide which
 * source activities, groups and timelines take part and in what order. TimelineMigrationArgs
 * bundles the timeline, owning service, transaction and cancellation token for one timeline.
 * ChangeLogMigrationContext queues changes and their entity keys, then CopyChangeLogsAsync passes
 * the queue to the owner's MigrateChangeLog one batch at a time. Each call moves the LastChangeId
 * cursor forward and adds to a running count that goes to the progress reporter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    internal sealed partial class ChangeBatchDelegates
    {
        internal bool IsActivityEligible(SourceActivity activity)
        {
            return activity.GroupId.HasValue;
        }

        /// <summary>
        /// Reading Value throws when GroupId is null, so call this only for activities that
        /// IsActivityEligible accepted.
        /// </summary>
        internal int GetActivityValue(SourceActivity activity)
        {
            return activity.GroupId.Value;
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groupList)
        {
            return groupList.GroupIds;
        }

        internal bool IsGroupEligible(SourceGroup group)
        {
            return group.GroupListId.HasValue;
        }

        /// <summary>
        /// Like GetActivityValue, this throws on a null GroupListId and depends on IsGroupEligible
        /// having passed first.
        /// </summary>
        internal int GetGroupValue(SourceGroup group)
        {
            return group.GroupListId.Value;
        }

        internal int GetTimelinePriority(SourceTimeline timeline)
        {
            return string.Equals(timeline.TimelineKey, "") ? 0 : 1;
        }

        /// <summary>
        /// Timelines using the application schema sort first with 0; every other schema gets 1.
        /// </summary>
        internal int GetSchemaPriority(SourceTimeline timeline)
        {
            return string.Equals(timeline.SchemaName, ChangeLogSchemas.Application.Key.ToString()) ? 0 : 1;
        }
    }

    internal sealed class TimelineMigrationArgs
    {
        public Timeline Timeline;
        public MigrationStartupService Owner;
        public IDatabaseTransaction Transaction;
        public CancellationToken CancellationToken;
    }

    internal sealed class ChangeLogMigrationContext
    {
        public ConcurrentQueue<Change> PendingChanges;
        public List<EntityKeyItem> EntityKeys;
        public int LastChangeId;
        public SqlChangeLog SqlChangeLog;
        public int ProcessedCount;
        public Action<long> ProgressReporter;
        public TimelineMigrationArgs Context;
        public Func<Task> SaveTask;

        /// <summary>
        /// Each change is queued, but entity keys are built only for non-activity changes.
        /// </summary>
        internal void QueueChange(Change change)
        {
            PendingChanges.Enqueue(change);
            if (change.EntityType != EntityTypes.Activity)
            {
                EntityKeys.Add(CreateEntityKey(change, Context.Timeline.GetVersionToken()));
            }
        }

        internal async Task CopyChangeLogsAsync()
        {
            using (ScopeFactory.BeginScope("GetNext", null))
            {
                // LastChangeId is the cursor for the next batch, and Convert.ToInt32 throws if
                // BatchSize is outside the int range.
                Tuple<int, int> res = await Context.Owner.MigrateChangeLog(
                   LastChangeId
                 , PendingChanges
                 , Convert.ToInt32(SqlChangeLog.BatchSize)
                 , false
                 , Context.Transaction
                 , SqlChangeLog.ChangeLog.Name
                 , Context.CancellationToken
                 ).ConfigureAwait(false);
                // Item1 becomes the next cursor, and Item2, the number handled in this batch, adds
                // to the running total.
                LastChangeId = res.Item1;
                ProcessedCount += res.Item2;
                // The reporter receives the total so far, not the size of this batch.
                ProgressReporter(ProcessedCount);
            }
        }
    }
}
