/*
 * Describes one statistic inside a statistics group as an immutable object that Newtonsoft.Json
 * can rebuild. There are two kinds. Group statistics carry a key, group keys, folder keys, an
 * operator and visibility. Top statistics carry a top count, a top type and a single folder key.
 * Each factory fills only its own kind's fields and passes null for the rest.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        public string Key { get; }

        public string Name { get; }

        public int Color { get; }

        public string SchemaName { get; }

        public string StatisticsType { get; }

        public int? TopCount { get; }

        public int? TopType { get; }

        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys { get; }

        public IReadOnlyList<string> FolderKeys { get; }

        public string FolderKey { get; }

        public string Operator { get; }

        public bool? IsVisible { get; }

        /// <summary>
        /// Newtonsoft.Json matches these parameter names to JSON properties, so renaming a
        /// parameter stops that value from being read.
        /// </summary>
        [JsonConstructor]
        public StatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int? topCount,
            int? topType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string folderKey,
            string @operator,
            bool? isVisible)
        {
            Key = key;
            Name = name;
            Color = color;
            SchemaName = schemaName;
            StatisticsType = statisticsType;
            TopCount = topCount;
            TopType = topType;
            // The arrays are kept as passed, not copied, so later changes by the caller show
            // through these read-only lists.
            GroupKeys = groupKeys;
            FolderKeys = folderKeys;
            FolderKey = folderKey;
            Operator = @operator;
            IsVisible = isVisible;
        }

        // ReSharper disable once TooManyArguments
        public static StatisticsDto CreateGroupStatisticsDto(
            string key,
            string name,
            int color,
            string schemaName,
            string statisticsType,
            StatisticsGroupKeyDto[] groupKeys,
            string[] folderKeys,
            string @operator,
            bool isVisible)
        {
            // The top-only values (top count, top type and folder key) are passed as null here.
            return new StatisticsDto(
                key, name, color, schemaName, statisticsType, null, null,
                groupKeys, folderKeys, null, @operator, isVisible);
        }

        // ReSharper disable once TooManyArguments
        public static StatisticsDto CreateTopStatisticsDto(
            string name,
            int color,
            string schemaName,
            string statisticsType,
            int topCount,
            int topType,
            string folderKey)
        {
            // Key is null for top statistics, as are group keys, folder keys, operator and
            // visibility.
            return new StatisticsDto(
                null, name, color, schemaName, statisticsType, topCount, topType,
                null, null, folderKey, null, null);
        }
    }
}
