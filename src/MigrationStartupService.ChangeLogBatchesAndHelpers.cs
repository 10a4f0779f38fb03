/*
 * Writes queued change-log entries to the target database as numbered JSON batches and supplies
 * small helpers for the migration's id lookups. MigrateChangeLog returns the last offset written
 * and the count of activity changes, so passing that offset back continues one sequence.
 * MigrationContext's dictionaries have no initializer, so each must be assigned before its Lacks
 * or Add methods run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : Finkit.ManicTime.Shared.StartupServices.IStartupService
{
	public async Task<Tuple<int, int>> MigrateChangeLog(int initialOffset, ConcurrentQueue<Change> changeLog, int batchSize, bool isDraining, IDatabaseTransaction transaction, string targetKey, CancellationToken cancel)
	{
		int offset = initialOffset;
		List<Change[]> dequeuedBatches = new List<Change[]>();
		int totalCount = 0;

		// Without draining, changes are taken only while at least batchSize are waiting; when
		// draining, leftovers below batchSize go one change per batch. With batchSize 3 and 8
		// queued, draining gives 3, 3, 1, 1; otherwise 3, 3 and two stay queued.
		while (changeLog.Count >= (isDraining ? 1 : batchSize))
		{
			dequeuedBatches.Add(changeLog.DequeueRange(changeLog.Count >= batchSize ? batchSize : 1).ToArray());
		}

		// Serialization runs in parallel, so ordering by the original index restores dequeue order
		// before offsets are assigned.
		var batches = dequeuedBatches
			.Select((changes, index) => new { Index = index, Changes = changes })
			.AsParallel()
			.Select(x => new
			{
				Index = x.Index,
				Changes = x.Changes,
				Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(x.Changes))
			})
			.OrderBy(x => x.Index)
			.ToArray();

		foreach (var batch in batches)
		{
			// Each batch takes the next offset and stores its last change's timestamp; with no
			// batches, the initial offset returns unchanged with a count of 0.
			await targetCoreDatabase.SaveChangeLogBatch(transaction, targetKey, ++offset, batch.Data, cancel).ConfigureAwait(false);
			await targetCoreDatabase.SaveLastChangeLog(transaction, targetKey, batch.Changes.Last().Timestamp, offset, cancel).ConfigureAwait(false);

			totalCount += batch.Changes.Count(x => x.IsActivity);
		}

		return Tuple.Create(offset, totalCount);
	}

	internal sealed partial class SourceGroupIndex
	{
		internal bool NoGroupNamed(string name)
		{
			return GroupsById.Values.All(x => x.Name != name);
		}

		internal SourceGroup FindGroupByName(string name)
		{
			// Throws when no group has the name; NoGroupNamed can check first.
			return GroupsById.Values.First(x => x.Name == name);
		}
	}

	internal sealed class IdSetPredicate
	{
		public Dictionary<int, int> Ids;

		internal bool LacksId(int id)
		{
			return !Ids.ContainsKey(id);
		}
	}

	internal sealed class FolderIdPredicate
	{
		public int[] FolderIds;
		public Func<SourceFolder, bool> FolderFilter;

		internal bool IsInFolderIds(SourceFolder folder)
		{
			return FolderIds.Contains(folder.Id);
		}
	}

	internal sealed class MigrationContext
	{
		public Dictionary<int, int> ServerIds;
		public Dictionary<int, SourceGroupList> GroupListsById;
		public Dictionary<int, int> TimelineIds;
		public Dictionary<int, SourceGroup> GroupsById;
		public Dictionary<int, int> ProjectIds;
		public Dictionary<int, SourceFolder> FoldersById;

		internal bool LacksServerId(int id)
		{
			return !ServerIds.ContainsKey(id);
		}

		internal void AddGroupList(SourceGroupList groupList)
		{
			GroupListsById.Add(groupList.Id, groupList);
		}

		internal bool LacksGroupListId(int id)
		{
			return !GroupListsById.ContainsKey(id);
		}

		internal bool LacksTimelineId(int id)
		{
			return !TimelineIds.ContainsKey(id);
		}

		internal void AddGroup(SourceGroup group)
		{
			GroupsById.Add(group.Id, group);
		}

		internal bool LacksGroupId(int id)
		{
			return !GroupsById.ContainsKey(id);
		}

		internal bool LacksProjectId(int id)
		{
			return !ProjectIds.ContainsKey(id);
		}

		internal void AddFolder(SourceFolder folder)
		{
			FoldersById.Add(folder.Id, folder);
		}

		internal bool LacksFolderId(int id)
		{
			return !FoldersById.ContainsKey(id);
		}
	}

	internal sealed class ExpectedValuePredicate
	{
		public int ExpectedValue;

		internal bool MatchesValue(KeyValuePair<int, int> pair)
		{
			return pair.Value == ExpectedValue;
		}
	}
}
