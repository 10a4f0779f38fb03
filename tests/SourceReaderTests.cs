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
            var map = new Dictionary<int, int> { [5] = 50 };

            var values = reader.GetActivities(1, CancellationToken.None)
                .Select(activity => SourceEntityTextDataHelper.GetMappedValuesFromTextData(activity.TextData, map).ToArray())
                .ToArray();

            Assert.Equal(new[] { new KeyValuePair<string, object>("RelatedActivityId", 50), new KeyValuePair<string, object>("Title", "t") }, values[0]);
            Assert.Empty(values[1]);
        }

        [Fact]
        public void PluginTextDataIsParsedAfterTheUnitSeparator()
        {
            var textData = AutoTagTimelineTextData.Parse("\u001f<d><e k=\"Rules\" v=\"r\"/><e k=\"DefaultTags\" v=\"3\"/></d>");

            Assert.Equal("r", textData.Rules);
            Assert.Equal(3, textData.DefaultTags);
            Assert.Null(textData.ReferenceTimelines);
        }
    }
}
