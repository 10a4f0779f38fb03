// Stand-in for the client's shared library: the storage's start-up (pointing it at the database
// that the settings name, creating the schema), its registrations, and the databases built over
// the document database.
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage
{
    /// <summary>
    /// Points the storage at the SQLite database whose connection string the setting
    /// "DatabaseConnection" holds.
    /// </summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly ISqliteDatabaseProvider _databaseProvider;

        public StorageConfigurationService(GlobalAppSettings appSettings, ISqliteDatabaseProvider databaseProvider)
        {
            _appSettings = appSettings;
            _databaseProvider = databaseProvider;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _databaseProvider.ConnectionString = _appSettings.GetSnapshot().Get("DatabaseConnection")?.ToString();
            return Task.FromResult(StartupServiceStartResult.Ok);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }

    /// <summary>
    /// Registers the storage; the SQLite provider is one for the whole program, so that the
    /// connection string set at start-up reaches every user of it.
    /// </summary>
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SqliteDatabaseProvider>().As<ISqliteDatabaseProvider>().AsSelf().SingleInstance();
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>();
            builder.RegisterType<SqliteSqlDatabaseProvider>();
            builder.RegisterType<SqliteDocumentDatabaseProvider>();
            builder.RegisterType<SqliteSequence>();
            // The program registers SqlDocumentDatabase; users that take DocumentDatabase get it too.
            builder.Register<DocumentDatabase>(x => x.Resolve<SqlDocumentDatabase>());
            builder.RegisterType<SqlTimelineDatabaseProvider>()
                .As<ISqlTimelineDatabaseProvider, ITimelineService, IChangeLogEntityKeyIndexDatabase>();
        }
    }
}

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates the storage's tables in its database, where they are missing.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS [documents] (
    id INTEGER PRIMARY KEY,
    type TEXT NOT NULL,
    key TEXT,
    json TEXT NOT NULL,
    timestamp TEXT,
    updatedUtcTime TEXT,
    UNIQUE (type, key));
CREATE TABLE IF NOT EXISTS [sequence] (
    name TEXT PRIMARY KEY,
    value INTEGER NOT NULL);";

        private readonly ISqliteDatabaseProvider _databaseProvider;

        public DatabaseInitializationService(ISqliteDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            using (var transaction = _databaseProvider.BeginTransaction())
            {
                await transaction.CommandAsync(Schema, new Databases.DbQueryParameter[0], cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }

            return StartupServiceStartResult.Ok;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}

// The members of these three come with the migration steps that call them (issues 8/9).
namespace Shared.Storage.Timesheets
{
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }
    }
}

namespace Shared.Storage.QuickBooksSettings
{
    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }
    }
}

namespace Shared.Storage.AppSettings
{
    public class SettingsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }
    }
}
