/*
 * Collects the mappings a migration builds up: source server ids to target keys, source timeline
 * ids to target view timelines, and an optional primary source server. Both maps start empty and
 * callers fill them through the exposed dictionaries.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
	public class MigrationInfo
	{
		public Dictionary<int, string> SourceServerIdToTargetServerIdMap { get; }

		public int? PrimarySourceServerId { get; private set; }

		public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap { get; }

		public MigrationInfo()
		{
			this.SourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
			this.SourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
		}

		public void SetPrimaryServer(int? primarySourceServerId)
		{
			this.PrimarySourceServerId = primarySourceServerId;
		}

		public bool TryGetTimelineKey(int serverId, out string timelineKey)
		{
			// The key comes from the server map, looked up by source server id.
			return this.SourceServerIdToTargetServerIdMap.TryGetValue(serverId, out timelineKey);
		}

		public IEnumerable<ViewTimeline> GetViewTimelines()
		{
			return this.SourceTimelineIdToTargetTimelineMap.Values;
		}
	}
}
