using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace Migrator.Tests
{
    /// <summary>
    /// Runs the built migrator as a user would, under Mono, with its settings file in a folder of
    /// the test's own.
    /// </summary>
    internal sealed class MigratorRun
    {
        public int ExitCode { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }

        public static string CreateFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "migrator-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes the settings file that points the migrator's old and new data folders at the
        /// given ones, and returns its path.
        /// </summary>
        public static string WriteSettings(string folder, string legacyDataDirectory, string dataDirectory)
        {
            var path = Path.Combine(folder, "settings.json");
            File.WriteAllText(path, $"{{ \"LegacyDataDirectory\": \"{legacyDataDirectory}\", \"DataDirectory\": \"{dataDirectory}\", \"Values\": {{}} }}");
            return path;
        }

        /// <summary>
        /// Makes an old database from the stand-in's schema, then runs the given SQL on it.
        /// </summary>
        public static void CreateOldDatabase(string path, string rows = "")
        {
            var schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "old-database.sql"));
            using (var connection = new SqliteConnection($"Data Source={path}"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = schema + rows;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Makes an old database with the given rows in a folder of its own, and the program's
        /// reader on it.
        /// </summary>
        public static SourceDatabaseReader CreateOldDatabaseReader(string rows)
        {
            var path = Path.Combine(CreateFolder(), "Magnoise");
            CreateOldDatabase(path, rows);
            return new SourceDatabaseReader(path, null);
        }

        /// <summary>
        /// The documents of the given type in the new database of that connection string, in the
        /// order they were stored.
        /// </summary>
        public static List<JObject> ReadDocuments(string connectionString, string type)
        {
            using (var connection = new SqliteConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT json FROM [documents] WHERE type = @type ORDER BY id";
                command.Parameters.AddWithValue("@type", type);
                var documents = new List<JObject>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        documents.Add(JObject.Parse(reader.GetString(0)));
                    }
                }
                return documents;
            }
        }

        public static MigratorRun Start(string settingsPath, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Migrator.exe");
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["MIGRATOR_SETTINGS"] = settingsPath;
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new MigratorRun { ExitCode = process.ExitCode, Output = output, Error = error.Result };
            }
        }
    }
}
