using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The last active tag controller state, read from its JSON setting; its values are carried
    /// over as they were stored.
    /// </summary>
    public class SourceLastActiveTagController
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; }
    }

    /// <summary>
    /// Tags with their note, as the stopwatch and the Pomodoro timer keep them.
    /// </summary>
    public class SourceTagNoteCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// The last tag used by the stopwatch, read from its JSON setting.
    /// </summary>
    public class SourceLastStopwatchTag : SourceTagNoteCombination
    {
    }

    /// <summary>
    /// The last tag used by the Pomodoro timer, read from its JSON setting.
    /// </summary>
    public class SourceLastPomodoroTag
    {
        public SourceTagNoteCombination WorkTag { get; set; }
        public SourceTagNoteCombination BreakTag { get; set; }
    }

    /// <summary>
    /// The last timer durations, read from their JSON setting.
    /// </summary>
    public class SourceLastTimerDurations
    {
        public List<SourceLastDurationKeyValuePair> DurationList { get; set; }
    }

    /// <summary>
    /// One timer duration under its key.
    /// </summary>
    public class SourceLastDurationKeyValuePair
    {
        public string Key { get; set; }
        public TimeSpan Value { get; set; }
    }
}
