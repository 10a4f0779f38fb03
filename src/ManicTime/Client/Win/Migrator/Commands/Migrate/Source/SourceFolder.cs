namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        /// <summary>
        /// Immutable folder row read from the source database; values are stored exactly as passed,
        /// with no checks on null or empty strings.
        /// </summary>
        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            FolderId = folderId;
            DisplayName = displayName;
            Color = color;
            Key = key;
        }

        public int FolderId { get; }
        public string DisplayName { get; }
        public int Color { get; }
        public string Key { get; }
    }
}
