/*
 * Turns each pinned tag of the old database into a PinnedTag that carries the same JSON values,
 * keeping the source order.
 */
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    public static class PinnedTagReader
    {
        /// <summary>
        /// Null when the old database never stored pinned tags.
        /// </summary>
        public static PinnedTag[] Read(SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            // The ?. lets a null from GetPinnedTags skip Select and ToArray.
            return sourceDatabaseReader
                .GetPinnedTags(cancellationToken)?
                .Select(x => new PinnedTag { Values = x.Values })
                .ToArray();
        }
    }
}
