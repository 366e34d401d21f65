using CORIOmaster.Core.Device;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class UdpDiscoveryV1Message : UdpDiscoveryMessage
    {
        #region Major.Minor version numbering as used in CORIO-DP protocol
        /// <summary>
        /// Version 1.0 is encoded as 0x0100, which is 256.
        /// </summary>
        public override ushort CORIO_DP_PROTO_VERSION { get { return (1 << 8) | 0; } }
        /// <summary>
        /// Version 1 packets end after the shared layout, so the constructor adds nothing to the
        /// base parse.
        /// </summary>
        public override int CORIO_DP_PACKET_SIZE { get { return 160; } }
        #endregion

        /// <summary>
        /// Creates a message without a body to send to CORIO devices.  Each command can 
        /// be populated by the caller using properties of the base class.
        /// </summary>
        /// <param name="command">Command code</param>
        public UdpDiscoveryV1Message(CommandCode command)
            : base(command)
        {
        }

        /// <summary>
        /// Creates a message including a body to be sent to CORIO devices.
        /// </summary>
        /// <param name="cdi">Device info to be sent as CommandCode.CORIO_DP_CMD_CONFIGURE</param>
        public UdpDiscoveryV1Message(CommandCode command, CORIODeviceInfo cdi)
            : base(command, cdi)
        {
        }

        /// <summary>
        /// Creates a device info object from a message sent over the network.
        /// </summary>
        /// <param name="message">Data received from UDP message</param>
        public UdpDiscoveryV1Message(byte[] message)
            : base(message)
        {
        }
    }
}
