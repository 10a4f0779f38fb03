/*
 * Converts Exchange conversation-history call settings text into a property map holding cloned
 * Connection and Settings objects.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
    public static class ExchangeConversationHistoryCallsHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var exchangeConversationHistoryCallsTextData = ExchangeConversationHistoryCallsTextData.Parse(textData);

            var result = new Dictionary<string, object>
            {
                ["Connection"] = exchangeConversationHistoryCallsTextData.Connection.Clone(),
                ["Settings"] = exchangeConversationHistoryCallsTextData.Settings.Clone()
            };

            properties = result;

            return true;
        }
    }
}
