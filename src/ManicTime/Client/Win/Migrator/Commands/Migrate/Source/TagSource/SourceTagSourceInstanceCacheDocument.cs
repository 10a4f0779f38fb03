using System;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Timestamp is kept as text rather than as a parsed date.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        public SourceTagSourceInstanceCacheDocument()
        {
        }

        /// <summary>
        /// A row of the TagSourceInstanceCacheDocuments table: the cache's values are taken from its
        /// JSON, its id from the row.
        /// </summary>
        public SourceTagSourceInstanceCacheDocument(int id, string json)
        {
            JsonConvert.PopulateObject(json, this);
            Id = id;
        }

        public SourceTagSourceItem[] Tags { get; set; }
        public string Timestamp { get; set; }
        public int TagSourceInstanceId { get; set; }
        public SourceTagCombination[] TagCombinations { get; set; }
        public int Id { get; set; }
        public int RowVersion { get; set; }
        public string ServerGuid { get; set; }
        public string TagSourceInstanceGuid { get; set; }
        public DateTime LastSynced { get; set; }
        public SourceTagSourceInstanceCacheData CachedData { get; set; }
    }
}
