using System;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// SerializedSettings stays an opaque string and is not parsed by this type.
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        public SourceTagSourceInstanceDocument()
        {
        }

        /// <summary>
        /// A row of the TagSourceInstanceDocuments table: the document's values are taken from its
        /// JSON, its id from the row.
        /// </summary>
        public SourceTagSourceInstanceDocument(int id, string json, int version)
        {
            JsonConvert.PopulateObject(json, this);
            Id = id;
        }

        public string ServiceProviderId { get; set; }
        public string Name { get; set; }
        public string[] StartingTags { get; set; }
        public bool IsApprovedTagSource { get; set; }
        public string SerializedSettings { get; set; }
        public int DocumentId { get; set; }
        public string PluginKey { get; set; }
        public string Url { get; set; }
        public bool UseInClientMigration { get; set; }

        /// <summary>
        /// The plug-in's settings as JSON text; a settings type of a plug-in is had by casting it.
        /// </summary>
        public string Settings { get; set; }
        public string Value { get; set; }
        public int Id { get; set; }
        public int RowVersion { get; set; }
        public byte RowStatus { get; set; }
        public string Guid { get; set; }
        public DateTime DateTimeModified { get; set; }
        public string TagSourceGuid { get; set; }
        public bool IsUpdateEnabled { get; set; }

        public int TagSourceInstanceId => Id;

        public static class ColumnNames
        {
            public const string Id = "Id";
            public const string ContentJson = "ContentJson";
            public const string InstanceDocumentVersion = "InstanceDocumentVersion";
        }
    }
}
