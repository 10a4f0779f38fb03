/*
 * Defines the kinds of console messages the migrator writes (errors, information and progress
 * values) as nested subclasses, plus static helpers that build and send them through
 * MigratorConsoleWriter. The private constructor means only these nested classes can derive from
 * ConsoleEntry.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public class ConsoleEntry
    {
        private ConsoleEntry()
        {
        }

        public class Error : ConsoleEntry
        {
            public string Message { get; }

            public Error(string message)
            {
                Message = message;
            }

            /// <summary>
            /// The writer prints Error and Information through ToString; Progress has no override
            /// and is handled by its Value instead.
            /// </summary>
            public override string ToString() => Message;
        }

        public class Information : ConsoleEntry
        {
            public string Message { get; }

            public Information(string message)
            {
                Message = message;
            }

            public override string ToString() => Message;
        }

        public class Progress : ConsoleEntry
        {
            public int Value { get; }

            public Progress(int value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Writes the start of a section; the section holds nothing to close, so disposing it
        /// writes nothing.
        /// </summary>
        public static IDisposable Info(string message, string detail = null)
        {
            // With a detail, the line reads "message: detail", e.g. Info("Copying", "a.db") writes
            // "Copying: a.db".
            MigratorConsoleWriter.Write(new Information(detail == null ? message : $"{message}: {detail}"));
            return Section.Instance;
        }

        public static IDisposable BeginSection(string message, string detail)
        {
            return Info(message, detail);
        }

        public static void Warning(string message)
        {
            // Warnings are written as Error entries, so they look the same as errors on the
            // console.
            MigratorConsoleWriter.Write(new Error(message));
        }

        public static void Finish(bool success)
        {
            MigratorConsoleWriter.Write(new Information(success ? "Migration completed." : "Migration did not complete."));
        }

        private sealed class Section : IDisposable
        {
            /// <summary>
            /// One shared instance serves every section because it holds no state.
            /// </summary>
            public static readonly Section Instance = new Section();

            public void Dispose()
            {
            }
        }
    }
}
