/*
 * Reads folder and group rows from a SQL Server Compact source database as lazily enumerated
 * sequences. Each method holds a busy indication from BusyIndicator, when one is set, and an
 * opened connection from sqlCompactDatabase for the whole enumeration. Both are released only when
 * the caller finishes or disposes the enumerator. The caller's values are joined into an IN list
 * inside the query text, and each result row is converted cell by cell into a SourceFolder or
 * SourceGroup. Cancellation is checked before connecting and again before each yielded row.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Enumerate all folders in source database
        /// </summary>
        public IEnumerable<SourceFolder> EnumerateSourceFolders(string[] folderNames, CancellationToken cancellation)
        {
            // Enumerate
            using (BusyIndicator?.RequestIndication(typeof(SourceDatabaseReader)))
            {
                // Because this is an iterator, nothing here runs until the first MoveNext, so
                // cancellation is observed when enumeration starts, not when the method is called.
                cancellation.ThrowIfCancellationRequested();
                using (SqlCeConnection sqlConnection = sqlCompactDatabase.GetOpenedSqlCeConnection(cancellation))
                {
                    // Each name passes through SanitizeName before being joined with commas, so
                    // two names become a two-item IN list.
                    string idList = string.Join(",", folderNames.Select(SanitizeName));

                    string sqlQuery = $"SELECT FolderID, ParentFolderID, Name, Description FROM Folders WHERE Name IN ({idList})";

                    // Cells arrive in SELECT order, so index 0 is FolderID and 1 is
                    // ParentFolderID, both read with ToInt.
                    foreach (object[] queryCells in sqlConnection.ExecuteCursorQuery(sqlQuery))
                    {
                        // Checking per row lets a long cursor stop between rows, and the exception
                        // unwinds through the using blocks, disposing the connection and the busy
                        // indication.
                        cancellation.ThrowIfCancellationRequested();
                        yield return new SourceFolder(
                            queryCells[0].ToInt(), 
                            queryCells[1].ToInt(), 
                            queryCells[2].ToStringOrNull(), 
                            queryCells[3].ToStringOrNull());
                    }
                }
            }
        }

        #region Source groups

        /// <summary>
        /// Enumerate source groups by their names
        /// </summary>
        public IEnumerable<SourceGroup> EnumerateSourceGroupsByFolders(string[] groupNames, CancellationToken cancellation)
        {
            using (BusyIndicator?.RequestIndication(typeof(SourceDatabaseReader)))
            {
                cancellation.ThrowIfCancellationRequested();
                using (SqlCeConnection sqlConnection = sqlCompactDatabase.GetOpenedSqlCeConnection(cancellation))
                {
                    // Build query
                    string idList = string.Join(",", groupNames.Select(SanitizeKey));
                    // The LEFT JOINs leave folder columns null when no folder matches, but the
                    // sg.FolderID filter drops groups without a statistics group. OriginalGroupID
                    // IS NULL means cell 1 is null in every returned row.
                    string sqlQuery =
                        $"SELECT GroupID, OriginalGroupID, f.Name, sg.Name, StartTime, EndTime, f.Description, sg.Description, PreviousGroupID, NextGroupID " +
                        $"FROM Groups AS g " +
                        $"      LEFT JOIN StatisticsGroups AS sg ON sg.StatisticsGroupID = g.StatisticsGroupID " +
                        $"      LEFT JOIN Folders AS f ON f.FolderID = sg.FolderID " +
                        $"WHERE sg.FolderID IN ({idList}) AND g.OriginalGroupID IS NULL";

                    // Enumerate items
                    foreach (object[] queryCells in sqlConnection.ExecuteCursorQuery(sqlQuery))
                    {
                        cancellation.ThrowIfCancellationRequested();
                        // Cells 2 and 3 are the folder and statistics group names, cells 6 and 7
                        // their descriptions, and cells 8 and 9 the previous and next group ids,
                        // which may be null.
                        yield return new SourceGroup(
                            queryCells[0].ToInt(),
                            queryCells[1].ToNullableInt(),
                            queryCells[2].ToStringOrNull(),
                            queryCells[3].ToStringOrNull(),
                            queryCells[4].ToDateTime(),
                            queryCells[5].ToDateTime(),
                            queryCells[6].ToStringOrNull(),
                            queryCells[7].ToStringOrNull(),
                            queryCells[8].ToNullableInt(),
                            queryCells[9].ToNullableInt());
                    }
                }
            }
        }

        /// <summary>
        /// Enumerate source groups by their ids
        /// </summary>
        public IEnumerable<SourceGroup> EnumerateSourceGroupsByGroupIds(int[] groupIds, CancellationToken cancellation)
        {
            using (BusyIndicator?.RequestIndication(typeof(SourceDatabaseReader)))
            {
                cancellation.ThrowIfCancellationRequested();
                using (SqlCeConnection sqlConnection = sqlCompactDatabase.GetOpenedSqlCeConnection(cancellation))
                {
                    // Build query
                    string idList = string.Join(",", groupIds);
                    // Ids are integers and are joined directly, so {3, 7} gives IN (3,7). Nothing
                    // filters on sg here, so a group without a statistics group is still returned,
                    // with null names and descriptions.
                    string sqlQuery =
                        $"SELECT GroupID, OriginalGroupID, f.Name, sg.Name, StartTime, EndTime, f.Description, sg.Description, PreviousGroupID, NextGroupID " +
                        $"FROM Groups AS g " +
                        $"      LEFT JOIN StatisticsGroups AS sg ON sg.StatisticsGroupID = g.StatisticsGroupID " +
                        $"      LEFT JOIN Folders AS f ON f.FolderID = sg.FolderID " +
                        $"WHERE GroupID IN ({idList}) AND g.OriginalGroupID IS NULL";

                    // Enumerate items
                    foreach (object[] queryCells in sqlConnection.ExecuteCursorQuery(sqlQuery))
                    {
                        cancellation.ThrowIfCancellationRequested();
                        // The column-to-argument mapping matches the by-folders method, so both
                        // produce SourceGroup values in the same shape.
                        yield return new SourceGroup(
                            queryCells[0].ToInt(),
                            queryCells[1].ToNullableInt(),
                            queryCells[2].ToStringOrNull(),
                            queryCells[3].ToStringOrNull(),
                            queryCells[4].ToDateTime(),
                            queryCells[5].ToDateTime(),
                            queryCells[6].ToStringOrNull(),
                            queryCells[7].ToStringOrNull(),
                            queryCells[8].ToNullableInt(),
                            queryCells[9].ToNullableInt());
                    }
                }
            }
        }

        #endregion
    }
}
