/*
 * Plain data holder describing one timeline on the migration target side: its identity, schema,
 * display, source and update settings, plus two open string-to-object dictionaries for extra
 * values. It has no behavior or validation, so callers fill and read the properties directly.
 */
using System;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public class ViewTimeline
    {
        public int TimelineId { get; set; }
        public string TimelineKey { get; set; }
        public string SchemaName { get; set; }
        public string BaseSchemaName { get; set; }
        public string DisplayName { get; set; }
        public int DisplayOrder { get; set; }
        public string SourceType { get; set; }
        public string SourceAddress { get; set; }
        public int UpdateInterval { get; set; }
        public string Timestamp { get; set; }
        public DateTime UpdatedUtcTime { get; set; }
        /// <summary>
        /// Neither this nor Data has an initializer, so both stay null until assigned, and readers
        /// must check before use.
        /// </summary>
        public Dictionary<string, object> Properties { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Description { get; set; }
        public bool Archived { get; set; }
        public string AssociatedResourceKey { get; set; }
        public bool Enabled { get; set; }
        public Dictionary<string, object> Data { get; set; }
    }
}
