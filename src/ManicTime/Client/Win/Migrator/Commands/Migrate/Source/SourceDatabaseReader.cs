/*
 * Reads a SQL Server Compact database for migration: its timelines, folders, groups, per-timeline
 * activities, statistics, timesheets and tag shortcuts, plus JSON values kept in the
 * ClientConfiguration table. Each public method opens its own connection through OpenConnection
 * and, in most methods, a ConsoleEntry.Info scope. Both are disposed when the call ends, or for
 * sequence methods when enumeration ends. Methods that return sequences are iterators, so their
 * queries run only when the result is enumerated. Single-value methods read one configuration
 * value and deserialize it with Json.NET using GetJsonSettings. No state is shared apart from the
 * read-only connection string, so the methods need no particular call order.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Set only in the constructor. It is the only instance state, so a single reader can serve
        /// any number of calls in any order.
        /// </summary>
        private readonly string connectionString;

        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // The path is wrapped in double quotes. The password part is left out entirely when
            // the password is null or empty. In a non-empty password every double quote is doubled
            // so it stays inside the quoted value, so a"b becomes Password="a""b".
            connectionString =
                $"Data Source=\"{databasePath}\";Persist Security Info=False;{(string.IsNullOrEmpty(databasePassword) ? string.Empty : $"Password=\"{databasePassword.Replace("\"", "\"\"")}\"")}";
        }

        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Reading database settings"))
            using (var file = OpenConnection(cancellationToken))
            {
                // Cancellation is checked once, after the connection is open and before the query
                // runs.
                cancellationToken.ThrowIfCancellationRequested();
                // language=sql
                var sql = "SELECT [ConfigurationValue] FROM [ClientConfiguration] WHERE [ConfigurationKey] = @ConfigurationKey";

                // The key is passed as the @ConfigurationKey parameter, while the other
                // configuration readers below put their key in the SQL text as a literal.
                var json = file.ExecuteScalar<string>(sql, new KeyValuePair<string, object>("ConfigurationKey", "DatabaseSettings"));
                // A null result returns null without calling the deserializer. Otherwise the whole
                // value is deserialized into the settings object.
                return json == null
                    ? null
                    : JsonConvert.DeserializeObject<SourceDatabaseSettings>(json, GetJsonSettings());
            }
        }

        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            // As an iterator, this method does nothing until the first MoveNext, not even the
            // console entry or the connection. The connection then stays open until the rows run
            // out or the enumerator is disposed, and foreach disposes it. Every other sequence
            // method here behaves the same way except GetActivities.
            using (ConsoleEntry.Info("Timelines"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Id], [Key], [Name], [Color], [Position], [ShortcutGroupId] FROM [Timelines] ORDER BY [Position] ASC";
                // Rows arrive in ascending Position order. Rows with equal Position come in
                // whatever order the engine returns.
                foreach (var timeline in file.Query<SourceTimeline>(sql))
                {
                    yield return timeline;
                }
            }
        }

        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Folders"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Id], [Position], [Key], [Name], [Pattern], [BackgroundColor], [ApplicationName], [Caption] FROM [TimelineDefinitions] WHERE [TimelineId] = @TimelineId";
                // There is no ORDER BY, so the folders of a timeline come in no guaranteed order.
                // Position is read so that order can be restored from it.
                foreach (var folder in file.Query<SourceFolder>(sql,
                    new KeyValuePair<string, object>("TimelineId", timelineId)))
                {
                    yield return folder;
                }
            }
        }

        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Folders"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Id], [Position], [Key], [Name], [Pattern], [BackgroundColor], [ApplicationName], [Caption] FROM [TimelineDefinitions] WHERE [Id] IN @Ids";
                // Same columns as the timeline overload, but only folders whose Id is in the given
                // array are returned. The whole array goes in as the single @Ids parameter.
                foreach (var folder in file.Query<SourceFolder>(sql,
                    new KeyValuePair<string, object>("Ids", folderIds)))
                {
                    yield return folder;
                }
            }
        }

        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Folders"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Id], [Position], [Key], [Name], [Pattern], [BackgroundColor], [ApplicationName], [Caption] FROM [TimelineDefinitions] WHERE [Key] IN @Keys";
                // Same as the id overload, but rows are matched on the Key column through the
                // @Keys parameter.
                foreach (var folder in file.Query<SourceFolder>(sql,
                    new KeyValuePair<string, object>("Keys", folderKeys)))
                {
                    yield return folder;
                }
            }
        }

        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Groups"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Id], [Key], [Name], [BackgroundColor], [Position] FROM [Categories] WHERE [Id] IN @Ids";
                // Returns the groups from the Categories table whose Id is in the given array,
                // with no guaranteed order.
                foreach (var group in file.Query<SourceGroup>(sql,
                    new KeyValuePair<string, object>("Ids", groupIds)))
                {
                    yield return group;
                }
            }
        }

        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Groups"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Id], [Key], [Name], [BackgroundColor], [Position] FROM [Categories] WHERE [Key] IN @Keys";
                // Same as the id overload, but rows are matched on Key.
                foreach (var group in file.Query<SourceGroup>(sql,
                    new KeyValuePair<string, object>("Keys", groupKeys)))
                {
                    yield return group;
                }
            }
        }

        public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
        {
            // GroupBy reads every row of the query before it yields the first list, so this method
            // does not stream rows one by one. Each list is rebuilt from its Id, false, null and
            // the joined group ids. For example, two rows of list 7 followed by one row of list 9
            // give two lists: 7 with two group ids and 9 with one. An id with no rows produces no
            // list.
            using (ConsoleEntry.Info("GroupLists"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [ShortcutGroupId], [EntryId], [Position] FROM [ShortcutCategories] WHERE [ShortcutGroupId] IN @Ids ORDER BY [ShortcutGroupId], [Position]";
                // Each row holds one group of a list, so the rows of a list are joined into one,
                // its groups in position order.
                foreach (var groupList in file.Query<SourceGroupList>(sql,
                    new KeyValuePair<string, object>("Ids", groupListIds))
                    .GroupBy(x => x.Id, (id, rows) => new SourceGroupList(id, false, null, rows.SelectMany(x => x.GroupIds).ToArray())))
                {
                    yield return groupList;
                }
            }
        }

        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Counting activities"))
            using (var file = OpenConnection(cancellationToken))
            {
                // Checked once before the count query runs.
                cancellationToken.ThrowIfCancellationRequested();
                // language=sql
                var sql = $"SELECT COUNT(*) FROM [Entries{timelineId}]";
                // Counts every row in that table, with no filter.
                return file.ExecuteScalar<int>(sql);
            }
        }

        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            // Activities are read in pages of 10,000 rows, so the whole table is never in memory
            // at once. Each page opens a new connection and closes it before any row is yielded,
            // so a slow consumer holds no connection.
            var offset = 0;
            var pageSize = 10000;
            while (true)
            {
                List<SourceActivity> page;
                using (ConsoleEntry.Info("Activities", "Reading page"))
                using (var file = OpenConnection(cancellationToken))
                {
                    // language=sql
                    var sql = $"SELECT [Id], [Start], [End], [Duration], [Caption], [DocumentPath], [ApplicationName], [Comment], [ApplicationInfo], [CategoryId], [TimeImported], [DataStreamsVersion] FROM [Entries{timelineId}] ORDER BY [Id] OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY";
                    // ORDER BY [Id] keeps the row order the same across queries, so OFFSET skips
                    // exactly the rows already returned. ToList loads the full page before the
                    // connection is disposed.
                    page = file.Query<SourceActivity>(sql,
                        new KeyValuePair<string, object>("Offset", offset),
                        new KeyValuePair<string, object>("PageSize", pageSize)).ToList();
                }
                
                foreach (var activity in page)
                {
                    // Cancellation is checked before each row is handed out, not only between
                    // pages.
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return activity;
                }

                // A short page means the end of the table. For example, 25,000 rows give pages of
                // 10,000, 10,000 and 5,000 and stop after the third. With exactly 20,000 rows a
                // third query returns 0 rows and then stops. An empty table stops after one query.
                if (page.Count < pageSize)
                {
                    break;
                }

                // The offset grows by one page each time: 0, then 10,000, then 20,000 and so on.
                offset += pageSize;
            }
        }

        public void AssertPassword(CancellationToken cancellationToken)
        {
            // Returns normally when OpenConnection does not throw and the token is not cancelled.
            // No query is run, and the connection is disposed at once.
            using (var file = OpenConnection(cancellationToken))
            {
                // just opening the connection should raise an exception
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("GroupStatistics"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Name] FROM [Statistics] GROUP BY [Name] ORDER BY [Name]";
                // GROUP BY on Name yields each distinct statistics name once, sorted by name. Each
                // name becomes an object with only Key set.
                foreach (var statistics in file.Query<string>(sql).Select(name => new SourceDbGroupStatistics
                {
                    Key = name
                }))
                {
                    yield return statistics;
                }
            }
        }

        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Top statistics"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [Name] FROM [Statistics] WHERE [IsTop] = 1 GROUP BY [Name] ORDER BY [Name]";
                // Only names that have at least one row with IsTop equal to 1 appear, each once
                // and sorted.
                foreach (var statistics in file.Query<string>(sql).Select(name => new SourceDbTopStatistics { Key = name }))
                {
                    yield return statistics;
                }
            }
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("GroupStatisticsGroup"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql = "SELECT [GroupName], [Name] FROM [Statistics] WHERE [GroupName] IS NOT NULL GROUP BY [GroupName], [Name] ORDER BY [GroupName], [Name]";
                // Yields distinct (GroupName, Name) pairs, so a name can appear under several
                // groups. Rows with a null GroupName are left out.
                foreach (var group in file.Query<SourceDbGroupStatisticsGroup>(sql))
                {
                    yield return group;
                }
            }
        }

        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Statistics"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql =
                    "SELECT [Name], [Plugin], [Interval], [Starts], [Period], [PeriodType], [GroupName], [ViewStyle], [Position], [OffsetMonths], [OffsetYears], [Selections], [Note] FROM [Statistics] ORDER BY [Name], [Position]";
                // Returns every statistics row, sorted by Name and then Position. Rows that share
                // a name are therefore adjacent and in position order.
                foreach (var statistics in file.Query<SourceDbStatistics>(sql))
                {
                    yield return statistics;
                }
            }
        }

        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Statistics groups"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql =
                    "SELECT [Name], [InternalSearch], [ExternalSearch], [IsExpanded] FROM [StatisticsGroups] ORDER BY [Name]";
                // Returns every row of StatisticsGroups, sorted by name.
                foreach (var group in file.Query<SourceDbStatisticsGroup>(sql))
                {
                    yield return group;
                }
            }
        }

        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("Timesheets"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql =
                    "SELECT [Timelines], [Start], [End], [BreaksTime], [Synced], [JsonMetaData] FROM [Timesheets] ORDER BY [Start]";
                // Returns every timesheet row, sorted by Start, earliest first.
                foreach (var timesheet in file.Query<SourceTimeSheet>(sql))
                {
                    yield return timesheet;
                }
            }
        }

        public IEnumerable<SourceTagShortcut> GetTagShortcutsFromColumns(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("TagShortcuts"))
            using (var file = OpenConnection(cancellationToken))
            {
                // language=sql
                var sql =
                    "SELECT [ShortcutKey], [Name], [Tag], [SortingOrder], [IdGroup], [Note], [NoteImportant] FROM [TagShortcuts] WHERE [Tag] IS NOT NULL ORDER BY [IdGroup], [SortingOrder]";
                // Rows with a null Tag are skipped. The rest are sorted by IdGroup and then
                // SortingOrder, so the shortcuts of one group arrive together and in their sorting
                // order.
                foreach (var tagShortcut in file.Query<SourceTagShortcut>(sql))
                {
                    yield return tagShortcut;
                }
            }
        }

        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("PinnedTags"))
            using (var file = OpenConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // language=sql
                var sql = "SELECT [ConfigurationValue] FROM [ClientConfiguration] WHERE [ConfigurationKey] = 'PinnedTagsConfiguration'";
                // The key is a literal in the SQL. No parameter is passed.
                var json = file.ExecuteScalar<string>(sql);
                // A null result returns null rather than an empty array.
                if (json == null)
                {
                    return null;
                }

                // The stored value is a whole document, but only its PinnedTags array is returned.
                return JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(json, GetJsonSettings())
                    .PinnedTags;
            }
        }

        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("LastActiveTagController"))
            using (var file = OpenConnection(cancellationToken))
            {
                // Same pattern as the pinned tags: one stored JSON value is read by a literal key,
                // after a single cancellation check.
                cancellationToken.ThrowIfCancellationRequested();
                // language=sql
                var sql = "SELECT [ConfigurationValue] FROM [ClientConfiguration] WHERE [ConfigurationKey] = 'LastActiveTagController'";
                var json = file.ExecuteScalar<string>(sql);
                // A null result returns null. Otherwise the whole value is deserialized into the
                // controller object.
                if (json == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<SourceLastActiveTagController>(json, GetJsonSettings());
            }
        }

        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("LastStopwatchTag"))
            using (var file = OpenConnection(cancellationToken))
            {
                // Reads the LastStopwatchTag value, with the same cancellation check as the other
                // configuration readers.
                cancellationToken.ThrowIfCancellationRequested();
                // language=sql
                var sql = "SELECT [ConfigurationValue] FROM [ClientConfiguration] WHERE [ConfigurationKey] = 'LastStopwatchTag'";
                var json = file.ExecuteScalar<string>(sql);
                // A null result returns null without deserializing.
                if (json == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<SourceLastStopwatchTag>(json, GetJsonSettings());
            }
        }

        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using (ConsoleEntry.Info("LastTimerDurations"))
            using (var file = OpenConnection(cancellationToken))
            {
                // Reads the LastTimerDurations value, checking cancellation once after the
                // connection opens.
                cancellationToken.ThrowIfCancellationRequested();
                // language=sql
                var sql = "SELECT [ConfigurationValue] FROM [ClientConfiguration] WHERE [ConfigurationKey] = 'LastTimerDurations'";
                var json = file.ExecuteScalar<string>(sql);
                if (json == null)
                {
                    return null;
                }

                // The whole JSON value is deserialized with the shared settings from
                // GetJsonSettings.
                return JsonConvert.DeserializeObject<SourceLastTimerDurations>(json, GetJsonSettings());
            }
        }
    }
}
