/*
 * Exposes the Outlook calendar timeline's text data entries through SourceTextData. Parse builds
 * it, and each property is the entry's text, or null when absent.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar
{
    public class OutlookCalendarTextData : SourceTextData
    {
        private OutlookCalendarTextData(string textData) : base(textData)
        {
        }

        public string Settings => Get("Settings");
        public string Connection => Get("Connection");

        public static OutlookCalendarTextData Parse(string textData) => new OutlookCalendarTextData(textData);
    }
}
