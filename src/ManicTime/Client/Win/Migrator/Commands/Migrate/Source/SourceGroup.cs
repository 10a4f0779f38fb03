namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroup
    {
        /// <summary>
        /// Immutable group row; FolderId is null when the group belongs to no folder, and icon
        /// arrays are kept by reference rather than copied.
        /// </summary>
        public SourceGroup(int groupId, string displayName, int color, byte[] icon16, byte[] icon32, int? folderId, string textData, string key, bool deleteWhenNotUsed, bool skipColor)
        {
            GroupId = groupId;
            DisplayName = displayName;
            Color = color;
            Icon16 = icon16;
            Icon32 = icon32;
            FolderId = folderId;
            TextData = textData;
            Key = key;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            SkipColor = skipColor;
        }

        public int GroupId { get; }
        public string DisplayName { get; }
        public int Color { get; }
        public byte[] Icon16 { get; }
        public byte[] Icon32 { get; }
        public int? FolderId { get; }
        public string TextData { get; }
        public string Key { get; }
        public bool DeleteWhenNotUsed { get; }
        public bool SkipColor { get; }

        /// <summary>
        /// Builds a copy with only FolderId set to null, leaving the original instance unchanged;
        /// every other value, including the icon arrays, is shared.
        /// </summary>
        public SourceGroup WithoutFolder()
        {
            return new SourceGroup(GroupId, DisplayName, Color, Icon16, Icon32, null, TextData, Key, DeleteWhenNotUsed, SkipColor);
        }
    }

    /// <summary>
    /// Color is nullable here, unlike on groups and folders, so a group list may carry no color at
    /// all.
    /// </summary>
    public class SourceGroupList
    {
        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            GroupListId = groupListId;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            Color = color;
            // The array is stored by reference, so later changes by the caller show through
            // GroupIds.
            GroupIds = groupIds;
        }

        public int GroupListId { get; }
        public bool DeleteWhenNotUsed { get; }
        public int? Color { get; }
        public int[] GroupIds { get; }
    }
}
