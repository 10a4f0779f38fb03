/*
 * Converts an Exchange calendar timeline's serialized text into a property map with the Debug,
 * Connection, Settings and Login entries, storing clones of the nested objects.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar
{
    public static class ExchangeCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var exchangeCalendarTextData = ExchangeCalendarTextData.Parse(textData);

            var result = new Dictionary<string, object>
            {
                ["Debug"] = exchangeCalendarTextData.Debug,
                ["Connection"] = exchangeCalendarTextData.Connection?.Clone(),
                ["Settings"] = exchangeCalendarTextData.Settings?.Clone(),
                ["Login"] = exchangeCalendarTextData.Login?.Clone()
            };

            properties = result;
            return true;
        }
    }
}
