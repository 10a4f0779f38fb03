/*
 * Saved rounding settings of a timesheet view; the option type comes from the shared TimeSheet
 * namespace.
 */
using Finkit.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        public bool EnableRounding { get; set; }

        public int RoundingPrecision { get; set; }

        public RoundingOption RoundingOption { get; set; }

        public bool NeverRoundToZero { get; set; }
    }
}
