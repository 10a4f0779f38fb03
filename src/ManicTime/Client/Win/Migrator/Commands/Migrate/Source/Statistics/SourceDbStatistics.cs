/*
 * Holds one Statistics row as Connection.Query maps it. The class has only the parameterless
 * constructor, so every writable property named as a column, ignoring case, is set through ToType.
 * ToType converts the database's long or double values to int where a property wants one.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// One statistic, as the Statistics table keeps it. The flags read by ReadStatistics are 1 or
    /// 0.
    /// </summary>
    public class SourceDbStatistics
    {
        public string Name { get; set; }
        public string Plugin { get; set; }
        public int Interval { get; set; }
        public int Starts { get; set; }
        public int Period { get; set; }
        public int PeriodType { get; set; }
        public string GroupName { get; set; }
        public int ViewStyle { get; set; }
        public int Position { get; set; }
        public int OffsetMonths { get; set; }
        public int OffsetYears { get; set; }
        public string Selections { get; set; }
        public string Note { get; set; }
        public long StatisticsId { get; set; }
        public long? TagId { get; set; }
        /// <summary>
        /// Kept as a long, as the database returns it, rather than converted to bool.
        /// </summary>
        public long IsTag { get; set; }
        /// <summary>
        /// Nullable, so a NULL duration stays null instead of becoming zero ticks.
        /// </summary>
        public long? DurationTicks { get; set; }
        /// <summary>
        /// These numbers and the Start and End dates are set only if the query selects columns of
        /// those names. Any other property keeps its default.
        /// </summary>
        public long StartInclusive { get; set; }
        public DateTime Start { get; set; }
        public long EndExclusive { get; set; }
        public DateTime End { get; set; }
        public long? GroupStatisticsId { get; set; }
    }
}
