/*
 * Seeds an old database with SQL rows, runs the built migrator on it, then checks the JSON
 * documents in the new core database and the values the run leaves in the settings file. Migrate
 * gives each test its own folder and reads the settings file only after the run. It has to,
 * because Migration.Documents finds the core database through the "DatabaseConnection" value
 * stored there. The server, server setting and tag source rows are shared constants that the tests
 * concatenate in different combinations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Migrator.Tests
{
    /// <summary>
    /// The timesheets and the user's other items, migrated through the start and read back from
    /// the new core database and the settings file.
    /// </summary>
    public class OtherItemsMigrationTests
    {
        // Two servers: the first by id is the primary one.
        private const string Servers = @"
INSERT INTO [Server] ([ID], [rowversion], [RowStatus], [Guid], [DateTimeModified], [NotificationGuid]) VALUES
    (1, 1, 0, 'server-one', '2020-01-01 00:00:00', 'n1'), (2, 1, 0, 'server-two', '2020-01-01 00:00:00', 'n2');";

        /// <summary>
        /// Enables server 1 and disables server 2. The tests expect the enabled server to become
        /// the auto tag rule's server and the other servers to go into the
        /// "DefaultDisplayFromDate.Server" list by their Guid column, while the number 3 stays in
        /// the settings file.
        /// </summary>
        private const string ServerSettings = @"
INSERT INTO [ApplicationSettings] VALUES ('DefaultDisplayFromDate.Server',
    '{""DefaultDisplayFromDate"":3,""Servers"":[{""ServerId"":1,""Enabled"":true},{""ServerId"":2,""Enabled"":false}]}');";

        /// <summary>
        /// Instance 7 points at server 1 and instance 8 at server 2 through a JSON string nested in
        /// Settings. Each cache row names its instance by TagSourceInstanceId, so the tests can
        /// check that an instance and its cache are kept or dropped together.
        /// </summary>
        private const string ServerTagSources = @"
INSERT INTO [TagSourceInstanceDocuments] VALUES
    (7, '{""PluginKey"":""ServerTagSource"",""Name"":""Primary server tags"",""Settings"":""{\""ServerId\"":1}""}', 1),
    (8, '{""PluginKey"":""ServerTagSource"",""Name"":""Other server tags"",""Settings"":""{\""ServerId\"":2}""}', 1);
INSERT INTO [TagSourceInstanceCacheDocuments] VALUES
    (1, '{""TagSourceInstanceId"":7,""Tags"":[{""Tags"":[""Client""]}],""TagCombinations"":[{""TagSourceId"":""a"",""TagSetString"":""Client, Project""}]}'),
    (2, '{""TagSourceInstanceId"":8,""Tags"":[],""TagCombinations"":[{""TagSourceId"":""b"",""TagSetString"":""Other""}]}');";

        [Fact]
        public void MigratesEachItemIntoTheNewStorage()
        {
            // Besides the shared rows, this adds one row of each other item kind. The timesheet
            // selects 'k1' and also 'gone', which no timeline has. The '_document_1' row holds a
            // tag source document, which the test expects in neither the timesheets nor the tag
            // sources.
            var migration = Migrate(Servers + ServerSettings + ServerTagSources + @"
INSERT INTO [Timelines] ([Id], [Key], [Name], [Position]) VALUES (1, 'k1', 'Computer usage', 1);
INSERT INTO [Timesheets] ([Label], [Json]) VALUES (NULL,
    '{""Name"":""Weekly"",""DateRangeViewSave"":{""DateRangeType"":2,""From"":-7,""To"":0},""ColumnsViewSave"":{""ColumnTypes"":[1,2]},
      ""TimelineSelectViewSave"":{""SelectedTimelines"":[""k1"",""gone""]},""RoundViewSave"":{""EnableRounding"":true,""RoundingPrecision"":15}}'),
    ('_document_1', '{""PluginKey"":""CsvTagSource"",""Name"":""Kept in timesheets""}');
INSERT INTO [StatisticsGroups] ([Name], [IsExpanded]) VALUES ('Work', 1);
INSERT INTO [Statistics] ([Name], [Plugin], [Interval], [Period], [PeriodType], [GroupName], [ViewStyle], [Position], [Selections], [IsTop]) VALUES
    ('Top apps', 'Apps', 10, 1, 2, 'Work', 3, 2, 'Applications', 1), ('By tag', 'Tags', 0, 1, 2, 'Work', 1, 1, 'Tags,Billable', 0);
INSERT INTO [TagShortcuts] ([Json]) VALUES ('{""TagGroups"":[""Work"",""Billable""],""Notes"":""n"",""Key"":""w""}');
INSERT INTO [ClientConfiguration] VALUES ('PinnedTagsConfiguration', '{""PinnedTags"":[{""Tags"":[""Pinned""]}]}'),
    ('LastActiveTagController', '{""Mode"":""Stopwatch""}'), ('LastStopwatchTag', '{""Tags"":[""Stop""],""Notes"":""sw""}'),
    ('LastTimerDurations', '{""DurationList"":[{""Key"":""short"",""Value"":""00:25:00""}]}');
INSERT INTO [ApplicationSettings] VALUES ('LastUsedTag_Pomodoro', '{""WorkTag"":{""Tags"":[""Focus""]},""BreakTag"":{""Tags"":[""Rest""]}}'),
    ('ManicTime/Timeline/Toolbar/CategoryScrollView/RecentCategoriesList/RecentList', '{""RecentList"":[""Work""]}'),
    ('QuickBooksAutomaticExport', '{""Company"":""c""}'), ('DefaultDisplayFromDate', '5');
INSERT INTO [TagSourceInstanceDocuments] VALUES (9, '{""PluginKey"":""FreshBooksTagSource"",""Name"":""FreshBooks"",""Settings"":""{\""EnableRounding\"":true}""}', 1);
INSERT INTO [FreshBooksDailyTimeEntryPerProject] ([Json], [Id]) VALUES ('{""Date"":""2020-01-02"",""ProjectId"":""42"",""PluginOwnedTimeEntryIds"":[""e1""]}', 1);");

            Assert.Equal(0, migration.Run.ExitCode);

            var timesheet = migration.Documents("TimesheetView").Single();
            var viewTimeline = migration.Documents("ViewTimeline").Single();
            Assert.Equal("Weekly", (string)timesheet["Name"]);
            Assert.Equal(new[] { 2, -7, 0 }, new[] { (int)timesheet["DateRangeType"], (int)timesheet["DateRangeFrom"], (int)timesheet["DateRangeTo"] });
            Assert.Equal(new[] { 1, 2 }, timesheet["ColumnTypes"].ToObject<int[]>());
            // TimelineKeys holds one entry, the Name of the migrated view timeline, so the key
            // 'gone' is dropped.
            Assert.Equal(new[] { (string)viewTimeline["Name"] }, timesheet["TimelineKeys"].ToObject<string[]>());
            Assert.Equal(15, (int)timesheet["RoundingPrecision"]);

            var group = migration.Documents("StatisticsGroupDto").Single();
            Assert.Equal("Work", (string)group["Name"]);
            // Statistics are ordered by Position, so 'By tag' (1) comes before 'Top apps' (2)
            // despite the insert order. Selections 'Tags,Billable' is split at the comma into
            // FolderKeys, and the top statistic's Interval of 10 becomes its TopCount.
            Assert.Equal(new[] { "By tag", "Top apps" }, group["Statistics"].Select(x => (string)x["Name"]));
            Assert.Equal(new[] { "Tags", "Billable" }, group["Statistics"][0]["FolderKeys"].ToObject<string[]>());
            Assert.Equal(10, (int)group["Statistics"][1]["TopCount"]);

            var settings = migration.Documents("SettingsDocument").Single()["Values"];
            // A shortcut's TagGroups come out as its Tags.
            Assert.Equal(new[] { "Work", "Billable" }, settings["TagShortcuts"][0]["Tags"].ToObject<string[]>());
            Assert.Equal("w", (string)settings["TagShortcuts"][0]["Key"]);
            Assert.Equal("Pinned", (string)settings["PinnedTags"][0]["Tags"][0]);
            // The plain 'DefaultDisplayFromDate' setting of '5' lands in the document as the
            // number 5, while the settings file keeps the 3 from the server settings row.
            Assert.Equal(5, (int)settings["DefaultDisplayFromDate"]);
            Assert.Equal("server-one", (string)settings["AutoTagRule.Server"]["ServerId"]);
            Assert.Equal("server-two", (string)settings["DefaultDisplayFromDate.Server"].Single()["ServerId"]);
            Assert.Equal(3, (int)migration.Settings["Values"]["DefaultDisplayFromDate.Server"]);

            // Each client configuration row and last-used setting becomes a document type of its
            // own, some under new names such as LastPomodoroTag and RecentSearches.
            Assert.Equal("Stopwatch", (string)migration.Documents("LastActiveTagController").Single()["Mode"]);
            Assert.Equal("sw", (string)migration.Documents("LastStopwatchTag").Single()["Notes"]);
            var pomodoro = migration.Documents("LastPomodoroTag").Single();
            Assert.Equal(new[] { "Focus", "Rest" }, new[] { (string)pomodoro["WorkTag"]["Tags"][0], (string)pomodoro["BreakTag"]["Tags"][0] });
            Assert.Equal("00:25:00", (string)migration.Documents("LastTimerDurations").Single()["DurationList"][0]["Value"]);
            Assert.Equal("Work", (string)migration.Documents("RecentSearches").Single()["RecentList"][0]);
            Assert.Equal("c", (string)migration.Documents("QuickBooksExportSettings").Single()["Company"]);

            var tagSources = migration.Documents("TagSourceInstanceDocument");
            // Instance 8, of the second server, is missing. Instance 9's daily time entry row
            // becomes a document whose Index joins its Date and ProjectId with a colon, so
            // '2020-01-02' and '42' give '2020-01-02:42'.
            Assert.Equal(new[] { "Primary server tags", "FreshBooks" }, tagSources.Select(x => (string)x["Name"]));
            Assert.Equal("2020-01-02:42", (string)tagSources[1]["Settings"]["Documents"][0]["Index"]);
            var cache = migration.Documents("TagCombinationListDto").Single();
            // The cache is compared with the migrated instance's id rather than with 7, so the
            // check holds whatever id the instance is given.
            Assert.Equal((int)tagSources[0]["TagSourceInstanceId"], (int)cache["TagSourceInstanceId"]);
            Assert.Equal("Client, Project", (string)cache["TagCombinations"][0]["TagSetString"]);
        }

        [Fact]
        public void AnEmptyShortcutListLeavesTheSettingAloneWhileAnEmptyPinnedListReplacesIt()
        {
            // Seeds no shortcut rows at all and an empty pinned list. The settings document is
            // expected to have no TagShortcuts key but an empty PinnedTags.
            var migration = Migrate("INSERT INTO [ClientConfiguration] VALUES ('PinnedTagsConfiguration', '{\"PinnedTags\":[]}');");

            Assert.Equal(0, migration.Run.ExitCode);
            var settings = (JObject)migration.Documents("SettingsDocument").Single()["Values"];
            Assert.False(settings.ContainsKey("TagShortcuts"));
            Assert.Empty(settings["PinnedTags"]);
        }

        [Fact]
        public void ServerSettingsWithNoEnabledServerGiveTheAutoTagRuleNoServerAndKeepEveryServer()
        {
            // Disables server 1 as well, so neither server is enabled.
            var migration = Migrate(Servers + ServerSettings.Replace("\"Enabled\":true", "\"Enabled\":false"));

            Assert.Equal(0, migration.Run.ExitCode);
            Assert.Equal(3, (int)migration.Settings["Values"]["DefaultDisplayFromDate.Server"]);
            var settings = migration.Documents("SettingsDocument").Single()["Values"];
            Assert.Equal(JTokenType.Null, settings["AutoTagRule.Server"].Type);
            // With no enabled server, the list keeps both servers in id order.
            Assert.Equal(new[] { "server-one", "server-two" }, settings["DefaultDisplayFromDate.Server"].Select(x => (string)x["ServerId"]));
        }

        [Fact]
        public void ATagSourceOfAnotherServerIsDroppedWithItsCache()
        {
            var migration = Migrate(Servers + ServerTagSources);

            Assert.Equal(0, migration.Run.ExitCode);
            Assert.Equal("Primary server tags", (string)migration.Documents("TagSourceInstanceDocument").Single()["Name"]);
            // Only instance 7's cache, with TagSourceId 'a', remains.
            Assert.Equal("a", (string)migration.Documents("TagCombinationListDto").Single()["TagCombinations"][0]["TagSourceId"]);
        }

        /// <summary>
        /// Migrates an old database holding the given rows, in a folder of its own.
        /// </summary>
        private static Migration Migrate(string rows)
        {
            var folder = MigratorRun.CreateFolder();
            MigratorRun.CreateOldDatabase(Path.Combine(folder, "Magnoise"), rows);
            var settingsPath = MigratorRun.WriteSettings(folder, folder, Path.Combine(folder, "new"));
            var run = MigratorRun.Start(settingsPath, "migrate");
            // The file is read after the run, since the run writes the core database's connection
            // string into it.
            return new Migration(run, JObject.Parse(File.ReadAllText(settingsPath)));
        }

        /// <summary>
        /// Holds one run's result together with its settings file as the run left it.
        /// </summary>
        private sealed class Migration
        {
            public Migration(MigratorRun run, JObject settings)
            {
                Run = run;
                Settings = settings;
            }

            public MigratorRun Run { get; }

            public JObject Settings { get; }

            /// <summary>
            /// The documents of the given type in the new core database that the settings name, in
            /// the order they were stored.
            /// </summary>
            public List<JObject> Documents(string type) =>
                MigratorRun.ReadDocuments((string)Settings["Values"]["DatabaseConnection"], type);
        }
    }
}
