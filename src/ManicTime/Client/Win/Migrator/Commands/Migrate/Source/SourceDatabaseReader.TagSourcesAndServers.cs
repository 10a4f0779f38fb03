/*
 * Reads tag source instances, their caches, server rows and server settings from a SQL Server
 * Compact database and streams each row as a typed object. Each method follows the same steps: it
 * checks for cancellation, opens a logging scope named after itself, opens its own connection,
 * runs one select over a whole table and maps the columns by position. Because every method is an
 * iterator, none of this runs until the caller starts enumerating. The scope, connection and
 * reader then stay open until enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Maps every TagSourceInstance row into a new document. Because this is an iterator,
        /// calling it returns at once, and the cancellation check and connection opening wait for
        /// the first MoveNext.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstances(CancellationToken cancelToken)
        {
            // The token is checked here only once, before the query, and is also passed to
            // OpenConnection. No per-row check is made inside the loop.
            cancelToken.ThrowIfCancellationRequested();
            SourceTagSourceInstanceDocument tagSourceInstance;
            using (ScopeFactory.Create(nameof(GetTagSourceInstances), null))
            {
                using (var connection = OpenConnection(cancelToken))
                {
                    // Columns are read by index below, so the order of this select list must match
                    // indices 0 to 7 exactly.
                    using (var enumerator = SqlCeUtils.ExecuteReaderEnumerator(connection, "select ID, rowversion, RowStatus, Guid, DateTimeModified, TagSourceGuid, IsUpdateEnabled, Settings from TagSourceInstance"))
                    {
                        while (enumerator.MoveNext())
                        {
                            var values = enumerator.Current;
                            // A fresh document is created for each row, so objects that were
                            // already yielded and kept by the caller are never overwritten by
                            // later rows.
                            tagSourceInstance = new SourceTagSourceInstanceDocument();
                            tagSourceInstance.Id = (int)values[0];
                            tagSourceInstance.RowVersion = (int)values[1];
                            tagSourceInstance.RowStatus = (byte)values[2];
                            tagSourceInstance.Guid = (string)values[3];
                            tagSourceInstance.DateTimeModified = (DateTime)values[4];
                            tagSourceInstance.TagSourceGuid = (string)values[5];
                            // The database stores the flag as an int, and any nonzero value counts
                            // as enabled: 0 gives false, while 1 or 5 give true.
                            tagSourceInstance.IsUpdateEnabled = (int)values[6] != 0;
                            tagSourceInstance.Settings = (string)values[7];
                            yield return tagSourceInstance;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Streams TagSourceInstanceCache rows, each linking a server GUID to a tag source instance
        /// GUID. Unlike the other queries, this one reads no RowStatus column.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCache(CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            SourceTagSourceInstanceCacheDocument tagSourceInstanceCache;
            using (ScopeFactory.Create(nameof(GetTagSourceInstanceCache), null))
            {
                using (var connection = OpenConnection(cancelToken))
                {
                    using (var enumerator = SqlCeUtils.ExecuteReaderEnumerator(connection, "select ID, rowversion, ServerGuid, TagSourceInstanceGuid, LastSynced, CachedData from TagSourceInstanceCache"))
                    {
                        while (enumerator.MoveNext())
                        {
                            var values = enumerator.Current;
                            tagSourceInstanceCache = new SourceTagSourceInstanceCacheDocument();
                            tagSourceInstanceCache.Id = (int)values[0];
                            tagSourceInstanceCache.RowVersion = (int)values[1];
                            tagSourceInstanceCache.ServerGuid = (string)values[2];
                            tagSourceInstanceCache.TagSourceInstanceGuid = (string)values[3];
                            tagSourceInstanceCache.LastSynced = (DateTime)values[4];
                            // CachedData is stored as JSON text and parsed for each row as it is
                            // enumerated. A row that fails to parse throws partway through, after
                            // the earlier rows have already been yielded.
                            tagSourceInstanceCache.CachedData = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheData>((string)values[5]);
                            yield return tagSourceInstanceCache;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads only the identity and bookkeeping columns of the Server table. Its connection
        /// settings come from a separate pass in GetServerSettings.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServers(CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            SourceServerDocument source;
            using (ScopeFactory.Create(nameof(GetServers), null))
            {
                using (var connection = OpenConnection(cancelToken))
                {
                    using (var enumerator = SqlCeUtils.ExecuteReaderEnumerator(connection, "select ID, rowversion, RowStatus, Guid, DateTimeModified, NotificationGuid from Server"))
                    {
                        while (enumerator.MoveNext())
                        {
                            var values = enumerator.Current;
                            source = new SourceServerDocument();
                            source.Id = (int)values[0];
                            source.RowVersion = (int)values[1];
                            source.RowStatus = (byte)values[2];
                            source.Guid = (string)values[3];
                            source.DateTimeModified = (DateTime)values[4];
                            source.NotificationGuid = (string)values[5];
                            yield return source;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Takes a second, independent pass over the same Server table on its own connection. Guid
        /// is the only column it shares with the GetServers query.
        /// </summary>
        public IEnumerable<SourceServer> GetServerSettings(CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            SourceServer server;
            using (ScopeFactory.Create(nameof(GetServerSettings), null))
            {
                using (var connection = OpenConnection(cancelToken))
                {
                    using (var enumerator = SqlCeUtils.ExecuteReaderEnumerator(connection, "select Guid,PublicHost,PrivateHost,LoginPath,Port,IsHttps,ApproveTags from Server"))
                    {
                        while (enumerator.MoveNext())
                        {
                            var values = enumerator.Current;
                            server = new SourceServer();
                            server.Guid = (string)values[0];
                            server.PublicHost = (string)values[1];
                            server.PrivateHost = (string)values[2];
                            server.LoginPath = (string)values[3];
                            server.Port = (int)values[4];
                            // As with IsUpdateEnabled, any nonzero int maps to true.
                            server.IsHttps = (int)values[5] != 0;
                            // The stored int is converted straight to the enum. C# performs no
                            // range check here, so a value outside the defined members passes
                            // through unchanged.
                            server.ApproveTags = (ApproveServerTagsType)(int)values[6];
                            yield return server;
                        }
                    }
                }
            }
        }
    }
}
