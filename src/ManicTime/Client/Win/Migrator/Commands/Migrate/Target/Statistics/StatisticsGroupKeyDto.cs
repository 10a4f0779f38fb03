/*
 * Pairs a group key with a numeric report group type; StatisticsDto.GroupKeys holds these for
 * group statistics.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        public string Key { get; }

        public int ReportGroupType { get; }

        public StatisticsGroupKeyDto(
            string key,
            int reportGroupType)
        {
            Key = key;
            ReportGroupType = reportGroupType;
        }
    }
}
