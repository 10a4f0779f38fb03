namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Timestamp is kept as text rather than as a parsed date.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        public SourceTagSourceItem[] Tags { get; set; }
        public string Timestamp { get; set; }
        public int TagSourceInstanceId { get; set; }
    }
}
