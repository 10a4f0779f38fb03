namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    /// <summary>
    /// The recent category list of the toolbar, read from its JSON setting.
    /// </summary>
    public class SourceRecentSearches
    {
    }
}
