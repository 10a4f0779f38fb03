/*
 * Registers the migrator's services with an Autofac container builder. Two registrations are
 * factories that build or adapt a service from other resolved services, and the rest register
 * concrete types whose constructor dependencies are resolved on demand. Only ProgressReport is a
 * single instance; every other registration keeps Autofac's default, which creates a new instance
 * on each resolve.
 */
using Autofac;
using Autofac.Core;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timesheets;

namespace ManicTime.Client.Win.Migrator
{
    public class MigratorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Resolving IGlobalAppSettingsSnapshot returns the resolved GlobalAppSettings object
            // itself under that interface.
            builder.Register<IGlobalAppSettingsSnapshot>(x => x.Resolve<GlobalAppSettings>());
            builder.Register(x => new SqlDocumentDatabase(
                x.Resolve<SqliteDocumentDatabaseProvider>(),
                x.Resolve<SqliteSequence>()));

            builder.RegisterType<QuickBooksSettingsDatabase>();
            builder.RegisterType<SettingsDatabase>();
            builder.RegisterType<TagSourceInstanceDatabase>();
            builder.RegisterType<LastActiveTagDatabase>();
            // As a single instance, every component that resolves ProgressReport in this container
            // reports into the same object.
            builder.RegisterType<ProgressReport>().SingleInstance();
            builder.RegisterType<TempFileHandler>();
            builder.RegisterType<ProtectedSettingsCipher>().As<MigrationContext>();
            builder.RegisterType<TagCombinationListDatabase>();
            builder.RegisterType<StatisticsDatabase>();
            builder.RegisterType<TimesheetDatabase>();
            builder.RegisterType<TargetCoreDatabase>();
            builder.RegisterType<RecentSearchesDatabase>();
            builder.RegisterType<ApplicationController>();
        }
    }
}
