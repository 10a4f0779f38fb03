/*
 * Describes one tag source instance for the target store. Its id, update time and timestamp are
 * read-only and set only by the eight-argument constructor. TagSourceInstanceDatabase calls that
 * constructor with values from store metadata.
 */
using System;
using System.Dynamic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDocument
    {
        public int TagSourceInstanceId => _tagSourceInstanceId;

        public string ServiceProviderId { get; set; }

        public string Name { get; set; }

        public string[] StartingTags { get; set; }

        public bool IsApprovedTagSource { get; set; }

        /// <summary>
        /// An ExpandoObject lets each provider keep its own set of setting fields.
        /// </summary>
        public ExpandoObject Settings { get; set; }

        public string PluginKey { get; set; }

        public string Url { get; set; }

        public bool UseInClientMigration { get; set; }

        public DateTime UpdatedUtcTime => _updatedUtcTime;

        public string Timestamp => _timestamp;

        /// <summary>
        /// Leaves the id at 0, the update time at DateTime.MinValue and the timestamp null.
        /// </summary>
        public TagSourceInstanceDocument()
        { }

        /// <summary>
        /// PluginKey, Url and UseInClientMigration are not set here and must be assigned
        /// afterwards, as the database's metadata hook does.
        /// </summary>
        public TagSourceInstanceDocument(
            int tagSourceInstanceId,
            string serviceProviderId,
            string name,
            string[] startingTags,
            bool isApprovedTagSource,
            ExpandoObject settings,
            DateTime updatedUtcTime,
            string timestamp)
        {
            _tagSourceInstanceId = tagSourceInstanceId;
            ServiceProviderId = serviceProviderId;
            Name = name;
            StartingTags = startingTags;
            IsApprovedTagSource = isApprovedTagSource;
            Settings = settings;
            _updatedUtcTime = updatedUtcTime;
            _timestamp = timestamp;
        }

        private readonly int _tagSourceInstanceId;
        private readonly DateTime _updatedUtcTime;
        private readonly string _timestamp;
    }
}
