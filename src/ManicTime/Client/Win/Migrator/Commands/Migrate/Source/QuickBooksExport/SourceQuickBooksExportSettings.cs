using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The automatic QuickBooks export settings, read from their JSON setting; their values are
    /// carried over as they were stored.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
