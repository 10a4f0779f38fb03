/*
 * Holds the target form of FreshBooks tag source settings, which FreshBooksHelper fills from the
 * source settings and serializes to JSON.
 */
using System;
using Finkit.ManicTime.Shared.TimeSheet;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksTagSourceSettings
    {
        public bool EnableRounding { get; set; }

        public FreshBooksSyncGroupOption GroupByOption { get; set; }

        public FreshBooksOAuthCredentials FreshBooksOAuthCredentials { get; set; }
        
        public FreshBooksProjectDto[] ProjectModelItems { get; set; }

        /// <summary>
        /// The update range bounds are nullable, and a null from the source is copied through as
        /// null.
        /// </summary>
        public DateTime? LastWorkUpdateFrom { get; set; }

        public DateTime? LastWorkUpdateTo { get; set; }

        public bool NeverRoundToZero { get; set; }

        public int RoundingPrecisionInMinutes { get; set; }

        public RoundingOption RoundingOption { get; set; }

        /// <summary>
        /// Holds one record per project and day, each keyed by a "date:projectId" Index.
        /// </summary>
        public FreshBooksDailyTimeEntryPerProjectDocument[] Documents { get; set; }
    }
}
