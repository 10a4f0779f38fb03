/*
 * Holds the time entries of one FreshBooks project for one day, keyed by an Index string of the
 * form "date:projectId". GetDate and GetProjectId split Index on ':' and parse its first and
 * second parts, while CreateIndex and CreateNew build that string.
 */
using System;
using ManicTime.Client.Win.Migrator.Infrastructure;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public class FreshBooksDailyTimeEntryPerProjectDocument
    {
        public string[] PluginOwnedTimeEntryIds { get; set; }

        public string Index { get; set; }

        public DateTime GetDate()
        {
            var strings = Index.Split(':');
            return DateTimeHelper.ParseExact(strings[0]);
        }

        public int GetProjectId()
        {
            var strings = Index.Split(':');
            // int.Parse throws if the second part is not an integer; an Index ending in ":12"
            // yields 12.
            return int.Parse(strings[1]);
        }

        public static string CreateIndex(string projectId, DateTime date)
        {
            var dateString = DateTimeHelper.ToTargetString(date);
            return $"{dateString}:{projectId}";
        }

        public static FreshBooksDailyTimeEntryPerProjectDocument CreateNew(string projectId, DateTime date)
        {
            // Starts with an empty id array rather than null.
            return new FreshBooksDailyTimeEntryPerProjectDocument
            {
                PluginOwnedTimeEntryIds = new string[0],
                Index = CreateIndex(projectId, date)
            };
        }
    }
}
