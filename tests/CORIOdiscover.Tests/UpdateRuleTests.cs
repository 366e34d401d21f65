/*
 * Checks how firmware file names are parsed and which models accept which files, with no device
 * process, then runs UpdateManager against StandIn devices. One run stops at the file-name check,
 * and another reaches the firmware step and is ended only by cancelling. Update states are
 * recorded in the order UpdateStateChanged raises them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CORIOdiscover.Core.Device;
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using CORIOdiscover.Variants;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class UpdateRuleTests
    {
        [Fact]
        public void ReadsFirmwareFileNames()
        {
            // Per the assertions, the lower-case designator becomes "M", "0a" reads as minor
            // version 10, and the "-release" suffix is dropped from ToString.
            var file = FirmwareFileInfo.FromFileName("m350_0aM-release.zip");

            Assert.Equal(("M", new Version(350, 10), "_", "M"), (file.Designator, file.Version, file.Stage, file.VariantID));
            Assert.Equal("M350_0aM", file.ToString());
            // A two-digit major version such as "35" is rejected with this message.
            Assert.Equal("Invalid firmware filename", Assert.Throws<CORIOUpdateException>(() => FirmwareFileInfo.FromFileName("m35_01M.zip")).ErrorMessage);
        }

        [Theory]
        [InlineData("C3-540", "m406_01M.zip", true, false)]
        [InlineData("C3-540", "m406_01X.zip", false, true)]
        [InlineData("C3-540", "m406_01R.zip", false, false)]
        [InlineData("CM2-547-m5", "v406_01G.zip", true, false)]
        [InlineData("C3-503", "m406_01W.zip", false, true)]
        public void ModelsTakeTheirOwnAndSharedFirmware(string model, string file, bool supported, bool alsoSupported)
        {
            // Each case pairs a model ID with a file whose last letter is the variant; a file can
            // be unsupported yet also supported, as in the X and W cases.
            var variant = ProductVariantFactory.CreateByModelID(model);
            var firmware = FirmwareFileInfo.FromFileName(file);

            Assert.Equal(supported, variant.IsFirmwareFileSupported(firmware));
            Assert.Equal(alsoSupported, variant.AlsoSupported(firmware));
        }

        [Fact]
        public async Task RefusesAnotherProductsFirmware()
        {
            StandIn.EnsureStarted();
            var states = new List<UpdateEventArgs>();
            // No file is written at this path; the expected states end at CheckFileName, so the
            // name alone decides the failure.
            var package = Path.Combine(Path.GetTempPath(), "m350_01R_update.zip");
            using (var manager = new UpdateManager(StandIn.RawTcp.Info(), package, true, new Logger(new FakeLoggerProvider())) { UserName = "admin", UserPassword = "adminpw" })
            {
                manager.UpdateStateChanged += (sender, e) => states.Add(e);

                await manager.PerformUpdate(CancellationToken.None);
            }

            Assert.Equal(new[] { UpdateStates.Login, UpdateStates.CheckFileName, UpdateStates.Failed }, states.ConvertAll(s => s.UpdateState));
            // Index 2 is the Failed state, the only one of the three that carries a reason.
            Assert.Equal("Incorrect firmware file m350_01R_update for C3-540 (CORIOmaster).", states[2].FailReason);
        }

        /// <summary>
        /// Once the firmware update has started, the update waits for the device manager to see
        /// the device come back; none runs here, so only a cancel ends that wait.
        /// </summary>
        [Fact]
        public async Task ACancelEndsTheWaitForTheUpdatedDevice()
        {
            StandIn.EnsureStarted();
            var device = StandIn.Cancelled.Info();
            // The GUID gives each run its own package path, while the name still starts with a
            // valid firmware name, m350_02M.
            var package = Path.Combine(Path.GetTempPath(), $"m350_02M_{Guid.NewGuid():N}.zip");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("m350_02M.bin").Open())
            {
                // The entry holds 3000 zero bytes.
                entry.Write(new byte[3000]);
            }
            var states = new List<UpdateStates>();
            using (var cts = new CancellationTokenSource())
            using (var manager = new UpdateManager(device, package, false, new Logger(new FakeLoggerProvider())) { UserName = "admin", UserPassword = "adminpw" })
            {
                manager.UpdateStateChanged += (sender, e) => states.Add(e.UpdateState);
                // Not awaited here; the update keeps running while the test polls.
                var update = manager.PerformUpdate(cts.Token);
                // Polls the same instance given to UpdateManager, because Info() returns a new
                // object on every call.
                await StandIn.WaitForAsync(() => device.FirmwareUpdateState == CORIODeviceInfo.FirmwareUpdateStatus.MainUpdateActive, "the firmware update");
                await Task.Delay(2000);

                cts.Cancel();

                // WhenAny returns the update task only if it completes within 30 seconds after the
                // cancel, so Assert.Same fails if the cancel does not end the wait.
                Assert.Same(update, await Task.WhenAny(update, Task.Delay(TimeSpan.FromSeconds(30))));
            }
            // The last recorded state stays UpdateFirmware, so the cancel adds no further state
            // such as Failed.
            Assert.Equal(UpdateStates.UpdateFirmware, states.Last());
            // Runs only after both asserts pass.
            File.Delete(package);
        }
    }
}
