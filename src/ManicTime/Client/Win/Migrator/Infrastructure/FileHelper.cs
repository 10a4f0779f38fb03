/*
 * Copies a file through an async buffered loop that reports the running byte total after each
 * write. CopyAsync checks cancellation before opening each file and again before copying, then
 * passes both streams to the CopyToAsync extension, which reads up to 81920 bytes per pass and
 * stops when a read returns zero.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        public static async Task CopyAsync(
            string sourceFileName, string destinationFileName,
            bool overwrite, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var source = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // When overwrite is false, FileMode.CreateNew throws if the destination already
                // exists, while FileMode.Create truncates an existing file.
                using (var destination = new FileStream(destinationFileName,
                    overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await source.CopyToAsync(destination, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var buf = new byte[81920];
            int count;
            long totalCount = 0;
            while ((count = await source.ReadAsync(buf, 0, buf.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buf, 0, count, cancellationToken).ConfigureAwait(false);

                totalCount += count;
                // Progress receives the cumulative count, not the chunk size: a 200000-byte file
                // reports 81920, 163840 and then 200000.
                progress?.Invoke(totalCount);
            }
        }
    }
}
