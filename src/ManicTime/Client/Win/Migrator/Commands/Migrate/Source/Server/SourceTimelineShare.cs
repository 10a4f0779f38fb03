/*
 * Gives a shared timeline's row the shape that Connection.Query maps into. TableName and the two
 * constant sets name the columns a query can select, and Map matches constructor parameters and
 * properties to columns by name, ignoring case.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A timeline shared through a server, read by its columns; dates and times are kept as text.
    /// </summary>
    public class SourceTimelineShare
    {
        public const string TableName = "TimelineShares";

        public SourceTimelineShare()
        {
        }

        /// <summary>
        /// Map picks this constructor only when the row has a column for every parameter name.
        /// Otherwise it uses the parameterless constructor, then sets the properties named as
        /// columns.
        /// </summary>
        public SourceTimelineShare(int id, string guid, string timelineGuid, string fromDateTime, string toDateTime, string name, string user, string timeCreated, bool isActive)
        {
            Id = id;
        }

        public int Id { get; set; }
        public int UserInfoFileId { get; set; }
        public int TimelineId { get; set; }
        /// <summary>
        /// A NULL column leaves these nullable properties null, whereas a NULL in Id or TimelineId
        /// becomes 0.
        /// </summary>
        public int? Level { get; set; }
        public int? OwnerUserInfoFileId { get; set; }

        public static class ColumnNames
        {
            public const string Id = "Id";
            public const string Guid = "Guid";
            public const string TimelineGuid = "TimelineGuid";
            public const string FromDateTime = "FromDateTime";
            public const string ToDateTime = "ToDateTime";
            public const string Name = "Name";
            public const string User = "User";
            public const string TimeCreated = "TimeCreated";
            public const string IsActive = "IsActive";
        }

        /// <summary>
        /// These names match the properties, while ColumnNames matches the constructor's
        /// parameters.
        /// </summary>
        public static class Columns
        {
            public const string Id = "Id";
            public const string UserInfoFileId = "UserInfoFileId";
            public const string TimelineId = "TimelineId";
            public const string Level = "Level";
            public const string OwnerUserInfoFileId = "OwnerUserInfoFileId";
        }
    }
}
