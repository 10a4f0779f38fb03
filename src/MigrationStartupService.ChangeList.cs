/*
 * Turns source activities into an ordered list of change records for migration. First it fetches,
 * in batches, every group list, group and folder that the activities reference and that has no
 * mapped new ID yet. Group lists are fetched before groups because their member group IDs widen
 * the group lookup, and groups are fetched before folders for the same reason. IDs the reader does
 * not return are reported but do not stop the run. The activity loop then emits each referenced
 * entity's change before the activity's own change. The random sequence and entity counter advance
 * once per change, and the new-ID maps are updated so each entity is emitted only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

partial class MigrationStartupService : IStartupService
{
	private Change[] BuildChangeList(string pluginId, ChangeLogSchema schema, SourceActivity[] activities, Dictionary<int, int> foldersNewIDs, Dictionary<int, int> groupsNewIDs, Dictionary<int, int> groupListsNewIDs, Dictionary<int, string> applicationsNewIDs, Dictionary<string, int> sourceGuidGroups, Dictionary<string, int> sourceGuidGroupLists, Dictionary<int, int> activitiesNewIDs, RandomSequence random, int entityID, CancellationToken cancellationToken)
	{
	    cancellationToken.ThrowIfCancellationRequested();

	    // Only unmapped group list IDs are requested, and Distinct keeps an ID shared by many
	    // activities to a single request.
	    var groupListIDs = activities.Where(a => a.GroupListID.HasValue).Select(a => a.GroupListID.Value).Distinct().Where(id => !groupListsNewIDs.ContainsKey(id)).ToArray();
	    var sourceGroupList = new Dictionary<int, SourceGroupList>();
	    if (groupListIDs.Any())
	    {
	        sourceDatabaseReader.GetGroupLists(groupListIDs, cancellationToken).Each(gl => sourceGroupList[gl.Id] = gl);
	        var missingGroupLists = groupListIDs.Where(id => !sourceGroupList.ContainsKey(id)).ToArray();
	        // A missing group list is only reported. Any activity referencing it is later skipped,
	        // because AppendGroupChanges then finds no source entry and no mapping.
	        if (missingGroupLists.Any())
	            ErrorReporter.Report(new Exception(StringTable.Get(20382) + string.Join(StringTable.Get(20039), missingGroupLists) + StringTable.Get(20034)));
	    }

	    cancellationToken.ThrowIfCancellationRequested();

	    // The group lookup covers groups referenced directly by activities and also member groups
	    // of the fetched group lists.
	    var groupIDs = activities.Where(a => a.GroupID.HasValue).Select(a => a.GroupID.Value)
	        .Concat(sourceGroupList.Values.SelectMany(gl => gl.GroupIDs)).Distinct().Where(id => !groupsNewIDs.ContainsKey(id)).ToArray();
	    var sourceGroups = new Dictionary<int, SourceGroup>();
	    if (groupIDs.Any())
	    {
	        sourceDatabaseReader.GetGroups(groupIDs, cancellationToken).Each(g => sourceGroups[g.Id] = g);
	        var missingGroups = groupIDs.Where(id => !sourceGroups.ContainsKey(id)).ToArray();
	        if (missingGroups.Any())
	            ErrorReporter.Report(new Exception(StringTable.Get(20086) + string.Join(StringTable.Get(20039), missingGroups) + StringTable.Get(20034)));
	    }

	    cancellationToken.ThrowIfCancellationRequested();

	    // Folder IDs come only from the fetched groups, so folders of groups that are already
	    // mapped are not looked up.
	    var folderIDs = sourceGroups.Values.Where(g => g.FolderId.HasValue).Select(g => g.FolderId.Value).Distinct().Where(id => !foldersNewIDs.ContainsKey(id)).ToArray();
	    var sourceFolders = new Dictionary<int, SourceFolder>();
	    if (folderIDs.Any())
	    {
	        sourceDatabaseReader.GetFolders(folderIDs, cancellationToken).Each(f => sourceFolders[f.Id] = f);
	        var missingFolders = folderIDs.Where(id => !sourceFolders.ContainsKey(id)).ToArray();
	        if (missingFolders.Any())
	            ErrorReporter.Report(new Exception(StringTable.Get(20062) + string.Join(StringTable.Get(20039), missingFolders) + StringTable.Get(20034)));
	    }

	    var changes = new List<Change>();

	    foreach (var act in activities)
	    {
	        var groupID = act.GroupID;
	        // When AppendGroupChange returns false, the activity is skipped entirely and no
	        // activity change is emitted.
	        if (groupID.HasValue && !AppendGroupChange(pluginId, schema, groupID.Value, foldersNewIDs, groupsNewIDs, applicationsNewIDs, sourceGroups, sourceFolders, changes, sourceGuidGroups, ref random, ref entityID))
	            continue;

	        var groupListID = act.GroupListID;
	        if (groupListID.HasValue && !AppendGroupChanges(pluginId, schema, groupListID.Value, foldersNewIDs, groupsNewIDs, groupListsNewIDs, applicationsNewIDs, sourceGroupList, sourceGroups, sourceFolders, changes, sourceGuidGroups, sourceGuidGroupLists, ref random, ref entityID))
	            continue;

	        var v = CreateActivityValues(pluginId, act, applicationsNewIDs, groupsNewIDs, groupListsNewIDs, activitiesNewIDs);
	        // A null value set from CreateActivityValues also drops the activity without consuming
	        // a random value or entity ID.
	        if (v == null)
	            continue;

	        random = random.NextRandom();
	        // entityID is pre-incremented, so IDs are consecutive across all entity types. For
	        // example, a counter at 10 gives this change ID 11 and leaves the counter at 11.
	        var change = new Change(random, EntityTypes.Activity, ++entityID, v);
	        changes.Add(change);

	        // Source-to-new activity mappings are recorded only when the schema's ID matches the
	        // Application schema's ID. The IDs are compared through their string forms.
	        if (schema.Id.ToString() == ChangeLogSchemas.Application.Id.ToString())
	            activitiesNewIDs.Add(act.Id, change.EntityId);
	    }

	    return changes.ToArray();
	}

	private bool AppendGroupChanges(string pluginId, ChangeLogSchema schema, int groupListId, Dictionary<int, int> foldersNewIDs, Dictionary<int, int> groupsNewIDs, Dictionary<int, int> groupListsNewIDs, Dictionary<int, string> applicationsNewIDs, Dictionary<int, SourceGroupList> sourceGroupList, Dictionary<int, SourceGroup> sourceGroups, Dictionary<int, SourceFolder> sourceFolders, List<Change> changes, Dictionary<string, int> sourceGuidGroups, Dictionary<string, int> sourceGuidGroupLists, ref RandomSequence random, ref int entityID)
	{
	    SourceGroupList activityGroupList;
	    // A group list absent from the lookup succeeds only if it was already mapped, either
	    // earlier in this run or before it.
	    if (!sourceGroupList.TryGetValue(groupListId, out activityGroupList))
	        return groupListsNewIDs.ContainsKey(groupListId);

	    var groupIDs = activityGroupList.GroupIDs;
	    foreach (var groupID in groupIDs)
	    {
	        // All member groups must be appended first. One failure abandons the group list
	        // without emitting it.
	        if (!AppendGroupChange(pluginId, schema, groupID, foldersNewIDs, groupsNewIDs, applicationsNewIDs, sourceGroups, sourceFolders, changes, sourceGuidGroups, ref random, ref entityID))
	            return false;
	    }

	    var entityValues = activityGroupList.GetEntityValues(groupsNewIDs);
	    // The dedup key joins the list's mapped group IDs with a separator, so two source lists
	    // with the same member groups in the same order share one key and one new entity.
	    var sourceGuid = string.Join(StringTable.Get(20355), entityValues.GetValue<int[]>(schema.EntityTypes[EntityTypes.GroupList].KeyPropertyName));
	    if (sourceGuidGroupLists.ContainsKey(sourceGuid))
	    {
	        var sourceId = sourceGuidGroupLists[sourceGuid];
	        // Removing the entry sends later activities that use the same list down the early
	        // mapped-ID path instead of creating a duplicate.
	        sourceGroupList.Remove(activityGroupList.Id);
	        groupListsNewIDs.Add(activityGroupList.Id, sourceId);
	        return true;
	    }

	    random = random.NextRandom();
	    var change = new Change(random, EntityTypes.GroupList, ++entityID, entityValues);
	    changes.Add(change);
	    sourceGuidGroupLists[sourceGuid] = change.EntityId;
	    sourceGroupList.Remove(activityGroupList.Id);
	    groupListsNewIDs.Add(activityGroupList.Id, change.EntityId);
	    return true;
	}

	/// <summary>
	/// Uses the same emit-once pattern as group lists. A folder is emitted once, removed from the
	/// lookup and mapped, and any later request succeeds only through the mapping.
	/// </summary>
	private static bool AppendFolderChanges(string pluginId, int folderId, Dictionary<int, int> foldersNewIDs, Dictionary<int, SourceFolder> sourceFolders, List<Change> changes, ref RandomSequence random, ref int entityID)
	{
	    SourceFolder folder;
	    if (!sourceFolders.TryGetValue(folderId, out folder))
	        return foldersNewIDs.ContainsKey(folderId);

	    random = random.NextRandom();
	    var change = new Change(random, EntityTypes.Folder, ++entityID, CreateFolderValues(pluginId, folder));
	    changes.Add(change);
	    sourceFolders.Remove(folder.Id);
	    foldersNewIDs.Add(folder.Id, change.EntityId);
	    return true;
	}

	public static EntityKeyItem CreateEntityKey(Change change, ChangeLogSchema changeLogSchema)
	{
	    // This indexing needs the schema to define the change's entity type.
	    var keyPropertyName = changeLogSchema.EntityTypes[change.EntityTypeId].KeyPropertyName;

	    // Entity types without a key property produce no key item, so callers must handle null.
	    if (keyPropertyName != null)
	        return new EntityKeyItem(change.EntityTypeId, new EntityValueKey(change.EntityValues.GetValue(keyPropertyName)), new ChangeIndex(change.Timestamp), change.EntityId);

	    return null;
	}

    private static string GetShortTypeName(object value)
    {
        // value must be non-null, since GetType is called on it directly.
        return value.GetType().ToShortString();
    }

    private static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> timelines)
	{
	    // Sorting by parent timeline ID and then by ID gives a deterministic order for timelines
	    // that share a parent.
	    return timelines.OrderBy(t => t.ParentTimelineId).ThenBy(t => t.Id);
	}
}
