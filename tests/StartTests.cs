/*
 * Starts the migrator as a separate run with a written settings file and checks how it ends for
 * the help action and for an action it does not recognize.
 */
using System.IO;
using Xunit;

namespace Migrator.Tests
{
    public class StartTests
    {
        [Fact]
        public void HelpEndsWithExitCodeZeroHavingStartedNoService()
        {
            var folder = MigratorRun.CreateFolder();
            var data = Path.Combine(folder, "new");
            MigratorRun.CreateOldDatabase(Path.Combine(folder, "Magnoise"));
            var settings = MigratorRun.WriteSettings(folder, folder, data);
            // The settings text is captured before the run so the test can show that help leaves
            // the file unchanged and creates no new data folder.
            var before = File.ReadAllText(settings);

            var run = MigratorRun.Start(settings, "help");

            Assert.Equal(0, run.ExitCode);
            Assert.False(Directory.Exists(data));
            Assert.Equal(before, File.ReadAllText(settings));
            Assert.DoesNotContain("Migrating database", run.Output);
        }

        [Fact]
        public void UnknownActionWritesItsErrorAndEndsWithExitCodeOne()
        {
            var folder = MigratorRun.CreateFolder();
            var settings = MigratorRun.WriteSettings(folder, folder, folder);

            // convert is not an action the migrator knows, so the run must end with exit code 1
            // and name the action in its error output.
            var run = MigratorRun.Start(settings, "convert");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Unknown action: convert", run.Error);
        }
    }
}
