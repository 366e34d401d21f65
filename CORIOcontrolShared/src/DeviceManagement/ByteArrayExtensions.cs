using System;
using System.Text;

namespace CORIOcontrol.Shared.DeviceManagement {
    public static class ByteArrayExtensions {
        /// <summary>
        /// Converts a byte array to a C#-style string. Null-terminated and white space is removed.
        /// </summary>
        /// <param name="data">Data to convert.</param>
        /// <param name="offset">Offset into the data.</param>
        /// <param name="count">Number of bytes to convert or -1 for the rest of the array.</param>
        /// <returns>A resultant string.</returns>
        public static string ToString(this byte[] data, int offset = 0, int count = -1) {
            // A count of -1 takes every byte from offset to the end of the array. Calling
            // data.ToString() with no arguments binds to object.ToString instead, so pass an
            // offset to reach this method.
            if(count == -1) {
                count = data.Length - offset;
            }
            string s = Encoding.ASCII.GetString(data, offset, count);
            int index = s.IndexOf('\0');
            // With no null byte the whole string is kept. For example, "AB\0CD " gives "AB".
            index = (index >= 0) ? index : s.Length;
            return s.Substring(0, index).Trim();
        }
    }
}
