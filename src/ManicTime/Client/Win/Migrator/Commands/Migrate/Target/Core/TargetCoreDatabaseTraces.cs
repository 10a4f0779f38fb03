/*
 * Opens named timing scopes around TargetCoreDatabase calls. Each method turns its arguments into
 * one detail string and passes it, with the method's nameof, to Begin, which hands the full name
 * to OperationScope.Begin. That scope traces its start at once and its end with the milliseconds
 * taken when disposed, so callers hold it in a using for the length of the call.
 */
using System;
using Shared.Storage;
using Shared.Storage.Databases.Sql.Timelines;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    /// <summary>
    /// Timing scopes of TargetCoreDatabase's calls; each is closed by disposing it.
    /// </summary>
    internal static class TargetCoreDatabaseTraces
    {
        public static IDisposable CreateEnvironmentDocumentMethod(string environmentId) =>
            Begin(nameof(TargetCoreDatabase.CreateEnvironmentDocumentAsync), environmentId);

        public static IDisposable CreateViewTimelineMethod(string timelineKey) =>
            Begin(nameof(TargetCoreDatabase.CreateViewTimelineAsync), timelineKey);

        public static IDisposable GetChangeLogMethod(string changeLogKey) =>
            Begin(nameof(TargetCoreDatabase.GetChangeLogAsync), changeLogKey);

        /// <summary>
        /// changeLog must not be null, since its Id is read before any scope exists.
        /// </summary>
        public static IDisposable UpdateChangeLogMethod(SqlChangeLog changeLog) =>
            Begin(nameof(TargetCoreDatabase.UpdateChangeLogAsync), changeLog.Id);

        public static IDisposable CreateContentRowMethod(string changeLogKey) =>
            Begin(nameof(TargetCoreDatabase.CreateContentRowAsync), changeLogKey);

        /// <summary>
        /// The detail is the key, then a space, then the sequence, e.g. "log 5".
        /// </summary>
        public static IDisposable InsertChangeRowMethod(int sequence, string changeLogKey) =>
            Begin(nameof(TargetCoreDatabase.CreateChangeRowAsync), changeLogKey + " " + sequence);

        /// <summary>
        /// A null detail leaves the scope named by the method alone.
        /// </summary>
        public static IDisposable SaveSettingsMethod() =>
            Begin(nameof(TargetCoreDatabase.SaveSettingsAsync), null);

        public static IDisposable SaveLastChangeLogMethod(string changeLogKey, RandomSequence timestamp) =>
            Begin(nameof(TargetCoreDatabase.SaveLastChangeLog), changeLogKey + " " + timestamp);

        public static IDisposable ExecuteMethod(string sql) =>
            Begin(nameof(TargetCoreDatabase.ExecuteAsync), sql);

        /// <summary>
        /// A null value gives no detail; otherwise, e.g., Begin("ExecuteAsync", "x") gives
        /// "TargetCoreDatabase.ExecuteAsync x".
        /// </summary>
        private static IDisposable Begin(string method, object value) =>
            OperationScope.Begin(nameof(TargetCoreDatabase) + "." + method, value?.ToString());
    }
}
