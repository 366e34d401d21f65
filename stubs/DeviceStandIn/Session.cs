// Part of the device stand-in (see Program.cs): one connection to a device, answering the command
// language of CORIOmaster.Core.Messaging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Messaging;

namespace DeviceStandIn
{
    public class Session
    {
        private static readonly Regex CallPattern = new Regex(@"^(?:(?<PATH>[\w.]+)\.)?(?<NAME>\w+)\((?<ARGUMENTS>.*)\)$");
        private static readonly Regex ResolutionPath = new Regex(@"^Resolutions\.Resolution(?<NUMBER>\d+)(?:\.(?<PROPERTY>\w+))?$");

        private readonly Device _device;
        private readonly Func<string, Task> _send;
        private readonly SemaphoreSlim _sending = new SemaphoreSlim(1, 1);
        private readonly StringBuilder _received = new StringBuilder();
        private List<Action> _batch;

        public Session(Device device, Func<string, Task> send, Action abort)
        {
            _device = device;
            _send = send;
            Abort = abort;
        }

        /// <summary>
        /// Drops the connection.
        /// </summary>
        public Action Abort { get; }

        /// <summary>
        /// The user logged in on this connection, or null.
        /// </summary>
        public string User { get; private set; }

        /// <summary>
        /// The event categories that this connection asked for.
        /// </summary>
        public HashSet<string> Events { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public async Task SendAsync(string line)
        {
            await _sending.WaitAsync();
            try
            {
                await _send(line + CommandLanguage.Delimiter);
            }
            finally
            {
                _sending.Release();
            }
        }

        /// <summary>
        /// Takes text as it arrives and answers each command line once it is complete.
        /// </summary>
        public async Task ReceiveAsync(string text)
        {
            _received.Append(text);
            var all = _received.ToString();
            int end;
            while ((end = all.IndexOf('\n')) >= 0)
            {
                var command = all.Substring(0, end).Trim();
                all = all.Substring(end + 1);
                if (command.Length > 0)
                {
                    await AnswerAsync(command);
                }
            }
            _received.Clear().Append(all);
        }

        private async Task AnswerAsync(string command)
        {
            var reply = new List<string>();
            Action afterwards;
            lock (_device.Lock)
            {
                afterwards = Execute(command, reply);
            }
            foreach (var line in reply)
            {
                await SendAsync(line);
            }
            await SendAsync(CommandLanguage.EndOfReply);
            afterwards?.Invoke();
        }

        /// <summary>
        /// Carries out one command and fills its reply; returns what must follow the reply, such as
        /// a restart.
        /// </summary>
        private Action Execute(string command, List<string> reply)
        {
            var isWrite = CommandLanguage.TrySplitAssignment(command, out var path, out var value);
            var call = CallPattern.Match(command);
            var method = call.Groups["PATH"].Value.Length > 0 ? call.Groups["PATH"].Value + "." + call.Groups["NAME"].Value : call.Groups["NAME"].Value;
            var arguments = call.Groups["ARGUMENTS"].Value;

            if (!isWrite && (method == CommandLanguage.Login || method == CommandLanguage.Connect))
            {
                // Firmware from 4.06 knows only Connect, older firmware only Login.
                if ((method == CommandLanguage.Login) != (_device.Major < 406))
                {
                    return Error(reply, -113, $"Unknown command {method}");
                }
                var comma = arguments.IndexOf(',');
                var user = comma < 0 ? arguments : arguments.Substring(0, comma);
                var password = comma < 0 ? "" : arguments.Substring(comma + 1);
                if (user != _device.UserName || password != _device.Password)
                {
                    return Error(reply, -132, "Invalid user name or password");
                }
                if (_device.OtherSessions(this).Any(s => s.User != null && s.User != user))
                {
                    return Error(reply, -145, "Too many users are logged in");
                }
                User = user;
                return null;
            }
            if (User == null)
            {
                return Error(reply, -110, "Log in first");
            }
            if (isWrite)
            {
                return Write(path.Trim(), value.Trim(), reply);
            }
            return call.Success ? Call(method, arguments, reply) : Read(command, reply);
        }

        private Action Call(string method, string arguments, List<string> reply)
        {
            switch (method)
            {
                case CommandLanguage.Logout:
                    User = null;
                    return null;
                case "StartBatch":
                    _batch = new List<Action>();
                    return null;
                case "EndBatch":
                    _batch?.ForEach(write => write());
                    _batch = null;
                    return null;
                case "System.SaveAllSettings":
                    return null;
                case "AddEvents":
                    Events.Add(arguments.Trim());
                    return null;
                case CommandLanguage.BackupToSDCard:
                    _device.Backup();
                    return null;
                case CommandLanguage.RestoreFromSDCard:
                    return _device.Restore() ? null : Error(reply, -150, "There is no backup on the SD card");
                case CommandLanguage.StartTFTP:
                    if (_device.TftpRunning)
                    {
                        return Error(reply, -146, "The TFTP server is already running");
                    }
                    _device.StartTftp();
                    return null;
                case CommandLanguage.StopTFTP:
                    _device.StopTftp();
                    return null;
                case CommandLanguage.Restart:
                    return () => _device.Restart();
            }

            if (method == _device.Menu + "." + CommandLanguage.FirmwareUpdate)
            {
                if (_device.UploadedFiles == 0)
                {
                    return Error(reply, -151, "No update files have been sent");
                }
                _device.UploadedFiles = 0;
                return () => _device.Restart();
            }
            if (method == _device.Menu + "." + CommandLanguage.MediaModuleUpdate)
            {
                _device.Properties["System.ModuleUpdateStatus"] = "UPDATING";
                return () => _device.Restart(_device.CompleteModuleUpdate);
            }
            return Error(reply, -113, $"Unknown command {method}");
        }

        private Action Read(string path, List<string> reply)
        {
            if (path == "Resolutions")
            {
                reply.AddRange(_device.Resolutions.OrderBy(r => r.Key).Select(r => $"Resolutions.Resolution{r.Key}{CommandLanguage.Assignment}{r.Value["Name"]}"));
                return null;
            }
            var entry = ResolutionPath.Match(path);
            if (entry.Success && _device.Resolutions.TryGetValue(int.Parse(entry.Groups["NUMBER"].Value), out var row))
            {
                var property = entry.Groups["PROPERTY"];
                if (!property.Success || row.ContainsKey(property.Value))
                {
                    var prefix = $"Resolutions.Resolution{entry.Groups["NUMBER"].Value}.";
                    reply.AddRange(row.Where(p => !property.Success || p.Key == property.Value).Select(p => prefix + p.Key + CommandLanguage.Assignment + p.Value));
                    return null;
                }
            }
            if (_device.Properties.TryGetValue(path, out var value))
            {
                reply.Add(path + CommandLanguage.Assignment + value);
                return null;
            }
            return Error(reply, -114, $"Unknown property {path}");
        }

        private Action Write(string path, string value, List<string> reply)
        {
            Action afterwards = null;
            var entry = ResolutionPath.Match(path);
            if (entry.Success && entry.Groups["PROPERTY"].Success)
            {
                var number = int.Parse(entry.Groups["NUMBER"].Value);
                var property = entry.Groups["PROPERTY"].Value;
                if (!_device.Resolutions.TryGetValue(number, out var row) || !row.ContainsKey(property))
                {
                    return Error(reply, -114, $"Unknown property {path}");
                }
                if (number < 1000)
                {
                    return Error(reply, -118, $"Resolution{number} is read-only");
                }
                if (!IsValid(property, value))
                {
                    return Error(reply, -115, $"Invalid value {value} for {property}");
                }
                if (_batch != null)
                {
                    _batch.Add(() => row[property] = value);
                }
                else
                {
                    row[property] = value;
                }
            }
            else if (path == "System.Security.Admin_Timeout")
            {
                if (!uint.TryParse(value, out _))
                {
                    return Error(reply, -115, $"Invalid value {value} for {path}");
                }
                _device.Properties[path] = value;
            }
            else if (path == "System.StandbyMode")
            {
                if (!value.Equals("On", StringComparison.OrdinalIgnoreCase) && !value.Equals("Off", StringComparison.OrdinalIgnoreCase))
                {
                    return Error(reply, -115, $"Invalid value {value} for {path}");
                }
                value = value.Equals("On", StringComparison.OrdinalIgnoreCase) ? "On" : "Off";
                if (_device.PowerMode == PowerMode.Standby && value == "Off")
                {
                    afterwards = _device.PowerUp;
                }
                _device.Properties[path] = value;
            }
            else
            {
                return Error(reply, _device.Properties.ContainsKey(path) ? -116 : -114, $"{path} cannot be written");
            }
            reply.Add(path + CommandLanguage.Assignment + value);
            return afterwards;
        }

        private static bool IsValid(string property, string value)
        {
            switch (property)
            {
                case "Name":
                case "Aspect":
                    return true;
                case "HSyncPolarity":
                case "VSyncPolarity":
                    return !int.TryParse(value, out _) && Enum.TryParse(value, true, out SyncPolarity _);
                case "ScanType":
                    return !int.TryParse(value, out _) && Enum.TryParse(value, true, out ScanTypes _);
                default:
                    return uint.TryParse(value, out _);
            }
        }

        private static Action Error(List<string> reply, int code, string description)
        {
            reply.Add(CommandLanguage.FormatError(code, description));
            return null;
        }
    }
}
