/*
 * Maps each old tag shortcut to a TagShortcut: its tag groups become Tags, and its notes and key
 * are kept.
 */
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts
{
    public static class TagShortcutReader
    {
        public static TagShortcut[] Read(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            // There is no null check here, so GetTagShortcuts must return a sequence.
            return sourceDatabaseReader
                .GetTagShortcuts(cancellationToken)
                .Select(x => new TagShortcut { Tags = x.TagGroups, Notes = x.Notes, Key = x.Key })
                .ToArray();
        }
    }
}
