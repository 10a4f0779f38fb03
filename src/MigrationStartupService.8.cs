using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

partial class MigrationStartupService : IStartupService
{
    private static IDisposable MeasureTime(string name)
    {
        return ScopeFactory.Begin(name, null);
    }

    private Task StoreMigrationInfoAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    private Task MigrateTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    private int GetSourceCategoryId(string categoryName)
    {
        throw new NotImplementedException();
    }

    private string GetCategoryNameFromKey(string key)
    {
        throw new NotImplementedException();
    }

    private void ReadComputerUsageByGroupSourceId(string timelineRootPath, ChangeLogSchema changeLogSchema, int groupSourceId, Dictionary<int, int> mapAppIdDictionary, Dictionary<int, int> mapProjectIdDictionary, Dictionary<int, string> sourceIdToCategoryDictinary, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> timelineCommands, Dictionary<string, int> categoryNameDictionary, ref RandomSequence commandSequenceNo, ref int commandOrder)
    {
        throw new NotImplementedException();
    }

    private bool AppendGroupChange(string pluginId, ChangeLogSchema schema, int groupId, Dictionary<int, int> foldersNewIDs, Dictionary<int, int> groupsNewIDs, Dictionary<int, string> applicationsNewIDs, Dictionary<int, SourceGroup> sourceGroups, Dictionary<int, SourceFolder> sourceFolders, List<Change> changes, Dictionary<string, int> sourceGuidGroups, ref RandomSequence random, ref int entityID)
    {
        throw new NotImplementedException();
    }

    private static EntityValues CreateFolderValues(string pluginId, SourceFolder folder)
    {
        throw new NotImplementedException();
    }

    private EntityValues CreateActivityValues(string pluginId, SourceActivity activity, Dictionary<int, string> applicationsNewIDs, Dictionary<int, int> groupsNewIDs, Dictionary<int, int> groupListsNewIDs, Dictionary<int, int> activitiesNewIDs)
    {
        throw new NotImplementedException();
    }

    private Change[] CreateEntityChanges(string schemaName, Guid? timelineKey, Dictionary<int, int> entityIdMap, Dictionary<int, int> activityIdMap, Dictionary<int, string> nameMap, Dictionary<string, int> keyIndex, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    private Change[] CreateSourceChanges(string schemaName, int sourceTimelineId, Dictionary<int, int> entityIdMap, RandomSequence sequence, int position, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    private Change[] CreateActivityChanges(string schemaName, Guid? timelineKey, SourceActivity[] activities, Dictionary<int, int> entityIdMap, Dictionary<int, int> activityIdMap, Dictionary<int, int> groupIdMap, Dictionary<int, string> nameMap, Dictionary<string, int> keyIndex, Dictionary<string, int> nameIndex, Dictionary<int, int> timelineIdMap, RandomSequence sequence, int position, CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }

    internal sealed partial class ChangeBatchDelegates
    {
        internal static readonly ChangeBatchDelegates Instance = new ChangeBatchDelegates();

        internal int ComputeChangeKey(Change change)
        {
            throw new NotImplementedException();
        }

        internal int ComputeChangeGroupKey(Change change)
        {
            throw new NotImplementedException();
        }

        internal int ComputeChangeOrderKey(Change change)
        {
            throw new NotImplementedException();
        }
    }

    internal sealed partial class SourceGroupIndex
    {
        public Dictionary<int, SourceGroup> GroupsById;
    }
}
