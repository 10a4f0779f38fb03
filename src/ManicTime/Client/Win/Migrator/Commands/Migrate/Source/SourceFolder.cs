/*
 * Holds one folder read from the source database, built from any of three row shapes that all pass
 * into the first constructor; Id and SourceId both return FolderId.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceFolder
    {
        public SourceFolder(int folderId, string displayName, int color, string key)
        {
            FolderId = folderId;
            DisplayName = displayName;
            Color = color;
            Key = key;
        }

        /// <summary>
        /// A row of the TimelineDefinitions table; the parameters are named as its columns.
        /// </summary>
        public SourceFolder(int id, string key, string name, int backgroundColor)
            : this(id, name, backgroundColor, key)
        {
        }

        /// <summary>
        /// The parent id and description are dropped, so such a folder gets color 0 and a null key.
        /// </summary>
        public SourceFolder(int folderId, int parentFolderId, string name, string description)
            : this(folderId, name, 0, null)
        {
        }

        public int FolderId { get; }
        public string DisplayName { get; }
        public int Color { get; }
        public string Key { get; }

        public int Id => FolderId;
        public int SourceId => FolderId;
    }
}
