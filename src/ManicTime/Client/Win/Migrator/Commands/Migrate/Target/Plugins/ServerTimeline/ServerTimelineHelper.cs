/*
 * Rewrites a server timeline's source address from server id form into resolved timeline key form.
 * For example, "12/abc/x" has three tokens, server id 12 resolves through migrationInfo to K, and
 * "abc" must match a known view timeline key, giving "K/abc" with the third token ignored.
 */
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
    public static class ServerTimelineHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, out string timelineKey, out string sourceAddress, MigrationInfo migrationInfo)
        {
            sourceAddress = sourceTimeline.GetSourceAddress();
            timelineKey = null;

            // On any failed check below, sourceAddress keeps the original value and timelineKey
            // stays null.
            var tokens = sourceAddress.Split('/');

            if (tokens.Length != 3)
                return false;

            if (!int.TryParse(tokens[0], out var serverId))
                return false;

            if (!migrationInfo.TryGetTimelineKey(serverId, out var resolveTimelineKey))
                return false;

            var viewTimelineKey = tokens[1];

            switch (viewTimelineKey)
            {
                // The pattern with a when guard works as an if: it matches only when a view
                // timeline has this exact key.
                case var _ when migrationInfo.GetViewTimelines().Any(x => x.TimelineKey == viewTimelineKey):
                    timelineKey = viewTimelineKey;
                    break;
                default:
                    return false;
            }

            sourceAddress = $"{resolveTimelineKey}/{timelineKey}";
            return true;
        }
    }
}
