using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A statistic shown as a top list, or one timed group of such a list.
    /// </summary>
    public class SourceDbTopStatistics
    {
        public string Key { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Group { get; set; }
        public double TotalSeconds { get; set; }
    }
}
