// Part of the device stand-in (see Program.cs): discovery on UDP port 10001 of 127.0.0.1. Each
// IDENTIFY gets one I_AM_HERE per device that is up; a CONFIGURE for a device's serial number sets
// its addresses and restarts it.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public class Discovery
    {
        private const string ProtocolName = "CORIO-DP";
        private const byte Identify = 0, IAmHere = 1, Configure = 2;

        private readonly UdpClient _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Device.CommandPort));
        private readonly IReadOnlyList<Device> _devices;

        public Discovery(IReadOnlyList<Device> devices)
        {
            _devices = devices;
        }

        public async Task RunAsync()
        {
            while (true)
            {
                var received = await _udp.ReceiveAsync();
                var packet = received.Buffer;
                if (packet.Length < 11 || Encoding.ASCII.GetString(packet, 0, 8) != ProtocolName)
                {
                    continue;
                }
                if (packet[10] == Identify)
                {
                    foreach (var device in _devices.Where(d => d.IsUp))
                    {
                        var answer = Describe(device);
                        await _udp.SendAsync(answer, answer.Length, received.RemoteEndPoint);
                    }
                }
                else if (packet[10] == Configure && packet.Length >= 64)
                {
                    var serialNumber = Encoding.ASCII.GetString(packet, 32, 32).Split('\0')[0];
                    _devices.FirstOrDefault(d => d.SerialNumber == serialNumber)?.Configure(packet[11] != 0,
                        new IPAddress(packet.Skip(12).Take(4).ToArray()), new IPAddress(packet.Skip(16).Take(4).ToArray()),
                        new IPAddress(packet.Skip(20).Take(4).ToArray()));
                }
            }
        }

        /// <summary>
        /// The version 2 I_AM_HERE of a device: the 160-byte layout, then the secure flag, the power
        /// mode and the model number. The firmware version fills all six bytes of its field.
        /// </summary>
        private static byte[] Describe(Device device)
        {
            var packet = new byte[192];
            Put(packet, 0, 8, ProtocolName);
            packet[8] = 2;
            packet[10] = IAmHere;
            lock (device.Lock)
            {
                packet[11] = (byte)(device.Dhcp ? 1 : 0);
                device.Address.GetAddressBytes().CopyTo(packet, 12);
                device.Mask.GetAddressBytes().CopyTo(packet, 16);
                device.Gateway.GetAddressBytes().CopyTo(packet, 20);
                packet[24] = Device.CommandPort >> 8;
                packet[25] = Device.CommandPort & 0xFF;
                Put(packet, 26, 6, device.Firmware);
                Put(packet, 32, 31, device.SerialNumber);
                Put(packet, 64, 31, device.ModelName);
                Put(packet, 96, 31, device.FriendlyName);
                Put(packet, 128, 31, device.LoggedInUser);
                packet[160] = (byte)(device.Secure ? 1 : 0);
                packet[161] = (byte)device.PowerMode;
                Put(packet, 162, 15, device.ModelNumber);
            }
            return packet;
        }

        private static void Put(byte[] packet, int offset, int length, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            System.Array.Copy(bytes, 0, packet, offset, System.Math.Min(bytes.Length, length));
        }
    }
}
