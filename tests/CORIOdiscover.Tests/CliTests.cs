using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CORIOdiscover.CLI;
using CORIOdiscover.Device;
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Helpers;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class CliTests
    {
        /// <summary>
        /// The bare InlineData gives params an empty array, so running with no arguments, with -h
        /// and with the unknown -x must each print the usage text and still exit with 0.
        /// </summary>
        [Theory]
        [InlineData]
        [InlineData("-h")]
        [InlineData("-x")]
        public async Task ShowsUsageForHelpAndUnknownActions(params string[] args)
        {
            var (exitCode, output) = await Cli.RunAsync(TimeSpan.FromMinutes(1), args);

            Assert.Equal(0, exitCode);
            Assert.Contains("Usage:", output);
            Assert.Contains("-u Update device firmware:", output);
            Assert.Contains("Returned exit code:", output);
        }

        [Fact]
        public async Task ListsTheDevicesThatAnswer()
        {
            StandIn.EnsureStarted();
            var output = new StringWriter();
            var console = Console.Out;
            // Console.SetOut swaps the writer for the whole process; the finally puts the old one
            // back even when ListDevices throws, so later tests do not write into this
            // StringWriter.
            Console.SetOut(output);
            try
            {
                var cli = new CORIOdiscoverCLI();
                cli.Initialise(new Logger(new FakeLoggerProvider()));
                await cli.ListDevices(new[] { "-l" });
            }
            finally
            {
                Console.SetOut(console);
            }

            // Assert.Contains on the split rows matches whole lines, so extra rows and the order
            // of devices do not matter, but each field of a row must match exactly.
            var rows = output.ToString().Split(Environment.NewLine);
            Assert.Contains("SerialNumber,IPAddress,FirmwareVersion,IsDHCP,IsSecure,IsInUse,PowerMode,ModelName,ModelNumber,\"FriendlyName\"", rows);
            Assert.Contains("2218031005149,127.0.0.10,350_01,False,False,False,On,CORIOmaster,C3-540,\"Lobby wall\"", rows);
            Assert.Contains("2219051002237,127.0.0.11,610_02,False,False,False,On,CORIOmaster2,CM2-547-m5,\"Control room\"", rows);
        }

        /// <summary>
        /// The whole update of a device in standby, with backup and restore, as users run it: the
        /// package holds the firmware the device already has, so the program asks and goes on.
        /// </summary>
        [Fact]
        public async Task UpdatesADeviceFromAZip()
        {
            StandIn.EnsureStarted();
            var device = StandIn.Update;
            // 300000 bytes of (i * 7) cut to a byte, a pattern that repeats every 256 bytes; the
            // count must agree with the "300000" in the expected stage text below.
            var firmware = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
            // The Guid keeps the package name unique per run while it still begins with the
            // firmware name m406_05M.
            var package = Path.Combine(Path.GetTempPath(), $"m406_05M_{Guid.NewGuid():N}.zip");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (var entry = zip.CreateEntry("m406_05M.bin").Open())
                {
                    entry.Write(firmware);
                }
                using (var entry = new StreamWriter(zip.CreateEntry("update/install.txt").Open()))
                {
                    // "install m406_05M.bin" is 7 + 1 + 12 = 20 bytes, and StreamWriter's default
                    // UTF-8 writes no byte order mark, which gives the 20 in the expected
                    // "update/install.txt 20" stage.
                    entry.Write("install m406_05M.bin");
                }
            }

            // The update clears the admin timeout while it runs, and gives back the one it found.
            Assert.Equal("600", await AdminTimeoutAsync(device, 600));

            var (exitCode, output) = await Cli.RunAsync(TimeSpan.FromMinutes(15), "-u", device.SerialNumber, package);

            Assert.True(exitCode == 0, output + StandIn.Log);
            var stages = new[] { "Stage Login", "Stage CheckFileVersion", "Stage BackupSettings", "Uploading m406_05M.bin 300000 1 of 2",
                "Uploading update/install.txt 20 2 of 2", "Stage UpdateFirmware", "Stage ReconfigureNetwork", "Stage UpdateMedia4KModules",
                "Stage RestoreBackup", "Update completed successfully." };
            // Comparing the list to its own filtered copy fails with the names of any stages
            // missing from the output, not just a false.
            Assert.Equal(stages, stages.Where(output.Contains));
            // The first position of each stage in the output must rise in list order; for example,
            // if "Stage RestoreBackup" printed before "Stage UpdateFirmware", the sorted positions
            // would differ from the listed ones.
            Assert.True(stages.Select(s => output.IndexOf(s)).SequenceEqual(stages.Select(s => output.IndexOf(s)).OrderBy(i => i)), output);
            Assert.Equal(firmware, File.ReadAllBytes(Path.Combine(StandIn.UploadFolder(device), "m406_05M.bin")));
            Assert.Equal("install m406_05M.bin", File.ReadAllText(Path.Combine(StandIn.UploadFolder(device), "install.txt")));
            // The update must give back the 600 it found, showing that the timeout it cleared was
            // restored.
            Assert.Equal("600", await AdminTimeoutAsync(device));
            File.Delete(package);
        }

        /// <summary>
        /// The device's admin timeout, after setting it when a value is given.
        /// </summary>
        private static async Task<string> AdminTimeoutAsync(TestDevice device, int? value = null)
        {
            // Each call opens its own connection and logs in as admin, so the reading after the
            // update does not depend on any session from before it.
            using (var controller = new DeviceController(device.Info(), new Logger(new FakeLoggerProvider())))
            {
                await controller.ConnectAsync();
                await controller.LoginAsync("admin", "adminpw", CancellationToken.None);
                if (value != null)
                {
                    await controller.SetPropertyAsync("System.Security", "Admin_Timeout", value);
                }
                return await controller.GetPropertyAsync("System.Security", "Admin_Timeout");
            }
        }
    }
}
