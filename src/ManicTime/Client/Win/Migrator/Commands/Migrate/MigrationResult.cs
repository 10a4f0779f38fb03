/*
 * Holds one process-wide flag, settable from anywhere, recording whether migration completed.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
	public static class MigrationResult
	{
		public static bool Completed { get; set; }
	}
}
