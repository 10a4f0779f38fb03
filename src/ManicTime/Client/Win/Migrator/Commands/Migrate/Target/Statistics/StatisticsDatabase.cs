/*
 * Wraps a DocumentDatabase to store statistics groups. The constructor registers how
 * StatisticsGroupDto documents are partitioned, checked for uniqueness and concurrency, and synced
 * back. SaveAsync then creates or updates a group through that configured database.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase _statisticsDocumentDatabase;

        public StatisticsDatabase(
            DocumentDatabase documentDatabase)
        {
            _statisticsDocumentDatabase = documentDatabase;

            // The uniqueness check gets the upper-cased name, so "Work" and "WORK" give the same
            // value. The Sync callback converts the stored id to int and returns a copy through
            // SetMetadata with the id, timestamp and update time.
            _statisticsDocumentDatabase
                .Configure(
                    DocumentConfiguration
                        .Create<StatisticsGroupDto>()
                        .PartitionKey(x => x.StatisticsGroupId)
                        .Unique(
                            x => x.Name,
                            x => x.ToUpper())
                        .OptimisticConcurrency(
                            x => x.UpdatedUtcTime)
                        .OptimisticConcurrency(
                            x => x.Timestamp)
                        .Sync(
                            (x, by) => x.SetMetadata(
                                Convert.ToInt32(by.Id), by.Timestamp, by.UpdatedUtcTime)));
        }

        public async Task<StatisticsGroupDto> SaveAsync(
            StatisticsGroupDto statisticsGroup,
            CancellationToken cancellationToken)
        {
            // A zero id, as left by the short StatisticsGroupDto constructor, marks a new group
            // and goes to CreateAsync; any other id goes to UpdateAsync.
            return statisticsGroup.StatisticsGroupId == default
                ? await _statisticsDocumentDatabase.CreateAsync(statisticsGroup, cancellationToken)
                    .ConfigureAwait(false)
                : await _statisticsDocumentDatabase.UpdateAsync(statisticsGroup, cancellationToken)
                    .ConfigureAwait(false);

        }
    }
}
