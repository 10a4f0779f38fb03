/*
 * Parses Google Calendar timeline text into Connection and Settings properties and takes the view
 * timeline key from the parsed account.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
    public static class GoogleCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out string viewTimelineKey, out Dictionary<string, object> properties)
        {
            var googleCalendarTextData = GoogleCalendarTextData.Parse(textData);
            // Overwrites the key the caller passed in, so the account value becomes the timeline's
            // view key.
            viewTimelineKey = googleCalendarTextData.Account;
            var result = new Dictionary<string, object>();
            // Stored as parsed, not cloned.
            result.Add("Connection", googleCalendarTextData.Connection);
            result.Add("Settings", googleCalendarTextData.Settings);

            properties = result;
            return true;
        }
    }
}
