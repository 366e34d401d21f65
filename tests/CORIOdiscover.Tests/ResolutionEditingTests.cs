/*
 * Drives ResolutionReadWrite against StandIn.Resolutions: it logs in, reads the resolution table,
 * edits, resets or copies a custom slot, then reads back in a second session to see what the
 * device kept. RecordingLoggerProvider collects the logged traffic, so Writes can list exactly
 * which set commands were sent and in what order. The editing tests each touch a different custom
 * slot (1001, 1000, 1002), since the device is shared and keeps what is written to it. The file
 * also checks the availability limits and a refused log-in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CORIOdiscover.ResolutionEditor;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using Xunit;

namespace CORIOdiscover.Tests
{
    /// <summary>
    /// The resolution editor's work beneath its view models: ResolutionReadWrite on the device
    /// that the page's DeviceViewModel holds, as the row commands call it.
    /// </summary>
    public class ResolutionEditingTests
    {
        /// <summary>
        /// xUnit creates a class instance per test, so each test gets a new recorder and Writes
        /// sees only that test's traffic.
        /// </summary>
        private readonly RecordingLoggerProvider _log = new RecordingLoggerProvider();

        public ResolutionEditingTests()
        {
            StandIn.EnsureStarted();
        }

        private async Task<(ResolutionReadWrite ReadWrite, CORIODeviceInfo Device)> LogInAndReadAsync()
        {
            var device = StandIn.Resolutions.Info();
            var readWrite = new ResolutionReadWrite(device, new Logger(_log)) { UserName = "admin", UserPassword = "adminpw" };
            // The event is expected only on failure, so any raise during log-in or read fails the
            // test with its state and reason.
            readWrite.ReadResStateChanged += (sender, e) => Assert.Fail($"{e.ReadResState}: {e.FailReason}");
            await readWrite.LoginTask(CancellationToken.None);
            Assert.True(readWrite.IsAPIVerSupported);
            await readWrite.DoRead(CancellationToken.None);
            return (readWrite, device);
        }

        /// <summary>
        /// Only Send lines containing " = " count as set commands, for example "Send:
        /// Resolutions.Resolution1001.PixelClock = 25175000".
        /// </summary>
        private List<string> Writes => _log.Messages.Where(m => m.StartsWith("Send: Resolutions.") && m.Contains(" = ")).ToList();

        [Fact]
        public async Task EditsACustomSlotToATableTiming()
        {
            var (readWrite, device) = await LogInAndReadAsync();
            using (readWrite)
            {
                // Entries 1 to 5 are fixed; 1000 to 1003 are custom slots.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 1000, 1001, 1002, 1003 }, device.Resolutions.Select(r => r.Number));
                Assert.Equal(9, device.ResolutionsCount);
                var fixedEntry = device.Resolutions.Single(r => r.Number == 3);
                Assert.Equal(("1920x1080i60", 74.25M, 1920, 1080), (fixedEntry.Name, fixedEntry.PixelClock, fixedEntry.HActive, fixedEntry.VActive));
                Assert.Equal((88, 44, 148, 5, 10, 30), (fixedEntry.HorizontalFrontPorch, fixedEntry.HorizontalSyncPulse, fixedEntry.HorizontalBackPorch,
                    fixedEntry.VerticalFrontPorch, fixedEntry.VerticalSyncPulse, fixedEntry.VerticalBackPorch));
                Assert.Equal((ScanTypes.Interlaced, "16:9", 5, SyncPolarity.Positive), (fixedEntry.ScanType, fixedEntry.Aspect, fixedEntry.CEAID, fixedEntry.HSyncPolarity));
                Assert.True(fixedEntry.IsReadOnly);
                Assert.Equal(ResolutionAvailability.SingleSource, device.Resolutions.Single(r => r.Number == 5).Availability);

                // As ResolutionViewModel.DoEditCommand does after the dialog: the slot takes the
                // timing that a DMT row gives and only what changed is written.
                var slot = device.Resolutions.Single(r => r.Number == 1001);
                Assert.False(slot.IsReadOnly);
                // This copy of the slot as read is the baseline that DoUpdateResolution compares
                // against.
                var before = new Resolution(slot);
                var row = new Resolution("640x480p60-DM04", 25.175M, 640, 48, 96, 16, 480, 33, 2, 10, SyncPolarity.Low, SyncPolarity.Low, ScanTypes.Progressive, 1000, 0, "4:3", true);
                // With 0 as the second argument the slot keeps its number 1001, as the
                // Resolution1001 writes below show.
                slot.Update(row, 0);
                await readWrite.DoUpdateResolution(slot, before, false, CancellationToken.None);

                // Splitting on "." leaves "PixelClock = 25175000" at index 2, and the text before
                // its first space is the property name. ScanType, Aspect and CEAID are absent
                // because they were unchanged.
                Assert.Equal(new[] { "Name", "VActive", "HActive", "PixelClock", "HFrontPorch", "VFrontPorch", "HBackPorch", "VBackPorch", "HSyncPulse", "VSyncPulse", "HSyncPolarity", "VSyncPolarity" },
                    Writes.Select(w => w.Split('.')[2].Split(' ')[0]));
                // The 25.175 MHz clock is sent in hertz.
                Assert.Contains("Send: Resolutions.Resolution1001.PixelClock = 25175000", Writes);
            }

            // A second session reads the table again, so the values below come from the device.
            var (again, reread) = await LogInAndReadAsync();
            using (again)
            {
                var written = reread.Resolutions.Single(r => r.Number == 1001);
                Assert.Equal(("640x480p60-DM04", 25.175M, 640, 480), (written.Name, written.PixelClock, written.HActive, written.VActive));
                Assert.Equal((16, 96, 48, 10, 2, 33), (written.HorizontalFrontPorch, written.HorizontalSyncPulse, written.HorizontalBackPorch,
                    written.VerticalFrontPorch, written.VerticalSyncPulse, written.VerticalBackPorch));
                Assert.Equal((SyncPolarity.Negative, SyncPolarity.Negative, ScanTypes.Progressive, "4:3"), (written.HSyncPolarity, written.VSyncPolarity, written.ScanType, written.Aspect));
                // Totals of 800 x 525 at 25.175 MHz give 59.94 Hz, which rounds to 60 at zero
                // decimals.
                Assert.Equal(60, written.VerticalFrequency, 0);
                Assert.Equal(ResolutionAvailability.SingleSource, written.Availability);
            }
        }

        [Fact]
        public async Task ResetsACustomSlot()
        {
            var (readWrite, device) = await LogInAndReadAsync();
            using (readWrite)
            {
                var slot = device.Resolutions.Single(r => r.Number == 1000);
                Assert.Equal("Lobby 1024x768", slot.Name);
                // The slot is blanked locally first, then DoResetResolution sends the reset to the
                // device.
                slot.ResetCustomResolution();
                await readWrite.DoResetResolution(slot, CancellationToken.None);
            }

            var (again, reread) = await LogInAndReadAsync();
            using (again)
            {
                var reset = reread.Resolutions.Single(r => r.Number == 1000);
                Assert.Equal((Resolution.EmptyName, 0M, 0, 0, 0, 0), (reset.Name, reset.PixelClock, reset.HActive, reset.VActive, reset.HorizontalSyncPulse, reset.VerticalBackPorch));
                Assert.Equal((SyncPolarity.Positive, SyncPolarity.Positive, ScanTypes.Progressive, "4:3"), (reset.HSyncPolarity, reset.VSyncPolarity, reset.ScanType, reset.Aspect));
            }
        }

        /// <summary>
        /// As DoCopyCommand does: the target slot still holds its old values, so a copy writes
        /// every property, even those equal to the blank it is compared with.
        /// </summary>
        [Fact]
        public async Task CopyWritesEveryProperty()
        {
            var (readWrite, device) = await LogInAndReadAsync();
            using (readWrite)
            {
                var copy = new Resolution();
                // Update with 1002 retargets this copy of fixed entry 1 to slot 1002.
                copy.Update(device.Resolutions.Single(r => r.Number == 1), 1002);
                copy.Name = "";
                // The copy is compared with a blank Resolution and passed true, so every property
                // is sent even where it equals the blank.
                await readWrite.DoUpdateResolution(copy, new Resolution(), true, CancellationToken.None);

                // Fifteen set commands are expected: the twelve of the edit test plus ScanType,
                // Aspect and CEAID.
                Assert.Equal(15, Writes.Count);
                // Although the copy's name was cleared, the expected written name is 640x480p60.
                Assert.Contains("Send: Resolutions.Resolution1002.Name = 640x480p60", Writes);
                Assert.Contains("Send: Resolutions.Resolution1002.CEAID = 1", Writes);
            }
        }

        /// <summary>
        /// The limits are 3840 wide, 2528 high and 297 MHz. At the limits a timing is SingleSource;
        /// one pixel, one line or 0.001 MHz over makes it General.
        /// </summary>
        [Theory]
        [InlineData(3840, 2528, 297, ResolutionAvailability.SingleSource)]
        [InlineData(3841, 2160, 297, ResolutionAvailability.General)]
        [InlineData(3840, 2529, 297, ResolutionAvailability.General)]
        [InlineData(1920, 1080, 297.001, ResolutionAvailability.General)]
        public void TimingsAboveTheLimitsAreGeneral(int hActive, int vActive, double clock, ResolutionAvailability availability)
        {
            var r = new Resolution { Name = "Custom", HActive = hActive, VActive = vActive, PixelClock = (decimal)clock };
            // No log-in is done before ApplyResolutionRules is called.
            using (var readWrite = new ResolutionReadWrite(StandIn.Resolutions.Info(), new Logger(_log)))
            {
                readWrite.ApplyResolutionRules(r);
            }

            Assert.Equal(availability, r.Availability);
        }

        [Fact]
        public async Task ReportsARefusedLogin()
        {
            var failures = new List<ResolutionReadWrite.ReadResEventArgs>();
            using (var readWrite = new ResolutionReadWrite(StandIn.Resolutions.Info(), new Logger(_log)) { UserName = "admin", UserPassword = "wrong" })
            {
                readWrite.ReadResStateChanged += (sender, e) => failures.Add(e);
                // The refusal reaches the test through ReadResStateChanged; the awaited LoginTask
                // itself is not expected to throw.
                await readWrite.LoginTask(CancellationToken.None);
            }

            Assert.Equal(ResolutionReadWrite.ReadResStates.Failed, failures.Single().ReadResState);
            Assert.Equal("Invalid Username or Password", failures.Single().FailReason);
        }
    }

    /// <summary>
    /// Keeps what is logged, such as the commands that MessageProcessor sends.
    /// </summary>
    public class RecordingLoggerProvider : ILoggerProvider
    {
        /// <summary>
        /// All access is guarded by locking on the list itself, since messages may be logged from
        /// other threads while a test reads them.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        public List<string> Messages
        {
            get
            {
                lock (_messages)
                {
                    // A copy is returned, so callers can enumerate it while logging goes on.
                    return _messages.ToList();
                }
            }
        }

        public void Log(string category, string message, bool resetTimer = false)
        {
            lock (_messages)
            {
                // Only the message is kept; the category and resetTimer are ignored.
                _messages.Add(message);
            }
        }

        /// <summary>
        /// The remaining members of the provider do nothing.
        /// </summary>
        public void StartLogger()
        {
        }

        public void EndLog()
        {
        }

        public void ResetTimer()
        {
        }

        public void Dispose()
        {
        }
    }
}
