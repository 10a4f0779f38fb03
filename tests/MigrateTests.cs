/*
 * Runs the built migrator's "migrate" command against a seeded old database in a fresh temporary
 * folder, then checks the exit code, the console output and which databases are left behind. One
 * test calls the progress reporter directly instead.
 */
using System.IO;
using System.Linq;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using Xunit;

namespace Migrator.Tests
{
    public class MigrateTests
    {
        [Fact]
        public void MigrateCopiesTheNewCoreDatabaseIntoTheOldDataFolderAndRemovesTheOldDatabase()
        {
            var folder = MigratorRun.CreateFolder();
            var oldDatabase = Path.Combine(folder, "Magnoise");
            // A single timeline row keyed 'Applications' is expected to come out as the only
            // ViewTimeline document, with both TimelineKey and ContentType set to that key.
            MigratorRun.CreateOldDatabase(oldDatabase, "INSERT INTO [Timelines] ([Id], [Key], [Name], [Position]) VALUES (1, 'Applications', 'Apps', 1);");
            // A new core database left in the old data folder by an earlier run is replaced.
            File.WriteAllText(Path.Combine(folder, "ManicTimeCore.db"), "earlier");
            // The settings file and the old data folder share the test folder. The new data folder
            // is a subfolder that does not exist yet.
            var settings = MigratorRun.WriteSettings(folder, folder, Path.Combine(folder, "new"));

            var run = MigratorRun.Start(settings, "migrate");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("100%", run.Output);
            Assert.Contains("Your database successfully upgraded", run.Output);
            Assert.False(File.Exists(oldDatabase));
            // The core database is read from the old data folder, not from the new one.
            var coreDatabase = $"Data Source={Path.Combine(folder, "ManicTimeCore.db")}";
            var viewTimeline = MigratorRun.ReadDocuments(coreDatabase, "ViewTimeline").Single();
            Assert.Equal("Applications", (string)viewTimeline["TimelineKey"]);
            Assert.Equal("Applications", (string)viewTimeline["ContentType"]);
        }

        [Fact]
        public void AStepWithNothingToDoReportsItsProgress()
        {
            // The reporter is built for a step with a count of zero, and reporting zero items done
            // must not throw.
            var reporter = new ProgressReport().GetReporter(0, 40);

            Assert.Null(Record.Exception(() => reporter(0)));
        }

        [Fact]
        public void MissingOldDatabaseWritesItsErrorAndEndsWithExitCodeOne()
        {
            var folder = MigratorRun.CreateFolder();
            var settings = MigratorRun.WriteSettings(folder, folder, Path.Combine(folder, "new"));

            var run = MigratorRun.Start(settings, "migrate");

            Assert.Equal(1, run.ExitCode);
            Assert.Contains($"Source database {Path.Combine(folder, "Magnoise")} does not exist.", run.Output);
            // A run that fails on the missing source must not create the new data folder.
            Assert.False(Directory.Exists(Path.Combine(folder, "new")));
        }
    }
}
