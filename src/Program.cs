/*
 * Runs the migrator as a console program. It links Ctrl+C to a cancellation token, loads one
 * shared assembly from a fixed folder when the runtime cannot find it, then blocks on
 * ApplicationController.Run and returns its exit code. Run turns any exception into exit code 1
 * and sets IsComplete in its finally block, so Main prints the elapsed time and waits for a key
 * once Run has returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator;

class Program
{
    private class CancelHandler
    {
        public CancellationTokenSource CancellationSource;

        public void OnCancelKeyPress(object _, ConsoleCancelEventArgs e)
        {
            // Setting Cancel keeps the process alive after Ctrl+C, so the migration can see the
            // cancelled token and stop on its own.
            e.Cancel = true;
            CancellationSource.Cancel();
        }
    }

    private static readonly Stopwatch ElapsedStopwatch = Stopwatch.StartNew();

    private static bool IsComplete;

    static int Main(string[] args)
    {
        var cts = new CancellationTokenSource();
        var handler = new CancelHandler { CancellationSource = cts };
        Console.CancelKeyPress += handler.OnCancelKeyPress;
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

        // Result blocks the main thread until the asynchronous run finishes; Run catches
        // exceptions from the controller, so this wait yields an exit code.
        var exitCode = Run(args, cts.Token).Result;
        if (IsComplete)
        {
            ConsoleElapsedTime.Write(() => ElapsedStopwatch.Elapsed);
            Console.WriteLine($"\r\n Exit code {exitCode}. Press any key to exit...");
            Console.ReadKey();
        }
        return exitCode;
    }

    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
    {
        try
        {
            if (e.Name.Contains("ManicTime.Client.Shared"))
            {
                return LoadAssemblyByPath();
            }
            // Returning null for any other assembly name leaves the runtime's usual resolution
            // failure in place.
            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error while resolving assembly {e.Name} in {e.RequestingAssembly?.FullName}: {ex}");
            return null;
        }
    }

    private static Assembly LoadAssemblyByPath()
    {
        var clientPath = Path.Combine(@"C:\Users\jdoe\AppData\Local\ManicTime\ManicTimeClientApp", "Client");
        var assemblyName = "Oblatix.ManicTime.Shared";
        var file = new FileInfo(Path.Combine(clientPath, string.Format("{0}.dll", assemblyName)));
        if (!file.Exists)
            throw new FileNotFoundException(file.FullName);
        if (AssemblyFileUnblocker.IsBlocked(file.FullName))
            AssemblyFileUnblocker.Unblock(file.FullName);
        return Assembly.LoadFile(file.FullName);
    }

    private static async Task<int> Run(string[] args, CancellationToken cancellationToken)
    {
        try
        {
            return await ApplicationController.Run(args, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception x)
        {
            Console.WriteLine(x);
            return 1; // error
        }
        finally
        {
            IsComplete = true;
        }
    }
}
