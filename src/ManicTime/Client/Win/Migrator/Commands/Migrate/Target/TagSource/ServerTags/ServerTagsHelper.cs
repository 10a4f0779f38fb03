/*
 * Migrates a server tag source document only when its ServerId matches the migration's primary
 * source server.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    public static class ServerTagsHelper
    {
        public static SourceTagSourceInstanceDocument MigrateDocument(
            SourceTagSourceInstanceDocument document,
            MigrationInfo migrationInfo)
        {
            var settings = (SourceServerTagSourceSettings) document.Settings;

            if (migrationInfo.PrimarySourceServerId == settings.ServerId)
            {
                // A match replaces Settings with the JSON of new target settings built from an
                // empty string.
                var targetSettings = new Target.TagSource.ServerTagSourceSettings(string.Empty);
                document.Settings = JsonConvert.SerializeObject(targetSettings, JsonSettingsProvider.GetSettings());
            }
            else
            {
                // Null means the document is dropped, so callers must handle a null result for any
                // other server.
                return null;
            }

            return document;
        }
    }
}
