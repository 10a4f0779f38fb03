namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    /// <summary>
    /// One tag shortcut of the new settings, stored under "TagShortcuts".
    /// </summary>
    public class TagShortcut
    {
        public string[] Tags { get; set; }

        public string Notes { get; set; }

        public char Key { get; set; }
    }
}
