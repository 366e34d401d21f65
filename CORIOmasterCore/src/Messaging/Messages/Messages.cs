namespace CORIOmaster.Core.Messaging.Messages
{
    /// <summary>
    /// Logs in on firmware below 4.06; later firmware answers it with error -113.
    /// </summary>
    public class LoginMessage : Message
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public override string CommandText => CommandLanguage.Call(Method, Username, Password);

        public override string LogText => CommandLanguage.Call(Method, Username, "***");

        protected virtual string Method => CommandLanguage.Login;
    }

    /// <summary>
    /// Logs in on firmware from 4.06.
    /// </summary>
    public class ConnectMessage : LoginMessage
    {
        protected override string Method => CommandLanguage.Connect;
    }

    public class LogoutMessage : Message
    {
        public override string CommandText => CommandLanguage.Call(CommandLanguage.Logout);
    }

    /// <summary>
    /// Reads a property, a menu or a table; the reply holds one "Path.Property = value" line for
    /// each value.
    /// </summary>
    public class ReadMessage : Message
    {
        /// <summary>
        /// Finds the value of the property in the reply; leaves null when there is none.
        /// </summary>
        public bool TryGetValue(string property, out string value)
        {
            foreach (var line in Response)
            {
                if (CommandLanguage.TrySplitAssignment(line, out var path, out var found)
                    && (path == property || path.EndsWith("." + property, System.StringComparison.Ordinal)))
                {
                    value = found;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    /// <summary>
    /// Writes a property: "Path.Property = value".
    /// </summary>
    public class WriteMessage : Message
    {
    }

    /// <summary>
    /// Calls a method of the device, such as "System.SaveAllSettings()".
    /// </summary>
    public class CommandMessage : Message
    {
    }

    public class BackupToSDCardMessage : Message
    {
        public override string CommandText => CommandLanguage.Call(CommandLanguage.BackupToSDCard);
    }

    public class RestoreFromSDCardMessage : Message
    {
        public override string CommandText => CommandLanguage.Call(CommandLanguage.RestoreFromSDCard);
    }

    /// <summary>
    /// Installs the uploaded firmware files; the device restarts afterwards.
    /// </summary>
    public class FirmwareUpdateMessage : Message
    {
        public FirmwareUpdateMessage(string deviceMenuName)
        {
            CommandText = CommandLanguage.Call(deviceMenuName + "." + CommandLanguage.FirmwareUpdate);
        }
    }

    /// <summary>
    /// Updates the streaming media and 4K input modules; the device restarts afterwards.
    /// </summary>
    public class MediaModuleUpdateMessage : Message
    {
        public MediaModuleUpdateMessage(string deviceMenuName)
        {
            CommandText = CommandLanguage.Call(deviceMenuName + "." + CommandLanguage.MediaModuleUpdate);
        }
    }

    public class StartFTPMessage : Message
    {
        public override string CommandText => CommandLanguage.Call(CommandLanguage.StartTFTP);
    }

    public class StopFTPMessage : Message
    {
        public override string CommandText => CommandLanguage.Call(CommandLanguage.StopTFTP);
    }

    public class RestartMessage : Message
    {
        public override string CommandText => CommandLanguage.Call(CommandLanguage.Restart);
    }
}
