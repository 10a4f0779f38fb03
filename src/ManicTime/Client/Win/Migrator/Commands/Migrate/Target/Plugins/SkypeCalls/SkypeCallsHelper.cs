/*
 * Forces the schema name to the fixed "ManicTime" and always reports success.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
    public static class SkypeCallsHelper
    {
        public static bool MigrateTargetValues(out string schemaName)
        {
            schemaName = "ManicTime";
            return true;
        }
    }
}
