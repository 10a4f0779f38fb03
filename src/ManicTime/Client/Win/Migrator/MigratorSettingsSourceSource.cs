/*
 * Holds settings in memory and meets the asynchronous updater contract by passing new settings
 * synchronously to the base class's Update, then returning an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Win.Migrator
{
    public class MigratorSettingsSourceSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
    {
        public MigratorSettingsSourceSource(DynamicSettings settings) : base(settings)
        {
        }

        public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            Update(settings);
            return Task.FromResult(true);
        }
    }
}
