/*
 * Exposes the Exchange conversation history timeline's text data entries through SourceTextData.
 * Parse builds it, and each property is the entry's text, or null when absent.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    public class ExchangeConversationHistoryCallsTextData : SourceTextData
    {
        private ExchangeConversationHistoryCallsTextData(string textData) : base(textData)
        {
        }

        public string Connection => Get("Connection");
        public string Settings => Get("Settings");

        public static ExchangeConversationHistoryCallsTextData Parse(string textData) => new ExchangeConversationHistoryCallsTextData(textData);
    }
}
