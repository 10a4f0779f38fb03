namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// A FreshBooks record of the time entries posted for one project on one day: read by its
    /// columns, or from its JSON with the ids of its own columns.
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public const string TableName = "FreshBooksDailyTimeEntryPerProject";

        public SourceFreshBooksDailyTimeEntryPerProjectDocument()
        {
        }

        public SourceFreshBooksDailyTimeEntryPerProjectDocument(int id, string date, bool postOnly)
        {
            Id = id;
            Date = date;
            PostOnly = postOnly;
        }

        public int? Id { get; set; }
        public int? TimelineId { get; set; }
        public string Date { get; set; }
        public bool PostOnly { get; set; }
        public string ProjectId { get; set; }
        public string[] PluginOwnedTimeEntryIds { get; set; }

        public static class ColumnNames
        {
            public const string Id = "Id";
            public const string Date = "Date";
            public const string PostOnly = "PostOnly";
        }
    }
}
