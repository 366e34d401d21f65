/*
 * Tests the UDP discovery packet code and the device manager that acts on it. IAmHere lays out a
 * reply byte by byte so UdpDiscoveryMessageFactory can be checked field by field for both protocol
 * versions. Other tests write messages with ToByteArray and read them back, check that bad
 * versions and short packets are refused, and check that TakeAll leaves a waiting Take alone. The
 * last two tests run the singleton CORIODeviceManager against StandIn devices and wait on the
 * shared device list in CORIOmaster.Core.Model.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CORIOcontrol.Shared.DeviceManagement;
using CORIOcontrol.Shared.Helpers;
using CORIOdiscover.DeviceManagement;
using CORIOdiscover.Helpers;
using CORIOdiscover.ViewModels;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Networking;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// An I_AM_HERE packet laid out byte by byte: the 160-byte layout, then for version 2 the
        /// secure flag, the power mode and the model number.
        /// </summary>
        private static byte[] IAmHere(byte version)
        {
            // Version 1 packets are 160 bytes; version 2 adds 32 bytes, of which only the first
            // fields are set here and the rest stay zero.
            var packet = new byte[version == 1 ? 160 : 192];
            // An eight-byte magic sits at offset 0, followed by the version byte at 8.
            Encoding.ASCII.GetBytes("CORIO-DP").CopyTo(packet, 0);
            packet[8] = version;
            // These are two flag bytes; the test expects DhcpEnabled and IsInUse both to read as
            // true.
            packet[10] = 1;
            packet[11] = 1;
            // The address, mask and gateway take four bytes each from offset 12. The command port
            // follows in two bytes at 24, high byte first: 0x27 * 256 + 0x11 = 10001.
            new byte[] { 192, 168, 1, 10, 255, 255, 255, 0, 192, 168, 1, 1, 0x27, 0x11 }.CopyTo(packet, 12);
            // These are fixed-width text fields. The firmware at 26 fills its six bytes exactly,
            // then 32-byte fields at 32, 64, 96 and 128 hold the serial, model name, friendly name
            // and logged-in user; unused bytes stay zero.
            Encoding.ASCII.GetBytes("350_01").CopyTo(packet, 26);
            Encoding.ASCII.GetBytes("2218031005149").CopyTo(packet, 32);
            Encoding.ASCII.GetBytes("CORIOmaster").CopyTo(packet, 64);
            Encoding.ASCII.GetBytes("Lobby wall").CopyTo(packet, 96);
            Encoding.ASCII.GetBytes("admin").CopyTo(packet, 128);
            if (version == 2)
            {
                // For version 2 only, the secure flag goes at 160, the power mode at 161 and the
                // model number from 162.
                packet[160] = 1;
                packet[161] = (byte)PowerMode.Standby;
                Encoding.ASCII.GetBytes("C3-540").CopyTo(packet, 162);
            }
            return packet;
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ReadsIAmHereFieldByField(byte version)
        {
            // The factory picks UdpDiscoveryV1Message or UdpDiscoveryV2Message from the version
            // byte.
            var message = UdpDiscoveryMessageFactory.Create(IAmHere(version));
            var d = message.DeviceInfo;

            Assert.True(message.IsIAmHere());
            Assert.Equal(version == 1 ? typeof(UdpDiscoveryV1Message) : typeof(UdpDiscoveryV2Message), message.GetType());
            Assert.True(d.DhcpEnabled);
            Assert.Equal(("192.168.1.10", "255.255.255.0", "192.168.1.1"), (d.IPAddress.ToString(), d.IPSubnetMask.ToString(), d.IPGateway.ToString()));
            Assert.Equal(10001, d.CommandPort);
            Assert.Equal(("350_01", "2218031005149", "CORIOmaster", "Lobby wall", "admin"), (d.FirmwareVersion, d.SerialNumber, d.ModelName, d.UserFriendlyName, d.UserLoggedIn));
            Assert.True(d.IsInUse);
            // A version 1 packet has no secure flag, power mode or model number, so those read as
            // false, false and empty.
            Assert.Equal(version == 2, d.IsSecureConnection);
            Assert.Equal(version == 2, d.IsStandbyMode);
            Assert.Equal(version == 2 ? "C3-540" : "", d.ModelNumber);
        }

        [Fact]
        public void ConfigureMessageReadsBackAsSent()
        {
            var device = new CORIODeviceInfo
            {
                DhcpEnabled = false,
                IPAddress = IPAddressHolder.Parse("10.0.0.20"),
                IPSubnetMask = IPAddressHolder.Parse("255.255.0.0"),
                IPGateway = IPAddressHolder.Parse("10.0.0.1"),
                CommandPort = 10001,
                SerialNumber = "2218031005149",
                UserFriendlyName = "Lobby wall",
            };

            // The message is written by a V1 message and read back by the factory, so the round
            // trip covers both ToByteArray and the parser; only the fields set above are compared.
            var bytes = new UdpDiscoveryV1Message(UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_CONFIGURE, device).ToByteArray();
            var read = UdpDiscoveryMessageFactory.Create(bytes);

            Assert.Equal(160, bytes.Length);
            Assert.True(read.IsConfigure());
            Assert.False(read.DeviceInfo.DhcpEnabled);
            Assert.Equal(("10.0.0.20", "255.255.0.0", "10.0.0.1"), (read.DeviceInfo.IPAddress.ToString(), read.DeviceInfo.IPSubnetMask.ToString(), read.DeviceInfo.IPGateway.ToString()));
            Assert.Equal(("2218031005149", "Lobby wall"), (read.DeviceInfo.SerialNumber, read.DeviceInfo.UserFriendlyName));
        }

        [Fact]
        public void ReadsAVersion2Identify()
        {
            // IDENTIFY is built without device info, and the message read back carries none
            // either.
            var bytes = new UdpDiscoveryV2Message(UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_IDENTIFY).ToByteArray();
            var read = UdpDiscoveryMessageFactory.Create(bytes);

            Assert.True(read.IsIdentify());
            Assert.Null(read.DeviceInfo);
        }

        /// <summary>
        /// The device manager takes all that discovery queued after each broadcast; a taker that
        /// already waits on the queue is served by the next device all the same.
        /// </summary>
        [Fact]
        public async Task TakeAllLeavesAWaitingTakerToTheNextAdd()
        {
            var queue = new AsyncProducerConsumerCollection<string>();
            // This Take is left pending on an empty queue before TakeAll runs.
            var taken = queue.Take();

            // TakeAll returns nothing and leaves the pending taker waiting, so the next Add goes
            // to it.
            Assert.Empty(queue.TakeAll());
            queue.Add("2218031005149");

            Assert.Equal("2218031005149", await taken.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void RefusesUnknownVersionsAndShortPackets()
        {
            // This is a valid version 2 packet with only the version byte changed to 3.
            var version3 = IAmHere(2);
            version3[8] = 3;

            Assert.Contains("Invalid protocol version", Assert.Throws<ArgumentException>(() => UdpDiscoveryMessageFactory.Create(version3)).Message);
            // The first packet is cut to 100 bytes, shorter than even the version 1 layout; the
            // five-byte packet is shorter than the magic and version byte.
            Assert.Contains("too short", Assert.Throws<ArgumentException>(() => UdpDiscoveryMessageFactory.Create(IAmHere(2).Take(100).ToArray())).Message);
            Assert.Contains("too short", Assert.Throws<ArgumentException>(() => UdpDiscoveryMessageFactory.Create(new byte[5])).Message);
        }

        /// <summary>
        /// The network dialog's job: the device takes the address it is given and answers
        /// discovery there after its restart.
        /// </summary>
        [Fact]
        public async Task DeviceAnswersAtTheAddressItIsGiven()
        {
            StandIn.EnsureStarted();
            var device = StandIn.Network.Info();
            // The settings are taken from StandIn.Network with only the address changed; the
            // unchanged serial number is how the device is recognised at its new address.
            device.IPAddress = IPAddressHolder.Parse("127.0.0.28");

            // The new settings go out through the singleton manager; the wait below needs the
            // device listed at the new address and Online.
            CORIODeviceManager.Instance.ConfigureDevice(device);

            await StandIn.WaitForAsync(() => CORIOmaster.Core.Model.Instance.Devices.ToArray().Any(d => d.SerialNumber == StandIn.Network.SerialNumber
                && d.IPAddress.ToString() == "127.0.0.28" && d.ConnectionState == CORIODeviceInfo.ConnectionStates.Online), "the device at its new address");
        }

        /// <summary>
        /// The device list's accessibility: MainViewModel has each device that discovery finds
        /// checked, with no scan asked for. The device is taken off the list first, so that it is
        /// found anew after any scan that another test asks for.
        /// </summary>
        [Fact]
        public async Task ChecksEachDeviceThatDiscoveryFinds()
        {
            StandIn.EnsureStarted();
            // The view model is only constructed and then dropped; the test relies on what its
            // construction sets up.
            _ = new MainViewModel { Logger = new Logger(new FakeLoggerProvider()) };
            CORIODeviceManager.Instance.BeginDeviceManagement();
            // The lookup by serial number runs afresh on each call, so it sees an entry that has
            // replaced an earlier one.
            Func<CORIODeviceInfo> listed = () => CORIOmaster.Core.Model.Instance.Devices.ToArray().FirstOrDefault(d => d.SerialNumber == StandIn.SecureWebsocket.SerialNumber);
            await StandIn.WaitForAsync(() => listed() != null, "the device to be found");
            var before = listed();

            // Removing the entry makes discovery add a new one, which the wait below tells apart
            // by reference.
            CORIOmaster.Core.Model.Instance.Devices.Remove(before);

            // found != before compares references, so only a newly added entry that has also been
            // checked as Accessible ends the wait.
            await StandIn.WaitForAsync(() => listed() is CORIODeviceInfo found && found != before && found.Accessibility == AccessibilityStates.Accessible,
                "the device to be found again and found accessible");
        }
    }
}
