/*
 * Streams rows from three source tables as migration objects: server documents, timeline shares
 * and FreshBooks per-project daily time entries. Each method is an iterator, so its operation
 * scope, cancellation check and connection from GetConnection start only when the caller begins
 * enumerating. The connection then stays open until enumeration finishes or the enumerator is
 * disposed. The two document readers rebuild each object from a JSON column and then overwrite its
 * keys from separate columns, while the share reader maps plain columns.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using ManicTime.Client.Win.Migrator.Infrastructure.Db.Sql;
using Newtonsoft.Json;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceServerDocument> ReadDocumentsFromServer(CancellationToken cancellationToken)
        {
            using (OperationScope.Start(nameof(ReadDocumentsFromServer), null))
            {
                // The token is checked only once here, before querying; the row loop below does
                // not check it again.
                cancellationToken.ThrowIfCancellationRequested();
                // With SELECT *, positions follow the table's column order, so position 0 must
                // hold the JSON body and position 1 the integer key.
                var sql = $"SELECT * FROM [{SourceServerDocument.TableName}]";
                using (var cn = GetConnection(cancellationToken))
                {
                    foreach (var read in cn.ReadRows(sql))
                    {
                        var document = JsonConvert.DeserializeObject<SourceServerDocument>(read[0].ToStringFromDb(), SqlDb.JsonSettings);
                        // The key from its own column replaces any Id that came from the JSON.
                        document.Id = read[1].ToIntFromDb();
                        yield return document;
                    }
                }
            }
        }

        public IEnumerable<SourceTimelineShare> ReadTimelineShares(CancellationToken cancellationToken)
        {
            using (OperationScope.Start(nameof(ReadTimelineShares), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The columns are listed explicitly so the positional reads below line up in this
                // order: Id, UserInfoFileId, TimelineId, Level, OwnerUserInfoFileId.
                var sql = "" +
                    $"SELECT " +
                    $"s.{SourceTimelineShare.Columns.Id} AS [{nameof(SourceTimelineShare.Id)}], " +
                    $"s.{SourceTimelineShare.Columns.UserInfoFileId} AS [{nameof(SourceTimelineShare.UserInfoFileId)}], " +
                    $"s.{SourceTimelineShare.Columns.TimelineId} AS [{nameof(SourceTimelineShare.TimelineId)}], " +
                    $"s.{SourceTimelineShare.Columns.Level} AS [{nameof(SourceTimelineShare.Level)}], " +
                    $"s.{SourceTimelineShare.Columns.OwnerUserInfoFileId} AS [{nameof(SourceTimelineShare.OwnerUserInfoFileId)}] " +
                    $"FROM [{SourceTimelineShare.TableName}] AS s";
                using (var cn = GetConnection(cancellationToken))
                {
                    foreach (var read in cn.ReadRows(sql))
                    {
                        // Level and the owner are read as int? so null columns stay null, while
                        // the first three are read as plain ints.
                        yield return new SourceTimelineShare
                        {
                            Id = read[0].ToIntFromDb(),
                            UserInfoFileId = read[1].ToIntFromDb(),
                            TimelineId = read[2].ToIntFromDb(),
                            Level = read[3].ToValueFromDb<int?>(),
                            OwnerUserInfoFileId = read[4].ToValueFromDb<int?>()
                        };
                    }
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> ReadFreshBooksDailyTimeEntryPerProject(CancellationToken cancellationToken)
        {
            using (OperationScope.Start(nameof(ReadFreshBooksDailyTimeEntryPerProject), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Same positional layout as the server document table, with a third column holding
                // the timeline key.
                var sql = $"SELECT * FROM [{SourceFreshBooksDailyTimeEntryPerProjectDocument.TableName}]";
                using (var cn = GetConnection(cancellationToken))
                {
                    foreach (var read in cn.ReadRows(sql))
                    {
                        var document = JsonConvert.DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(read[0].ToValueFromDb<string>(), SqlDb.JsonSettings);
                        // Id and TimelineId are read as int?, so null columns give null
                        // properties, and both replace any values deserialized from the JSON.
                        document.Id = read[1].ToValueFromDb<int?>();
                        document.TimelineId = read[2].ToValueFromDb<int?>();
                        yield return document;
                    }
                }
            }
        }
    }
}
