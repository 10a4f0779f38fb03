using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    /// <summary>
    /// Stores the recent searches in the document database passed to the constructor.
    /// </summary>
    public class RecentSearchesDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }

        public async Task SaveAsync(RecentSearches recentSearches, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Document of the recent searches; its values are the old ones.
    /// </summary>
    public class RecentSearches
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}
