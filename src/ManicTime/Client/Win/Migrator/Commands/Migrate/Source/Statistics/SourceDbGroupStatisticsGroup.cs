namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A statistic with its group, or a group's totals per subgroup.
    /// </summary>
    public class SourceDbGroupStatisticsGroup
    {
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string SubGroup { get; set; }
        public double TotalSeconds { get; set; }
        public double MaxSeconds { get; set; }
    }
}
