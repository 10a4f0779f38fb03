namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// The kind of date range of a saved timesheet view; the stored number is kept as it is.
    /// </summary>
    public enum SourceDateRangeType
    {
    }
}
