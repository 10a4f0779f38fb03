using System.IO;
using Xunit;

namespace Migrator.Tests
{
    public class MigrateTests
    {
        [Fact]
        public void MissingOldDatabaseWritesItsErrorAndEndsWithExitCodeOne()
        {
            var folder = MigratorRun.CreateFolder();
            var settings = MigratorRun.WriteSettings(folder, folder, Path.Combine(folder, "new"));

            var run = MigratorRun.Start(settings, "migrate");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains($"Source database {Path.Combine(folder, "Magnoise")} does not exist.", run.Output);
            Assert.False(Directory.Exists(Path.Combine(folder, "new")));
        }
    }
}
