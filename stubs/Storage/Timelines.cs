// Stand-in for the client's shared library: timelines, their change logs and the changes in them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage
{
    /// <summary>
    /// A mark in a change log: a sequence starts at a random value and each next mark is one more.
    /// </summary>
    public class RandomSequence
    {
        public RandomSequence(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString() => Value.ToString();
    }

    public static class RandomSequenceExtensions
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// Called on null (no sequence yet), starts a new sequence.
        /// </summary>
        public static RandomSequence NextRandom(this RandomSequence sequence) =>
            new RandomSequence(sequence == null ? Random.Next(1, int.MaxValue) : sequence.Value + 1);
    }
}

namespace Shared.Storage.Timelines
{
    public interface ITimelineService
    {
        /// <summary>
        /// Creates a timeline of the schema with its change log and the change log's tables.
        /// </summary>
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, ChangeLogSchema schema, CancellationToken cancellationToken);
    }

    public class Timeline
    {
        private readonly ChangeLogSchema _schema;

        public Timeline(string id, Guid? timelineKey, ChangeLogSchema schema)
        {
            Id = id;
            TimelineKey = timelineKey;
            _schema = schema;
        }

        /// <summary>
        /// Also the key of the timeline's change log.
        /// </summary>
        public string Id { get; }

        public Guid? TimelineKey { get; }

        /// <summary>
        /// The schema version that the timeline's entity keys are built by.
        /// </summary>
        public ChangeLogSchema GetVersionToken() => _schema;
    }
}

namespace Shared.Storage.Timelines.ChangeLogs
{
    public enum EntityTypes
    {
        Activity,
        Folder,
        Group,
        GroupList
    }

    /// <summary>
    /// An entity's values by property name.
    /// </summary>
    public class EntityValues : Dictionary<string, object>
    {
        public object GetValue(string name) => this[name];

        public T GetValue<T>(string name) => (T)this[name];
    }

    /// <summary>
    /// One entity written to a change log, at its mark in the log's sequence. Stored as JSON.
    /// </summary>
    public class Change
    {
        public Change(RandomSequence timestamp, EntityTypes entityTypeId, int entityId, EntityValues entityValues)
        {
            Timestamp = timestamp;
            EntityTypeId = entityTypeId;
            EntityId = entityId;
            EntityValues = entityValues;
        }

        public RandomSequence Timestamp { get; }

        [JsonIgnore]
        public RandomSequence Sequence => Timestamp;

        public EntityTypes EntityTypeId { get; }

        [JsonIgnore]
        public EntityTypes EntityType => EntityTypeId;

        public int EntityId { get; }

        public EntityValues EntityValues { get; }

        [JsonIgnore]
        public bool IsActivity => EntityTypeId == EntityTypes.Activity;
    }

    /// <summary>
    /// A timeline's change log; the With methods give changed copies.
    /// </summary>
    public class ChangeLog
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public int BatchSize { get; set; }

        public RandomSequence FirstSequence { get; set; }

        public RandomSequence LastSequence { get; set; }

        public RandomSequence SyncedSequence { get; set; }

        public int Position { get; set; }

        public ChangeLog WithSequences(RandomSequence firstSequence, RandomSequence lastSequence, RandomSequence syncedSequence)
        {
            var changeLog = (ChangeLog)MemberwiseClone();
            changeLog.FirstSequence = firstSequence;
            changeLog.LastSequence = lastSequence;
            changeLog.SyncedSequence = syncedSequence;
            return changeLog;
        }

        public ChangeLog WithPosition(int position)
        {
            var changeLog = (ChangeLog)MemberwiseClone();
            changeLog.Position = position;
            return changeLog;
        }
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public class ChangeLogEntityType
    {
        public ChangeLogEntityType(string keyPropertyName)
        {
            KeyPropertyName = keyPropertyName;
        }

        /// <summary>
        /// The entity value that identifies the entity; null when the type has none.
        /// </summary>
        public string KeyPropertyName { get; }
    }

    public class ChangeLogSchema
    {
        public ChangeLogSchema(int id, string key, string rootPath, IReadOnlyDictionary<EntityTypes, ChangeLogEntityType> entityTypes)
        {
            Id = id;
            Key = key;
            RootPath = rootPath;
            EntityTypes = entityTypes;
        }

        public int Id { get; }

        public string Key { get; }

        public string RootPath { get; }

        public IReadOnlyDictionary<EntityTypes, ChangeLogEntityType> EntityTypes { get; }
    }

    public static class ChangeLogSchemas
    {
        private static readonly IReadOnlyDictionary<EntityTypes, ChangeLogEntityType> EntityTypes =
            new Dictionary<EntityTypes, ChangeLogEntityType>
            {
                { ChangeLogs.EntityTypes.Activity, new ChangeLogEntityType(null) },
                { ChangeLogs.EntityTypes.Folder, new ChangeLogEntityType("Key") },
                { ChangeLogs.EntityTypes.Group, new ChangeLogEntityType("Key") },
                { ChangeLogs.EntityTypes.GroupList, new ChangeLogEntityType("GroupIds") }
            };

        public static readonly ChangeLogSchema Application = new ChangeLogSchema(1, "Applications", "Applications", EntityTypes);

        public static readonly ChangeLogSchema Document = new ChangeLogSchema(2, "Documents", "Documents", EntityTypes);

        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema(3, "ComputerUsage", "ComputerUsage", EntityTypes);

        /// <summary>
        /// The schema of that key; a key of no known schema gets a schema of its own with the same
        /// entity types.
        /// </summary>
        public static ChangeLogSchema Get(string key) =>
            new[] { Application, Document, ComputerUsage }.FirstOrDefault(x => x.Key == key)
            ?? new ChangeLogSchema(0, key, key, EntityTypes);
    }
}

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    public interface IChangeLogEntityKeyIndexDatabase
    {
        /// <summary>
        /// Adds the entity keys of a change log to its key index table.
        /// </summary>
        Task InsertAsync(IDatabaseTransaction transaction, string changeLogKey, IEnumerable<EntityKeyItem> items, CancellationToken cancellationToken);
    }

    public class EntityValueKey
    {
        public EntityValueKey(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ChangeIndex
    {
        public ChangeIndex(RandomSequence sequence)
        {
            Sequence = sequence;
        }

        public RandomSequence Sequence { get; }
    }

    /// <summary>
    /// Where an entity of the change log is found by its key.
    /// </summary>
    public class EntityKeyItem
    {
        public EntityKeyItem(EntityTypes entityTypeId, EntityValueKey key, ChangeIndex index, int entityId)
        {
            EntityTypeId = entityTypeId;
            Key = key;
            Index = index;
            EntityId = entityId;
        }

        public EntityTypes EntityTypeId { get; }

        public EntityValueKey Key { get; }

        public ChangeIndex Index { get; }

        public int EntityId { get; }
    }
}

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// Each change log has its own content table (contentId, content) and change table
    /// (sequenceNum, contentId), named after its key.
    /// </summary>
    public interface ISqlTimelineDatabaseProvider
    {
        string GetContentTableFromChangeLog(string changeLogKey);

        string GetChangeTableFromChangeLog(string changeLogKey);
    }

    /// <summary>
    /// A change log as stored: its document id beside it.
    /// </summary>
    public class SqlChangeLog
    {
        public SqlChangeLog(ChangeLog changeLog, int id)
        {
            ChangeLog = changeLog;
            Id = id;
        }

        public ChangeLog ChangeLog { get; }

        public int Id { get; }

        public int BatchSize => ChangeLog.BatchSize;
    }

    /// <summary>
    /// A timeline's change log is a document found by its key, which also names the change log's
    /// content, change and entity key tables.
    /// </summary>
    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider, ITimelineService, IChangeLogEntityKeyIndexDatabase
    {
        private const int BatchSize = 100;

        private readonly SqlDocumentDatabase _documentDatabase;

        public SqlTimelineDatabaseProvider(SqlDocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }

        public string GetContentTableFromChangeLog(string changeLogKey) => $"[{changeLogKey}_Content]";

        public string GetChangeTableFromChangeLog(string changeLogKey) => $"[{changeLogKey}_Changes]";

        private static string GetEntityKeyTableFromChangeLog(string changeLogKey) => $"[{changeLogKey}_EntityKeys]";

        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, ChangeLogSchema schema, CancellationToken cancellationToken)
        {
            var timelineKey = Guid.NewGuid();
            var key = "timeline_" + timelineKey.ToString("N");
            await transaction
                .CommandAsync(
                    $"CREATE TABLE {GetContentTableFromChangeLog(key)} (contentId INTEGER PRIMARY KEY, content BLOB NOT NULL);" +
                    $"CREATE TABLE {GetChangeTableFromChangeLog(key)} (sequenceNum INTEGER NOT NULL, contentId INTEGER NOT NULL);" +
                    $"CREATE TABLE {GetEntityKeyTableFromChangeLog(key)} (entityTypeId INTEGER NOT NULL, key TEXT, sequence INTEGER NOT NULL, entityId INTEGER NOT NULL);",
                    new DbQueryParameter[0],
                    cancellationToken)
                .ConfigureAwait(false);
            var changeLog = new ChangeLog { Key = key, Name = key, BatchSize = BatchSize };
            await _documentDatabase.CreateAsync(transaction, new ChangeLogDto { ChangeLog = changeLog }, cancellationToken).ConfigureAwait(false);
            return new Timeline(key, timelineKey, schema);
        }

        public Task InsertAsync(IDatabaseTransaction transaction, string changeLogKey, IEnumerable<EntityKeyItem> items, CancellationToken cancellationToken) =>
            transaction.InsertAsync(
                GetEntityKeyTableFromChangeLog(changeLogKey),
                items.Select(x => DbRow.Create((int)x.EntityTypeId, x.Key.Value?.ToString(), x.Index.Sequence.Value, x.EntityId)),
                cancellationToken);
    }
}

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>
    /// The document that a change log is stored as, found by its change log's key.
    /// </summary>
    public class ChangeLogDto
    {
        public int Id { get; set; }

        public ChangeLog ChangeLog { get; set; }

        public static implicit operator SqlChangeLog(ChangeLogDto dto) =>
            dto == null ? null : new SqlChangeLog(dto.ChangeLog, dto.Id);

        public static implicit operator ChangeLogDto(SqlChangeLog changeLog) =>
            new ChangeLogDto { Id = changeLog.Id, ChangeLog = changeLog.ChangeLog };
    }

    public class EnvironmentDocument
    {
        public string id { get; set; }
    }
}
