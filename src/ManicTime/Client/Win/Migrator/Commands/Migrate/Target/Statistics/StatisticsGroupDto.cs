/*
 * Holds one statistics group and its statistics as an immutable document. The JSON constructor
 * restores a stored group with its id and concurrency values. The short constructor builds a new
 * group whose id stays 0, which StatisticsDatabase.SaveAsync treats as a create. Update and
 * SetMetadata never change the instance but return a copy. Update changes content and keeps the id
 * and metadata; SetMetadata does the reverse.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        /// <summary>
        /// Zero means the group is not yet stored; the database's Sync callback sets the real id
        /// through SetMetadata.
        /// </summary>
        public int StatisticsGroupId { get; }

        public string Name { get; }

        public int DisplayOrder { get; }

        public int StatisticsGroupType { get; }

        public int? ChartType { get; }

        public int? GroupBy { get; }

        /// <summary>
        /// Timestamp and UpdatedUtcTime are both registered as optimistic concurrency values in
        /// StatisticsDatabase.
        /// </summary>
        public string Timestamp { get; }

        public DateTime UpdatedUtcTime { get; }

        public IReadOnlyList<StatisticsDto> Statistics { get; }

        [JsonConstructor]
        public StatisticsGroupDto(
            int statisticsGroupId,
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            string timestamp,
            DateTime updatedUtcTime,
            IReadOnlyList<StatisticsDto> statistics)
        {
            StatisticsGroupId = statisticsGroupId;
            Name = name;
            DisplayOrder = displayOrder;
            StatisticsGroupType = statisticsGroupType;
            ChartType = chartType;
            GroupBy = groupBy;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
            Statistics = statistics;
        }

        // ReSharper disable once TooManyArguments
        public StatisticsGroupDto(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            Name = name;
            DisplayOrder = displayOrder;
            StatisticsGroupType = statisticsGroupType;
            ChartType = chartType;
            GroupBy = groupBy;
            Statistics = statistics;
        }

        /// <summary>
        /// Keeps StatisticsGroupId, Timestamp and UpdatedUtcTime from this instance, so the edited
        /// copy still targets the same stored group with its concurrency values.
        /// </summary>
        public StatisticsGroupDto Update(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            return new StatisticsGroupDto(
                StatisticsGroupId, name, statisticsGroupType, displayOrder,
                chartType, groupBy, Timestamp, UpdatedUtcTime, statistics);
        }

        public StatisticsGroupDto SetMetadata(
            int statisticsGroupId,
            string timestamp,
            DateTime updatedUtcTime)
        {
            return new StatisticsGroupDto(
                statisticsGroupId, Name, StatisticsGroupType, DisplayOrder,
                ChartType, GroupBy, timestamp, updatedUtcTime, Statistics);
        }
    }
}
