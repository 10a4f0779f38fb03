/*
 * Pairs a tag array with a notes string. The array is kept by reference, so later changes to it
 * show through Tags.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class TagNoteCombination
    {
        private readonly string[] _tags;
        private readonly string _notes;

        public string[] Tags => _tags;

        public string Notes => _notes;

        public TagNoteCombination( string[] tags, string notes )
        {
            _tags = tags;
            _notes = notes;
        }
    }
}
