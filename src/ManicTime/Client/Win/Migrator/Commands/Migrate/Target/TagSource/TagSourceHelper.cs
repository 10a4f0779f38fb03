/*
 * Reads tag source instances and their cached tag data from the source database and turns them
 * into documents for the target. The first public method runs each source instance through a
 * rewrite step chosen by its plugin key, drops any instance that step returns as null, and pairs
 * each result with its source id. The second public method takes a map from source instance ids to
 * destination ids, so it can run only once those destination ids are known. It matches cache
 * documents by source id and gives each match the destination id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(SourceDatabaseReader sourceDatabaseReader, 
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            // Item1 holds the source TagSourceInstanceId, which is the same kind of id that keys
            // the map passed to CreateTagSourceInstanceCacheDocuments.
            return sourceDatabaseReader
                .GetTagSourceInstanceDocuments(cancellationToken)
                .CreateTagSourceInstanceDocuments(sourceDatabaseReader, migrationInfo, cancellationToken)
                .Select(x => new Tuple<int, TagSourceInstanceDocument>(x.TagSourceInstanceId, CreateTagSourceInstanceDocument(x)))
                .ToArray();
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(SourceDatabaseReader sourceDatabaseReader, 
            Dictionary<int, int> migratedTagSourceInstanceIdMap,
            CancellationToken cancellationToken)
        {
            // The cache documents are read into an array once, so the lookup below scans that
            // array for each map entry instead of enumerating the reader each time.
            var cacheDocuments = sourceDatabaseReader
                .GetTagSourceInstanceCacheDocuments(cancellationToken)
                .ToArray();

            // The output follows the map, not the cache. A mapped id with no cache document gives
            // null and is filtered out. Cache documents whose id is not in the map are dropped. If
            // two cache documents share an id, only the first is used.
            return migratedTagSourceInstanceIdMap
                .Select(pair => CreateTagCombinationList(cacheDocuments.FirstOrDefault(x => x.TagSourceInstanceId == pair.Key), pair.Value))
                .Where(x => x != null)
                .ToArray();
        }

        /// <summary>
        /// This is a lazy iterator, so no rewrite runs until the caller enumerates it; the ToArray
        /// in the public method forces that. Plugin keys are compared with exact, case-sensitive
        /// equality, and documents with any other key pass through unchanged.
        /// </summary>
        private static IEnumerable<SourceTagSourceInstanceDocument> CreateTagSourceInstanceDocuments(this IEnumerable<SourceTagSourceInstanceDocument> tagSourceInstanceDocuments, 
            SourceDatabaseReader sourceDatabaseReader, 
            MigrationInfo migrationInfo,
			CancellationToken cancellationToken)
        {
            foreach (var sourceDocument in tagSourceInstanceDocuments)
            {
				var tagSourceInstanceDocument = sourceDocument;
				var pluginKey = tagSourceInstanceDocument.PluginKey;
				
                if (pluginKey == "JiraTagSource")
                {
                    tagSourceInstanceDocument = tagSourceInstanceDocument.CreateTagSourceInstanceDocumentWithMigratedApiKey(migrationInfo);
                }
                else if (pluginKey == "VsoTagSource")
                {
                    tagSourceInstanceDocument = tagSourceInstanceDocument.CreateTagSourceInstanceDocumentWithExtendedAccountInfo(
						sourceDatabaseReader,
						cancellationToken);
                }
                // The FreshBooks instances take the daily records into their settings; a server's
                // tag source is kept only for the primary server.
                else if (pluginKey == "FreshBooksTagSource")
                {
                    tagSourceInstanceDocument = FreshBooksHelper.MigrateDocument(tagSourceInstanceDocument, sourceDatabaseReader, cancellationToken);
                }
                else if (pluginKey == "ServerTagSource")
                {
                    tagSourceInstanceDocument = ServerTagsHelper.MigrateDocument(tagSourceInstanceDocument, migrationInfo);
                }

                // A helper that returns null removes the instance, so it gets no tuple and no
                // destination id.
                if (tagSourceInstanceDocument == null)
                    continue;
					
				yield return tagSourceInstanceDocument;
            }
        }

        private static TagSourceInstanceDocument CreateTagSourceInstanceDocument(SourceTagSourceInstanceDocument sourceTagSourceInstanceDocument)
        {
            // When Settings is null it is replaced by an empty string, and Json.NET deserializes
            // an empty string to null, so the target Settings is null rather than an exception
            // being thrown.
            return new TagSourceInstanceDocument
            {
                PluginKey = sourceTagSourceInstanceDocument.PluginKey,
                Name = sourceTagSourceInstanceDocument.Name,
                Url = sourceTagSourceInstanceDocument.Url,
                UseInClientMigration = sourceTagSourceInstanceDocument.UseInClientMigration,
                Settings = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(sourceTagSourceInstanceDocument.Settings ?? string.Empty),
            };
        }

        private static TagCombinationListDto CreateTagCombinationList(SourceTagSourceInstanceCacheDocument sourceTagSourceInstanceCacheDocument, int destinationTagSourceInstanceId)
        {
            // A mapped id with no matching cache document ends here and is filtered out by the
            // caller.
            if (sourceTagSourceInstanceCacheDocument == null)
                return null;

            // Only the instance id changes, becoming the destination id. Each tag combination is
            // rebuilt with its TagSourceId and TagSetString kept.
            return new TagCombinationListDto
            {
                TagSourceInstanceId = destinationTagSourceInstanceId,
                TagCombinations = sourceTagSourceInstanceCacheDocument
                    .TagCombinations.Select(x => new TagCombinationDto(x.TagSourceId, x.TagSetString)).ToArray(),
                Tags = sourceTagSourceInstanceCacheDocument.Tags,
            };
        }
    }
}
