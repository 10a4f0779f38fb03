/*
 * Writes console entries one at a time under a single lock. Progress entries become progress bar
 * symbols and every other entry becomes a new line of its ToString text.
 */
using Finkit.ManicTime.Shared;
using System;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static class MigratorConsoleWriter
    {
        private static readonly object Lock = new Object();

        public static void Write(ConsoleEntry entry)
        {
            // The lock keeps a text line from interleaving with progress symbols written by
            // another thread.
            lock (Lock)
            {
                switch (entry)
                {
                    case ConsoleEntry.Progress progress:
                        TextProgressBar.OutputProgressSymbol(progress.Value);
                        break;

                    default:
                        TextProgressBar.WriteToConsoleOnNewLine(entry.ToString());
                        break;
                }
            }
        }
    }
}
