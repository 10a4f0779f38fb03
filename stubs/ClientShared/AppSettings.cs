// Stand-in for the client's shared library: the global app settings, kept in one JSON file.
// The file is the one the MIGRATOR_SETTINGS environment variable names, else settings.json beside
// the running program. It holds "LegacyDataDirectory", "DataDirectory" and a "Values" object of
// key/value settings. A missing file gives no values, and a folder that the file does not give is
// the current directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string LegacyDataDirectory { get; }

        string DataDirectory { get; }

        /// <summary>
        /// Gives null for a key that has no value.
        /// </summary>
        object Get(string key);
    }

    /// <summary>
    /// The settings as they are now; as a snapshot itself it reads the latest saved values.
    /// </summary>
    public class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        private readonly string _path;
        private readonly SemaphoreSlim _updateLock = new SemaphoreSlim(1, 1);
        private GlobalAppSettingsSnapshot _current;

        public GlobalAppSettings()
        {
            _path = Environment.GetEnvironmentVariable("MIGRATOR_SETTINGS")
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
            var file = File.Exists(_path)
                ? JsonConvert.DeserializeObject<SettingsFile>(File.ReadAllText(_path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                : null;
            file = file ?? new SettingsFile();
            _current = new GlobalAppSettingsSnapshot(file.LegacyDataDirectory, file.DataDirectory, new DynamicSettings(file.Values ?? new Dictionary<string, object>()));
        }

        public string LegacyDataDirectory => _current.LegacyDataDirectory;

        public string DataDirectory => _current.DataDirectory;

        public object Get(string key) => _current.Get(key);

        /// <summary>
        /// Later saves do not change a snapshot already taken.
        /// </summary>
        public IGlobalAppSettingsSnapshot GetSnapshot() => _current;

        /// <summary>
        /// One updater at a time: the next waits until the one before is disposed.
        /// </summary>
        public async Task<GlobalAppSettingsUpdater> CreateUpdaterAsync(CancellationToken cancellationToken)
        {
            await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new GlobalAppSettingsUpdater(this, _current.Values);
        }

        public Task<GlobalAppSettingsUpdater> CreateUpdater(CancellationToken cancellationToken) => CreateUpdaterAsync(cancellationToken);

        internal void Save(DynamicSettings values)
        {
            var file = new SettingsFile
            {
                LegacyDataDirectory = _current.StoredLegacyDataDirectory,
                DataDirectory = _current.StoredDataDirectory,
                Values = values.Values.ToDictionary(x => x.Key, x => x.Value)
            };
            File.WriteAllText(_path, JsonConvert.SerializeObject(file, Formatting.Indented));
            _current = new GlobalAppSettingsSnapshot(file.LegacyDataDirectory, file.DataDirectory, values);
        }

        internal void EndUpdate() => _updateLock.Release();

        private class SettingsFile
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string LegacyDataDirectory { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string DataDirectory { get; set; }

            public Dictionary<string, object> Values { get; set; }
        }
    }

    internal class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        public GlobalAppSettingsSnapshot(string legacyDataDirectory, string dataDirectory, DynamicSettings values)
        {
            StoredLegacyDataDirectory = legacyDataDirectory;
            StoredDataDirectory = dataDirectory;
            Values = values;
        }

        public string StoredLegacyDataDirectory { get; }

        public string StoredDataDirectory { get; }

        public DynamicSettings Values { get; }

        public string LegacyDataDirectory => StoredLegacyDataDirectory ?? Environment.CurrentDirectory;

        public string DataDirectory => StoredDataDirectory ?? Environment.CurrentDirectory;

        public object Get(string key) => Values.Values.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// Changes are kept until SaveAsync or Commit writes them; disposing lets the next updater in.
    /// </summary>
    public sealed class GlobalAppSettingsUpdater : IDisposable
    {
        private readonly GlobalAppSettings _settings;
        private DynamicSettings _values;
        private bool _changed;
        private bool _disposed;

        internal GlobalAppSettingsUpdater(GlobalAppSettings settings, DynamicSettings values)
        {
            _settings = settings;
            _values = values;
        }

        public void SetValue(string key, object value)
        {
            _values = _values.Set(key, value);
            _changed = true;
        }

        /// <summary>
        /// Sets the value only when it differs from the one held.
        /// </summary>
        public void SetIfNecessary(string key, object value)
        {
            _values.Values.TryGetValue(key, out var current);
            if (!Equals(current, value))
            {
                SetValue(key, value);
            }
        }

        /// <summary>
        /// Writes the file only when a value was changed.
        /// </summary>
        public Task SaveAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_changed)
            {
                _settings.Save(_values);
                _changed = false;
            }
            return Task.FromResult(true);
        }

        public Task Commit(CancellationToken cancellationToken) => SaveAsync(cancellationToken);

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _settings.EndUpdate();
            }
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        /// <summary>
        /// Gives default(T) for a key that has no value; a value of another type is converted.
        /// </summary>
        public static T Get<T>(this IGlobalAppSettingsSnapshot snapshot, string key)
        {
            var value = snapshot.Get(key);
            if (value == null)
            {
                return default(T);
            }
            return value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
        }
    }

    public static class SnapshotAccessor
    {
        public static IGlobalAppSettingsSnapshot GetSnapshot(GlobalAppSettings settings) => settings.GetSnapshot();
    }

    public interface IDynamicSettingsSourceUpdater
    {
        Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A settings source held in memory; Update replaces its settings.
    /// </summary>
    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            Settings = settings;
        }

        public DynamicSettings Settings { get; private set; }

        public void Update(DynamicSettings settings)
        {
            Settings = settings;
        }
    }
}
