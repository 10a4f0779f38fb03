/*
 * A tag shortcut record tying tag groups and notes to a single character key.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public class SourceTagShortcut
    {
        public string[] TagGroups { get; set; }
        public string Notes { get; set; }
        public char Key { get; set; }
    }
}
