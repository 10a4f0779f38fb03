/*
 * Reads per-date group statistics and individual statistics rows from the source database as
 * lazily enumerated sequences. Each method opens its own connection inside a scope named after the
 * method. It runs a fixed query with no parameters and maps each row by column position into a new
 * object, yielding it before reading the next. Because both methods are iterators, no work happens
 * until enumeration starts, and the connection stays open until the caller finishes or disposes
 * the enumerator. ReadStatistics also returns GroupStatisticsId, so each statistics row can be
 * linked to a group row.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbStatisticsGroup> ReadGroupStatistics(
            CancellationToken cancellationToken)
        {
            // The scope wraps both the connection opening and the whole enumeration, so it lasts
            // as long as the caller keeps iterating.
            using (ScopeFactory.Create(nameof(ReadGroupStatistics), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // IIF turns TimeCategoryId 1 into IsTag 1 and category 2 into 0, and the
                // StartInclusive flag is likewise normalised to 1 or 0. The join keeps only date
                // entries equal to the row's own Start, and rows come out by that date, earliest
                // first.
                var sql = @"SELECT GS.GroupStatisticsId, GS.TagId, IIF(GS.TimeCategoryId=1, 1, 0) IsTag, GS.DurationTicks, IIF(GS.StartInclusive=1, 1, 0) StartInclusive, GS.Start, GS.EndExclusive, GS.[End]
                        FROM GroupStatistics GS
                        INNER JOIN GroupStatisticsDate GSD
                            ON GS.GroupStatisticsId=GSD.GroupStatisticsId
                        WHERE GSD.StatisticsType=1 AND GS.Group_Id=-2 AND GS.Id=-4 AND (GS.TimeCategoryId=1 OR GS.TimeCategoryId=2) AND GSD.Date=GS.Start
                        ORDER BY GSD.Date ASC ";
                using (var connection = OpenConnection(cancellationToken))
                {
                    foreach (var row in CommandFactory.Query(connection, sql, Array.Empty<KeyValuePair<string, object>>()))
                    {
                        // The token is checked for every row, so cancellation stops a long read
                        // between items. The thrown exception leaves through the using blocks,
                        // which dispose the connection and the scope.
                        cancellationToken.ThrowIfCancellationRequested();
                        var item = new SourceDbStatisticsGroup();
                        item.GroupStatisticsId = ValueConverter.Convert(row[0]);
                        // TagId may be absent in the source, so it goes through the nullable
                        // converter with a null fallback.
                        item.TagId = NullableConverter.Convert(row[1], null);
                        item.IsTag = ValueConverter.Convert(row[2]);
                        item.DurationTicks = ValueConverter.Convert(row[3]);
                        item.StartInclusive = ValueConverter.Convert(row[4]);
                        item.Start = DateTimeConverter.Convert(row[5]);
                        item.EndExclusive = ValueConverter.Convert(row[6]);
                        item.End = DateTimeConverter.Convert(row[7]);
                        yield return item;
                    }
                }
            }
        }
        
        public IEnumerable<SourceDbStatistics> ReadStatistics(CancellationToken cancellationToken)
        {
            using (ScopeFactory.Create(nameof(ReadStatistics), null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The subquery admits statistics whose group passes a date filter like the one in
                // ReadGroupStatistics, while rows with no GroupStatisticsId pass regardless.
                var sql = @"SELECT S.StatisticsId, S.TagId, IIF(S.TimeCategoryId=1, 1, 0) IsTag, S.DurationTicks, IIF(S.StartInclusive=1, 1, 0) StartInclusive, S.Start, S.EndExclusive, S.[End], S.GroupStatisticsId
                        FROM Statistics S
                        INNER JOIN StatisticsDate SD ON S.StatisticsId=SD.StatisticsId
                        WHERE SD.StatisticsType=1 AND S.Id=-4 AND (S.TimeCategoryId=1 OR S.TimeCategoryId=2) AND  SD.Date=S.Start AND 
                            (
                                S.GroupStatisticsId IS NULL OR  S.GroupStatisticsId IN (SELECT GS.GroupStatisticsId
                                FROM GroupStatistics GS
                                    INNER JOIN GroupStatisticsDate GSD
                                    ON GS.GroupStatisticsId=GSD.GroupStatisticsId
                                WHERE GSD.StatisticsType=1 AND GS.Group_Id=-2 AND (GS.TimeCategoryId=1 OR GS.TimeCategoryId=2) AND GSD.Date=GS.Start
                                ))
                        ORDER BY SD.Date ASC ";
                using (var connection = OpenConnection(cancellationToken))
                {
                    foreach (var row in CommandFactory.Query(connection, sql, Array.Empty<KeyValuePair<string, object>>()))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var item = new SourceDbStatistics();
                        item.StatisticsId = ValueConverter.Convert(row[0]);
                        item.TagId = NullableConverter.Convert(row[1], null);
                        item.IsTag = ValueConverter.Convert(row[2]);
                        item.DurationTicks = NullableColumn.Convert(row[3]);
                        item.StartInclusive = ValueConverter.Convert(row[4]);
                        item.Start = DateTimeConverter.Convert(row[5]);
                        item.EndExclusive = ValueConverter.Convert(row[6]);
                        item.End = DateTimeConverter.Convert(row[7]);
                        // This is null for ungrouped statistics, which the IS NULL branch of the
                        // query lets through.
                        item.GroupStatisticsId = NullableConverter.Convert(row[8], null);
                        yield return item;
                    }
                }
            }
        }
    }
}
