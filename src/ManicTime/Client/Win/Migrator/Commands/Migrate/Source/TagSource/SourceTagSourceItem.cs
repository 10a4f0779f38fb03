/*
 * One tag source entry: a set of tags with its notes.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceItem
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
