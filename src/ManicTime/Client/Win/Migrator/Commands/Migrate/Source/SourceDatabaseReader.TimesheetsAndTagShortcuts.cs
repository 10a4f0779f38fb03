/*
 * Reads timesheets, tag shortcuts and tag source instance documents from the source SQL Server CE
 * database and yields them lazily as deserialized objects. Each method opens its own read
 * connection inside an operation scope. It parses the first selected column as JSON. The
 * TIMESHEETS table is split by label: non-document rows become timesheets, and document rows
 * become instance documents.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Extensions;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using ManicTime.Client.Win.Migrator.Infrastructure.Database;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTimeSheet> GetTimeSheets(CancellationToken cancellationToken)
        {
            // Because these are iterators, this check and the connection opening run on the first
            // MoveNext, not at the call. The connection stays open until enumeration ends or the
            // enumerator is disposed.
            cancellationToken.ThrowIfCancellationRequested();
            using(OperationScope.Begin(nameof(GetTimeSheets)))
            using(var connection = OpenReadConnection(cancellationToken))
            {
                // The explicit NULL test is needed because LABEL NOT LIKE '_document_%' is unknown
                // for NULL labels, which would otherwise drop unlabelled timesheets. The rows that
                // GetTagSourceInstanceDocumentsFromTimesheets reads are excluded here.
                foreach(var row in connection.ExecuteReader("SELECT JSON, DATA FROM TIMESHEETS WHERE LABEL IS NULL OR LABEL NOT LIKE '_document_%'"))
                {
                    yield return JsonConvert.DeserializeObject<SourceTimeSheet>(row[0].AsString(), JsonSettings.Default);
                }
            }
        }

        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using(OperationScope.Begin(nameof(GetTagShortcuts)))
            using(var connection = OpenReadConnection(cancellationToken))
            {
                // Every row of the table is returned, with no filtering.
                foreach(var row in connection.ExecuteReader("SELECT JSON FROM TAGSHORTCUTS"))
                {
                    yield return JsonConvert.DeserializeObject<SourceTagShortcut>(row[0].AsString(), JsonSettings.Default);
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocumentsFromTimesheets(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using(OperationScope.Begin(nameof(GetTagSourceInstanceDocuments)))
            using(var connection = OpenReadConnection(cancellationToken))
            {
                // In LIKE, each underscore matches any one character, so a label such as
                // "xdocumentyz" also matches. This is the same pattern GetTimeSheets excludes.
                foreach(var row in connection.ExecuteReader("SELECT JSON, DATA FROM TIMESHEETS WHERE LABEL LIKE '_document_%'"))
                {
                    var dto = JsonConvert.DeserializeObject<SourceTagSourceInstanceDocument>(row[0].AsString(), JsonSettings.Default);
                    // The DATA column is decoded as UTF-8 and replaces any Value the JSON
                    // deserialization set.
                    dto.Value = row[1].AsUtf8String();
                    yield return dto;
                }
            }
        }
    }
}
