using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A server's row or one of its stored documents: read by columns, from the Server table, or
    /// from its JSON with the id of its own column.
    /// </summary>
    public class SourceServerDocument
    {
        public const string TableName = "ServerDocuments";

        public SourceServerDocument()
        {
        }

        public SourceServerDocument(int serverId, int instancedDocumentTypeId, string instanceDocumentJson, int version, string guid, string lastSubscribed)
        {
            Guid = guid;
        }

        public int Id { get; set; }
        public int RowVersion { get; set; }
        public byte RowStatus { get; set; }
        public string Guid { get; set; }
        public DateTime DateTimeModified { get; set; }
        public string NotificationGuid { get; set; }

        public static class ColumnNames
        {
            public const string ServerId = "ServerId";
            public const string InstanceDocumentTypeId = "InstanceDocumentTypeId";
            public const string InstanceDocumentJson = "InstanceDocumentJson";
            public const string InstanceDocumentVersion = "InstanceDocumentVersion";
            public const string InstanceDocumentGuid = "InstanceDocumentGuid";
            public const string LastSubscribed = "LastSubscribed";
        }
    }
}
