/*
 * Stores migrated tag source instances in a document database. The constructor must register the
 * document type before any save. It sets up a unique index on TagSourceInstanceId as text, an
 * index on the lowercased Timestamp and an index on UpdatedUtcTime. SaveAsync creates a new record
 * and returns the document the store gives back.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            documentDatabase.Configure(
                DocumentConfiguration
                    .Create<TagSourceInstanceDocument>()
                    .WithUniqueIndex(d => d.TagSourceInstanceId, d => d.ToString())
                    .WithIndex(d => d.Timestamp, d => d.ToLower())
                    .WithIndex(d => d.UpdatedUtcTime)
                    .ConfigureMetadata(
                        (d, metadata) => new TagSourceInstanceDocument(
                            metadata.Id,
                            d.ServiceProviderId,
                            d.Name,
                            d.StartingTags,
                            d.IsApprovedTagSource,
                            d.Settings,
                            metadata.UpdatedUtcTime,
                            d.Timestamp) { PluginKey = d.PluginKey, Url = d.Url, UseInClientMigration = d.UseInClientMigration }));
        }

        public async Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken)
        {
            return await _documentDatabase.CreateAsync(tagSourceInstance, cancellationToken).ConfigureAwait(false);
        }

        private readonly DocumentDatabase _documentDatabase;
    }
}
