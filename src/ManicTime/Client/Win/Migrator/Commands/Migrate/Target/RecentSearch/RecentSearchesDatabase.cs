using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    /// <summary>
    /// Stores the recent searches in the document database passed to the constructor, which is
    /// configured here.
    /// </summary>
    public class RecentSearchesDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public RecentSearchesDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure(DocumentConfiguration.Create<RecentSearches>());
        }
    }

    /// <summary>
    /// Document of the recent searches.
    /// </summary>
    public class RecentSearches
    {
    }
}
