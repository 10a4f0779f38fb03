/*
 * Reads summary statistics about groups, tags and markers from the source database for the
 * migrator. All three methods run one SQL query that merges the GroupsValue, TagsValue and
 * MarkersValue tables into a single group column, then stream each result row as a typed object.
 * They are lazy iterators: the connection opens only when the caller starts enumerating, and the
 * cancellation token is checked before connecting and again for every row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		/// <summary>
		/// Only the group name and count, from columns 0 and 1, are copied into each result,
		/// although the query computes more aggregates.
		/// </summary>
		public IEnumerable<SourceDbGroupStatistics> GetGroupStatisticsFromValues(CancellationToken cancellationToken)
		{
			using (ScopeFactory.Create("Statistics", null))
			{
				// UNION removes rows that match in every selected column, so identical entries
				// across the merged tables count once. Tags and markers have no device, so
				// DeviceId is null for them.
				var sql = @"SELECT
				[Group.Value],
				Count([Group.Value]) AS Count,
				Sum(1) AS BlockCount,
				Sum(StartTime-EndTime) * 86400.0 AS TotalSeconds,
				Max((StartTime-EndTime) * 86400.0) AS MaxSeconds,
				GROUP_CONCAT(DISTINCT DeviceId) as DeviceIds
			FROM (
			SELECT [Group.Value], [StartTime], [EndTime], [DeviceId] FROM GroupsValue
			UNION
			SELECT Tag AS [Group.Value], [StartTime], [EndTime], null AS [DeviceId] FROM TagsValue
			UNION
			SELECT Template AS [Group.Value], [StartTime], [EndTime], null AS [DeviceId] FROM MarkersValue
			) AS Groups
			GROUP BY [Group.Value]";
				// Checking here means a cancelled call does no database work.
				cancellationToken.ThrowIfCancellationRequested();
				using (var connection = GetConnectionByProviderType(cancellationToken))
				{
					// Leaving the loop early disposes the enumerator, which also closes the
					// connection.
					foreach (var data in connection.ExecuteReader(sql))
					{
						cancellationToken.ThrowIfCancellationRequested();
						yield return new SourceDbGroupStatistics
						{
							Group = (string)data[0],
							Count = (int)data[1]
						};
					}
				}
			}
		}

		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGrouped(CancellationToken cancellationToken)
		{
			using (ScopeFactory.Create("GroupedStatistics", null))
			{
				// Times are day values, so multiplying by 86400 gives seconds: a span of 0.25 days
				// becomes 21600. Tags and markers get a null subgroup and form their own group
				// rows.
				var sql = @"SELECT
			[Group.Value], [Subgroup.Value],
			Sum([EndTime]-[StartTime]) * 86400.0 AS TotalSeconds,
			Max(([EndTime]-[StartTime]) * 86400.0) AS MaxSeconds
			FROM (
			SELECT [Group.Value], [Subgroup.Value], [StartTime], [EndTime] FROM [GroupsValue]
			UNION
			SELECT Tag AS [Group.Value], null AS [Subgroup.Value], [StartTime], [EndTime] FROM TagsValue
			UNION
			SELECT Template AS [Group.Value], null AS [Subgroup.Value], [StartTime], [EndTime] FROM MarkersValue ) AS Groups
			GROUP BY [Group.Value], [Subgroup.Value]";
				cancellationToken.ThrowIfCancellationRequested();
				using (var connection = GetConnectionByProviderType(cancellationToken))
				{
					foreach (var data in connection.ExecuteReader(sql))
					{
						// Throws OperationCanceledException partway through the stream.
						cancellationToken.ThrowIfCancellationRequested();
						yield return new SourceDbGroupStatisticsGroup
						{
							Group = (string)data[0],
							SubGroup = (string)data[1],
							TotalSeconds = (double)data[2],
							MaxSeconds = (double)data[3]
						};
					}
				}
			}
		}

		public IEnumerable<SourceDbTopStatistics> GetTopStatisticsFromValues(CancellationToken cancellationToken)
		{
			using (ScopeFactory.Create("Statistics", null))
			{
				// Returns every interval from all three tables with no row limit, sorted longest
				// first, so the caller decides how many to take.
				var sql = @"SELECT
				StartTime,
				EndTime,
				[Group],
				TotalSeconds
			FROM(SELECT StartTime, EndTime, [Group.Value] as [Group], (EndTime-StartTime) * 86400.0 as TotalSeconds FROM GroupsValue
			UNION
			SELECT StartTime, EndTime, Tag as [Group], (EndTime-StartTime) * 86400.0 as TotalSeconds FROM TagsValue
			UNION
			SELECT StartTime, EndTime, Template as [Group], (EndTime-StartTime) * 86400.0 as TotalSeconds FROM MarkersValue ) as Groups
			ORDER BY TotalSeconds DESC";
				cancellationToken.ThrowIfCancellationRequested();
				using (var connection = GetConnectionByProviderType(cancellationToken))
				{
					foreach (var data in connection.ExecuteReader(sql))
					{
						cancellationToken.ThrowIfCancellationRequested();
						yield return new SourceDbTopStatistics
						{
							// The times are numeric day values, OLE Automation dates.
							StartTime = DateTime.FromOADate((double)data[0]),
							EndTime = DateTime.FromOADate((double)data[1]),
							Group = (string)data[2],
							TotalSeconds = (double)data[3]
						};
					}
				}
			}
		}
	}
}
