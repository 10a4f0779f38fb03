using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.DynamicSettingsModels;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Timesheets;

partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// The old setting that holds the server settings is named as the new one that keeps the
    /// servers' default display date.
    /// </summary>
    private static string ServerSettingsName => DefaultDisplayFromDateSetting.ServerItemKey;

    /// <summary>
    /// Each saved timesheet view becomes one view of the new storage; its timelines are those of
    /// its old timeline keys that the migration made view timelines for, by their new keys.
    /// </summary>
    private async Task MigrateTimesheetsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateTimesheets"))
        {
            foreach (var timesheet in sourceDatabaseReader.GetTimeSheets(cancellationToken).ToArray())
            {
                await timesheetDatabase.SaveAsync(CreateTimesheetView(timesheet, migrationInfo), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private static TimesheetView CreateTimesheetView(SourceTimeSheet timesheet, MigrationInfo migrationInfo)
    {
        var selectedTimelines = timesheet.TimelineSelectViewSave?.SelectedTimelines ?? new string[0];
        return new TimesheetView
        {
            Name = timesheet.Name,
            NameTranslationKey = timesheet.NameTranslationKey,
            Filter = timesheet.Filter,
            UseTimeFormat = timesheet.UseTimeFormat,
            TotalBy = timesheet.TotalByViewSave,
            DateRangeType = (int?)timesheet.DateRangeViewSave?.DateRangeType,
            DateRangeFrom = timesheet.DateRangeViewSave?.From,
            DateRangeTo = timesheet.DateRangeViewSave?.To,
            IncludeComments = timesheet.ColumnsViewSave?.IncludeComments ?? false,
            HideZeroResultColumns = timesheet.ColumnsViewSave?.HideZeroResultColumns ?? false,
            ColumnTypes = timesheet.ColumnsViewSave?.ColumnTypes,
            TimelineKeys = migrationInfo.GetViewTimelines().Where(x => selectedTimelines.Contains(x.TimelineKey)).Select(x => x.Name).ToArray(),
            EnableRounding = timesheet.RoundViewSave?.EnableRounding ?? false,
            RoundingPrecision = timesheet.RoundViewSave?.RoundingPrecision ?? 0,
            RoundingOption = timesheet.RoundViewSave?.RoundingOption ?? default,
            NeverRoundToZero = timesheet.RoundViewSave?.NeverRoundToZero ?? false
        };
    }

    /// <summary>
    /// The user's other items, each step on its own: statistics, the settings (saved once, after
    /// all four of their steps), the last active tags, recent searches, QuickBooks export settings,
    /// then the tag sources with their caches.
    /// </summary>
    private async Task MigrateOtherItemsAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        await MigrateStatisticsAsync(cancellationToken).ConfigureAwait(false);

        var settings = await settingsDatabase.GetAsync(cancellationToken).ConfigureAwait(false);
        LoadTagShortcuts(ref settings, cancellationToken);
        LoadPinnedTags(ref settings, cancellationToken);
        MigrateDefaultDisplayFromDate(ref settings, cancellationToken);
        MigrateServerSettings(migrationInfo, ref settings, cancellationToken);
        await settingsDatabase.SaveAsync(settings, cancellationToken).ConfigureAwait(false);

        await MigrateLastActiveTagsAsync(cancellationToken).ConfigureAwait(false);
        await MigrateRecentSearchesAsync(cancellationToken).ConfigureAwait(false);
        await MigrateQuickBooksExportSettingsAsync(cancellationToken).ConfigureAwait(false);
        await MigrateTagSourcesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Each statistics group, in name order, becomes one group of the new storage with its
    /// statistics in position order; a statistic marked as a top list becomes a top statistic.
    /// Statistics of no group have no group to go into and are left out.
    /// </summary>
    private async Task MigrateStatisticsAsync(CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateStatistics"))
        {
            var statistics = sourceDatabaseReader.GetStatistics(cancellationToken).OrderBy(x => x.Position).ToArray();
            var topKeys = sourceDatabaseReader.GetTopStatistics(cancellationToken).Select(x => x.Key).ToArray();
            var displayOrder = 0;
            foreach (var group in sourceDatabaseReader.GetStatisticsGroups(cancellationToken).ToArray())
            {
                var groupStatistics = statistics
                    .Where(x => x.GroupName == group.Name)
                    .Select(x => CreateStatistics(x, topKeys.Contains(x.Name)))
                    .ToArray();
                await statisticsDatabase.SaveAsync(new StatisticsGroupDto(group.Name, 0, displayOrder++, null, null, groupStatistics), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The statistic's plug-in is its schema and its view style its type; a top list counts its
    /// interval's items of its period type in the folder its selections name, and a group
    /// statistic groups by the folders its comma-separated selections name. The old statistics
    /// have no colour.
    /// </summary>
    private static StatisticsDto CreateStatistics(SourceDbStatistics statistics, bool isTop)
    {
        return isTop
            ? StatisticsDto.CreateTopStatisticsDto(statistics.Name, 0, statistics.Plugin, statistics.ViewStyle.ToString(), statistics.Interval, statistics.PeriodType, statistics.Selections)
            : StatisticsDto.CreateGroupStatisticsDto(statistics.Name, statistics.Name, 0, statistics.Plugin, statistics.ViewStyle.ToString(), null,
                statistics.Selections?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), null, true);
    }

    /// <summary>
    /// Each of the four is written only when the old database stored it.
    /// </summary>
    private async Task MigrateLastActiveTagsAsync(CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateLastActiveTags"))
        {
            var controller = sourceDatabaseReader.GetLastActiveTagController(cancellationToken);
            if (controller != null)
            {
                await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(new LastActiveTagController { Values = controller.Values }, cancellationToken).ConfigureAwait(false);
            }

            var stopwatchTag = sourceDatabaseReader.GetLastStopwatchTag(cancellationToken);
            if (stopwatchTag != null)
            {
                await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(new LastStopwatchTag(stopwatchTag.Tags, stopwatchTag.Notes), cancellationToken).ConfigureAwait(false);
            }

            var pomodoroTag = sourceDatabaseReader.GetLastPomodoroTag(cancellationToken);
            if (pomodoroTag != null)
            {
                await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(new LastPomodoroTag(CreateTagNoteCombination(pomodoroTag.WorkTag), CreateTagNoteCombination(pomodoroTag.BreakTag)), cancellationToken).ConfigureAwait(false);
            }

            var timerDurations = sourceDatabaseReader.GetLastTimerDurations(cancellationToken);
            if (timerDurations != null)
            {
                var durations = (timerDurations.DurationList ?? new List<SourceLastDurationKeyValuePair>()).Select(x => new LastDurationKeyValuePair(x.Key, x.Value)).ToList();
                await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(new LastTimerDurations(durations), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private static TagNoteCombination CreateTagNoteCombination(SourceTagNoteCombination tag)
    {
        return tag == null ? null : new TagNoteCombination(tag.Tags, tag.Notes);
    }

    private async Task MigrateRecentSearchesAsync(CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateRecentSearches"))
        {
            var recentSearches = sourceDatabaseReader.GetRecentSearches(cancellationToken);
            if (recentSearches != null)
            {
                await recentSearchesDatabase.SaveAsync(new RecentSearches { Values = recentSearches.Values }, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateQuickBooksExportSettingsAsync(CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateQuickBooksExportSettings"))
        {
            var exportSettings = sourceDatabaseReader.GetQuickBooksExportSettings(cancellationToken);
            if (exportSettings != null)
            {
                await quickBooksSettingsDatabase.SaveAsync(new QuickBooksExportSettings { Values = exportSettings.Values }, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The tag sources are saved first, so that each cache list is keyed by the new id of its
    /// instance; the caches of instances left out are left out too.
    /// </summary>
    private async Task MigrateTagSourcesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        using (MeasureTime("MigrateTagSources"))
        {
            var migratedTagSourceInstanceIdMap = new Dictionary<int, int>();
            foreach (var tagSourceInstance in TagSourceHelper.CreateTagSourceInstanceDocuments(sourceDatabaseReader, migrationInfo, cancellationToken))
            {
                var saved = await tagSourceInstanceDatabase.SaveAsync(tagSourceInstance.Item2, cancellationToken).ConfigureAwait(false);
                migratedTagSourceInstanceIdMap[tagSourceInstance.Item1] = saved.TagSourceInstanceId;
            }

            foreach (var tagCombinationList in TagSourceHelper.CreateTagSourceInstanceCacheDocuments(sourceDatabaseReader, migratedTagSourceInstanceIdMap, cancellationToken))
            {
                await tagCombinationListDatabase.SaveAsync(tagCombinationList, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The servers' default display date is kept in the client's global settings under the name
    /// it was read from; with no date nothing is kept. It is written at once, so it stays even
    /// when a later step fails.
    /// </summary>
    private void UploadToServerSettings(MigrationInfo migrationInfo, int? defaultDisplayFromDate)
    {
        if (!defaultDisplayFromDate.HasValue)
        {
            return;
        }

        using (var settingsUpdater = globalAppSettings.CreateUpdaterAsync(CancellationToken.None).GetAwaiter().GetResult())
        {
            settingsUpdater.SetValue(ServerSettingsName, defaultDisplayFromDate.Value);
            settingsUpdater.SaveAsync(CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}
