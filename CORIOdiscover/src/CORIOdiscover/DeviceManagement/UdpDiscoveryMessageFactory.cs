/*
 * Builds discovery messages. Create reads a received packet's protocol version and returns the
 * matching message type. CreateIdentifyMessage builds an outgoing version-1 identify request.
 */
using System;
using CORIOcontrol.Shared.DeviceManagement;
using CORIOmaster.Core.Device;

namespace CORIOdiscover.DeviceManagement
{
    public static class UdpDiscoveryMessageFactory
    {
        public static UdpDiscoveryMessage Create(byte[] message)
        {
            // The version is the big-endian 16-bit value in bytes 8 and 9. For example, bytes 02
            // 00 give 0x0200, which yields a V2 message. Packets shorter than 10 bytes throw
            // inside GetUint16.
            int offset = 8;
            ushort protocolVersion = UdpMessageHelper.GetUint16(message, ref offset);

            return protocolVersion switch
            {
                0x0100 => new UdpDiscoveryV1Message(message),
                0x0200 => new UdpDiscoveryV2Message(message),
                _ => throw new ArgumentException("Invalid protocol version: " + protocolVersion)
            };
        }

        public static UdpDiscoveryMessage CreateIdentifyMessage()
        {
            var message = new UdpDiscoveryV1Message(UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_IDENTIFY);
            message.DeviceInfo = new CORIODeviceInfo();
            message.DeviceInfo.CommandPort = 512;
            return message;
        }
    }
}
