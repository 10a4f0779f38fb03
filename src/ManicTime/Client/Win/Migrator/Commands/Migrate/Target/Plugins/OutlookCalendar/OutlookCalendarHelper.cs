/*
 * Parses Outlook calendar timeline text into a property map with Settings and Connection entries.
 * The objects are stored as parsed, with no cloning or null checks.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
    public static class OutlookCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var outlookCalendarTextData = OutlookCalendarTextData.Parse(textData);
            var result = new Dictionary<string, object>();
            result.Add("Settings", outlookCalendarTextData.Settings);
            result.Add("Connection", outlookCalendarTextData.Connection);

            properties = result;
            return true;
        }
    }
}
