namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    /// <summary>
    /// One server entry of the new settings; equality is by reference.
    /// </summary>
    public class SettingsServerDto
    {
        /// <summary>
        /// The id that the migration gave the server.
        /// </summary>
        public string ServerId { get; set; }

        public bool Enabled { get; set; }
    }
}
