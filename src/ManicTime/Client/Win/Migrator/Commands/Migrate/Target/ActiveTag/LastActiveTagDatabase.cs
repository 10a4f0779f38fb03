/*
 * Stores four kinds of tag and timer documents in a shared document database. The constructor
 * configures the database for all four document types before any write can happen. Each Update
 * method then passes its single document to CreateAsync and awaits it without returning to the
 * caller's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        /// <summary>
        /// Configuration happens here, so every document type is set up before any Update method
        /// runs. A type left out of this list would reach CreateAsync unconfigured.
        /// </summary>
        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            _documentDatabase.Configure(DocumentConfiguration.Create<LastActiveTagController>());
            _documentDatabase.Configure(DocumentConfiguration.Create<LastStopwatchTag>());
            _documentDatabase.Configure(DocumentConfiguration.Create<LastPomodoroTag>());
            _documentDatabase.Configure(DocumentConfiguration.Create<LastTimerDurations>());
        }

        /// <summary>
        /// Despite the Update name, the document is passed to CreateAsync; nothing here reads or
        /// replaces an existing record.
        /// </summary>
        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }
    }

    public class LastStopwatchTag : TagNoteCombination
    {
        /// <summary>
        /// Passes tags and notes unchanged to the base TagNoteCombination and adds no members of
        /// its own.
        /// </summary>
        public LastStopwatchTag(string[] tags, string notes) : base(tags, notes)
        {
        }
    }

    public class LastPomodoroTag
    {
        /// <summary>
        /// Holds two separate tag-and-note settings, one for work and one for breaks. Neither
        /// argument is checked, so either may be null.
        /// </summary>
        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            WorkTag = workTag;
            BreakTag = breakTag;
        }

        public TagNoteCombination WorkTag { get; set; }

        public TagNoteCombination BreakTag { get; set; }
    }

    public class LastDurationKeyValuePair
    {
        /// <summary>
        /// Pairs a string key with a duration. Neither value is validated, so a null key or a
        /// negative TimeSpan is kept as given.
        /// </summary>
        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public TimeSpan Value { get; set; }
    }
}
