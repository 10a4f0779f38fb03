/*
 * Matches one command-line argument against an expected key, ignoring case, and passes its value
 * on only when a validity check accepts it.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands
{
    public static class CommandArgumentHelper
    {
        /// <summary>
        /// The given function serves as the validity check and the value is discarded, so the bool
        /// result alone reports the match.
        /// </summary>
        public static bool TryParse(
            string arg,
            string value,
            string key,
            Func<string, bool> set) =>
            TryParse(
                arg,
                value,
                key,
                set,
                _ => { });

        public static bool TryParse(
            string arg,
            string value,
            string key,
            Func<string, bool> isValid,
            Action<string> set)
        {
            if (arg.Equals(key, StringComparison.InvariantCultureIgnoreCase) &&
                isValid(value))
            {
                set(value);
                return true;
            }

            return false;
        }
    }
}
