/*
 * Reads and writes fixed-size fields in a byte buffer. Each method takes the position by ref and
 * checks that the field fits before touching the buffer, throwing ArgumentException if it does
 * not. It then advances the position past the field, so calls chained on one offset walk through
 * consecutive fields. Integers are big-endian.
 */
using System;
using System.Linq;
using System.Text;

namespace CORIOdiscover.DeviceManagement
{
    public static class UdpMessageHelper
    {
        /// <summary>
        /// Each byte becomes one char directly. With nullTerminated, reading stops at the first
        /// zero byte, but the offset still advances by the full fieldSize. For example, a 4-byte
        /// field holding 41 42 00 43 gives "AB", or "AB\0C" when not null-terminated.
        /// </summary>
        public static string GetString(byte[] msg, ref int offset, int fieldSize, bool nullTerminated)
        {
            if (offset + fieldSize > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }

            int i = 0;
            var stringBuilder = new StringBuilder(fieldSize);

            while (i < fieldSize)
            {
                char ch = (char)msg[(offset + i)];
                i++;
                if (ch == (char)0 && nullTerminated)
                {
                    break;
                }
                stringBuilder.Append(ch);
            }
            offset = offset + fieldSize;
            return stringBuilder.ToString();
        }


        public static byte GetUint8(byte[] msg, ref int offset)
        {
            if (offset + 1 > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            var ret = msg[offset];
            offset += 1;
            return ret;
        }

        public static ushort GetUint16(byte[] msg, ref int offset)
        {
            if (offset + 2 > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            // High byte first: bytes 12 34 give 0x1234.
            var ret = (ushort)((msg[offset + 0] << 8) | msg[offset + 1]);
            offset += 2;
            return ret;
        }

        public static uint GetUint32(byte[] msg, ref int offset)
        {
            if (offset + 4 > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            // Bytes 01 02 03 04 give 0x01020304.
            var ret = (uint)((msg[offset + 0] << 24) | (msg[offset + 1] << 16) | (msg[offset + 2] << 8) | msg[offset + 3]);
            offset += 4;
            return ret;
        }

        /// <summary>
        /// Writes the low byte of each char, cuts the string at fieldSize and pads the rest with
        /// zeros.
        /// </summary>
        public static void PutString(byte[] msg, ref int offset, int fieldSize, bool nullTerminated, string s)
        {
            if (offset + fieldSize > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }

            int len = s.Length;
            for (int i = 0; i < fieldSize; i++)
            {
                msg[offset + i] = (byte)(i < len ? s[i] : 0);
            }

            // if nullTerminated is true, we need to ensure there is at least one null character at the end of the string
            if (nullTerminated)
            {
                // This overwrites the last byte, so at most fieldSize - 1 characters survive. For
                // example, "ABCD" in a 4-byte field becomes 41 42 43 00.
                msg[offset + (fieldSize - 1)] = 0;
            }

            offset = offset + fieldSize;
        }

        public static void PutUint8(byte[] msg, ref int offset, byte value)
        {
            if (offset + 1 > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            msg[offset] = value;
            offset += 1;
        }

        public static void PutUint16(byte[] msg, ref int offset, ushort value)
        {
            if (offset + 2 > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }
            // Most significant byte goes first, matching GetUint16.
            msg[offset + 0] = (byte)(value >> 8);
            msg[offset + 1] = (byte)(value >> 0);
            offset += 2;
        }

        public static void PutUint32(byte[] msg, ref int offset, uint value)
        {
            if (offset + 4 > msg.Length)
            {
                throw new ArgumentException("Message too short");
            }

            // Uses the same byte order as GetUint32, so a value written here reads back unchanged.
            msg[offset + 0] = (byte)(value >> 24);
            msg[offset + 1] = (byte)(value >> 16);
            msg[offset + 2] = (byte)(value >> 8);
            msg[offset + 3] = (byte)(value >> 0);
            offset += 4;
        }
    }
}
