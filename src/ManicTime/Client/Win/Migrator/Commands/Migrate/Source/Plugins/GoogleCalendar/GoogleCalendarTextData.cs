/*
 * Exposes the Google Calendar timeline's text data entries through SourceTextData. Parse builds
 * it, and each property is the entry's text, or null when absent.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar
{
    public class GoogleCalendarTextData : SourceTextData
    {
        private GoogleCalendarTextData(string textData) : base(textData)
        {
        }

        public string Account => Get("Account");
        public string Connection => Get("Connection");
        public string Settings => Get("Settings");

        public static GoogleCalendarTextData Parse(string textData) => new GoogleCalendarTextData(textData);
    }
}
