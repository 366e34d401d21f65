/*
 * Encodes and decodes fixed-size discovery packets for a device. The byte-array constructor reads
 * a header of an 8-byte protocol name, a 16-bit version and an 8-bit command, and for every
 * command except identify a device-info body. ToByteArray writes the same fields, with the same
 * widths and in the same order, into a zeroed buffer. Subclasses supply the version and packet
 * size, and both directions consult them. The base constructor calls those abstract getters before
 * any subclass constructor body runs, so the overrides must not depend on subclass state.
 */
using System;
using System.Text;
using CORIOdiscover.DeviceManagement;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Networking;

namespace CORIOcontrol.Shared.DeviceManagement
{
    /// <summary>
    /// Defines the information carried in a UDP message for a CORIO device.
    /// </summary>
    public abstract class UdpDiscoveryMessage
    {
        /// <summary>
        /// Each value is sent as a single byte, so identify, I-am-here and configure are 0, 1 and 2
        /// on the wire.
        /// </summary>
        public enum CommandCode : byte { CORIO_DP_CMD_IDENTIFY = 0, CORIO_DP_CMD_I_AM_HERE, CORIO_DP_CMD_CONFIGURE }

        /// <summary>
        /// Major version in the high byte and minor in the low byte; for example, 1.0 is (1
        /// &lt;&lt; 8) | 0 = 256. Incoming packets whose version differs from this value are
        /// rejected.
        /// </summary>
        public abstract ushort CORIO_DP_PROTO_VERSION { get; }
        /// <summary>
        /// Length of the buffer allocated by ToByteArray.
        /// </summary>
        public abstract int CORIO_DP_PACKET_SIZE { get; }
        public string CORIO_DP_PROTO_NAME { get { return "CORIO-DP"; } }

        private CommandCode _command;
        /// <summary>
        /// Null for identify messages, which carry no body; ToByteArray and ToString both branch on
        /// this.
        /// </summary>
        private CORIODeviceInfo _cdi;

        public UdpDiscoveryMessage(CommandCode command)
        {
            _command = command;
        }

        public UdpDiscoveryMessage(CommandCode command, CORIODeviceInfo cdi)
        {
            _command = command;
            _cdi = cdi;
        }

        public CommandCode Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public CORIODeviceInfo DeviceInfo
        {
            get { return _cdi; }
            set { _cdi = value; }
        }

        public bool IsIdentify()
        {
            return (this._command == CommandCode.CORIO_DP_CMD_IDENTIFY);
        }

        public bool IsIAmHere()
        {
            return (this._command == CommandCode.CORIO_DP_CMD_I_AM_HERE);
        }

        public bool IsConfigure()
        {
            return (this._command == CommandCode.CORIO_DP_CMD_CONFIGURE);
        }

        /// <summary>
        /// Creates an instance from a message sent over the network.
        /// </summary>
        /// <param name="message">Data received from UDP message</param>
        /// <exception cref="ArgumentException">If message was invalid</exception>
        public UdpDiscoveryMessage(byte[] message)
        {
            // A null buffer is reported as ArgumentException, the same exception the validation
            // failures below throw.
            if (message == null)
            {
                throw new ArgumentException("Message is null");
            }

            // Shared cursor, passed by ref so that each helper call continues where the previous
            // field ended; the field order below must match ToByteArray.
            int index = 0;

            /// Verify name and version
            string protocol = UdpMessageHelper.GetString(message, ref index, 8, false);

            // The name occupies a fixed 8-byte slot.
            if (!protocol.Equals(this.CORIO_DP_PROTO_NAME))
            {
                throw new ArgumentException("Invalid protocol name: " + protocol);
            }

            ushort protocolVersion = UdpMessageHelper.GetUint16(message, ref index);

            if (protocolVersion != this.CORIO_DP_PROTO_VERSION)
            {
                throw new ArgumentException("Invalid protocol version: " + protocolVersion);
            }

            // The byte is cast before it is checked, so an unknown value such as 7 becomes an
            // undefined enum value that the next test rejects.
            _command = (CommandCode)UdpMessageHelper.GetUint8(message, ref index);

            if (!Enum.IsDefined(typeof(CommandCode), _command))
            {
                throw new ArgumentException("Invalid command: " + _command);
            }

            // Identify packets end after the header, so DeviceInfo stays null for them.
            if (_command != CommandCode.CORIO_DP_CMD_IDENTIFY)
            {
                _cdi = new CORIODeviceInfo();

                // Any non-zero byte counts as enabled.
                _cdi.DhcpEnabled = (UdpMessageHelper.GetUint8(message, ref index) != 0);
                _cdi.ConnectionType = ConnectionType.Unconfigured;  // Never sent by the server
                // Address, mask and gateway are each read as one 32-bit value and wrapped in
                // IPAddressHolder.
                _cdi.IPAddress = new IPAddressHolder(UdpMessageHelper.GetUint32(message, ref index));
                _cdi.IPSubnetMask = new IPAddressHolder(UdpMessageHelper.GetUint32(message, ref index));
                _cdi.IPGateway = new IPAddressHolder(UdpMessageHelper.GetUint32(message, ref index));
                _cdi.CommandPort = UdpMessageHelper.GetUint16(message, ref index);
                // Text fields have fixed widths: 6 bytes for firmware, and 32 each for the serial
                // number, model, friendly name and logged-in user.
                _cdi.FirmwareVersion = UdpMessageHelper.GetString(message, ref index, 6, true);
                _cdi.SerialNumber = UdpMessageHelper.GetString(message, ref index, 32, true);
                _cdi.ModelName = UdpMessageHelper.GetString(message, ref index, 32, true);
                _cdi.UserFriendlyName = UdpMessageHelper.GetString(message, ref index, 32, true);
                _cdi.UserLoggedIn = UdpMessageHelper.GetString(message, ref index, 32, true);
            }
        }

        /// <summary>
        /// Returns message as a marshalled byte array.  The version and packet size must be read  
        // separately as they are mutually dependent.
        /// </summary>
        /// <returns>Marshalled message to be sent over UDP</returns>
        public byte[] ToByteArray()
        {
            // The size comes from the subclass, so bytes that the written fields leave unused stay
            // zero.
            byte[] _packet = new byte[CORIO_DP_PACKET_SIZE];

            // Clear the array
            for (int i = 0; i < _packet.Length; i++)
            {
                _packet[i] = 0;
            }

            // The header is written even when there is no body, which is all an identify request
            // needs.
            int index = 0;
            UdpMessageHelper.PutString(_packet, ref index, 8, false, this.CORIO_DP_PROTO_NAME);
            UdpMessageHelper.PutUint16(_packet, ref index, this.CORIO_DP_PROTO_VERSION);
            UdpMessageHelper.PutUint8(_packet, ref index, (byte)_command);

            // The body is written only when device info was supplied, whatever the command.
            if (_cdi != null)
            {
                // The flag goes out as exactly 1 or 0.
                UdpMessageHelper.PutUint8(_packet, ref index, (byte)(_cdi.DhcpEnabled ? 1 : 0));
                UdpMessageHelper.PutUint32(_packet, ref index, _cdi.IPAddress.GetAddress());
                UdpMessageHelper.PutUint32(_packet, ref index, _cdi.IPSubnetMask.GetAddress());
                UdpMessageHelper.PutUint32(_packet, ref index, _cdi.IPGateway.GetAddress());
                // CommandPort is cast down to 16 bits to fit its slot.
                UdpMessageHelper.PutUint16(_packet, ref index, (ushort)_cdi.CommandPort);
                UdpMessageHelper.PutString(_packet, ref index, 6, true, _cdi.FirmwareVersion);
                UdpMessageHelper.PutString(_packet, ref index, 32, true, _cdi.SerialNumber);
                UdpMessageHelper.PutString(_packet, ref index, 32, true, _cdi.ModelName);
                UdpMessageHelper.PutString(_packet, ref index, 32, true, _cdi.UserFriendlyName);
                UdpMessageHelper.PutString(_packet, ref index, 32, true, _cdi.UserLoggedIn);
            }

            return _packet;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(100);
            sb.Append(_command);
            sb.Append(' ');
            // With no device info, the output is the command name followed by a trailing space.
            sb.Append((_cdi == null) ? "" : _cdi.ToString());
            return sb.ToString();
        }
    }
}
