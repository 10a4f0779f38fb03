/*
 * Runs a one-shot migration as a startup service, awaiting its steps in a fixed order: settings
 * first, then migration info, timelines, timesheets and other items, with one MigrationInfo
 * instance shared by the last four steps. An exception from any step ends the sequence before
 * completion is recorded. The settings step may store the source user name in global app settings,
 * then writes client settings to the target database. Stopping does nothing.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

internal partial class MigrationStartupService : IStartupService
{
	public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
		var migrationInfo = new MigrationInfo();

		await UpdateSettingsAsync(cancellationToken).ConfigureAwait(false);
		await StoreMigrationInfoAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateTimesheetsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
		await MigrateOtherItemsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);

		// Reached only when every step above finished without throwing.
		MigrationResult.Completed = true;
		ConsoleEntry.Finish(true);
		return StartupServiceStartResult.Success;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.FromResult(true);
	}

	private async Task UpdateSettingsAsync(CancellationToken cancellationToken)
	{
		using (ConsoleEntry.BeginSection(StringTable.Get(20353), null))
		{
			var databaseSettings = sourceDatabaseReader.GetDatabaseSettings(cancellationToken);
			// With no settings read, only a warning is written and the client-settings save below
			// is skipped too.
			if (databaseSettings == null)
			{
				ConsoleEntry.Warning(StringTable.Get(20414));
				return;
			}

			if (!string.IsNullOrEmpty(databaseSettings.UserName))
			{
				var isSharedAccount = databaseSettings.IsSharedAccount;
				// Because && binds tighter than ||, the name is stored when the account is
				// explicitly not shared, or when sharing is unknown and the name equals the
				// current Windows identity name; IsSharedAccount true never stores it.
				var mustStoreUser = isSharedAccount == false ||
					!isSharedAccount.HasValue &&
					string.Equals(databaseSettings.UserName, WindowsIdentity.GetCurrent().Name);

				if (mustStoreUser)
				{
					using (var settingsUpdater = await globalAppSettings.CreateUpdaterAsync(cancellationToken).ConfigureAwait(false))
					{
						settingsUpdater.SetValue(StringTable.Get(20443), databaseSettings.UserName);
						await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
					}
				}
			}

			using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
			{
				await targetCoreDatabase.SaveSettingsAsync(transaction, databaseSettings.ClientSettings, cancellationToken).ConfigureAwait(false);
				// If saving throws, Commit is not reached, so the save is not committed.
				transaction.Commit();
			}
		}
	}
}
