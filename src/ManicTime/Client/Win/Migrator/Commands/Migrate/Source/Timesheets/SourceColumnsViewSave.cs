/*
 * Saved column settings of a timesheet view, with column types kept as plain integers.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceColumnsViewSave
    {
        public bool IncludeComments { get; set; }
        public bool HideZeroResultColumns { get; set; }
        public int[] ColumnTypes { get; set; }
    }
}
