namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// One cached tag combination of a tag source, its tags kept as one string.
    /// </summary>
    public class SourceTagCombination
    {
        public string TagSourceId { get; set; }
        public string TagSetString { get; set; }
    }

    /// <summary>
    /// The cached data of a tag source instance, read from its JSON.
    /// </summary>
    public class SourceTagSourceInstanceCacheData
    {
    }
}
