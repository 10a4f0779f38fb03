/*
 * Reads rows from the source database's tag table and yields each one as a SourceFolder. All three
 * readers follow the same pattern: check cancellation, open a named scope and a connection, run
 * one query, then convert each row while checking cancellation again. Because each reader is an
 * iterator, nothing runs until enumeration starts. The connection and scope stay open until
 * enumeration finishes or the enumerator is disposed.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
#region

using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

#endregion

public partial class SourceDatabaseReader
{
    public IEnumerable<SourceFolder> ReadFoldersByGroupId(CancellationToken cancellationToken, int groupId)
    {
        // This runs at the first MoveNext, not when the method is called, because the method is an
        // iterator.
        cancellationToken.ThrowIfCancellationRequested();
        using (ScopeFactory.Create("ReadFolders", null))
        {
            using (SqlCeConnection connection = this.CreateConnection(cancellationToken))
            {
                // The group id is formatted straight into the IN list, so groupId 5 gives the
                // filter tag_group_id in (5).
                string sql = string.Format("SELECT id, guid, name, color, active_color, tag_group_id, markable, rules, keywords_immediately, rule_text, client_id, is_special FROM tag WHERE id <> 9 and tag_group_id in ({0})", groupId);
                foreach (object[] row in Connection.Query(connection, sql, new KeyValuePair<string, object>[0]))
                {
                    // Checking per row lets a long read stop between yields, and cancellation
                    // shows up as an exception from MoveNext.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(Conversion.ToInt(row[0]), Conversion.ToString(row[1]), Conversion.ToInt(row[2]), Conversion.ToString(row[3]));
                }
            }
        }
    }

    public IEnumerable<SourceFolder> ReadClientFoldersByName(CancellationToken cancellationToken, string[] folderNames)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (ScopeFactory.Create("ReadFolders", null))
        {
            using (SqlCeConnection connection = this.CreateConnection(cancellationToken))
            {
                // One placeholder per name, so two names give @name0 and @name1, and the names go
                // in as parameters rather than SQL text.
                string[] parameterNames = folderNames.Select((name, index) => "@name" + index).ToArray();
                // Each placeholder is paired with the name at the same index, so both arrays must
                // keep the same order.
                KeyValuePair<string, object>[] parameters = folderNames.Select((name, index) => new KeyValuePair<string, object>(parameterNames[index], name)).ToArray();
                string sql = string.Format("SELECT id, rules, keywords_immediately, name, color, client_id, is_special, active_color FROM tag WHERE name IN ({0})", string.Join(",", parameterNames));
                foreach (object[] row in Connection.Query(connection, sql, parameters))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(Conversion.ToInt(row[0]), Conversion.ToString(row[1]), Conversion.ToInt(row[2]), Conversion.ToString(row[3]));
                }
            }
        }
    }

    public IEnumerable<SourceFolder> ReadFolders(CancellationToken cancellationToken, int[] folderIds)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (ScopeFactory.Create("ReadFolders", null))
        {
            using (SqlCeConnection connection = this.CreateConnection(cancellationToken))
            {
                // The ids are joined into the IN list as integers, so [3, 7] gives id in (3,7).
                string sql = "SELECT id, guid, name, color, active_color, markable, rules, keywords_immediately, rule_text, client_id, is_special FROM tag WHERE id <> 9 and id in (" + string.Join(",", folderIds) + ")";
                foreach (object[] row in Connection.Query(connection, sql, new KeyValuePair<string, object>[0]))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(Conversion.ToInt(row[0]), Conversion.ToString(row[1]), Conversion.ToInt(row[2]), Conversion.ToString(row[3]));
                }
            }
        }
    }
}
}
