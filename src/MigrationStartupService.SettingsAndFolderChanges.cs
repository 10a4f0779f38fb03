/*
 * Copies settings from the source database into the target dynamic settings, and turns source
 * folders and groups into timeline change lists during migration. The settings methods take the
 * target settings by ref and assign each Set result back, so the caller ends up with the updated
 * instance. The timeline methods pick a fixed key set by root path and fail if any key has no
 * matching source record. They then append changes in key order, passing a sequence and an order
 * counter by ref through each append call. Every method runs inside a MeasureTime scope.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DynamicSettingsModels;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

partial class MigrationStartupService : IStartupService
{
    private void MigrateDefaultDisplayFromDate(ref DynamicSettings targetDynamicSettings, CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateDefaultDisplayFromDate"))
        {
            int? sourceDefaultDisplayFromDate = sourceDatabaseReader.GetSettingValue(DefaultDisplayFromDateSetting.Key, cancellationToken);
            // A missing value and a stored zero are both treated as unset, so the target keeps its
            // own value. For example, a stored 0 leaves the target settings untouched.
            if (sourceDefaultDisplayFromDate.HasValue == false || sourceDefaultDisplayFromDate.Value == 0)
            {
                return;
            }
            // Set's result is assigned back to the ref parameter, and the caller sees the change
            // only through this reassignment.
            targetDynamicSettings = targetDynamicSettings.Set(DefaultDisplayFromDateSetting.Key, sourceDefaultDisplayFromDate.Value);
        }
    }

    private void MigrateServerSettings(MigrationInfo migrationInfo, ref DynamicSettings targetDynamicSettings, CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateServerSettings"))
        {
            Tuple<int?, SettingsServerDto[]> serverSettings = sourceDatabaseReader.GetServerSettings(ServerSettingsName, migrationInfo, cancellationToken);
            int? sourceDefaultDisplayFromDate = serverSettings.Item1;
            SettingsServerDto[] sourceServerSettings = serverSettings.Item2;
            // With no server entries the method returns before UploadToServerSettings, so the date
            // that was read is not uploaded either.
            if (sourceServerSettings.Any() == false)
            {
                return;
            }
            UploadToServerSettings(migrationInfo, sourceDefaultDisplayFromDate);
            // With no entry enabled there is no first server: the auto tag rule takes none and the
            // rest holds every server.
            var firstSourceServerSettings = sourceServerSettings.FirstOrDefault(x => x.Enabled);
            // Example: entries A (disabled), B and C (enabled) give B as the first and [A, C] as
            // the rest. Except also yields distinct elements, so repeated equal entries show up
            // once.
            SettingsServerDto[] sourceServerSettingsWithoutFirst = sourceServerSettings.Except(new SettingsServerDto[1] { firstSourceServerSettings }).ToArray();
            targetDynamicSettings = targetDynamicSettings.Set(AutoTagRule.ServerItemKey, firstSourceServerSettings);
            targetDynamicSettings = targetDynamicSettings.Set(DefaultDisplayFromDateSetting.ServerItemKey, sourceServerSettingsWithoutFirst);
        }
    }

    private Change[] ReadDocumentsForTargetTimelineReadWrite(string timelineRootPath, ChangeLogSchema changeLogSchema, Dictionary<int, int> mapAppIdDictionary, Dictionary<int, int> mapProjectIdDictionary, Dictionary<int, string> sourceIdToCategoryDictionary, Dictionary<string, int> categoryNameDictionary, CancellationToken cancellationToken)
    {
        using (MeasureTime("ReadDocumentsForTargetTimelineReadWrite"))
        {
            // Root paths are matched ignoring case. A path that is neither the document root nor
            // the computer usage root yields an empty array.
            if (StringUtilities.CompareIgnoringCase(timelineRootPath, ChangeLogSchemas.Document.RootPath))
            {
                var docFolderKeys = new[] { DocumentFolderKeys.WebSites.KeyHash, DocumentFolderKeys.Files.KeyHash };
                var folders = sourceDatabaseReader
                    .GetFolders(docFolderKeys, cancellationToken)
                    .ToDictionary(folder => folder.SourceId);

                // Each folder key hash is turned into the source id expected in the result. Keys
                // with no folder found are collected by display key and reported together in one
                // exception.
                var tooManyDocCategoryKeys = docFolderKeys.Where(x => folders.ContainsKey(DocumentFolderKeys.GetFolderSourceIdFromKeyHash(x)) == false).Select(x => DocumentFolderKeys.GetDisplayKeyFromKeyHash(x)).ToArray();
                if (tooManyDocCategoryKeys.Any())
                {
                    throw new Exception($"Unable to migrate all data, too many folder keys: {tooManyDocCategoryKeys.WriteToCsvLine()}. Try delete the unused folders from shared api.");
                }

                var timelineCommands = new List<Change>();
                // The sequence starts null and, with the order counter, is passed by ref to each
                // append, so numbering continues across folders rather than restarting.
                RandomSequence commandSequenceNo = null;
                var commandOrder = 0;
                // Iterating the key array rather than the dictionary keeps the output in key
                // order: web sites first, then files.
                foreach (var folder in docFolderKeys.Select(x => folders[DocumentFolderKeys.GetFolderSourceIdFromKeyHash(x)]))
                {
                    AppendFolderChanges(timelineRootPath, folder.SourceId, mapAppIdDictionary, folders, timelineCommands, ref commandSequenceNo, ref commandOrder);
                }

                return timelineCommands.ToArray();
            }

            if (StringUtilities.CompareIgnoringCase(timelineRootPath, ChangeLogSchemas.ComputerUsage.RootPath))
            {
                var computerUsageGroupKeys = new[] { ComputerUsageKeys.Active.KeyHash, ComputerUsageKeys.Away.KeyHash, ComputerUsageKeys.SessionLocked.KeyHash, ComputerUsageKeys.PowerOff.KeyHash };
                var groups = sourceDatabaseReader
                    .GetGroups(computerUsageGroupKeys, cancellationToken)
                    .ToDictionary(group => group.SourceId);

                var tooManyComputerUsageGroupKeys = computerUsageGroupKeys.Where(x => groups.ContainsKey(ComputerUsageKeys.GetGroupSourceIdFromKeyHash(x)) == false).Select(x => ComputerUsageKeys.GetDisplayKeyFromKeyHash(x)).ToArray();
                if (tooManyComputerUsageGroupKeys.Any())
                {
                    throw new Exception($"Unable to migrate all data, too many folder keys: {tooManyComputerUsageGroupKeys.WriteToCsvLine()}. Try delete the unused folders from shared api.");
                }

                var timelineCommands = new List<Change>();
                RandomSequence commandSequenceNo = null;
                var commandOrder = 0;

                // Folders are loaded only for groups that meet two conditions. The group's display
                // key must map to a category with a positive source id, and the group's source id
                // must already be in the app id map.
                var useGroupIds = groups.Values.Where(x => GetSourceCategoryId(GetCategoryNameFromKey(ComputerUsageKeys.GetDisplayKeyFromKeyHash(x.KeyHash))) > 0).Select(x => x.SourceId).Distinct().Where(x => mapAppIdDictionary.ContainsKey(x)).ToArray();
                var folders = new Dictionary<int, SourceFolder>();
                // When no group qualifies, the folder lookup stays empty and the reader is not
                // called.
                if (useGroupIds.Any())
                {
                    folders.AddRange(sourceDatabaseReader
                        .GetFolders(useGroupIds, cancellationToken)
                        .ToDictionary(folder => folder.SourceId));
                }

                // All four groups are appended in key order, whether or not their folders were
                // loaded.
                foreach (var group in computerUsageGroupKeys.Select(x => groups[ComputerUsageKeys.GetGroupSourceIdFromKeyHash(x)]))
                {
                    AppendGroupChange(timelineRootPath, changeLogSchema, group.SourceId, mapAppIdDictionary, mapProjectIdDictionary, sourceIdToCategoryDictionary, groups, folders, timelineCommands, categoryNameDictionary, ref commandSequenceNo, ref commandOrder);
                }

                return timelineCommands.ToArray();
            }

            return new Change[0];
        }
    }

    /// <summary>
    /// commandSequenceNo and commandOrder are taken by value, so advancing them inside this method
    /// does not carry back to the caller.
    /// </summary>
    private Change[] ReadFoldersForTargetTimeline(string timelineRootPath, int sourceId, Dictionary<int, int> mapAppIdDictionary, RandomSequence commandSequenceNo, int commandOrder, CancellationToken cancellationToken)
    {
        using (MeasureTime("ReadFoldersForTargetTimeline"))
        {
            SourceFolder[] sourceFolders = sourceDatabaseReader.GetFolders(sourceId, cancellationToken).ToArray();
            // Folder ids already present in the app id map are dropped, and only the remaining
            // ones need new changes.
            int[] useFolderIds = sourceFolders.Select(x => x.SourceId).Distinct().Where(x => !mapAppIdDictionary.ContainsKey(x)).ToArray();
            // Every folder already has a mapped target id, so no changes are produced.
            if (useFolderIds.Any() == false)
            {
                return new Change[0];
            }

            var timelineCommands = new List<Change>();
            foreach (var sourceFolder in sourceFolders)
            {
                // Only folders not mapped yet go into the lookup passed along. Every source folder
                // is still visited.
                AppendFolderChanges(timelineRootPath, sourceFolder.SourceId, mapAppIdDictionary, sourceFolders.Where(x => useFolderIds.Contains(x.SourceId)).ToDictionary(x => x.SourceId), timelineCommands, ref commandSequenceNo, ref commandOrder);
            }

            return timelineCommands.ToArray();
        }
    }
}
