namespace CORIOdiscover.Helpers
{

    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public static class StringExtensions
    {
        /// <summary>
        /// Each match is one field plus its leading comma: either a quoted field that may hold
        /// doubled quotes, or any run without commas. "a,,b" gives "a", "", "b". The quoted field
        /// is read one character at a time, so a field without its closing quote fails quickly.
        /// </summary>
        private static Regex csvSplit = new Regex(@"(?:^|,)(""(?:[^""]|"""")*""|[^,]*)");

        public static string[] SplitCSV(this string input)
        {
            List<string> list = new List<string>();

            foreach (Match match in csvSplit.Matches(input))
            {
                // Only the separator comma is removed. Surrounding quotes and doubled quotes stay
                // in the field.
                list.Add(match.Value.TrimStart(','));
            }

            return list.ToArray();
        }

        /// <summary>
        ///     Extract the first to group as a menu name and all following as value
        /// </summary>
        /// <param name="response"></param>
        /// <param name="menu"></param>
        /// <param name="value"></param>
        public static bool TryExtractMenuValue(this string response, out string menu, out string value)
        {
            menu = string.Empty;
            value = string.Empty;
            // Exactly one whitespace is needed before "=", and at least one after it. "IN1 = 5"
            // gives menu "IN1" and value "5". The value may be empty.
            var match = Regex.Match(response, @"(?<MENU>\S+)\s=\s+(?<VALUE>.*)$");
            if (match.Success)
            {

                menu = match.Groups["MENU"].Value;
                value = match.Groups["VALUE"].Value;
            }

            return match.Success;
        }

        public static bool TryGetItemNumber(this string response, string prefix, out int number)
        {
            number = -1;
            if (response.TryExtractMenuValue(out string menu, out string value))
            {
                // The prefix is read as a regex pattern, not literal text, and can match anywhere
                // in the menu name.
                var v = Regex.Match(menu, $@"{prefix}(?<NUMBER>\d+)");
                if (v.Success)
                {
                    // Throws if the digits exceed the int range.
                    number = int.Parse(v.Groups["NUMBER"].Value);
                    return true;
                }
            }
             return false;
        }
    }
}
