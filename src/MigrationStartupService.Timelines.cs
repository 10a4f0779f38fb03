using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

partial class MigrationStartupService : IStartupService
{
    private static IDisposable MeasureTime(string name)
    {
        return ScopeFactory.Begin(name, null);
    }

    /// <summary>
    /// Each old server keeps its guid as its id in the new storage; the first server is the
    /// primary one.
    /// </summary>
    private Task StoreMigrationInfoAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (MeasureTime("StoreMigrationInfo"))
        {
            var servers = sourceDatabaseReader.GetServers(cancellationToken).OrderBy(x => x.Id).ToArray();
            servers.Each(x => migrationInfo.SourceServerIdToTargetServerIdMap[x.Id] = x.Guid);
            migrationInfo.SetPrimaryServer(servers.FirstOrDefault()?.Id);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Each timeline is migrated in a transaction of its own: its timeline and view timeline, then
    /// its change log with the change log's entity keys. A timeline that gets no view timeline is
    /// skipped.
    /// </summary>
    private async Task MigrateTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateTimelines"))
        {
            var sourceTimelines = OrderTimelines(sourceDatabaseReader.GetTimelines(cancellationToken)).ToArray();
            var activityCounts = sourceTimelines.ToDictionary(x => x.Id, x => sourceDatabaseReader.CountActivities(x.Id, cancellationToken));
            var totalActivityCount = activityCounts.Values.Sum();
            // Activities of the application timelines, which later timelines' activities may refer
            // to.
            var activityIdMap = new Dictionary<int, int>();

            foreach (var sourceTimeline in sourceTimelines)
            {
                using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    var timeline = await timelineService.CreateTimelineAsync(transaction, ChangeLogSchemas.Get(sourceTimeline.SchemaName), cancellationToken).ConfigureAwait(false);
                    var viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, sourceTimeline, timeline.TimelineKey.ToString(), migrationInfo, cancellationToken).ConfigureAwait(false);
                    if (viewTimeline == null)
                    {
                        continue;
                    }

                    migrationInfo.SourceTimelineIdToTargetTimelineMap[sourceTimeline.Id] = viewTimeline;
                    var changeLog = await MigrateChangeLogsAsync(timeline, transaction, sourceTimeline, activityCounts[sourceTimeline.Id], totalActivityCount, activityIdMap, cancellationToken).ConfigureAwait(false);
                    if (changeLog != null)
                    {
                        await changeLogEntityKeyIndexDatabase.InsertAsync(transaction, timeline.Id, changeLog.Item2.Where(x => x != null), cancellationToken).ConfigureAwait(false);
                    }

                    transaction.Commit();
                }
            }
        }
    }

    /// <summary>
    /// The category name of a computer usage key is its key hash, which gives the source id of
    /// its category.
    /// </summary>
    private string GetCategoryNameFromKey(string key)
    {
        return ComputerUsageKeys.GetKeyHashFromKey(key);
    }

    private int GetSourceCategoryId(string categoryName)
    {
        return ComputerUsageKeys.GetGroupSourceIdFromKeyHash(categoryName);
    }

    /// <summary>
    /// A group not loaded here counts as present only if an earlier batch already mapped it. Its
    /// folder is appended before it, and groups with the same key resolve to the same new entity,
    /// so only the first produces a change.
    /// </summary>
    private bool AppendGroupChange(string pluginId, ChangeLogSchema schema, int groupId, Dictionary<int, int> foldersNewIDs, Dictionary<int, int> groupsNewIDs, Dictionary<int, string> applicationsNewIDs, Dictionary<int, SourceGroup> sourceGroups, Dictionary<int, SourceFolder> sourceFolders, List<Change> changes, Dictionary<string, int> sourceGuidGroups, ref RandomSequence random, ref int entityID)
    {
        SourceGroup group;
        if (!sourceGroups.TryGetValue(groupId, out group))
            return groupsNewIDs.ContainsKey(groupId);

        if (group.FolderId.HasValue && !AppendFolderChanges(pluginId, group.FolderId.Value, foldersNewIDs, sourceFolders, changes, ref random, ref entityID))
            return false;

        sourceGroups.Remove(group.Id);
        if (group.Key != null && sourceGuidGroups.TryGetValue(group.Key, out var sourceId))
        {
            groupsNewIDs.Add(group.Id, sourceId);
            return true;
        }

        random = random.NextRandom();
        var change = new Change(random, EntityTypes.Group, ++entityID, new EntityValues
        {
            ["Key"] = group.Key,
            ["Name"] = group.Name,
            ["Color"] = group.Color,
            ["FolderId"] = group.FolderId.HasValue ? foldersNewIDs[group.FolderId.Value] : (int?)null
        });
        changes.Add(change);
        if (group.Key != null)
            sourceGuidGroups[group.Key] = change.EntityId;
        groupsNewIDs.Add(group.Id, change.EntityId);
        applicationsNewIDs[group.Id] = group.Name;
        return true;
    }

    private static EntityValues CreateFolderValues(string pluginId, SourceFolder folder)
    {
        return new EntityValues
        {
            ["Key"] = folder.Key,
            ["Name"] = folder.DisplayName,
            ["Color"] = folder.Color
        };
    }

    /// <summary>
    /// The activity's group and group list are given by their new ids, and its text data by its
    /// mapped values.
    /// </summary>
    private EntityValues CreateActivityValues(string pluginId, SourceActivity activity, Dictionary<int, string> applicationsNewIDs, Dictionary<int, int> groupsNewIDs, Dictionary<int, int> groupListsNewIDs, Dictionary<int, int> activitiesNewIDs)
    {
        var values = new EntityValues
        {
            ["Name"] = activity.DisplayName,
            ["StartTime"] = activity.StartTime,
            ["EndTime"] = activity.EndTime,
            ["GroupId"] = activity.GroupId.HasValue ? groupsNewIDs[activity.GroupId.Value] : (int?)null,
            ["GroupListId"] = activity.GroupListId.HasValue ? groupListsNewIDs[activity.GroupListId.Value] : (int?)null
        };
        SourceEntityTextDataHelper.GetMappedValuesFromTextData(activity.TextData, activitiesNewIDs).Each(x => values[x.Key] = x.Value);
        return values;
    }

    internal sealed partial class ChangeBatchDelegates
    {
        internal static readonly ChangeBatchDelegates Instance = new ChangeBatchDelegates();

        /// <summary>
        /// A change log's position is the last entity id used, so the next changes number on from
        /// it.
        /// </summary>
        internal int ComputeChangeKey(Change change)
        {
            return change.EntityId;
        }

        internal int ComputeChangeGroupKey(Change change)
        {
            return ComputeChangeKey(change);
        }

        internal int ComputeChangeOrderKey(Change change)
        {
            return ComputeChangeKey(change);
        }
    }

    internal sealed partial class SourceGroupIndex
    {
        public Dictionary<int, SourceGroup> GroupsById;
    }
}
