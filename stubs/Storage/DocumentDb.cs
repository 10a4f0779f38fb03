// Stand-in for the client's shared library: the document database, documents kept as JSON rows of
// the [documents] table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Stores each document as one row: its type's name, the value of its unique index (unique per
    /// type), its JSON and its metadata. A type that is not configured is stored with no index, and
    /// its document does not take in the metadata.
    /// </summary>
    public abstract class DocumentDatabase
    {
        private readonly Dictionary<Type, object> _configurations = new Dictionary<Type, object>();

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            _configurations[typeof(T)] = configuration;
        }

        public Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => CreateAsync(transaction, document, cancellationToken));

        public async Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var metadata = new DocumentMetadata(await NextIdAsync(transaction, cancellationToken).ConfigureAwait(false), NewTimestamp(), DateTime.UtcNow);
            document = configuration.ApplyMetadata(document, metadata);

            await transaction
                .CommandAsync(
                    "INSERT INTO [documents] (id, type, key, json, timestamp, updatedUtcTime) VALUES (@id, @type, @key, @json, @timestamp, @updatedUtcTime)",
                    GetRowParameters(configuration, metadata, document),
                    cancellationToken)
                .ConfigureAwait(false);
            return document;
        }

        public Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => UpdateAsync(transaction, document, cancellationToken));

        /// <summary>
        /// Finds the stored document by the configured PartitionKey and throws DBConcurrencyException
        /// when a value configured for optimistic concurrency differs from the stored one.
        /// </summary>
        public async Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var id = Convert.ToInt32(configuration.Id(document));
            var stored = Read<T>(transaction, "id = @id", DbQueryParameter.Create("id", id)).Single();
            if (configuration.ConcurrencyValues.Any(value => !Equals(value(stored), value(document))))
            {
                throw new DBConcurrencyException($"{typeof(T).Name} {id} was changed since it was read.");
            }

            var metadata = new DocumentMetadata(id, NewTimestamp(), DateTime.UtcNow);
            document = configuration.ApplyMetadata(document, metadata);
            await transaction
                .CommandAsync(
                    "UPDATE [documents] SET key = @key, json = @json, timestamp = @timestamp, updatedUtcTime = @updatedUtcTime WHERE id = @id AND type = @type",
                    GetRowParameters(configuration, metadata, document),
                    cancellationToken)
                .ConfigureAwait(false);
            return document;
        }

        public Task<IEnumerable<T>> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var documents = query.Key == null
                ? Read<T>(transaction, "1 = 1")
                : Read<T>(transaction, "key = @key", DbQueryParameter.Create("key", query.Key));
            return Task.FromResult(documents);
        }

        public Task<IEnumerable<T>> GetAsync<T>(DocumentQuery query, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => GetAsync<T>(transaction, query, cancellationToken));

        protected abstract IDatabaseTransaction BeginTransaction();

        protected abstract Task<int> NextIdAsync(IDatabaseTransaction transaction, CancellationToken cancellationToken);

        private async Task<T> InTransactionAsync<T>(Func<IDatabaseTransaction, Task<T>> action)
        {
            using (var transaction = BeginTransaction())
            {
                var result = await action(transaction).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }

        private DocumentConfiguration<T> GetConfiguration<T>() =>
            _configurations.TryGetValue(typeof(T), out var configuration)
                ? (DocumentConfiguration<T>)configuration
                : new DocumentConfiguration<T>();

        private static string NewTimestamp() => Guid.NewGuid().ToString("N");

        private static IEnumerable<T> Read<T>(IDatabaseTransaction transaction, string condition, params DbQueryParameter[] parameters) =>
            ((SqliteDatabaseTransaction)transaction)
                .Query(
                    $"SELECT json FROM [documents] WHERE type = @type AND {condition} ORDER BY id",
                    parameters.Append(DbQueryParameter.Create("type", typeof(T).Name)))
                .Select(row => JsonConvert.DeserializeObject<T>((string)row[0]))
                .ToList();

        private static DbQueryParameter[] GetRowParameters<T>(DocumentConfiguration<T> configuration, DocumentMetadata metadata, T document)
        {
            return new[]
            {
                DbQueryParameter.Create("id", metadata.Id),
                DbQueryParameter.Create("type", typeof(T).Name),
                DbQueryParameter.Create("key", configuration.UniqueKey?.Invoke(document)),
                DbQueryParameter.Create("json", JsonConvert.SerializeObject(document)),
                DbQueryParameter.Create("timestamp", metadata.Timestamp),
                DbQueryParameter.Create("updatedUtcTime", metadata.UpdatedUtcTime.ToString("o"))
            };
        }
    }

    /// <summary>
    /// The document database over the storage's SQLite database; ids come from the "documents"
    /// sequence.
    /// </summary>
    public class SqlDocumentDatabase : DocumentDatabase
    {
        private readonly SqliteDocumentDatabaseProvider _provider;
        private readonly SqliteSequence _sequence;

        public SqlDocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
        {
            _provider = provider;
            _sequence = sequence;

            Configure(
                DocumentConfiguration
                    .Create<ChangeLogDto>()
                    .PartitionKey(x => x.Id)
                    .Unique(x => x.ChangeLog.Key, x => x)
                    .Sync((x, by) => new ChangeLogDto { Id = by.Id, ChangeLog = x.ChangeLog }));
        }

        protected override IDatabaseTransaction BeginTransaction() => _provider.BeginTransaction();

        protected override Task<int> NextIdAsync(IDatabaseTransaction transaction, CancellationToken cancellationToken) =>
            _sequence.NextAsync(transaction, "documents", cancellationToken);
    }

    public class DocumentMetadata
    {
        public DocumentMetadata(int id, string timestamp, DateTime updatedUtcTime)
        {
            Id = id;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
        }

        public int Id { get; }

        public string Timestamp { get; }

        public DateTime UpdatedUtcTime { get; }
    }

    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>() => new DocumentConfiguration<T>();
    }

    /// <summary>
    /// How one document type is stored.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        private Func<T, DocumentMetadata, T> _applyMetadata;

        internal Func<T, object> Id { get; private set; }

        internal Func<T, string> UniqueKey { get; private set; }

        internal List<Func<T, object>> ConcurrencyValues { get; } = new List<Func<T, object>>();

        /// <summary>
        /// The value that holds the document's id, by which an update finds it.
        /// </summary>
        public DocumentConfiguration<T> PartitionKey(Func<T, object> id)
        {
            Id = id;
            return this;
        }

        /// <summary>
        /// A second document of the type with the same normalized value makes the save throw.
        /// </summary>
        public DocumentConfiguration<T> WithUniqueIndex<TValue>(Func<T, TValue> value, Func<TValue, string> normalize)
        {
            UniqueKey = document => normalize(value(document));
            return this;
        }

        public DocumentConfiguration<T> Unique<TValue>(Func<T, TValue> value, Func<TValue, string> normalize) =>
            WithUniqueIndex(value, normalize);

        /// <summary>
        /// Plain indexes only speed up lookups by their value, which this stand-in does not make, so
        /// nothing is kept for them.
        /// </summary>
        public DocumentConfiguration<T> WithIndex<TValue>(Func<T, TValue> value, Func<TValue, string> normalize = null) => this;

        public DocumentConfiguration<T> OptimisticConcurrency(Func<T, object> value)
        {
            ConcurrencyValues.Add(value);
            return this;
        }

        /// <summary>
        /// Gives the saved document its id, timestamp and update time; the save returns what this
        /// gives back.
        /// </summary>
        public DocumentConfiguration<T> ConfigureMetadata(Func<T, DocumentMetadata, T> applyMetadata)
        {
            _applyMetadata = applyMetadata;
            return this;
        }

        public DocumentConfiguration<T> Sync(Func<T, DocumentMetadata, T> applyMetadata) => ConfigureMetadata(applyMetadata);

        internal T ApplyMetadata(T document, DocumentMetadata metadata) =>
            _applyMetadata == null ? document : _applyMetadata(document, metadata);
    }

    public class DocumentQuery
    {
        private DocumentQuery(string key)
        {
            Key = key;
        }

        public static DocumentQuery All => new DocumentQuery(null);

        public string Key { get; }

        public DocumentQuery WithKey(string key) => new DocumentQuery(key);
    }
}
