using System.Globalization;
using System.Text.RegularExpressions;
using CORIOmaster.Core.Messaging.Errors;

namespace CORIOmaster.Core.Messaging
{
    /// <summary>
    /// The command language between the program and a device, over every transport. Each command
    /// is one line: a read names a property ("System.API_Version"), a write assigns one
    /// ("System.StandbyMode = Off"), a call names a method with its arguments
    /// ("System.SaveAllSettings()", "Login(admin,adminpw)"). The device answers with lines of
    /// values ("System.API_Version = 4.5.8000"), an error line for each error
    /// ("!Error -132 Invalid user name or password"), and ends the reply with "!Done". Event lines
    /// ("!Event SYSTEM,POWERMODE_CHANGED,RESUMED") may come at any time.
    /// </summary>
    public static class CommandLanguage
    {
        public const string Delimiter = "\r\n";
        public const string Assignment = " = ";
        public const string EndOfReply = "!Done";
        public const string ErrorPrefix = "!Error ";
        public const string EventPrefix = "!Event ";

        public const string Login = "Login";
        public const string Connect = "Connect";
        public const string Logout = "Logout";
        public const string BackupToSDCard = "System.BackupToSDCard";
        public const string RestoreFromSDCard = "System.RestoreFromSDCard";
        public const string FirmwareUpdate = "FirmwareUpdate";
        public const string MediaModuleUpdate = "MediaModuleUpdate";
        public const string StartTFTP = "System.StartTFTP";
        public const string StopTFTP = "System.StopTFTP";
        public const string Restart = "System.Restart";

        private static readonly Regex ErrorLine = new Regex(@"^!Error (?<CODE>-?\d+) ?(?<DESCRIPTION>.*)$");

        /// <summary>
        /// A call of the method with its arguments: Call("Login", "admin", "adminpw") gives
        /// "Login(admin,adminpw)".
        /// </summary>
        public static string Call(string method, params string[] arguments)
        {
            return method + "(" + string.Join(",", arguments) + ")";
        }

        /// <summary>
        /// Splits a "Path.Property = value" line at its first assignment; false for a line with none.
        /// </summary>
        public static bool TrySplitAssignment(string line, out string path, out string value)
        {
            var index = line.IndexOf(Assignment, System.StringComparison.Ordinal);
            path = index < 0 ? null : line.Substring(0, index);
            value = index < 0 ? null : line.Substring(index + Assignment.Length);
            return index >= 0;
        }

        public static string FormatError(int code, string description)
        {
            return ErrorPrefix + code.ToString(CultureInfo.InvariantCulture) + " " + description;
        }

        public static bool TryParseError(string line, out MessageError error)
        {
            var match = ErrorLine.Match(line);
            error = match.Success
                ? new MessageError(int.Parse(match.Groups["CODE"].Value, CultureInfo.InvariantCulture), match.Groups["DESCRIPTION"].Value)
                : null;
            return match.Success;
        }
    }
}
