using System;

namespace CORIOmaster.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads digits 0-9 and letters a-z, in either case, as a base 36 number: "0A" gives 10.
        /// </summary>
        public static int ToInt32Base36(this string value)
        {
            int result = 0;
            foreach (char c in value.ToLowerInvariant())
            {
                int digit = c >= '0' && c <= '9' ? c - '0'
                    : c >= 'a' && c <= 'z' ? c - 'a' + 10
                    : throw new FormatException($"'{value}' is not a base 36 number");
                result = checked(result * 36 + digit);
            }
            return result;
        }
    }
}
