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

        public int TimelineId { get; }
        public string TypeName { get; }
        public string DisplayName { get; }
        public int DisplayOrder { get; }
        public string GenericTypeName { get; }
        public string SourceTypeName { get; }
        public string SourceAddress { get; }
        public int UpdateInterval { get; }
        public string TextData { get; }
    }
}
