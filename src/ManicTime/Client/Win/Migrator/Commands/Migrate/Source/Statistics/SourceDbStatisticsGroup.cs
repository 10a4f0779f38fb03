using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A group of statistics, as the StatisticsGroups table keeps it. The flags read by
    /// ReadGroupStatistics are 1 or 0.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public string Name { get; set; }
        public string InternalSearch { get; set; }
        public string ExternalSearch { get; set; }
        public bool IsExpanded { get; set; }
        public long GroupStatisticsId { get; set; }
        public long? TagId { get; set; }
        public long IsTag { get; set; }
        public long DurationTicks { get; set; }
        public long StartInclusive { get; set; }
        public DateTime Start { get; set; }
        public long EndExclusive { get; set; }
        public DateTime End { get; set; }
    }
}
