/*
 * Registers the tag combination list document with a unique index on its instance id, then stores
 * each list it is given as one new document.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Stores the cached tag combinations of migrated tag-source instances, one list per
    /// TagSourceInstanceId.
    /// </summary>
    public class TagCombinationListDatabase
    {
        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Configuring in the constructor puts the index in place before any SaveAsync; the id
            // is indexed in its string form, e.g. 7 as "7".
            documentDatabase.Configure(
                DocumentConfiguration
                    .Create<TagCombinationListDto>()
                    .WithUniqueIndex(d => d.TagSourceInstanceId, d => d.ToString()));
        }

        public async Task<TagCombinationListDto> SaveAsync(TagCombinationListDto tagCombinationList, CancellationToken cancellationToken)
        {
            // Returns the document that CreateAsync gives back.
            return await _documentDatabase.CreateAsync(tagCombinationList, cancellationToken).ConfigureAwait(false);
        }

        private readonly DocumentDatabase _documentDatabase;
    }
}
