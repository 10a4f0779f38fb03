namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// SerializedSettings stays an opaque string and is not parsed by this type.
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        public string ServiceProviderId { get; set; }
        public string Name { get; set; }
        public string[] StartingTags { get; set; }
        public bool IsApprovedTagSource { get; set; }
        public string SerializedSettings { get; set; }
        public int DocumentId { get; set; }
    }
}
