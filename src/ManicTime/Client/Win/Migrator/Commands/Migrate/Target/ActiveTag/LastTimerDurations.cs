/*
 * Mutable holder of a list of last-duration pairs. The list is kept by reference as passed in, and
 * the setter replaces it outright.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastTimerDurations
    {
        private List<LastDurationKeyValuePair> _durationList;

        public List<LastDurationKeyValuePair> DurationList
        {
            get => _durationList;
            set => _durationList = value;
        }

        public LastTimerDurations( List<LastDurationKeyValuePair> durationList ) => _durationList = durationList;
    }
}
