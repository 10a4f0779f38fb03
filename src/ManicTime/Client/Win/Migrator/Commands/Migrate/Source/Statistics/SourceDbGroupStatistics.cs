/*
 * A plain settable record of group statistics, filled field by field; it holds no logic and checks
 * no values.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatistics
    {
        public int GroupStatisticsId { get; set; }
        public string Operator { get; set; }
        public string Key { get; set; }
        public string Group { get; set; }
        public int Count { get; set; }
    }
}
