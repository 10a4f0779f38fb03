/*
 * Exposes the Exchange calendar timeline's text data entries through SourceTextData. Parse builds
 * it, and each property is the entry's text, or null when that key is absent.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto
{
    public class ExchangeCalendarTextData : SourceTextData
    {
        private ExchangeCalendarTextData(string textData) : base(textData)
        {
        }

        public string Debug => Get("Debug");
        public string Connection => Get("Connection");
        public string Settings => Get("Settings");
        public string Login => Get("Login");

        public static ExchangeCalendarTextData Parse(string textData) => new ExchangeCalendarTextData(textData);
    }
}
