/*
 * Sets up a startup service that copies data from a source database into a set of target databases
 * and settings stores. The constructor keeps the injected target stores and builds the target SQL
 * database from the connection string in the app settings. It also opens a reader on the source
 * database file, using the same configured password. The two loaders share that reader. Each reads
 * one kind of tag data from the source and writes it under a fixed key into a settings object the
 * caller passes by reference.
 */
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DeviceInformation;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.AppSettings;

internal partial class MigrationStartupService : IStartupService
{
    private readonly TargetCoreDatabase targetCoreDatabase;
    private readonly IDeviceInfoReader deviceInfoReader;
    /// <summary>
    /// Built in the constructor rather than injected, from the provider, the connection setting and
    /// the migration password.
    /// </summary>
    private readonly ISqlDatabase sqlDatabase;
    private readonly ITimelineService timelineService;
    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndexDatabase;
    private readonly GlobalAppSettings globalAppSettings;
    private readonly ProgressReport progressReport;
    private readonly StatisticsDatabase statisticsDatabase;
    private readonly TimesheetDatabase timesheetDatabase;
    private readonly LastActiveTagDatabase lastActiveTagDatabase;
    private readonly RecentSearchesDatabase recentSearchesDatabase;
    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;
    private readonly SettingsDatabase settingsDatabase;
    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;
    private readonly TagCombinationListDatabase tagCombinationListDatabase;
    /// <summary>
    /// The global:: prefix binds the type in the global namespace, so a type of the same name in an
    /// imported namespace cannot be picked instead.
    /// </summary>
    private readonly global::MigrationContext migrationContext;
    /// <summary>
    /// One reader over the source database file, shared by both loaders below.
    /// </summary>
    private readonly SourceDatabaseReader sourceDatabaseReader;

    private const double completionPercent = 95.0;

    public MigrationStartupService(MigrateConfiguration migrateConfiguration, SqliteSqlDatabaseProvider sqlDatabaseProvider,
        TargetCoreDatabase targetCoreDatabase, IDeviceInfoReader deviceInfoReader, ITimelineService targetTimelineDatabase,
        IChangeLogEntityKeyIndexDatabase targetChangeLogEntityKeyIndexDatabase, GlobalAppSettings appSettings,
        ProgressReport progressReport, StatisticsDatabase statisticsDatabase, TimesheetDatabase timesheetDatabase,
        LastActiveTagDatabase lastActiveTagDatabase, RecentSearchesDatabase recentSearchesDatabase,
        QuickBooksSettingsDatabase quickBooksSettingsDatabase, SettingsDatabase settingsDatabase,
        TagSourceInstanceDatabase tagSourceInstanceDatabase, TagCombinationListDatabase tagCombinationListDatabase,
        global::MigrationContext migrationContext)
    {
        this.lastActiveTagDatabase = lastActiveTagDatabase;
        this.quickBooksSettingsDatabase = quickBooksSettingsDatabase;
        this.recentSearchesDatabase = recentSearchesDatabase;
        this.migrationContext = migrationContext;
        this.targetCoreDatabase = targetCoreDatabase;
        this.deviceInfoReader = deviceInfoReader;
        // The target connection string comes from a snapshot of the global app settings taken at
        // construction, so a later change to "DatabaseConnection" does not reach this database
        // object.
        sqlDatabase = SqlDatabaseFactory.Create(sqlDatabaseProvider, ConnectionOptions.Create(GlobalAppSettingsSnapshotExtensions.Get<string>(SnapshotAccessor.GetSnapshot(appSettings), "DatabaseConnection"), migrateConfiguration.DatabasePassword, null));
        timelineService = targetTimelineDatabase;
        changeLogEntityKeyIndexDatabase = targetChangeLogEntityKeyIndexDatabase;
        globalAppSettings = appSettings;
        this.progressReport = progressReport;
        this.statisticsDatabase = statisticsDatabase;
        this.timesheetDatabase = timesheetDatabase;
        this.settingsDatabase = settingsDatabase;
        this.tagSourceInstanceDatabase = tagSourceInstanceDatabase;
        this.tagCombinationListDatabase = tagCombinationListDatabase;
        // The reader is built with the same password as the SQL database above, so a change to
        // how the password is chosen has to apply to both.
        sourceDatabaseReader = new SourceDatabaseReader(migrateConfiguration.SourceDatabasePath, migrateConfiguration.DatabasePassword);
    }

    /// <summary>
    /// Reads the tag shortcuts from the source and stores them under "TagShortcuts". The updater
    /// returns a new settings value, which is assigned through ref so the caller's variable holds
    /// the update.
    /// </summary>
    private void LoadTagShortcuts(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        // The named scope is disposed when the block ends, also when the read throws or is
        // cancelled.
        using (ScopeFactory.Begin("Shortcuts", null))
        {
            TagShortcut[] array = TagShortcutReader.Read(sourceDatabaseReader, cancellationToken);
            // An empty result leaves settings untouched, so an existing "TagShortcuts" value is
            // kept.
            if (array.Any())
            {
                settings = SettingsUpdater.Set(settings, "TagShortcuts", array);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as LoadTagShortcuts, for pinned tags under "PinnedTags".
    /// </summary>
    private void LoadPinnedTags(ref DynamicSettings settings, CancellationToken cancellationToken)
    {
        using (ScopeFactory.Begin("Pinned tags", null))
        {
            PinnedTag[] pinnedTags = PinnedTagReader.Read(sourceDatabaseReader, cancellationToken);
            // Only null is skipped here. An empty array is still written and replaces any earlier
            // "PinnedTags" value, unlike the empty check in LoadTagShortcuts.
            if (pinnedTags != null)
            {
                settings = SettingsUpdater.Set(settings, "PinnedTags", pinnedTags);
            }
        }
    }
}
