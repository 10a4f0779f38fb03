using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Cached tags and tag combinations of one tag-source instance, keyed by the instance's new id.
    /// </summary>
    public class TagCombinationListDto
    {
        public int TagSourceInstanceId { get; set; }

        public TagCombinationDto[] TagCombinations { get; set; }

        public SourceTagSourceItem[] Tags { get; set; }
    }

    /// <summary>
    /// One tag combination of a tag source, its tags kept as one string.
    /// </summary>
    public class TagCombinationDto
    {
        public string TagSourceId { get; }

        public string TagSetString { get; }

        public TagCombinationDto(string tagSourceId, string tagSetString)
        {
            TagSourceId = tagSourceId;
            TagSetString = tagSetString;
        }
    }
}
