namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    /// <summary>
    /// One server entry of the new settings; equality is by reference.
    /// </summary>
    public class SettingsServerDto
    {
        public bool Enabled { get; set; }
    }
}
