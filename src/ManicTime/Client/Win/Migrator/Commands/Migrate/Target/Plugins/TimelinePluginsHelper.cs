/*
 * Dispatches timeline migration by source type to per-plugin helpers. It first sets every output
 * to a pass-through default taken from the source timeline and the given key, then lets the
 * matching helper overwrite only the outputs that plugin changes. The helper's boolean result is
 * returned unchanged, so false reports a failed plugin conversion.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    public static class TimelinePluginsHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, out string viewTimelineKey,
            out string sourceAddress, out string schemaName, out Dictionary<string, object> properties)
        {
            var sourceType = sourceTimeline.GetSourceType();

            // These defaults matter because most cases overwrite only one or two outputs. For
            // example, Skype calls replace only schemaName, so the key, the address and the null
            // properties pass through.
            viewTimelineKey = timelineKey;
            sourceAddress = sourceTimeline.GetSourceAddress();
            schemaName = sourceTimeline.GetSchemaName();
            properties = null;

            switch (sourceType)
            {
                case "SourceType://AutoTagTimeline.AutoTagTimeline":
                    return AutoTagTimelineHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
                case "SourceType://ManicTime.OutlookCalendar":
                    return OutlookCalendarHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
                case "SourceType://Moves.Timeline":
                    return MovesHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
                case "SourceType://ManicTime.GoogleCalendar":
                    // The only case that replaces the view timeline key with a value parsed from
                    // the text data.
                    return GoogleCalendarHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out viewTimelineKey, out properties);
                case "SourceType://ManicTime.Skype.Calls":
                    return SkypeCallsHelper.MigrateTargetValues(out schemaName);
                case "SourceType://ManicTime.ServerTimeline":
                    // On failure this helper sets viewTimelineKey to null, and sourceAddress may
                    // still hold the unconverted address.
                    return ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey, out sourceAddress, migrationInfo);
                case "SourceType://ManicTime.ExchangeConversationHistoryCalls":
                    return ExchangeConversationHistoryCallsHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
                case "SourceType://ManicTime.ExchangeCalendar":
                    return ExchangeCalendarHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
                // Unknown source types count as success, with the defaults kept and properties
                // left null.
                default:
                    return true;
            }
        }
    }
}
