/*
 * Reads group lists and the activities of one group from a SQL CE source database, returning each
 * as a lazily enumerated sequence. Each method opens its own connection through OpenConnection,
 * which stays open until enumeration finishes or the enumerator is disposed. The SQL is built by
 * joining integer ids into the query text. Group lists take two queries: group membership is read
 * in full into a lookup, then list rows are streamed and matched against it. Activities stream row
 * by row, and cancellation is checked before each query and between rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source {
    public partial class SourceDatabaseReader {
        /// <summary>
        /// The groupIds values are matched against GroupListID in both queries. No query runs until
        /// the caller starts enumerating.
        /// </summary>
        private IEnumerable<SourceGroupList> ReadWindowsGroupLists(CancellationToken cancellationToken, int[] groupIds) {
            var groupsSql = "select [GroupListID], [GroupID], [BoxOrder] from tblGroup where [GroupListID] in (" +
                            string.Join(",", groupIds) + ")";

            using (ScopeFactory.Begin("ReadGroupLists", null)) {
                cancellationToken.ThrowIfCancellationRequested();
                using (var sqlCeConnection = OpenConnection(cancellationToken)) {
                    // ToDictionary reads the whole tblGroup result before the second query runs on
                    // the same connection. Each list's group ids are sorted by BoxOrder, so rows
                    // (list 5, group 9, order 2) and (5, 7, 1) give 5 -> [7, 9].
                    var groupListLookup = SqlCeExecutor.ExecuteSql(sqlCeConnection, groupsSql)
                        .Select(x => new {
                            ListId = SqlCeExecutor.GetFieldValue<int>(x[0]),
                            GroupId = SqlCeExecutor.GetFieldValue<int>(x[1]),
                            BoxOrder = SqlCeExecutor.GetFieldValue<int>(x[2])
                        })
                        .GroupBy(x => x.ListId).ToDictionary(x => x.Key,
                            x => (from a in x orderby a.BoxOrder select a.GroupId).ToArray());

                    var groupListsSql = "select [GroupListID], [ParentGroupID], [BoxOrder] from tblGroupList where [GroupListID] in (" +
                                        string.Join(",", groupIds) + ")";
                    cancellationToken.ThrowIfCancellationRequested();

                    foreach (var row in SqlCeExecutor.ExecuteSql(sqlCeConnection, groupListsSql)) {
                        cancellationToken.ThrowIfCancellationRequested();
                        // A list with no rows in tblGroup has no key in the lookup and holds no
                        // groups.
                        yield return new SourceGroupList(
                            SqlCeExecutor.GetFieldValue<int>(row[0]),
                            SqlCeExecutor.GetFieldValue<int?>(row[1]),
                            SqlCeExecutor.GetFieldValue<byte>(row[2]),
                            groupListLookup.TryGetValue(SqlCeExecutor.GetFieldValue<int>(row[0]), out var listGroupIds) ? listGroupIds : new int[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns rows in StartTime order. Start and end are each built by ToDateTime from a time
        /// column and its offset column. A null Title or Tags stays null.
        /// </summary>
        public IEnumerable<SourceActivity> ReadActivitiesForGroup(CancellationToken cancellationToken, int groupId) {
            var sql = "select [ActivityID], [Title], [IsWorking], [Flags], " +
                      "[StartTime], [StartTimeOffset], " +
                      "[EndTime], [EndTimeOffset], " +
                      "[Tags] from tblActivity " +
                      string.Format("where GroupID = {0} order by StartTime", groupId);

            cancellationToken.ThrowIfCancellationRequested();
            using (var sqlCeConnection = OpenConnection(cancellationToken)) {
                // The scope is disposed when the first row arrives, so it spans only the query
                // execution and the first fetch. Setting it to null keeps the finally block from
                // disposing it again.
                var scope = ScopeFactory.Begin("ReadSourceActivity", null);
                try {
                    foreach (var row in SqlCeExecutor.ExecuteSql(sqlCeConnection, sql)) {
                        scope?.Dispose();
                        scope = null;

                        cancellationToken.ThrowIfCancellationRequested();
                        yield return new SourceActivity(
                            SqlCeExecutor.GetFieldValue<int>(row[0]),
                            SqlCeExecutor.GetFieldValueOrDefault<string>(row[1], null),
                            SqlCeExecutor.GetFieldValue<byte>(row[2]),
                            SqlCeExecutor.GetFieldValue<byte>(row[3]),
                            SqlCeExecutor.ToDateTime(SqlCeExecutor.GetFieldValue<double>(row[4]),
                                SqlCeExecutor.GetFieldValue<double>(row[5])),
                            SqlCeExecutor.ToDateTime(SqlCeExecutor.GetFieldValue<double>(row[6]),
                                SqlCeExecutor.GetFieldValue<double>(row[7])),
                            SqlCeExecutor.GetFieldValueOrDefault<string>(row[8], null));
                    }
                } finally {
                    // Covers a query that yields no rows or throws before the first row. It also
                    // runs if the caller stops enumerating early, because disposing the iterator
                    // executes the finally block.
                    scope?.Dispose();
                }
            }
        }
    }
}
