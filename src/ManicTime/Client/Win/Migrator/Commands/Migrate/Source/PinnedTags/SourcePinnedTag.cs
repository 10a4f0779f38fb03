using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// The pinned tags setting as stored in JSON.
    /// </summary>
    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }
    }

    /// <summary>
    /// One pinned tag; its values are carried over as they were stored.
    /// </summary>
    public class SourcePinnedTag
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
