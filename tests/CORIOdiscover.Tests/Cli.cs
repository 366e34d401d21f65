/*
 * Starts the built console program through the dotnet host with the given arguments and returns
 * its exit code with its standard output and error text, killing it and throwing if it runs past
 * the timeout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace CORIOdiscover.Tests
{
    /// <summary>
    /// Runs the built console program as users run it, in a process of its own.
    /// </summary>
    public static class Cli
    {
        public static async Task<(int ExitCode, string Output)> RunAsync(TimeSpan timeout, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CORIOdiscover.CLI.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                // Both pipes are read before the wait begins, because a child that fills a pipe
                // nobody reads blocks and never exits.
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                var exited = process.WaitForExitAsync();
                if (await Task.WhenAny(exited, Task.Delay(timeout)) != exited)
                {
                    // Killing with true also ends the program's own child processes, which closes
                    // the pipe, so the output read can finish and go into the timeout message.
                    process.Kill(true);
                    throw new TimeoutException($"The console program did not end within {timeout}: {await output}");
                }
                // Standard output comes first and error text after it, so a test can search one
                // string for either.
                return (process.ExitCode, await output + await errors);
            }
        }
    }
}
