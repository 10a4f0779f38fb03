/*
 * Immutable record of one activity read from a source database. It is built either from named
 * fields or from a row of a timeline's Entries table.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceActivity
    {
        private readonly int _activityId;
        private readonly string _displayName;
        private readonly int? _groupId;
        private readonly int? _groupListId;
        private readonly DateTimeOffset _startTime;
        private readonly DateTimeOffset _endTime;
        private readonly string _textData;

        public int ActivityId => _activityId;
        public string DisplayName => _displayName;
        public int? GroupId => _groupId;
        public int? GroupListId => _groupListId;
        public DateTimeOffset StartTime => _startTime;
        public DateTimeOffset EndTime => _endTime;
        public string TextData => _textData;

        /// <summary>
        /// Values are stored as given, and nothing checks that the end time follows the start time.
        /// </summary>
        public SourceActivity(
            int activityId,
            string displayName,
            int? groupId,
            int? groupListId,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            string textData
        )
        {
            _activityId = activityId;
            _displayName = displayName;
            _groupId = groupId;
            _groupListId = groupListId;
            // When the object is built from an Entries row, these times arrive implicitly
            // converted from DateTime. A Utc kind gets offset zero, while a Local or Unspecified
            // kind gets the local zone's offset.
            _startTime = startTime;
            _endTime = endTime;
            _textData = textData;
        }

        /// <summary>
        /// A row of a timeline's Entries table; the parameters are named as its columns. The group
        /// is the row's category, and ApplicationInfo holds the text data.
        /// </summary>
        public SourceActivity(int id, DateTime start, DateTime end, string caption, int? categoryId, string applicationInfo)
            : this(id, caption, categoryId, null, start, end, applicationInfo)
        {
        }

        /// <summary>
        /// Id, GroupID and GroupListID return the same fields as ActivityId, GroupId and
        /// GroupListId. GroupListID is null for any activity built from an Entries row.
        /// </summary>
        public int Id => _activityId;
        public int? GroupID => _groupId;
        public int? GroupListID => _groupListId;
    }
}
