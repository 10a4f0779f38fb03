/*
 * Turns a source FreshBooks tag source document into its target form. Each setting is copied
 * unchanged into a new target settings object. The per-project daily time entries read from the
 * source database are attached as Documents. The document's Settings is then replaced with the
 * JSON of that object, and the same document instance is returned.
 */
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public static class FreshBooksHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(
            SourceTagSourceInstanceDocument document,
            Source.SourceDatabaseReader sourceDatabaseReader,
            CancellationToken cancellationToken)
        {
            // The cast throws if Settings is not a FreshBooks source settings object, so only
            // FreshBooks documents may be passed here.
            var settings = (SourceFreshBooksTagSourceSettings) document.Settings;

            var dailyTimeEntries = sourceDatabaseReader.ReadFreshBooksDailyTimeEntryPerProject(cancellationToken);
            var targetSettings = new FreshBooksTagSourceSettings
            {
                EnableRounding = settings.EnableRounding,
                GroupByOption = settings.GroupByOption,
                FreshBooksOAuthCredentials = settings.FreshBooksOAuthCredentials,
                LastWorkUpdateFrom = settings.LastWorkUpdateFrom,
                LastWorkUpdateTo = settings.LastWorkUpdateTo,
                NeverRoundToZero = settings.NeverRoundToZero,
                ProjectModelItems = settings.ProjectModelItems,
                RoundingOption = settings.RoundingOption,
                RoundingPrecisionInMinutes = settings.RoundingPrecisionInMinutes,
                Documents = (from dto in dailyTimeEntries
                    select new FreshBooksDailyTimeEntryPerProjectDocument
                    {
                        // Index is built by plain concatenation in the "date:projectId" layout
                        // that GetDate and GetProjectId parse. It uses the date exactly as read
                        // from the source, not CreateIndex.
                        PluginOwnedTimeEntryIds = dto.PluginOwnedTimeEntryIds,
                        Index = dto.Date + ":" + dto.ProjectId
                    }).ToArray()
            };

            // After this, Settings holds a JSON string, so calling MigrateDocument again on the
            // same document fails at the cast above.
            document.Settings = JsonConvert.SerializeObject(targetSettings, JsonSettingsProvider.GetSettings());

            return document;
        }
    }
}
