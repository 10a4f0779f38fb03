/*
 * Checks how TimelinePluginsHelper rewrites a source timeline's view key, address, schema and
 * properties for each plugin source type. It also checks how server timeline addresses are
 * remapped through MigrationInfo, how TagSourceHelper filters tag source documents read from an
 * old database, and that a FreshBooks index gives back its date and project id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks;
using Xunit;

namespace Migrator.Tests
{
    public class TargetRulesTests
    {
        /// <summary>
        /// Shared text data holding just Connection and Settings, used by the rows whose plugins
        /// keep those two fields.
        /// </summary>
        private const string TextData = "<d><e k=\"Connection\" v=\"c\"/><e k=\"Settings\" v=\"s\"/></d>";

        /// <summary>
        /// Each row gives the source type and its text data, then the expected view key, schema and
        /// sorted property list, or null when no property set is produced. Missing fields come back
        /// as empty values. AutoTagTimeline renames CommentedEventsCombineMethod to
        /// EventsCombineMethod and adds DefaultTags 0, Google Calendar takes its key from Account,
        /// and Skype calls move to the ManicTime schema.
        /// </summary>
        [Theory]
        [InlineData("SourceType://AutoTagTimeline.AutoTagTimeline", "<d><e k=\"Rules\" v=\"r\"/><e k=\"CommentedEventsCombineMethod\" v=\"m\"/></d>", "key", "schema",
            "DefaultTags=0;EventsCombineMethod=m;ReferenceTimelines=;RuleFieldDescriptors=;Rules=r")]
        [InlineData("SourceType://ManicTime.OutlookCalendar", TextData, "key", "schema", "Connection=c;Settings=s")]
        [InlineData("SourceType://Moves.Timeline", TextData, "key", "schema", "Connection=c;Settings=s")]
        [InlineData("SourceType://ManicTime.GoogleCalendar", "<d><e k=\"Account\" v=\"a@b\"/><e k=\"Connection\" v=\"c\"/></d>", "a@b", "schema", "Connection=c;Settings=")]
        [InlineData("SourceType://ManicTime.Skype.Calls", TextData, "key", "ManicTime", null)]
        [InlineData("SourceType://ManicTime.ExchangeConversationHistoryCalls", TextData, "key", "schema", "Connection=c;Settings=s")]
        [InlineData("SourceType://ManicTime.ExchangeCalendar", TextData, "key", "schema", "Connection=c;Debug=;Login=;Settings=s")]
        [InlineData("SourceType://Unknown", TextData, "key", "schema", null)]
        public void PluginHelpersGiveEachSourceTypeItsKeySchemaAndPropertySet(string sourceType, string textData, string key, string schema, string properties)
        {
            // The timeline's schema is the text schema and its address is the text address, so
            // each row shows whether its type keeps or replaces them.
            var timeline = new SourceTimeline(1, "schema", "name", 1, null, sourceType, "address", 0, textData);

            Assert.True(TimelinePluginsHelper.MigrateTargetValues(timeline, "key", new MigrationInfo(),
                out var viewTimelineKey, out var sourceAddress, out var schemaName, out var propertySet));

            Assert.Equal(key, viewTimelineKey);
            Assert.Equal("address", sourceAddress);
            Assert.Equal(schema, schemaName);
            // Properties are sorted by key and joined, so the comparison does not depend on the
            // order of the set.
            Assert.Equal(properties, propertySet == null ? null : string.Join(";", propertySet.OrderBy(p => p.Key).Select(p => $"{p.Key}={p.Value}")));
        }

        /// <summary>
        /// Only an address made of a numeric server id, a timeline segment and one more segment is
        /// rewritten, so 7/view/x becomes K/view through the server map. A two-part or non-numeric
        /// address returns false, keeps its address and gives no key.
        /// </summary>
        [Theory]
        [InlineData("7/view/x", true, "view", "K/view")]
        [InlineData("7/view", false, null, "7/view")]
        [InlineData("seven/view/x", false, null, "seven/view/x")]
        public void ServerTimelineAddressIsRewrittenOnlyWhenWellFormed(string address, bool migrated, string key, string rewrittenAddress)
        {
            var migrationInfo = new MigrationInfo();
            migrationInfo.SourceServerIdToTargetServerIdMap[7] = "K";
            migrationInfo.SourceTimelineIdToTargetTimelineMap[1] = new ViewTimeline { TimelineKey = "view" };
            var timeline = new SourceTimeline(1, "schema", "name", 1, null, "SourceType://ManicTime.ServerTimeline", address, 0, null);

            Assert.Equal(migrated, TimelinePluginsHelper.MigrateTargetValues(timeline, "key", migrationInfo,
                out var viewTimelineKey, out var sourceAddress, out _, out _));

            Assert.Equal(key, viewTimelineKey);
            Assert.Equal(rewrittenAddress, sourceAddress);
        }

        [Fact]
        public void TagSourceInstancesPassThroughButAJiraOneWhoseApiKeyDoesNotDecryptIsDropped()
        {
            // Settings is a JSON string nested inside the document JSON, which is why the escaping
            // is doubled. The Jira document's ApiKey is plain text, not an encrypted value.
            var reader = MigratorRun.CreateOldDatabaseReader(
                "INSERT INTO [TagSourceInstanceDocuments] ([Id], [ContentJson], [InstanceDocumentVersion]) VALUES " +
                "(1, '{\"PluginKey\":\"CsvTagSource\",\"Name\":\"kept\",\"Settings\":\"{\\\"a\\\":\\\"b\\\"}\"}', 1), " +
                "(2, '{\"PluginKey\":\"JiraTagSource\",\"Name\":\"dropped\",\"Settings\":\"{\\\"ApiKey\\\":\\\"not encrypted\\\"}\"}', 1);");

            var documents = TagSourceHelper.CreateTagSourceInstanceDocuments(reader, new MigrationInfo(), CancellationToken.None);

            // Only the CSV document survives. Its Item1 is the source row Id, and its Settings
            // string is parsed into an object whose key a reads b.
            var kept = Assert.Single(documents);
            Assert.Equal(1, kept.Item1);
            Assert.Equal("CsvTagSource", kept.Item2.PluginKey);
            Assert.Equal("b", ((IDictionary<string, object>)kept.Item2.Settings)["a"]);
        }

        [Fact]
        public void FreshBooksIndexGivesBackItsDateAndProjectId()
        {
            // CreateIndex packs the project id text and the date into Index. GetDate and
            // GetProjectId must read the same values back, with the id as the number 42.
            var document = new FreshBooksDailyTimeEntryPerProjectDocument
            {
                Index = FreshBooksDailyTimeEntryPerProjectDocument.CreateIndex("42", new DateTime(2020, 3, 4))
            };

            Assert.Equal(new DateTime(2020, 3, 4), document.GetDate());
            Assert.Equal(42, document.GetProjectId());
        }
    }
}
