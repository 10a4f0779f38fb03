namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    /// <summary>
    /// The automatic QuickBooks export settings, read from their JSON setting.
    /// </summary>
    public class SourceQuickBooksExportSettings
    {
    }
}
