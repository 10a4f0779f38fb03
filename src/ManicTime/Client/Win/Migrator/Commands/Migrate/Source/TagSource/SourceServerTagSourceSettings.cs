namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// Settings record identifying a server by ServerId.
    /// </summary>
    public class SourceServerTagSourceSettings
    {
        public int ServerId { get; set; }
    }
}
