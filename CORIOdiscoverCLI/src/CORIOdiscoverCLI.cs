/*
 * Drives two command-line actions against devices found by the shared device manager: listing them
 * as CSV text and updating one device's firmware. Both wait for a full discovery scan by hooking
 * the manager's DeviceDiscoveryEnded event to a TaskCompletionSource, then read the devices
 * gathered in the view model's DeviceCollection. Initialise must run first, since it creates that
 * view model and starts device management. During an update, UpdateManager events write progress
 * to the console and can set the shared exit code, which UpdateFirmware passes to
 * Environment.Exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CORIOcontrol.Shared.DeviceManagement;
using CORIOdiscover.CLI.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Extensions;
using CORIOmaster.Core.Helpers;
using CORIOdiscover.ViewModels;

namespace CORIOdiscover.CLI
{
    public class CORIOdiscoverCLI
    {
        #region Properties

        /// <summary>
        /// Process exit code for an update: stays 0 on success, becomes -1 when a Failed stage is
        /// reported, and -2 or -3 when UpdateFirmware catches an exception.
        /// </summary>
        private int    _exitCode;
        private Logger Logger { get; set; }
        /// <summary>
        /// Created by Initialise; after each scan, discovered devices are read from its
        /// DeviceCollection.
        /// </summary>
        private MainViewModel _vm;

        #endregion

        public void Initialise(Logger logger)
        {
            Logger = logger;
            _vm    = new MainViewModel { Logger = logger };
            CORIODeviceManager.Instance.BeginDeviceManagement();
        }

        public async Task ListDevices(string[] args)
        {
            ConsoleLog("CORIOdiscover CLI " + Version);
            ConsoleLog("CLI args: " + Environment.CommandLine);
            ConsoleLog("List devices.");
            ConsoleLog("Searching for devices...");
            var sb = new StringBuilder();
            sb.AppendLine();
            // Header columns follow the order of values in the per-device line below, and
            // FriendlyName is the only column wrapped in quotes.
            sb.AppendLine("SerialNumber,IPAddress,FirmwareVersion,IsDHCP,IsSecure,IsInUse,PowerMode,ModelName,ModelNumber,\"FriendlyName\"");

            // Completed by the discovery-ended handler so the method can await the end of the
            // scan; the handler is detached afterwards so later scans don't reach this finished
            // source.
            var waitForScanToComplete = new TaskCompletionSource<bool>();
            EventHandler setComplete = (s, e) => waitForScanToComplete.SetResult(true);
            CORIODeviceManager.Instance.RequestDeviceScan();
            CORIODeviceManager.Instance.DeviceDiscoveryEnded += setComplete;
            await waitForScanToComplete.Task;
            CORIODeviceManager.Instance.DeviceDiscoveryEnded -= setComplete;
            // ToArray takes a snapshot so the loop and the count check read the same fixed list.
            var devices = _vm.DeviceCollection.ToArray();
            foreach (var device in devices)
                sb.AppendLine($"{device.SerialNumber},{device.IPAddress},{device.FirmwareVersion},{device.DhcpEnabled},{device.IsSecureConnection},{device.IsInUse},{device.PowerMode},{device.ModelName},{device.ModelNumber},{(device.UserFriendlyName != device.IPAddress.ToString() ? "\"" + device.UserFriendlyName + "\"" : "")}");
            ConsoleLog("Devices found:");
            // The header is printed only when at least one device was found.
            ConsoleLog(devices.Count() == 0 ? "None found." : sb.ToString());
        }

        public async Task UpdateFirmware(string[] args)
        {
            try
            {
                ConsoleLog("CORIOdiscover CLI " + Version);
                ConsoleLog("CLI args: " + Environment.CommandLine);
                ConsoleLog("Update device firmaware.");
                // Argument layout is action, device id (IP or serial), update file path, then
                // optional backup flag, username and password, each filled with a fixed default by
                // ElementAtOrDefault when absent. bool.Parse accepts only true or false text; any
                // other value lands in the general catch and gives -2.
                var action   = args[0].ToLower();
                var ID       = args[1];
                var path     = args[2];
                var saveDeviceSettings = bool.Parse(args.ElementAtOrDefault(3) ?? "true");
                var username = args.ElementAtOrDefault(4) ?? "admin";
                var password = args.ElementAtOrDefault(5) ?? "adminpw";
                // Program routes only -u and -fu here, so -fu turns on a forced update and -u does
                // not.
                bool forceUpdate = action.Contains("f");
                ConsoleLog("Finding device " + ID);
                // The device search is given 10 seconds.
                var device = await FindDeviceAsync(ID).TimeoutAsync((int)TimeSpan.FromSeconds(10).TotalMilliseconds, CancellationToken.None, "Timeout unable to find device!");
                ConsoleLog($"Found device {ID} ({device.UserFriendlyName} {device.IPAddress} {device.SerialNumber} {device.ModelName} {device.FirmwareVersion} {device.IsSecureConnection})");
                var um = new UpdateManager(device, path, saveDeviceSettings, Logger)
                {
                    UserName     = username,
                    UserPassword = password
                };
                um.UpdateStateChanged += um_UpdateStateChanged;
                um.ProgressUpdated    += um_ProgressUpdated;
                um.SendFileChanged    += um_SendFileChanged;
                // The whole update is given 60 minutes; state-change events raised meanwhile can
                // set _exitCode to -1 without throwing.
                await um.PerformUpdate(CancellationToken.None, forceUpdate).TimeoutAsync((int)TimeSpan.FromMinutes(60).TotalMilliseconds, CancellationToken.None, "Timeout while updaing device!");
                // A Failed stage has already set _exitCode to -1, so the success message is
                // skipped.
                if (_exitCode == 0)
                {
                    ConsoleLog("Update completed successfully.");
                }
            }
            catch (TimeoutException e)
            {
                ShowError(e);
                _exitCode = -3;
            }
            catch (Exception e)
            {
                ShowError(e, true);
                _exitCode = -2;
            }
            // Reached on every path through the method, so the process ends here with 0, -1, -2 or
            // -3, matching the codes listed in ShowHelp.
            Environment.Exit(_exitCode);
        }

        private void ShowError(Exception e, bool showStack = false)
        {
            // Flattening unwraps nested AggregateExceptions so the printed message or stack covers
            // the inner exceptions.
            if (e is AggregateException) e = (e as AggregateException).Flatten();
            using (new TemporarilyChangeConsoleColour(ConsoleColor.Red))
            {
                ConsoleLog("See Documents\\CORIOdiscover log for more details.");
                ConsoleLog(showStack
                    ? e.ToString()
                    : e.Message);
            }
        }

        /// <summary>
        /// Runs its own full scan, then returns the first collected device whose IP address text or
        /// serial number equals key exactly, or null when none matches.
        /// </summary>
        public async Task<CORIODeviceInfo> FindDeviceAsync(string key)
        {
            var waitForScanToComplete = new TaskCompletionSource<bool>();
            EventHandler setComplete  = (s, e) => waitForScanToComplete.SetResult(true);
            CORIODeviceManager.Instance.RequestDeviceScan();
            CORIODeviceManager.Instance.DeviceDiscoveryEnded += setComplete;
            await waitForScanToComplete.Task;
            CORIODeviceManager.Instance.DeviceDiscoveryEnded -= setComplete;
            var device = _vm.DeviceCollection.ToArray().FirstOrDefault(c => c.IPAddress.ToString() == key || c.SerialNumber == key);
            return device;
        }

        private void um_SendFileChanged(object sender, SendFileChangedArgs e)
        {
            ConsoleLog($"Uploading {e.FileName} {e.FileLength} {e.CurrentFileNumber} of {e.TotalFiles}");
        }

        private void um_ProgressUpdated(object sender, ProgressEventArgs e)
        {
        }

        private void um_UpdateStateChanged(object sender, UpdateEventArgs e)
        {
            // Only a Failed stage changes the exit code; every other stage is just printed.
            if (e.UpdateState == UpdateStates.Failed)
            {
                using (new TemporarilyChangeConsoleColour(ConsoleColor.Red))
                {
                    ConsoleLog($"Stage {e.UpdateState} {e.FailReason}");
                }
                _exitCode = -1;
            }
            else
            {
                ConsoleLog($"Stage {e.UpdateState}");
            }
        }

        #region Help/Text
        public void ConsoleLog(string message)
        { Console.WriteLine($"CD : {DateTime.Now} : {message}"); }

        /// <summary>
        /// Four-part version of the entry assembly, e.g. 1.2.3.4.
        /// </summary>
        public static string Version => System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(4);

        public void ShowHelp()
        {
            Console.WriteLine("CORIOdiscover CLI " + Version);
            Console.WriteLine($"Copyright (c) 2019-{DateTime.Now:yyyy} PelbeTo Ltd");
            Console.WriteLine();
            Console.WriteLine("Usage:");
            Console.WriteLine("  CORIOdiscover.CLI <action> <parameters>");
            Console.WriteLine("    action");
            Console.WriteLine("      -h Show this help");
            Console.WriteLine("      -l list devices found on the network");
            Console.WriteLine("      -u Update device firmware:");
            Console.WriteLine("         parameters <id> <file> [backup and restore] [username] [password]");
            Console.WriteLine("           Where:");
            Console.WriteLine("             id                  Can be either the IP address or serial number of the device .");
            Console.WriteLine("             file                The .ZIP file containing the files needed to send to the device.");
            Console.WriteLine("             backup and restore  Optional, default true, true or false to do a backup and restore.");
            Console.WriteLine("             username            Optional, default admin.");
            Console.WriteLine("             password            Optional, default adminpw.");
            Console.WriteLine();
            Console.WriteLine("  Examples:");
            Console.WriteLine("    CORIOdiscover.CLI -h");
            Console.WriteLine("    CORIOdiscover.CLI -u 192.168.1.10 C:\\Updates\\M406_0AM_DAT.ZIP");
            Console.WriteLine("    CORIOdiscover.CLI -u 2218031005149 C:\\Updates\\M406_0AM_DAT.ZIP");
            Console.WriteLine("    CORIOdiscover.CLI -u 192.168.1.10 \"C:\\Firmware Updates\\M406_0AM_DAT.ZIP\"");
            Console.WriteLine("    CORIOdiscover.CLI -u 192.168.1.10 C:\\Updates\\M406_0AM_DAT.ZIP true");
            Console.WriteLine("    CORIOdiscover.CLI -u 192.168.1.10 C:\\Updates\\M406_0AM_DAT.ZIP true admin adminpw");
            Console.WriteLine();
            Console.WriteLine("  Returned exit code:");
            Console.WriteLine("     0 successful, no errors");
            Console.WriteLine("    -1 error while updating.");
            Console.WriteLine("    -2 unhandled exception error.");
            Console.WriteLine("    -3 timeout error.");
            Console.WriteLine("    See Documents\\CORIOdiscover log or console output for more error details.");
        }
        #endregion
    }
}
