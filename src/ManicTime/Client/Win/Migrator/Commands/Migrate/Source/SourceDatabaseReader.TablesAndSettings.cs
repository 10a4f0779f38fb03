/*
 * Reads a SQL Server Compact source database for migration: single JSON application settings,
 * whole tables turned row by row into source records, and the next value of a named sequence.
 * Every public method opens its own connection through OpenConnection, which makes sure the schema
 * exists first, and wraps its work in a timing scope from Logger. The setting readers run at once
 * and close the connection before returning. The table readers are iterators, so they hold the
 * connection and data reader open until the caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using System.Data.SqlServerCe;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using Newtonsoft.Json;
using Shared.Serilog;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            // The timing scope covers the whole call, including opening the connection and
            // deserializing the JSON.
            using var _ = Logger.TimeOperation(LogSource.Source);
            
            const string sql =@"
                SELECT 
	                [Value] 
                FROM 
	                [ApplicationSettings]
                WHERE 
	                [Name] = 'LastUsedTag_Pomodoro';
            ";

            // The connection belongs to this call and is disposed on return. OpenConnection checks
            // the token before opening, and the second check below catches a cancel that arrives
            // while the connection is opening and the schema is checked.
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            var value = connection.ExecuteScalar<string>(sql);

            // A null value, such as when no setting has this name, is passed on as null rather
            // than given to the deserializer, so callers must handle a missing Pomodoro tag.
            if (value is null)
                return null;

            // The shared serializer settings shape how the stored JSON maps onto
            // SourceLastPomodoroTag; malformed JSON throws from here rather than returning null.
            return JsonConvert.DeserializeObject<SourceLastPomodoroTag>(value, JsonSettingsProvider.GetSettings());
        }

        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using var _ = Logger.TimeOperation(LogSource.Source);

            const string sql =@"
                SELECT 
	                [Value] FROM [ApplicationSettings]
                WHERE 
	                [Name] = 'ManicTime/Timeline/Toolbar/CategoryScrollView/RecentCategoriesList/RecentList';
            ";

            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // The setting is matched by its full path name, so a stored name that differs in any
            // segment reads as missing and gives null.
            var value = connection.ExecuteScalar<string>(sql);
            
            if (value is null)
                return null;

            return JsonConvert.DeserializeObject<SourceRecentSearches>(value, JsonSettingsProvider.GetSettings());
        }

        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using var _ = Logger.TimeOperation(LogSource.Source);
            
            const string sql =@"
                SELECT 
	                [Value] FROM [ApplicationSettings]
                WHERE 
	                [Name] = 'QuickBooksAutomaticExport';
            ";
            
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            var value = connection.ExecuteScalar<string>(sql);
            
            if (value is null)
                return null;
            
            // Uses the same null rule and shared serializer settings as the other setting readers,
            // so an absent QuickBooks setting is null, not an empty settings object.
            return JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(value, JsonSettingsProvider.GetSettings());
        }

        /// <summary>
        /// This iterator does not run until the first MoveNext, so the timing scope, connection and
        /// query all start only when enumeration starts. They are disposed when the loop ends or
        /// the enumerator is disposed, so a caller that stops early must dispose it to close the
        /// connection.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelinesWithDetails(CancellationToken cancellationToken)
        {
            const string timelineSql = "SELECT * FROM [Timelines]";

            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(timelineSql);

            while (reader.Read())
            {
                // The token is checked before each row is built. A cancel throws out of MoveNext,
                // and the using declarations still dispose the reader and connection.
                cancellationToken.ThrowIfCancellationRequested();
                
                // Each cast is exact: a column holding a different type throws
                // InvalidCastException, and a database NULL arrives as DBNull, which fails the casts
                // such as string. The data source columns, NULL for a timeline without a data
                // source, are read with as, so DBNull gives null.
                yield return new SourceTimeline(
                    id: (int)reader[SourceTimeline.Columns.Id],
                    name: (string)reader[SourceTimeline.Columns.Name],
                    description: (string)reader[SourceTimeline.Columns.Description],
                    type: (int)reader[SourceTimeline.Columns.Type],
                    timelineIcon: (byte[])reader[SourceTimeline.Columns.TimelineIcon],
                    dataSourceId: reader[SourceTimeline.Columns.DataSourceId] as int?,
                    dataSourceTypeId: reader[SourceTimeline.Columns.DataSourceTypeId] as int?,
                    originalTimelineId: reader[SourceTimeline.Columns.OriginalTimelineId] as int?,
                    isReadonly: (bool)reader[SourceTimeline.Columns.IsReadonly]);
            }
        }

        /// <summary>
        /// Reads every row of the instance documents table lazily, the same way as
        /// GetTimelinesWithDetails. Each of the three columns is cast directly, so each value must
        /// be present and of exactly that type.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            const string sql = "SELECT * FROM [TagSourceInstanceDocuments]";
            
            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(sql);
            
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                yield return new SourceTagSourceInstanceDocument(
                    id: (int)reader[SourceTagSourceInstanceDocument.ColumnNames.Id],
                    json: (string)reader[SourceTagSourceInstanceDocument.ColumnNames.ContentJson],
                    version: (int)reader[SourceTagSourceInstanceDocument.ColumnNames.InstanceDocumentVersion]);
            }
        }
        
        /// <summary>
        /// Uses the column name constants of SourceTagSourceInstanceDocument, so this table must
        /// name its Id and ContentJson columns the same way. No version is read for cache
        /// documents.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            const string sql = "SELECT * FROM [TagSourceInstanceCacheDocuments]";
            
            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(sql);
            
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                yield return new SourceTagSourceInstanceCacheDocument(
                    id: (int)reader[SourceTagSourceInstanceDocument.ColumnNames.Id],
                    json: (string)reader[SourceTagSourceInstanceDocument.ColumnNames.ContentJson]);
            }
        }

        /// <summary>
        /// Yields one SourceServer per row, with its stored credentials and tokens passed through
        /// as stored. Every column is cast directly, so each row needs a non-NULL value of exactly
        /// the cast type in every column.
        /// </summary>
        public IEnumerable<SourceServer> GetServersWithLogins(CancellationToken cancellationToken)
        {
            const string sql = "SELECT * FROM [Servers]";

            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(sql);
            
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                yield return new SourceServer(
                    id: (int)reader[SourceServer.ColumnNames.Id],
                    serverUrl: (string)reader[SourceServer.ColumnNames.ServerUrl],
                    username: (string)reader[SourceServer.ColumnNames.Username],
                    token: (string)reader[SourceServer.ColumnNames.Token],
                    loginMethod: (int)reader[SourceServer.ColumnNames.LoginMethod],
                    mtGoAccessToken: (string)reader[SourceServer.ColumnNames.MtGoAccessToken],
                    mtGoAccessTokenExpiration: (string)reader[SourceServer.ColumnNames.MtGoAccessTokenExpiration],
                    mtGoRefreshToken: (string)reader[SourceServer.ColumnNames.MtGoRefreshToken]);
            }
        }
        
        /// <summary>
        /// LastSubscribed and the document guid come back as raw strings. Any parsing of them is
        /// left to whoever consumes the records.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            const string sql = "SELECT * FROM [ServerDocuments]";
            
            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(sql);
            
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                yield return new SourceServerDocument(
                    serverId: (int)reader[SourceServerDocument.ColumnNames.ServerId],
                    instancedDocumentTypeId: (int)reader[SourceServerDocument.ColumnNames.InstanceDocumentTypeId],
                    instanceDocumentJson: (string)reader[SourceServerDocument.ColumnNames.InstanceDocumentJson],
                    version: (int)reader[SourceServerDocument.ColumnNames.InstanceDocumentVersion],
                    guid: (string)reader[SourceServerDocument.ColumnNames.InstanceDocumentGuid],
                    lastSubscribed: (string)reader[SourceServerDocument.ColumnNames.LastSubscribed]);
            }
        }
        
        /// <summary>
        /// The date and time columns are read as strings and not parsed here, so their format
        /// passes through to the migration unchanged.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            const string sql = "SELECT * FROM [TimelineShares]";

            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(sql);
            
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                yield return new SourceTimelineShare(
                    id: (int)reader[SourceTimelineShare.ColumnNames.Id],
                    guid: (string)reader[SourceTimelineShare.ColumnNames.Guid],
                    timelineGuid: (string)reader[SourceTimelineShare.ColumnNames.TimelineGuid],
                    fromDateTime: (string)reader[SourceTimelineShare.ColumnNames.FromDateTime],
                    toDateTime: (string)reader[SourceTimelineShare.ColumnNames.ToDateTime],
                    name: (string)reader[SourceTimelineShare.ColumnNames.Name],
                    user: (string)reader[SourceTimelineShare.ColumnNames.User],
                    timeCreated: (string)reader[SourceTimelineShare.ColumnNames.TimeCreated],
                    isActive: (bool)reader[SourceTimelineShare.ColumnNames.IsActive]);
            }
        }
        
          /// <summary>
          /// Yields the id, date string and post-only flag of each FreshBooks daily entry row,
          /// lazily and with a cancellation check per row like the other table readers.
          /// </summary>
          public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            const string sql = "SELECT * FROM [FreshBooksDailyTimeEntryPerProject]";
            
            using var _ = Logger.TimeOperation(LogSource.Source);
            using var connection = OpenConnection(cancellationToken);
            using var reader = connection.ExecuteReader(sql);
            
            while (reader.Read())
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                yield return new SourceFreshBooksDailyTimeEntryPerProjectDocument(
                    id: (int)reader[SourceFreshBooksDailyTimeEntryPerProjectDocument.ColumnNames.Id],
                    date: (string)reader[SourceFreshBooksDailyTimeEntryPerProjectDocument.ColumnNames.Date],
                    postOnly: (bool)reader[SourceFreshBooksDailyTimeEntryPerProjectDocument.ColumnNames.PostOnly]);
            }
        }

        /// <summary>
        /// Runs immediately rather than lazily and returns the sequence's next_value from the
        /// system catalog. The result is null when no sequence has the given name.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            const string sql = @"SELECT [next_value] FROM [sys].[sequences] WHERE [name] = @sequence_name";
            // The sequence name is attached to the timing scope, so the log shows which sequence
            // each lookup timed.
            using var _ = Logger.TimeOperation(LogSource.Source, "sequence_name", sequenceName);
            
            using var connection = OpenConnection(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // The parameter key "sequence_name" must match @sequence_name in the query text. The
            // name is sent as a parameter rather than pasted into the SQL.
            return connection.ExecuteScalar<int?>(sql, new KeyValuePair<string, object>("sequence_name", sequenceName));
        }

        /// <summary>
        /// Opens a new connection on each call, and the caller owns and must dispose it. Each
        /// public method calls this once, so the schema check runs on every read.
        /// </summary>
        SqlCeConnection OpenConnection(CancellationToken cancellationToken)
        {
            using var _ = Logger.TimeOperation(LogSource.Source);
            // Checked before the open so that a cancelled migration does not start a connection at
            // all.
            cancellationToken.ThrowIfCancellationRequested();
            
            var connection = connectionString.OpenSqlCeConnection();
            // The schema step runs before any query, so the reads that follow can rely on the
            // tables and catalog entries they select from.
            connection.EnsureDatabaseSchema();
            
            return connection;
        }
    }
}
