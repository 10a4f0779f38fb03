using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    /// <summary>
    /// The recent category list of the toolbar, read from its JSON setting; its values are carried
    /// over as they were stored.
    /// </summary>
    public class SourceRecentSearches
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
