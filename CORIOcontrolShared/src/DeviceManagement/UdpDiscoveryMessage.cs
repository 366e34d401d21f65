/*
 * Encodes and decodes the fixed 160-byte CORIO-DP datagram. A message is a command code plus,
 * except for IDENTIFY when reading, a device record of network settings and four text fields. The
 * byte-array constructor parses and validates a received packet, and ToByteArray builds one to
 * send. Integers are big-endian and every field sits at a fixed offset, advanced through a shared
 * counter by the Get and Put helpers, which throw ArgumentException when a field would run past
 * the buffer.
 */
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Networking;
using System;
using System.Linq;
using System.Text;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class UdpDiscoveryMessage
    {
        static readonly ushort CORIO_DP_PROTO_VERSION = 0x0100;
        static readonly string CORIO_DP_PROTO_NAME = "CORIO-DP";
        /// <summary>
        /// Layout traced: name 0–8, version 8–10, command at 10, DHCP flag at 11, address, mask and
        /// gateway at 12, 16 and 20, port at 24, six skipped bytes at 26, then four 32-byte strings
        /// at 32, 64, 96 and 128, ending at 160.
        /// </summary>
        static readonly int CORIO_DP_PACKET_SIZE = 160;

        public enum CommandCode : byte
        {
            CORIO_DP_CMD_IDENTIFY = 0x00,
            CORIO_DP_CMD_I_AM_HERE = 0x01,
            CORIO_DP_CMD_CONFIGURE = 0x02
        }

        private CommandCode _command;
        private CORIODeviceInfo _cdi;

        /// <summary>
        /// Without device info, as used for the IDENTIFY broadcast, ToByteArray writes only the
        /// 11-byte header and leaves the rest zero.
        /// </summary>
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
            return (_command == CommandCode.CORIO_DP_CMD_IDENTIFY);
        }

        public bool IsIAmHere()
        {
            return (_command == CommandCode.CORIO_DP_CMD_I_AM_HERE);
        }

        public bool IsConfigure()
        {
            return (_command == CommandCode.CORIO_DP_CMD_CONFIGURE);
        }

        /// <summary>
        /// Checks run name, version, then command; a mismatch or a packet too short for any field
        /// throws ArgumentException, which the endpoint turns into a dropped message.
        /// </summary>
        public UdpDiscoveryMessage(byte[] message)
        {
            if (message == null)
            {
                throw new ArgumentException("Message is null");
            }
            int offset = 0;
            // Read without stopping at zeros, so the 8 bytes must spell the name exactly.
            string protoName = GetString(message, ref offset, 8, false);
            if (!protoName.Equals(CORIO_DP_PROTO_NAME))
            {
                throw new ArgumentException("Invalid protocol name: " + protoName);
            }
            ushort protoVersion = GetUint16(message, ref offset);
            if (protoVersion != CORIO_DP_PROTO_VERSION)
            {
                throw new ArgumentException("Invalid protocol version: " + protoVersion);
            }
            _command = (CommandCode)GetUint8(message, ref offset);
            // Only 0, 1 and 2 are defined, so any command byte from 3 to 255 is rejected.
            if (!Enum.IsDefined(typeof(CommandCode), _command))
            {
                throw new ArgumentException("Invalid command: " + _command);
            }

            // IDENTIFY ignores any trailing bytes; the other commands are read up to offset 160,
            // so a shorter packet fails in one of the reads below.
            if (_command != CommandCode.CORIO_DP_CMD_IDENTIFY)
            {
                _cdi = new CORIODeviceInfo();
                _cdi.DhcpEnabled = (GetUint8(message, ref offset) != 0);
                // Connection type is not in the packet; every parsed device is taken as Ethernet.
                _cdi.ConnectionType = ConnectionType.ETHERNET;
                _cdi.IPAddress = new CORIOmaster.Core.Networking.IPAddressHolder(GetUint32(message, ref offset));
                _cdi.IPSubnetMask = new CORIOmaster.Core.Networking.IPAddressHolder(GetUint32(message, ref offset));
                _cdi.IPGateway = new CORIOmaster.Core.Networking.IPAddressHolder(GetUint32(message, ref offset));
                _cdi.CommandPort = GetUint16(message, ref offset);
                // The six bytes between port and serial number are skipped unread here and left
                // zero by ToByteArray.
                offset += 6;
                _cdi.SerialNumber = GetString(message, ref offset, 32, true);
                _cdi.ModelName = GetString(message, ref offset, 32, true);
                _cdi.UserFriendlyName = GetString(message, ref offset, 32, true);
                _cdi.UserLoggedIn = GetString(message, ref offset, 32, true);
            }
        }

        public byte[] ToByteArray()
        {
            byte[] message = new byte[CORIO_DP_PACKET_SIZE];
            for (int i = 0; i < message.Length; i++)
            {
                message[i] = 0;
            }
            int offset = 0;
            PutString(message, ref offset, 8, false, CORIO_DP_PROTO_NAME);
            PutUint16(message, ref offset, CORIO_DP_PROTO_VERSION);
            PutUint8(message, ref offset, (byte)_command);
            // The four strings must be non-null, since PutString reads their length.
            if (_cdi != null)
            {
                PutUint8(message, ref offset, _cdi.DhcpEnabled ? (byte)1 : (byte)0);
                PutUint32(message, ref offset, _cdi.IPAddress.GetAddress());
                PutUint32(message, ref offset, _cdi.IPSubnetMask.GetAddress());
                PutUint32(message, ref offset, _cdi.IPGateway.GetAddress());
                PutUint16(message, ref offset, (ushort)_cdi.CommandPort);
                offset += 6;
                PutString(message, ref offset, 32, true, _cdi.SerialNumber);
                PutString(message, ref offset, 32, true, _cdi.ModelName);
                PutString(message, ref offset, 32, true, _cdi.UserFriendlyName);
                PutString(message, ref offset, 32, true, _cdi.UserLoggedIn);
            }
            return message;
        }

        /// <summary>
        /// Each byte maps to the char with the same code. With nullTerminated the text stops at the
        /// first zero, yet offset still moves by the whole field, so the next field is read from
        /// its fixed position.
        /// </summary>
        string GetString(byte[] msg, ref int offset, int fieldSize, bool nullTerminated)
        {
            if ((offset + fieldSize) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }

            StringBuilder str = new StringBuilder(fieldSize);
            for (int i = 0; i < fieldSize; ++i)
            {
                char ch = (char)msg[offset + i];
                if (ch == 0x00)
                {
                    if (nullTerminated)
                    {
                        break;
                    }
                }
                str.Append(ch);
            }
            offset += fieldSize;
            return str.ToString();
        }
        byte GetUint8(byte[] msg, ref int offset)
        {
            if ((offset + 1) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            return msg[offset++];
        }
        ushort GetUint16(byte[] msg, ref int offset)
        {
            if ((offset + 2) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            return (ushort)((msg[offset++] << 8) | msg[offset++]);
        }
        uint GetUint32(byte[] msg, ref int offset)
        {
            if ((offset + 4) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            // The first byte shifted by 24 can land in an int's sign bit; the cast to uint keeps
            // the bits, so 0xFF, 0xFF, 0xFF, 0x00 gives 0xFFFFFF00.
            return unchecked((uint)((msg[offset++] << 24) | (msg[offset++] << 16) | (msg[offset++] << 8) | msg[offset++]));
        }
        void PutString(byte[] msg, ref int offset, int fieldSize, bool nullTerminated, string s)
        {
            if ((offset + fieldSize) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }

            for (int i = 0; i < fieldSize; ++i)
            {
                // Shorter strings are zero-padded, longer ones are cut to the field, and each char
                // keeps only its low 8 bits.
                msg[offset + i] = (byte)((i < s.Length) ? s[i] : '\0');
            }

            if (nullTerminated)
            {
                // Forcing the last byte to zero leaves room for at most 31 characters in a 32-byte
                // field; the 8-byte name has no terminator and fills all 8.
                msg[offset + fieldSize - 1] = 0x00;
            }
            offset += fieldSize;
        }
        void PutUint8(byte[] msg, ref int offset, byte value)
        {
            if ((offset + 1) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            msg[offset++] = value;
        }
        void PutUint16(byte[] msg, ref int offset, ushort value)
        {
            if ((offset + 2) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            // Most significant byte first, so 0x0100 is written as 0x01, 0x00.
            msg[offset++] = (byte)(value >> 8);
            msg[offset++] = (byte)(value);
        }
        void PutUint32(byte[] msg, ref int offset, uint value)
        {
            if ((offset + 4) > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            msg[offset++] = (byte)(value >> 24);
            msg[offset++] = (byte)(value >> 16);
            msg[offset++] = (byte)(value >> 8);
            msg[offset++] = (byte)(value);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append(_command);
            sb.Append(' ');
            sb.Append(_cdi == null ? "" : _cdi.ToString());
            return sb.ToString();
        }
    }
}
