namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags
{
    /// <summary>
    /// The pinned tags setting as stored in JSON.
    /// </summary>
    public class SourcePinnedTagsDocument
    {
        public SourcePinnedTag[] PinnedTags { get; set; }
    }

    /// <summary>
    /// One pinned tag.
    /// </summary>
    public class SourcePinnedTag
    {
    }
}
