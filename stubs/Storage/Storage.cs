// Stand-in for the client's shared library: the storage's start-up (pointing it at the database
// that the settings name, creating the schema), its registrations, and the timesheet,
// QuickBooks-settings and settings databases built over the document database.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;
using Finkit.ManicTime.Shared.TimeSheet;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// Keeps the saved timesheet views, one document each.
    /// </summary>
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }

        public Task<TimesheetView> SaveAsync(TimesheetView timesheetView, CancellationToken cancellationToken) =>
            _documentDatabase.CreateAsync(timesheetView, cancellationToken);
    }

    /// <summary>
    /// One saved timesheet view: its date range, columns, timelines (by their keys) and rounding.
    /// </summary>
    public class TimesheetView
    {
        public string Name { get; set; }
        public string NameTranslationKey { get; set; }
        public string Filter { get; set; }
        public bool UseTimeFormat { get; set; }
        public TotalType TotalBy { get; set; }
        public int? DateRangeType { get; set; }
        public int? DateRangeFrom { get; set; }
        public int? DateRangeTo { get; set; }
        public bool IncludeComments { get; set; }
        public bool HideZeroResultColumns { get; set; }
        public int[] ColumnTypes { get; set; }
        public string[] TimelineKeys { get; set; }
        public bool EnableRounding { get; set; }
        public int RoundingPrecision { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public bool NeverRoundToZero { get; set; }
    }
}

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// Keeps the automatic QuickBooks export settings as one document.
    /// </summary>
    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }

        public Task<QuickBooksExportSettings> SaveAsync(QuickBooksExportSettings settings, CancellationToken cancellationToken) =>
            _documentDatabase.CreateAsync(settings, cancellationToken);
    }

    /// <summary>
    /// The export settings' values, kept as they are given.
    /// </summary>
    public class QuickBooksExportSettings
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }
}

namespace Shared.Storage.AppSettings
{
    /// <summary>
    /// Keeps the client's dynamic settings as one document.
    /// </summary>
    public class SettingsDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure(
                DocumentConfiguration
                    .Create<SettingsDocument>()
                    .PartitionKey(x => x.Id)
                    .Sync((x, by) => new SettingsDocument { Id = by.Id, Values = x.Values }));
        }

        /// <summary>
        /// The stored settings; none are stored yet gives settings without values.
        /// </summary>
        public async Task<DynamicSettings> GetAsync(CancellationToken cancellationToken)
        {
            var document = await GetDocumentAsync(cancellationToken).ConfigureAwait(false);
            return new DynamicSettings(document?.Values ?? new Dictionary<string, object>());
        }

        /// <summary>
        /// Replaces the stored settings with the given ones.
        /// </summary>
        public async Task SaveAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            var stored = await GetDocumentAsync(cancellationToken).ConfigureAwait(false);
            var document = new SettingsDocument { Id = stored?.Id ?? 0, Values = settings.Values.ToDictionary(x => x.Key, x => x.Value) };
            await (stored == null
                ? _documentDatabase.CreateAsync(document, cancellationToken)
                : _documentDatabase.UpdateAsync(document, cancellationToken)).ConfigureAwait(false);
        }

        private async Task<SettingsDocument> GetDocumentAsync(CancellationToken cancellationToken) =>
            (await _documentDatabase.GetAsync<SettingsDocument>(DocumentQuery.All, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
    }

    public class SettingsDocument
    {
        public int Id { get; set; }

        public Dictionary<string, object> Values { get; set; }
    }
}
