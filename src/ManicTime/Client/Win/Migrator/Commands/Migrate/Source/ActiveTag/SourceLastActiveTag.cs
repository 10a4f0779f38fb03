namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    /// <summary>
    /// The last active tag controller state, read from its JSON setting.
    /// </summary>
    public class SourceLastActiveTagController
    {
    }

    /// <summary>
    /// The last tag used by the stopwatch, read from its JSON setting.
    /// </summary>
    public class SourceLastStopwatchTag
    {
    }

    /// <summary>
    /// The last tag used by the Pomodoro timer, read from its JSON setting.
    /// </summary>
    public class SourceLastPomodoroTag
    {
    }

    /// <summary>
    /// The last timer durations, read from their JSON setting.
    /// </summary>
    public class SourceLastTimerDurations
    {
    }
}
