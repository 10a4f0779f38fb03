using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceTimeline
    {
        /// <summary>
        /// Immutable timeline row; every string is kept exactly as read, and none is checked for
        /// null.
        /// </summary>
        public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string sourceAddress, int updateInterval, string textData)
        {
            TimelineId = timelineId;
            TypeName = typeName;
            DisplayName = displayName;
            DisplayOrder = displayOrder;
            GenericTypeName = genericTypeName;
            SourceTypeName = sourceTypeName;
            SourceAddress = sourceAddress;
            UpdateInterval = updateInterval;
            TextData = textData;
        }

        /// <summary>
        /// A row of the Timelines table read with all its columns. The original timeline is taken
        /// as the parent.
        /// </summary>
        public SourceTimeline(int id, string name, string description, int type, byte[] timelineIcon, int? dataSourceId, int? dataSourceTypeId, int? originalTimelineId, bool isReadonly)
            : this(id, null, name, 0, null, null, null, 0, null)
        {
            Description = description;
            ParentTimelineId = originalTimelineId;
        }

        /// <summary>
        /// A row of the Timelines table as GetTimelines reads it; the parameters are named as its
        /// columns. The timeline's key is its schema.
        /// </summary>
        public SourceTimeline(int id, string key, string name, int position)
            : this(id, key, name, position, null, null, null, 0, null)
        {
            Key = key;
        }

        public static class Columns
        {
            public const string Id = "Id";
            public const string Name = "Name";
            public const string Description = "Description";
            public const string Type = "Type";
            public const string TimelineIcon = "TimelineIcon";
            public const string DataSourceId = "DataSourceId";
            public const string DataSourceTypeId = "DataSourceTypeId";
            public const string OriginalTimelineId = "OriginalTimelineId";
            public const string IsReadonly = "IsReadonly";
        }

        public int TimelineId { get; }
        public string TypeName { get; }
        public string DisplayName { get; }
        public int DisplayOrder { get; }
        public string GenericTypeName { get; }
        public string SourceTypeName { get; }
        public string SourceAddress { get; }
        public int UpdateInterval { get; }
        public string TextData { get; }
        public string Key { get; }
        public string Description { get; }
        public int? ParentTimelineId { get; }

        /// <summary>
        /// No query of the reader reads a creation time, an archived or an enabled flag, so these
        /// keep their defaults.
        /// </summary>
        public DateTime CreatedAt { get; }
        public bool Archived { get; }
        public bool Enabled { get; }

        public int Id => TimelineId;
        public string TimelineKey => Key;
        public string SchemaName => TypeName;

        public string GetSchemaName() => SchemaName;
        public string GetSourceType() => SourceTypeName;
        public string GetSourceAddress() => SourceAddress;
        public string GetTextData() => TextData;
    }
}
