namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    /// <summary>
    /// One pinned tag of the new settings, stored under "PinnedTags".
    /// </summary>
    public class PinnedTag
    {
    }
}
