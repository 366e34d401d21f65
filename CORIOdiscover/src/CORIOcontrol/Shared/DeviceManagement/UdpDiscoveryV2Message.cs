using CORIOdiscover.DeviceManagement;
using CORIOmaster.Core.Device;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class UdpDiscoveryV2Message : UdpDiscoveryMessage
    {
        #region Major.Minor version numbering as used in CORIO-DP protocol
        /// <summary>
        /// Major in the high byte and minor in the low byte: 2.0 gives 0x0200, which is 512.
        /// </summary>
        public override ushort CORIO_DP_PROTO_VERSION { get { return (2 << 8) | 0; } }
        /// <summary>
        /// 160 bytes shared with version 1 plus the version 2 extension at offset 160.
        /// </summary>
        public override int CORIO_DP_PACKET_SIZE { get { return 192; } }
        #endregion

        /// <summary>
        /// Creates a message without a body to send to CORIO devices.  Each command can 
        /// be populated by the caller using properties of the base class.
        /// </summary>
        /// <param name="command">Command code</param>
        public UdpDiscoveryV2Message(CommandCode command)
            : base(command)
        {
        }

        /// <summary>
        /// Creates a message including a body to be sent to CORIO devices.
        /// </summary>
        /// <param name="cdi">Device info to be sent as CommandCode.CORIO_DP_CMD_CONFIGURE</param>
        public UdpDiscoveryV2Message(CommandCode command, CORIODeviceInfo cdi)
            : base(command, cdi)
        {
        }

        /// <summary>
        /// Creates a device info object from a message sent over the network.
        /// </summary>
        /// <param name="message">Data received from UDP message</param>
        public UdpDiscoveryV2Message(byte[] message)
            : base(message)
        {
            // An identify packet carries only the header, so there are no version 2 fields to read.
            if (DeviceInfo == null)
                return;

            // The base constructor has already consumed the first 160 bytes, which is where the
            // version 2 fields start.
            int index = 160;    // skip version, size, command, IP info

            DeviceInfo.IsSecureConnection = (UdpMessageHelper.GetUint8(message, ref index) != 0);
            DeviceInfo.PowerMode = (PowerMode)UdpMessageHelper.GetUint8(message, ref index);
            // Reads offsets 162 to 177 as a 16-byte model number.
            DeviceInfo.ModelNumber = UdpMessageHelper.GetString(message, ref index, 16, true);
        }
    }
}
