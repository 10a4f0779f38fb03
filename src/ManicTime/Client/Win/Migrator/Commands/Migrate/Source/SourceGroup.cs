using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Timelines.ChangeLogs;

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

        /// <summary>
        /// A row of the Categories table; the parameters are named as its columns.
        /// </summary>
        public SourceGroup(int id, string key, string name, int backgroundColor)
            : this(id, name, backgroundColor, null, null, null, null, key, false, false)
        {
        }

        /// <summary>
        /// A group with its statistics group (name, description) and that group's folder.
        /// </summary>
        public SourceGroup(int groupId, int? originalGroupId, string folderName, string name, DateTime startTime, DateTime endTime, string folderDescription, string description, int? previousGroupId, int? nextGroupId)
            : this(groupId, name, 0, null, null, null, null, null, false, false)
        {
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
        /// No query of the reader reads a group list of a group, so it stays null.
        /// </summary>
        public int? GroupListId { get; }

        public int Id => GroupId;
        public int SourceId => GroupId;
        public string Name => DisplayName;
        public string KeyHash => Key;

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

        /// <summary>
        /// One row of the ShortcutCategories table: one group of the list. The parameters are
        /// named as its columns.
        /// </summary>
        public SourceGroupList(int shortcutGroupId, int entryId)
            : this(shortcutGroupId, false, null, new[] { entryId })
        {
        }

        public SourceGroupList(int groupListId, int? parentGroupId, byte boxOrder, int[] groupIds)
            : this(groupListId, false, null, groupIds)
        {
        }

        public int GroupListId { get; }
        public bool DeleteWhenNotUsed { get; }
        public int? Color { get; }
        public int[] GroupIds { get; }

        public int Id => GroupListId;
        public int[] GroupIDs => GroupIds;

        /// <summary>
        /// The list's values in a change log: its groups by their new ids, in the list's order.
        /// Every group of the list must have a new id.
        /// </summary>
        public EntityValues GetEntityValues(Dictionary<int, int> groupsNewIDs)
        {
            return new EntityValues { [nameof(GroupIds)] = GroupIds.Select(id => groupsNewIDs[id]).ToArray() };
        }
    }
}
