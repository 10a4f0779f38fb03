using System;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;

partial class MigrationStartupService : IStartupService
{
    private static string blq => throw new NotImplementedException();

    private Task MigrateTimesheetsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    private Task MigratePendingAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    private void UploadToServerSettings(MigrationInfo migrationInfo, int? defaultDisplayFromDate)
    {
        throw new NotImplementedException();
    }
}
