using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    /// <summary>
    /// One pinned tag of the new settings, stored under "PinnedTags"; its values are the old ones.
    /// </summary>
    public class PinnedTag
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
