/*
 * Starts the logger, initialises the CLI and picks an action from the lower-cased first argument,
 * defaulting to help. -u or -fu needs at least three arguments and -l exactly one; anything else
 * prints help. Main blocks on the async work with Wait.
 */
using System.Threading.Tasks;
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Helpers;

namespace CORIOdiscover.CLI
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Task.Run(async () =>
            {
                await MainAsync(args);
            }).Wait();
        }

        private static async Task MainAsync(string[] args)
        {
            var logger = new Logger(new CORIOdiscover.Helpers.LoggerProvider());
            logger.StartLogger();
            var cli = new CORIOdiscoverCLI();
            cli.Initialise(logger);
            var mode = (args.Length >= 1 ? args[0] : "-h").ToLowerInvariant();

            if ((mode == "-u" || mode == "-fu") && args.Length >= 3)
            {
                await cli.UpdateFirmware(args);
            }
            else if (mode        == "-l" && args.Length == 1)
            {
                await cli.ListDevices(args);
            }
            else
            {
                cli.ShowHelp();
            }
        }
    }
}
