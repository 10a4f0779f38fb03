namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// Settings of a server tag source, serialized to JSON into the instance's Settings.
    /// </summary>
    public class ServerTagSourceSettings
    {
        public string ServerId { get; }

        public ServerTagSourceSettings(string serverId)
        {
            ServerId = serverId;
        }
    }
}
