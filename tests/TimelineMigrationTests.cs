/*
 * Tests migration of application timelines in two ways: by running the migrate action end to end
 * against a seeded old database, and by calling the private BuildChangeList of the
 * MigrationStartupService type through reflection, one batch at a time. The Maps instance passed
 * to that helper holds the source-to-target id maps for folders, groups and group lists. Reusing
 * it across calls lets a later batch see the entities an earlier batch created. The helper also
 * takes the previous batch's last timestamp and its highest entity id, so numbering can continue
 * from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Newtonsoft.Json.Linq;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using Xunit;

namespace Migrator.Tests
{
    public class TimelineMigrationTests
    {
        [Fact]
        public void MigrationWritesSettingsAndTimelinesUntilTheHiddenStatementAfterAChangeLog()
        {
            var folder = MigratorRun.CreateFolder();
            // Entries2 is created as an empty copy of Entries1's columns, since WHERE 0 selects no
            // rows, and is then filled with two entries in groups 100 and 101.
            MigratorRun.CreateOldDatabase(Path.Combine(folder, "Magnoise"),
                "INSERT INTO [ClientConfiguration] VALUES ('DatabaseSettings', '{\"UserName\":\"jo\",\"IsSharedAccount\":false,\"ClientSettings\":{\"Theme\":\"Dark\"}}');" +
                "INSERT INTO [Timelines] ([Id], [Key], [Name], [Position]) VALUES (1, 'Applications', 'Apps', 1), (2, 'Tags', 'Tags', 2);" +
                "CREATE TABLE [Entries2] AS SELECT * FROM [Entries1] WHERE 0;" +
                "INSERT INTO [TimelineDefinitions] VALUES (10, 2, 1, 'f10', 'Folder', '*', 255, 'app', 'caption');" +
                "INSERT INTO [Categories] VALUES (100, 'g100', 'Word', 1, 1), (101, 'g101', 'Excel', 2, 2);" +
                "INSERT INTO [Entries2] ([Id], [Start], [End], [Caption], [CategoryId]) VALUES " +
                "(1, '2020-01-01 10:00:00', '2020-01-01 11:00:00', 'a', 100), (2, '2020-01-01 11:00:00', '2020-01-01 12:00:00', 'b', 101);");
            var settings = MigratorRun.WriteSettings(folder, folder, Path.Combine(folder, "new"));

            var run = MigratorRun.Start(settings, "migrate");

            // The statement run after a timeline's changes is hidden, so the run stops there and
            // that timeline's transaction is rolled back.
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("19683timeline_", run.Output);
            // The run rewrites the settings file. Its Values hold the user name from
            // DatabaseSettings and a DatabaseConnection string that opens the new database.
            var values = JObject.Parse(File.ReadAllText(settings))["Values"];
            Assert.Equal("jo", (string)values["20443"]);
            var connectionString = (string)values["DatabaseConnection"];
            // The new database must hold the client settings object, a single change log and a
            // single view timeline, the one keyed Applications.
            Assert.Equal("Dark", (string)MigratorRun.ReadDocuments(connectionString, "Object").Single()["Theme"]);
            Assert.Single(MigratorRun.ReadDocuments(connectionString, "ChangeLogDto"));
            Assert.Equal("Applications", (string)MigratorRun.ReadDocuments(connectionString, "ViewTimeline").Single()["TimelineKey"]);
        }

        [Fact]
        public void GroupListsOfTheSameGroupsBecomeOneEntity()
        {
            var reader = MigratorRun.CreateOldDatabaseReader(
                "INSERT INTO [Categories] VALUES (100, 'g100', 'Word', 1, 1), (101, 'g101', 'Excel', 2, 2);" +
                "INSERT INTO [ShortcutCategories] VALUES (7, 100, 1), (7, 101, 2), (8, 100, 1), (8, 101, 2);");
            var maps = new Maps();

            var changes = BuildChangeList(reader, maps, null, 0, Activity(1, null, 7), Activity(2, null, 8));

            // Only one GroupList entity is expected. Its GroupIds are the target ids already
            // mapped for groups 100 and 101, and both source lists, 7 and 8, map to its id.
            var groupList = changes.Single(x => x.EntityTypeId == EntityTypes.GroupList);
            Assert.Equal(new[] { maps.Groups[100], maps.Groups[101] }, groupList.EntityValues.GetValue<int[]>("GroupIds"));
            Assert.Equal(groupList.EntityId, maps.GroupLists[7]);
            Assert.Equal(groupList.EntityId, maps.GroupLists[8]);
            // Each of the two activities still produces its own change.
            Assert.Equal(2, changes.Count(x => x.IsActivity));
        }

        [Fact]
        public void MissingGroupIsReportedAndItsActivitySkipped()
        {
            var reader = MigratorRun.CreateOldDatabaseReader("INSERT INTO [Categories] VALUES (100, 'g100', 'Word', 1, 1);");
            // Console.Out is swapped for a StringWriter to capture the report of the missing
            // group. It is restored in finally, so later tests write to the real console even if
            // the call throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            Change[] changes;
            try
            {
                changes = BuildChangeList(reader, new Maps(), null, 0, Activity(1, 100, null), Activity(2, 999, null));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("999", output.ToString());
            // Group 999 is not in Categories, so its id appears in the output and only activity a1
            // is migrated.
            Assert.Equal(new[] { "a1" }, changes.Where(x => x.IsActivity).Select(x => (string)x.EntityValues["Name"]));
        }

        [Fact]
        public void NumberingCarriesOnAcrossBatches()
        {
            var reader = MigratorRun.CreateOldDatabaseReader("INSERT INTO [Categories] VALUES (100, 'g100', 'Word', 1, 1), (101, 'g101', 'Excel', 2, 2);");
            var maps = new Maps();

            // The first batch starts with no timestamp sequence and entity id 0. The second
            // continues from the first batch's last Timestamp and highest EntityId, using the same
            // maps.
            var first = BuildChangeList(reader, maps, null, 0, Activity(1, 100, null));
            var second = BuildChangeList(reader, maps, first.Last().Timestamp, first.Max(x => x.EntityId), Activity(2, 100, null), Activity(3, 101, null));

            var all = first.Concat(second).ToArray();
            // Entity ids must run from 1 to N with no gaps across both batches, and timestamps
            // must rise by exactly one per change from the first.
            Assert.Equal(Enumerable.Range(1, all.Length), all.Select(x => x.EntityId));
            Assert.Equal(Enumerable.Range(0, all.Length).Select(x => all[0].Timestamp.Value + x), all.Select(x => x.Timestamp.Value));
            // Both batches use group 100, but it is created only once because the second batch
            // finds it in maps.Groups.
            Assert.Single(all, x => x.EntityTypeId == EntityTypes.Group && (string)x.EntityValues["Key"] == "g100");
        }

        /// <summary>
        /// Source id to target entity id maps, one for each entity kind, handed to BuildChangeList,
        /// which fills them.
        /// </summary>
        private sealed class Maps
        {
            public readonly Dictionary<int, int> Folders = new Dictionary<int, int>();
            public readonly Dictionary<int, int> Groups = new Dictionary<int, int>();
            public readonly Dictionary<int, int> GroupLists = new Dictionary<int, int>();
        }

        /// <summary>
        /// Builds an activity named a plus its id, placed in the given group or group list, with
        /// minimum start and end times and no text data.
        /// </summary>
        private static SourceActivity Activity(int id, int? groupId, int? groupListId) =>
            new SourceActivity(id, "a" + id, groupId, groupListId, DateTimeOffset.MinValue, DateTimeOffset.MinValue, null);

        /// <summary>
        /// Runs the service's BuildChangeList for one batch of activities, over the given reader.
        /// </summary>
        private static Change[] BuildChangeList(SourceDatabaseReader reader, Maps maps, RandomSequence random, int entityId, params SourceActivity[] activities)
        {
            var type = typeof(SourceDatabaseReader).Assembly.GetType("MigrationStartupService");
            // GetUninitializedObject runs no constructor, so only the reader field set below has a
            // value and every other field keeps its default. The call works here only as long as
            // BuildChangeList needs nothing else from the instance.
            var service = FormatterServices.GetUninitializedObject(type);
            type.GetField("sourceDatabaseReader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, reader);
            // The arguments follow the private method's parameter order. The remaining maps are
            // passed in empty on each call, one of them keyed by strings without regard to case.
            return (Change[])type.GetMethod("BuildChangeList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[]
            {
                "Applications", ChangeLogSchemas.Application, activities, maps.Folders, maps.Groups, maps.GroupLists,
                new Dictionary<int, string>(), new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, int>(),
                new Dictionary<int, int>(), random, entityId, CancellationToken.None
            });
        }
    }
}
