/*
 * Checks SourceDatabaseReader against small old databases built by
 * MigratorRun.CreateOldDatabaseReader from a SQL script. Tables such as Entries1, Timelines and
 * Timesheets already exist in that database, and tests that need value or folder tables create
 * them in their own script. Each test seeds only the rows its query needs, calls one reader method
 * with CancellationToken.None and collects the result before asserting. The last test parses
 * AutoTagTimelineTextData directly, with no database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using Xunit;

namespace Migrator.Tests
{
    public class SourceReaderTests
    {
        [Fact]
        public void ActivitiesAreReadPageByPagePastAPageEachOnceInIdOrder()
        {
            // Inserted from the highest id down, so only the reader's ordering gives ascending ids.
            var reader = MigratorRun.CreateOldDatabaseReader(
                "WITH RECURSIVE n(i) AS (SELECT 10001 UNION ALL SELECT i - 1 FROM n WHERE i > 1) " +
                "INSERT INTO [Entries1] ([Id], [Start], [End], [Caption]) SELECT i, '2020-01-01 10:00:00', '2020-01-01 10:01:00', 'a' FROM n;");

            // ToArray collects every activity the reader yields. Ids 1 to 10001 must each come
            // back exactly once and in ascending order, so a duplicated, skipped or reordered row
            // anywhere in the sequence fails the comparison.
            var ids = reader.GetActivities(1, CancellationToken.None).Select(activity => activity.Id).ToArray();

            Assert.Equal(Enumerable.Range(1, 10001), ids);
        }

        [Fact]
        public void TextDataDropsTheHiddenEntryAndMapsOrDropsTheRelatedActivity()
        {
            var reader = MigratorRun.CreateOldDatabaseReader(
                "INSERT INTO [Entries1] ([Id], [Start], [End], [ApplicationInfo]) VALUES " +
                "(1, '2020-01-01 10:00:00', '2020-01-01 10:01:00', '<d><e k=\"Hidden\" v=\"1\"/><e k=\"RelatedActivityId\" v=\"5\"/><e k=\"Title\" v=\"t\"/></d>'), " +
                "(2, '2020-01-01 10:01:00', '2020-01-01 10:02:00', '<d><e k=\"RelatedActivityId\" v=\"6\"/></d>');");
            // Only related id 5 has a target, so entry 2's RelatedActivityId 6 has nothing to map
            // to and is expected to disappear.
            var map = new Dictionary<int, int> { [5] = 50 };

            var values = reader.GetActivities(1, CancellationToken.None)
                .Select(activity => SourceEntityTextDataHelper.GetMappedValuesFromTextData(activity.TextData, map).ToArray())
                .ToArray();

            // Entry 1 loses its Hidden key, its RelatedActivityId 5 becomes the number 50 and its
            // Title passes through unchanged, in that order.
            Assert.Equal(new[] { new KeyValuePair<string, object>("RelatedActivityId", 50), new KeyValuePair<string, object>("Title", "t") }, values[0]);
            Assert.Empty(values[1]);
        }

        [Fact]
        public void TimelinesWithAndWithoutADataSourceAreReadWithTheirParent()
        {
            // Timeline 1 has no data source and no original timeline. Timeline 2 is a read-only
            // copy whose OriginalTimelineId is 1.
            var reader = MigratorRun.CreateOldDatabaseReader(
                "INSERT INTO [Timelines] ([Id], [Name], [Description], [Type], [TimelineIcon], [DataSourceId], [DataSourceTypeId], [OriginalTimelineId], [IsReadonly]) VALUES " +
                "(1, 'Apps', 'd', 0, X'00', NULL, NULL, NULL, 0), (2, 'Copy', 'd', 0, X'00', 3, 4, 1, 1);");

            var parents = reader.GetTimelinesWithDetails(CancellationToken.None).Select(timeline => timeline.ParentTimelineId).ToArray();

            // The parent follows OriginalTimelineId, so the first timeline yields null and the
            // copy yields 1, with the rows expected in Id order.
            Assert.Equal(new int?[] { null, 1 }, parents);
        }

        [Fact]
        public void TopStatisticsFromValuesComeLongestFirstWithTheirDayValuesAsTimes()
        {
            // Times are OLE Automation day numbers. 43831.5 is noon on 1 January 2020 and 43831.75
            // is 18:00, so Work lasts 0.25 day, or 21600 seconds. Billable lasts 0.125 day, or
            // 10800 seconds, so Work must come first.
            var reader = MigratorRun.CreateOldDatabaseReader(
                "CREATE TABLE [GroupsValue] ([Group.Value] nvarchar(256), [StartTime] float, [EndTime] float);" +
                "CREATE TABLE [TagsValue] ([Tag] nvarchar(256), [StartTime] float, [EndTime] float);" +
                "CREATE TABLE [MarkersValue] ([Template] nvarchar(256), [StartTime] float, [EndTime] float);" +
                "INSERT INTO [TagsValue] VALUES ('Billable', 43832.0, 43832.125);" +
                "INSERT INTO [GroupsValue] VALUES ('Work', 43831.5, 43831.75);");

            var statistics = reader.GetTopStatisticsFromValues(CancellationToken.None).ToArray();

            Assert.Equal(new[] { "Work", "Billable" }, statistics.Select(x => x.Group));
            Assert.Equal(new DateTime(2020, 1, 1, 12, 0, 0), statistics[0].StartTime);
            Assert.Equal(new DateTime(2020, 1, 1, 18, 0, 0), statistics[0].EndTime);
            // TotalSeconds is a double, so it is compared to three decimal places.
            Assert.Equal(21600, statistics[0].TotalSeconds, 3);
        }

        [Fact]
        public void TagSourceDocumentsKeptInTimesheetsAreReadFromTheirJson()
        {
            // A label, a JSON text and a one-byte Data blob are stored, and the blob is expected
            // back as the document's Value string.
            var reader = MigratorRun.CreateOldDatabaseReader(
                "INSERT INTO [Timesheets] ([Label], [Json], [Data]) VALUES ('_document_1', '{\"PluginKey\":\"CsvTagSource\",\"Name\":\"n\"}', X'76');");

            var document = Assert.Single(reader.GetTagSourceInstanceDocumentsFromTimesheets(CancellationToken.None));

            Assert.Equal("CsvTagSource", document.PluginKey);
            Assert.Equal("v", document.Value);
        }

        [Fact]
        public void FoldersAreFoundByTheirNames()
        {
            var reader = MigratorRun.CreateOldDatabaseReader(
                "CREATE TABLE [Folders] ([FolderID] int, [ParentFolderID] int, [Name] nvarchar(256), [Description] nvarchar(256));" +
                "INSERT INTO [Folders] VALUES (1, 0, 'Work', NULL), (2, 0, 'Home', NULL);");

            // Only the name Home is requested, so Work must be skipped and exactly one folder
            // returned.
            var folder = Assert.Single(reader.EnumerateSourceFolders(new[] { "Home" }, CancellationToken.None));

            Assert.Equal(2, folder.FolderId);
        }

        [Fact]
        public void PluginTextDataIsParsedAfterTheUnitSeparator()
        {
            // The text begins with the unit separator U+001F, which Parse must step past before
            // reading the entries.
            var textData = AutoTagTimelineTextData.Parse("\u001f<d><e k=\"Rules\" v=\"r\"/><e k=\"DefaultTags\" v=\"3\"/></d>");

            Assert.Equal("r", textData.Rules);
            // DefaultTags is stored as the text 3 and read back as a number. ReferenceTimelines is
            // absent from the input and stays null.
            Assert.Equal(3, textData.DefaultTags);
            Assert.Null(textData.ReferenceTimelines);
        }
    }
}
