/*
 * One saved timesheet, grouping its view settings (date range, totals, columns, timelines,
 * rounding) with a filter and names; each part is a separate settable object, so any left unset
 * stays null.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        public SourceDateRangeViewSave DateRangeViewSave { get; set; }
        public TotalType TotalByViewSave { get; set; }
        public SourceColumnsViewSave ColumnsViewSave { get; set; }
        public SourceTimelineSelectViewSave TimelineSelectViewSave { get; set; }
        public SourceRoundViewSave RoundViewSave { get; set; }
        public string Filter { get; set; }
        public bool UseTimeFormat { get; set; }
        public string Name { get; set; }
        public string NameTranslationKey { get; set; }
    }
}
