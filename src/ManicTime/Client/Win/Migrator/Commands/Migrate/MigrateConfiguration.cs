/*
 * Holds the legacy database path and its password; MigrateConfigurationStartupService builds one
 * from app settings and registers it in the container.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfiguration
    {
        public string SourceDatabasePath { get; }
        public string DatabasePassword { get; }

        public MigrateConfiguration(string sourceDatabasePath, string databasePassword)
        {
            SourceDatabasePath = sourceDatabasePath;
            DatabasePassword = databasePassword;
        }
    }
}
