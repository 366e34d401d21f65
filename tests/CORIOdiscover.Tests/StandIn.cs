/*
 * Starts one external DeviceStandIn process for the whole test run, on first demand, and passes
 * every TestDevice to it as a comma-joined command-line argument. It collects the process's
 * standard output and error into one shared buffer, and start-up blocks until a line beginning
 * "Ready" appears. Tests call EnsureStarted before using a device's Info(), then poll device state
 * with WaitForAsync, whose timeout message carries the whole collected log. The process tree is
 * killed when the test host process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Networking;

namespace CORIOdiscover.Tests
{
    /// <summary>
    /// A device that the stand-in simulates for the tests.
    /// </summary>
    public class TestDevice
    {
        public TestDevice(string address, string serialNumber, string modelName, string modelNumber, string friendlyName,
            string firmware, bool secure = false, bool standby = false)
        {
            Address = address;
            SerialNumber = serialNumber;
            ModelName = modelName;
            ModelNumber = modelNumber;
            FriendlyName = friendlyName;
            Firmware = firmware;
            Secure = secure;
            Standby = standby;
        }

        public string Address { get; }
        public string SerialNumber { get; }
        public string ModelName { get; }
        public string ModelNumber { get; }
        public string FriendlyName { get; }
        public string Firmware { get; }
        public bool Secure { get; }
        public bool Standby { get; }

        /// <summary>
        /// The device as the stand-in's command line gives it.
        /// </summary>
        public string Spec => string.Join(",", Address, SerialNumber, ModelName, ModelNumber, FriendlyName, Firmware, Secure, Standby);

        /// <summary>
        /// The device as discovery reports it.
        /// </summary>
        public CORIODeviceInfo Info()
        {
            // Each call builds a new CORIODeviceInfo, so state that an update writes into one
            // instance is seen only through that same instance; Standby maps to PowerMode.Standby,
            // otherwise PowerMode.On.
            return new CORIODeviceInfo
            {
                IPAddress = IPAddressHolder.Parse(Address),
                SerialNumber = SerialNumber,
                ModelName = ModelName,
                ModelNumber = ModelNumber,
                UserFriendlyName = FriendlyName,
                FirmwareVersion = Firmware,
                IsSecureConnection = Secure,
                PowerMode = Standby ? PowerMode.Standby : PowerMode.On,
            };
        }
    }

    /// <summary>
    /// The device stand-in, started once for the whole test run with a device for each job, and
    /// stopped when the run ends. Discovery is pointed at it.
    /// </summary>
    public static class StandIn
    {
        /// <summary>
        /// Every device has a distinct address and serial number, so UploadFolder, which is keyed
        /// by serial number, gives each device its own folder.
        /// </summary>
        public static readonly TestDevice ListedMaster = new TestDevice("127.0.0.10", "2218031005149", "CORIOmaster", "C3-540", "Lobby wall", "350_01");
        public static readonly TestDevice ListedMaster2 = new TestDevice("127.0.0.11", "2219051002237", "CORIOmaster2", "CM2-547-m5", "Control room", "610_02");
        public static readonly TestDevice RawTcp = new TestDevice("127.0.0.12", "2220010000012", "CORIOmaster", "C3-540", "Atrium", "350_01");
        public static readonly TestDevice Websocket = new TestDevice("127.0.0.13", "2220010000013", "CORIOmaster", "C3-540", "Studio", "450_03");
        public static readonly TestDevice SignalR = new TestDevice("127.0.0.14", "2220010000014", "CORIOmaster2", "CM2-547-m5", "Gallery", "610_02");
        public static readonly TestDevice SecureWebsocket = new TestDevice("127.0.0.15", "2220010000015", "CORIOmaster", "C3-540", "Foyer", "450_03", secure: true);
        public static readonly TestDevice SecureSignalR = new TestDevice("127.0.0.16", "2220010000016", "CORIOmaster2", "CM2-547-m5", "Board room", "610_02", secure: true);
        public static readonly TestDevice Update = new TestDevice("127.0.0.17", "2220010000017", "CORIOmaster", "C3-540", "Hall", "406_05", standby: true);
        public static readonly TestDevice Network = new TestDevice("127.0.0.18", "2220010000018", "CORIOmatrix", "C3-340", "Training room", "350_01");
        public static readonly TestDevice Resolutions = new TestDevice("127.0.0.19", "2220010000019", "CORIOmaster", "C3-540", "Control desk", "350_01");
        public static readonly TestDevice Restarts = new TestDevice("127.0.0.20", "2220010000020", "CORIOmaster", "C3-540", "Stage", "450_03");
        public static readonly TestDevice Cancelled = new TestDevice("127.0.0.21", "2220010000021", "CORIOmaster", "C3-540", "Lounge", "350_01");

        /// <summary>
        /// The order here is the order of the command-line arguments, and a device left out of this
        /// array is not passed to the process at all.
        /// </summary>
        private static readonly TestDevice[] All = { ListedMaster, ListedMaster2, RawTcp, Websocket, SignalR, SecureWebsocket, SecureSignalR, Update, Network, Resolutions, Restarts, Cancelled };

        /// <summary>
        /// With the default thread-safety mode of Lazy, concurrent first calls run Start only once;
        /// if Start throws, the exception is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<Process> Process = new Lazy<Process>(Start);
        /// <summary>
        /// Written by the output and error handlers on other threads and read by Log, so every
        /// access locks on it.
        /// </summary>
        private static readonly StringBuilder Output = new StringBuilder();

        public static void EnsureStarted()
        {
            // Reading Value runs Start on the first call and returns at once afterwards.
            _ = Process.Value;
        }

        /// <summary>
        /// What the stand-in has printed so far.
        /// </summary>
        public static string Log
        {
            get
            {
                lock (Output)
                {
                    return Output.ToString();
                }
            }
        }

        /// <summary>
        /// Where the stand-in keeps the files that a device received by TFTP.
        /// </summary>
        public static string UploadFolder(TestDevice device) => Path.Combine(Path.GetTempPath(), "corio-standin", device.SerialNumber);

        /// <summary>
        /// Waits, for a minute at most, until the condition holds.
        /// </summary>
        public static async Task WaitForAsync(Func<bool> condition, string what)
        {
            // The condition is checked before the clock, so a condition already true returns
            // without delay; the limit is checked only between 500 ms polls, so a wait can run a
            // little past one minute.
            var waited = Stopwatch.StartNew();
            while (!condition())
            {
                if (waited.Elapsed > TimeSpan.FromMinutes(1))
                {
                    throw new TimeoutException($"Waited a minute for {what}\n{Log}");
                }
                await Task.Delay(500);
            }
        }

        private static Process Start()
        {
            // The child process inherits this process's environment at start, so the variable must
            // be set first; it also stays set in the test process.
            Environment.SetEnvironmentVariable("CORIO_DP_ADDRESS", "127.0.0.1");
            // Walks up from the build output folder to the folder that holds CORIOdiscover.sln,
            // and resolves the DeviceStandIn path from there.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "CORIOdiscover.sln")))
            {
                root = root.Parent;
            }
            // Both streams must be redirected for the data-received events below to fire.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // ArgumentList passes each entry as its own argument, so a Spec with spaces such as
            // "Lobby wall" stays a single argument.
            start.ArgumentList.Add(Path.Combine(root.FullName, "stubs", "DeviceStandIn", "bin", "DeviceStandIn.dll"));
            foreach (var device in All)
            {
                start.ArgumentList.Add(device.Spec);
            }
            var process = System.Diagnostics.Process.Start(start);
            // Kill(true) ends the whole process tree, not only the dotnet host.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill(true);

            var ready = new TaskCompletionSource<bool>();
            // One handler serves both streams; at end of stream e.Data is null, which appends an
            // empty line and is skipped by the null check.
            DataReceivedEventHandler collect = (sender, e) =>
            {
                lock (Output)
                {
                    Output.AppendLine(e.Data);
                }
                if (e.Data != null && e.Data.StartsWith("Ready"))
                {
                    // TrySetResult ignores any later "Ready" lines instead of throwing.
                    ready.TrySetResult(true);
                }
            };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            // The handlers are attached before reading begins, so no early line is lost.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Blocks for up to one minute; if the process exits first or the delay wins, the
            // winner is not ready.Task and start-up fails with the log so far.
            if (Task.WhenAny(ready.Task, process.WaitForExitAsync(), Task.Delay(TimeSpan.FromMinutes(1))).Result != ready.Task)
            {
                throw new InvalidOperationException("The device stand-in did not start:\n" + Log);
            }
            return process;
        }
    }
}
