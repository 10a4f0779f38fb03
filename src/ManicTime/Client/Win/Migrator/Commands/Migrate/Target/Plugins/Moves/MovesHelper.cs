/*
 * Parses Moves timeline text and exposes its Connection and Settings objects as a two-entry
 * property map, storing them as parsed without cloning.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
    public static class MovesHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var movesTextData = MovesTextData.Parse(textData);
            var result = new Dictionary<string, object>();
            result.Add("Connection", movesTextData.Connection);
            result.Add("Settings", movesTextData.Settings);

            properties = result;
            return true;
        }
    }
}
