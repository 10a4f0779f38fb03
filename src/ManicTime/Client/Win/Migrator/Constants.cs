/*
 * Holds the command names and message texts; one configurator message takes its assembly name
 * through {0}.
 */
namespace ManicTime.Client.Win.Migrator
{
	public static class Constants
	{
		public const string Help = "help";
		public const string Migrate = "migrate";
		public const string UnknownAction = "Unknown action: ";
		public const string ApplicationConfiguratorAlreadyContainsAssembly = "The configurator already contains assembly {0}.";
		public const string ApplicationConfiguratorAlreadyConfigured = "The configurator was already configured.";
		public const string ArgumentNull = "instance";
	}
}
