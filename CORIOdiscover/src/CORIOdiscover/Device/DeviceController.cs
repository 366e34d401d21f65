/*
 * Opens one command session with a discovered CORIO device and wraps each device command as an
 * awaitable call. The constructor uses the device's security flag and the firmware major number to
 * pick a connection type, then hands that connection to a MessageProcessor that serialises
 * traffic. Each operation builds a message, waits for the processor to return the device's reply
 * on that same object, and turns reply errors into exceptions. Unsolicited event lines come back
 * through a registered handler and are raised through EventDetected. ConnectAsync must finish
 * before any command is sent, and Dispose disconnects once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CORIOdiscover.Networking;
using CORIOdiscover.ViewModels;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Extensions;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Messaging;
using CORIOmaster.Core.Messaging.Errors;
using CORIOmaster.Core.Messaging.Handlers;
using CORIOmaster.Core.Messaging.Messages;
using CORIOmaster.Core.Networking;
using CORIOmaster.WPF.Networking;

namespace CORIOdiscover.Device
{
    public class DeviceController : IDisposable
    {
        /// <summary>
        /// Built in the constructor and shared with _mp, so every command travels over this one
        /// link.
        /// </summary>
        private IConnection _connection;
        private MessageProcessor _mp;
        private string _serverAddress;
        /// <summary>
        /// Username and password from the most recent LoginAsync call, kept as given.
        /// </summary>
        private string _lastUserName;
        private string _lastPassword;
        private bool _disposed;

        private readonly string Comms = "COMMS";
        /// <summary>
        /// Firmware major numbers compared against the three digits captured from the version
        /// string, so 406 means a version beginning "406".
        /// </summary>
        private readonly int MinWebsocketMajorVersion = 406;
        private readonly int MinSignalRMajorVersion = 600;
        /// <summary>
        /// TCP port used only by the unsecured WebSocket and raw Ethernet connections; the secure
        /// and SignalR connections are built without it.
        /// </summary>
        private readonly int _port = 10001;
        public DeviceController(CORIODeviceInfo device, Logger logger)
        {
            _serverAddress = device.IPAddress.ToString();
            // The pattern needs three digits, one of '_', 'p', 'f' or 'b' in either case, then two
            // letters or digits. It is not anchored, so it may match anywhere in the string. For
            // example, "v405b12" gives MAJOR 405.
            var firmwareVersion = System.Text.RegularExpressions.Regex.Match(device.FirmwareVersion, @"(?<MAJOR>[0-9][0-9][0-9])(?<STAGE>[_pfb])(?<MINOR>[a-z0-9][a-z0-9]).*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // If secure connection required
            if (device.IsSecureConnection)
            {
                // If using SignalR implementation
                if (firmwareVersion.Success)
                {
                    // Secure path: 600 and above uses SignalR, while anything lower or an
                    // unparsable version falls back to a secure WebSocket. Secure connections
                    // never use raw Ethernet.
                    if (Convert.ToInt32(firmwareVersion.Groups["MAJOR"].Value) >= MinSignalRMajorVersion)
                    {
                        _connection = new SignalRConnection(_serverAddress, true);
                    }
                    else
                    {
                        _connection = new WebSocketConnection(_serverAddress, true);
                    }
                }
                else
                {
                    _connection = new WebSocketConnection(_serverAddress, true);
                }
            }
            else
            {
                // Use either raw Ethernet, or web socket connection
                if (firmwareVersion.Success)
                {
                    var majorVersion = Convert.ToInt32(firmwareVersion.Groups["MAJOR"].Value);
                    // Unsecured path, checked from the highest threshold down. For example, 600
                    // gives SignalR, 450 gives WebSocket on _port, 405 gives Ethernet, and no
                    // regex match also gives Ethernet.
                    if (majorVersion >= MinSignalRMajorVersion)
                    {
                        _connection = new SignalRConnection(_serverAddress, false);
                    }
                    else if (majorVersion >= MinWebsocketMajorVersion)
                    {
                        _connection = new WebSocketConnection(_serverAddress, _port);
                    }
                    else
                    {
                        _connection = new EthernetConnection(_serverAddress, _port);
                    }
                }
                else
                {
                    _connection = new EthernetConnection(_serverAddress, _port);
                }
            }

            _mp = new MessageProcessor(logger);
            _mp.Connection = _connection;
            // Routes event lines received by the processor into RaiseEventDetected, which is how
            // categories added through RegisterEvent reach EventDetected subscribers.
            _mp.RegisterMessageHandler(new EventMessageHandler(h => RaiseEventDetected(h)));
        }

        public Action<object, CMEventArgs> EventDetected { get; internal set; }

        /// <summary>
        /// Parses the raw event line into a CMEvent and raises it synchronously on the processor's
        /// calling thread. If nobody is subscribed, it still returns true.
        /// </summary>
        bool RaiseEventDetected(string line)
        {
            var args = new CMEventArgs(CMEvent.FromEventMessage(line));
            EventDetected?.Invoke(this, args);
            return true;
        }

        /// <summary>
        /// The connection is awaited first so the processor loop starts only on an open link. The
        /// loop is fire-and-forget, so its failures do not surface through this task.
        /// </summary>
        public async Task ConnectAsync()
        {
            await _connection.ConnectAsync();
            _mp.StartAsync().Forget();
        }

        /// <summary>
        /// Closes the link before stopping the processor. Neither returned task is awaited, so only
        /// exceptions thrown synchronously by these calls reach the catch.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _connection.DisconnectAsync();
                _mp.StopAsync();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Sends a LoginMessage first. If the reply carries code -113, it resends the credentials
        /// as a ConnectMessage, and all following checks read whichever message was sent last.
        /// Codes -132 or -110 map to InvalidUsernameOrPasswordException and -145 to
        /// TooManyUsersLoggedInException. Any other error throws a plain Exception with the first
        /// error's description, checked in that order.
        /// </summary>
        public async Task LoginAsync(string username, string password, CancellationToken ct, bool saveAdminTimeout = false)
        {
            this._lastUserName = username;
            this._lastPassword = password;
            var message = new LoginMessage { Username = username, Password = password };
            await _mp.SendWaitResponseAsync(message);
            if (message.Errors.Any(e => e.Code == -113))
            {
                // Device supports V4.0.6 +, need to send login command
                message = new ConnectMessage { Username = username, Password = password };
                await _mp.SendWaitResponseAsync(message);
            }

            if (message.Errors.Any(e => e.Code == -132) || message.Errors.Any(e => e.Code == -110))
            {
                throw new InvalidUsernameOrPasswordException();
            }

            if (message.Errors.Any(e => e.Code == -145))
            {
                throw new TooManyUsersLoggedInException();
            }

            if (message.Errors.Any())
                throw new Exception(message.Errors.First().Description);
        }

        public async Task LogoutAsync(CancellationToken ct)
        {
            var message = new LogoutMessage();
            await _mp.SendWaitResponseAsync(message);
            // Throws on either reported errors or a Failed response code, so a failure with no
            // error entries still throws.
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException("Could not log out of device");
            }
        }

        /// <summary>
        /// Reads "path.property", so path "System" with property "Name" sends "System.Name". It
        /// returns the value when the reply contains that property name. With ignoreError it
        /// returns whatever TryGetValue left in value instead of throwing.
        /// </summary>
        public async Task<string> GetPropertyAsync(string path, string property, bool ignoreError = false)
        {
            var message = new ReadMessage { CommandText = path + "." + property };
            await _mp.SendWaitResponseAsync(message);
            if (message.TryGetValue(property, out string value))
            {
                return value;
            }
            if (ignoreError)
            {
                return value;
            }
            // Errors or Failed give CORIOUpdateException with the device's first error text. A
            // reply that is neither failed nor has the property falls through to a plain
            // Exception.
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                string error = $"Failed to get value for {message.CommandText}";
                if (message.HasErrors)
                {
                    error = message.Errors.First().Description;
                }
                throw new CORIOUpdateException(error);
            }
            throw new Exception($"Unable to get value for {message.CommandText}");
        }

        public async Task SetPropertyAsync<T>(string path, string property, T value)
        {
            // Builds "path.property = value" with the value's parameterless ToString. For example,
            // 5 gives "System.Volume = 5", and numbers follow the current culture. A null value
            // throws before anything is sent.
            var message = new WriteMessage { CommandText = path + "." + property + " = " + value.ToString() };
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                string error = $"Failed to set {message.CommandText}";
                if (message.HasErrors)
                {
                    error = message.Errors.First().Description;
                }
                throw new CORIOUpdateException(error);
            }
        }

        /// <summary>
        /// Like the other command wrappers, this uses the first device error's description as the
        /// CORIOUpdateException message.
        /// </summary>
        public async Task BackupToSDCardAsync()
        {
            var message = new BackupToSDCardMessage();
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public async Task RestoreFromSDCardAsync()
        {
            var message = new RestoreFromSDCardMessage();
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public async Task FirmwareUpdateAsync(string deviceMenuName)
        {
            var message = new FirmwareUpdateMessage(deviceMenuName);
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public async Task MediaCardUpdateAsync(string deviceMenuName)
        {
            var message = new MediaModuleUpdateMessage(deviceMenuName);
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public async Task StartTFTPAsync()
        {
            var message = new StartFTPMessage();
            await _mp.SendWaitResponseAsync(message);
            // If device returns error, only permit if error code is already started
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                // Error -146 is tolerated so that starting an already running server still counts
                // as success. Any other error throws before the delay.
                if (!message.Errors.Any(e => e.Code == -146)) //TFTP Server already running
                {
                    throw new CORIOUpdateException(message.Errors.First().Description);
                }
            }
            // Await to ensure TFTP server has had time to start
            await Task.Delay(3000);
        }

        /// <summary>
        /// Sends the stop command and returns once the reply arrives, without inspecting it.
        /// </summary>
        public async Task StopTFTPAsync()
        {
            var message = new StopFTPMessage();
            await _mp.SendWaitResponseAsync(message);
        }

        public async Task RestartAsync()
        {
            var message = new RestartMessage();
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public async Task SaveAllSettingsAsync()
        {
            var message = new CommandMessage { CommandText = "System.SaveAllSettings()" };
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        /// <summary>
        /// Returns every response line of the read as an array, so a multi-line query yields one
        /// element per line.
        /// </summary>
        public async Task<string[]> GetDataAsync(string query)
        {
            var message = new ReadMessage { CommandText = query };
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
            else
            {
                return message.Response.ToArray();
            }
        }

        public async Task StartBatchAsync(bool bypassRules = true)
        {
            // bypassRules true sends "StartBatch(1)" and false sends "StartBatch()". Pair it with
            // EndBatchAsync.
            var message = new CommandMessage { CommandText = $"StartBatch({(bypassRules ? "1" : "")})" };
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public async Task EndBatchAsync()
        {
            var message = new CommandMessage { CommandText = $"EndBatch()" };
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        /// <summary>
        /// Sends "AddEvents(category)" as text without quoting. Matching event lines then arrive
        /// through the handler registered in the constructor.
        /// </summary>
        public async Task RegisterEvent(string eventCategory)
        {
            var message = new CommandMessage { CommandText = $"AddEvents({eventCategory})" };
            await _mp.SendWaitResponseAsync(message);
            if (message.HasErrors || message.ResponseCode == ResponseCode.Failed)
            {
                throw new CORIOUpdateException(message.Errors.First().Description);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing. Only an explicit Dispose (disposing
        /// true) disconnects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    this.Disconnect();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it marks the instance disposed without touching the
        /// connection or processor.
        /// </summary>
        ~DeviceController()
        {
            this.Dispose(false);
        }
    }

    public class InvalidUsernameOrPasswordException : Exception
    {
        /// <summary>
        /// The parameterless form supplies a fixed default message. LoginAsync throws it for codes
        /// -132 and -110.
        /// </summary>
        public InvalidUsernameOrPasswordException() : this("Invalid Username or Password")
        {
        }

        public InvalidUsernameOrPasswordException(string message) : base(message)
        {
        }

        public InvalidUsernameOrPasswordException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class TooManyUsersLoggedInException : Exception
    {
        /// <summary>
        /// Unlike the other two exception types, the parameterless form here supplies no message of
        /// its own, so Exception's default text is used.
        /// </summary>
        public TooManyUsersLoggedInException()
        {
        }

        public TooManyUsersLoggedInException(string message) : base(message)
        {
        }

        public TooManyUsersLoggedInException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The parameterless form supplies a fixed message, and the other constructors pass message and
    /// inner exception straight to Exception.
    /// </summary>
    internal class RestoreFromSDCardFailedException : Exception
    {
        public RestoreFromSDCardFailedException() : this("Restore From SD Card failed")
        {
        }

        public RestoreFromSDCardFailedException(string message) : base(message)
        {
        }

        public RestoreFromSDCardFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
