/*
 * Decodes part of a byte array as ASCII, cuts the text at the first NUL character and trims
 * surrounding whitespace, as for fixed-width zero-padded string fields.
 */
using System;
using System.Text;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public static class ByteArrayExtensions
    {
        public static string ToString(this byte[] data, int offset = 0, int count = -1)
        {
            // If there's no count specified, default to 
            // the rest of the array.
            if (count == -1)
            {
                count = data.Length - offset;
            }
            var resultString = Encoding.ASCII.GetString(data, offset, count);
            // For example, the bytes "AB\0\0" give "AB". With no NUL, the whole decoded text is
            // kept.
            var index = resultString.IndexOf('\0');
            index = index >= 0 ? index : resultString.Length;
            return resultString.Substring(0, index).Trim();
        }
    }
}
