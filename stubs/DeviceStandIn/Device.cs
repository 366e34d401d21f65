// Part of the device stand-in (see Program.cs): one simulated device, its settings and its servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DeviceStandIn
{
    public class Device
    {
        public const int CommandPort = 10001;
        public const string Usage = "address,serial number,model name,model number,friendly name,firmware,secure,standby[,user name,password]";

        /// <summary>
        /// How long a restart keeps the device silent: longer than one discovery round of 8 s.
        /// </summary>
        private static readonly TimeSpan RestartTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// How long the device takes to wake from standby, and its modules to finish an update.
        /// </summary>
        private static readonly TimeSpan SettleTime = TimeSpan.FromSeconds(2);

        private static readonly TimeSpan ReplyTime = TimeSpan.FromSeconds(1);

        private readonly X509Certificate2 _certificate;
        private readonly List<Session> _sessions = new List<Session>();
        private TcpListener _tcp;
        private WebApplication _web;
        private TftpServer _tftp;
        private bool _restarting;
        private (Dictionary<string, string> Properties, Dictionary<int, Dictionary<string, string>> Resolutions) _backup;

        /// <summary>
        /// Reads a device from its command-line form: address, serial number, model name and
        /// number, friendly name, firmware version (such as 350_01), secure flag, standby, and
        /// optionally the user name and password (admin and adminpw by default).
        /// </summary>
        public Device(string spec, X509Certificate2 certificate)
        {
            var fields = spec.Split(',');
            if (fields.Length != 8 && fields.Length != 10)
            {
                throw new ArgumentException($"A device is given as {Usage}: {spec}");
            }
            Address = IPAddress.Parse(fields[0]);
            if (!IPAddress.IsLoopback(Address))
            {
                throw new ArgumentException($"The stand-in binds only loopback addresses (127.0.0.x): {spec}");
            }
            Mask = IPAddress.Parse("255.0.0.0");
            Gateway = IPAddress.Loopback;
            SerialNumber = fields[1];
            ModelName = fields[2];
            ModelNumber = fields[3];
            FriendlyName = fields[4];
            Firmware = fields[5];
            Major = int.Parse(Firmware.Substring(0, 3));
            Secure = bool.Parse(fields[6]);
            UserName = fields.Length == 10 ? fields[8] : "admin";
            Password = fields.Length == 10 ? fields[9] : "adminpw";
            _certificate = certificate;
            UploadFolder = Path.Combine(Path.GetTempPath(), "corio-standin", SerialNumber);

            Properties = new Dictionary<string, string>
            {
                ["System.API_Version"] = "4.5.7600",
                [Menu + ".Software_Version"] = "M" + Firmware,
                [Menu + ".Model_Number"] = ModelNumber,
                ["System.Security.Admin_Timeout"] = "300",
                ["System.StandbyMode"] = bool.Parse(fields[7]) ? "On" : "Off",
                ["System.ModuleUpdateStatus"] = "READY",
            };
            Resolutions = new Dictionary<int, Dictionary<string, string>>
            {
                [1] = Row("640x480p60", 25175000, 640, 16, 96, 48, 480, 10, 2, 33, "Negative", "Negative", "Progressive", "4:3", 1),
                [2] = Row("1280x720p60", 74250000, 1280, 110, 40, 220, 720, 5, 5, 20, "Positive", "Positive", "Progressive", "16:9", 4),
                [3] = Row("1920x1080i60", 74250000, 1920, 88, 44, 148, 1080, 5, 10, 30, "Positive", "Positive", "Interlaced", "16:9", 5),
                [4] = Row("1920x1080p60", 148500000, 1920, 88, 44, 148, 1080, 4, 5, 36, "Positive", "Positive", "Progressive", "16:9", 16),
                [5] = Row("3840x2160p30", 297000000, 3840, 176, 88, 296, 2160, 8, 10, 72, "Positive", "Positive", "Progressive", "16:9", 95),
                [1000] = Row("Lobby 1024x768", 65000000, 1024, 24, 136, 160, 768, 3, 6, 29, "Negative", "Negative", "Progressive", "4:3", 0),
                [1001] = Row(Resolution.EmptyName, 0, 0, 0, 0, 0, 0, 0, 0, 0, "Positive", "Positive", "Progressive", "4:3", 0),
                [1002] = Row(Resolution.EmptyName, 0, 0, 0, 0, 0, 0, 0, 0, 0, "Positive", "Positive", "Progressive", "4:3", 0),
                [1003] = Row(Resolution.EmptyName, 0, 0, 0, 0, 0, 0, 0, 0, 0, "Positive", "Positive", "Progressive", "4:3", 0),
            };
        }

        /// <summary>
        /// Guards the settings and sessions: commands, discovery and restarts run on their own threads.
        /// </summary>
        public object Lock { get; } = new object();

        public IPAddress Address { get; private set; }
        public IPAddress Mask { get; private set; }
        public IPAddress Gateway { get; private set; }
        public bool Dhcp { get; private set; }
        public string SerialNumber { get; }
        public string ModelName { get; }
        public string ModelNumber { get; }
        public string FriendlyName { get; }
        public string Firmware { get; }
        public int Major { get; }
        public bool Secure { get; }
        public string UserName { get; }
        public string Password { get; }
        public string UploadFolder { get; }

        /// <summary>
        /// Whether the device answers: false while it restarts.
        /// </summary>
        public bool IsUp { get; private set; }

        /// <summary>
        /// The menu that holds the software version and model number: CORIOmax from firmware 6.00.
        /// </summary>
        public string Menu => Major >= 600 ? "CORIOmax" : "Device";

        public Dictionary<string, string> Properties { get; private set; }
        public Dictionary<int, Dictionary<string, string>> Resolutions { get; private set; }
        public PowerMode PowerMode => Properties["System.StandbyMode"] == "On" ? PowerMode.Standby : PowerMode.On;
        public int UploadedFiles { get; set; }
        public bool TftpRunning => _tftp != null;

        public string LoggedInUser
        {
            get
            {
                lock (Lock)
                {
                    return _sessions.Select(s => s.User).FirstOrDefault(u => u != null) ?? "";
                }
            }
        }

        public IEnumerable<Session> OtherSessions(Session session) => _sessions.Where(s => s != session);

        /// <summary>
        /// Starts the command server that the firmware and the secure flag call for: raw TCP on
        /// port 10001 below 4.06, a websocket at /ws/cli/ from 4.06, SignalR at /sr/cli/ from 6.00;
        /// over TLS with the self-signed certificate on a secure device.
        /// </summary>
        public async Task StartAsync()
        {
            if (!Secure && Major < 406)
            {
                _tcp = new TcpListener(Address, CommandPort);
                _tcp.Start();
                _ = AcceptAsync(_tcp);
            }
            else
            {
                _web = BuildWebServer();
                await _web.StartAsync();
            }
            IsUp = true;
        }

        public async Task StopAsync()
        {
            IsUp = false;
            _tcp?.Stop();
            _tcp = null;
            Session[] open;
            lock (Lock)
            {
                open = _sessions.ToArray();
                _sessions.Clear();
                StopTftp();
            }
            foreach (var session in open)
            {
                session.Abort();
            }
            if (_web != null)
            {
                await _web.StopAsync();
                await _web.DisposeAsync();
                _web = null;
            }
        }

        /// <summary>
        /// Goes silent and drops every connection for the restart time, then answers again at its
        /// current address and runs what follows the restart.
        /// </summary>
        public void Restart(Action afterwards = null)
        {
            lock (Lock)
            {
                if (_restarting)
                {
                    return;
                }
                _restarting = true;
            }
            Task.Run(async () =>
            {
                // The reply that asked for the restart reaches the client before its connection drops.
                await Task.Delay(ReplyTime);
                Log("restarting");
                await StopAsync();
                await Task.Delay(RestartTime);
                await StartAsync();
                lock (Lock)
                {
                    _restarting = false;
                }
                Log($"up at {Address}");
                afterwards?.Invoke();
            });
        }

        /// <summary>
        /// A CONFIGURE message: takes the addresses and restarts.
        /// </summary>
        public void Configure(bool dhcp, IPAddress address, IPAddress mask, IPAddress gateway)
        {
            lock (Lock)
            {
                if (!IPAddress.IsLoopback(address))
                {
                    Log($"refuses {address}: the stand-in binds only loopback addresses");
                    return;
                }
                Dhcp = dhcp;
                Address = address;
                Mask = mask;
                Gateway = gateway;
            }
            Log($"configured: DHCP {dhcp}, {address} {mask} {gateway}");
            Restart();
        }

        public void StartTftp()
        {
            _tftp = new TftpServer(Address, UploadFolder, (file, length) =>
            {
                lock (Lock)
                {
                    UploadedFiles++;
                }
                Log($"received {file} ({length} bytes)");
            });
        }

        public void StopTftp()
        {
            _tftp?.Dispose();
            _tftp = null;
        }

        public void Backup()
        {
            _backup = (new Dictionary<string, string>(Properties), Resolutions.ToDictionary(r => r.Key, r => new Dictionary<string, string>(r.Value)));
        }

        public bool Restore()
        {
            if (_backup.Properties == null)
            {
                return false;
            }
            Properties = new Dictionary<string, string>(_backup.Properties);
            Resolutions = _backup.Resolutions.ToDictionary(r => r.Key, r => new Dictionary<string, string>(r.Value));
            return true;
        }

        /// <summary>
        /// Wakes from standby, telling the sessions that asked for SYSTEM events once it has.
        /// </summary>
        public async void PowerUp()
        {
            await Task.Delay(SettleTime);
            RaiseEvent("SYSTEM", "POWERMODE_CHANGED,RESUMED");
        }

        /// <summary>
        /// After the restart that a module update asks for, the modules finish updating.
        /// </summary>
        public async void CompleteModuleUpdate()
        {
            await Task.Delay(SettleTime);
            lock (Lock)
            {
                Properties["System.ModuleUpdateStatus"] = "READY";
            }
            RaiseEvent("SYSTEM", "UPDATE_STATUS,READY");
            Log("modules updated");
        }

        public void RaiseEvent(string category, string values)
        {
            Session[] listening;
            lock (Lock)
            {
                listening = _sessions.Where(s => s.Events.Contains(category)).ToArray();
            }
            foreach (var session in listening)
            {
                _ = session.SendAsync(CommandLanguage.EventPrefix + category + "," + values);
            }
        }

        public Session Open(Func<string, Task> send, Action abort)
        {
            var session = new Session(this, send, abort);
            lock (Lock)
            {
                _sessions.Add(session);
            }
            return session;
        }

        public void Close(Session session)
        {
            lock (Lock)
            {
                _sessions.Remove(session);
            }
        }

        public void Log(string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {SerialNumber} {message}");
        }

        private async Task AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var session = Open(line => stream.WriteAsync(Encoding.UTF8.GetBytes(line)).AsTask(), client.Close);
                await ReceiveAsync(session, async buffer => await stream.ReadAsync(buffer), CancellationToken.None);
            }
        }

        private WebApplication BuildWebServer()
        {
            bool signalR = Major >= 600;
            int port = signalR ? (Secure ? 8443 : 8080) : (Secure ? 443 : 80);
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(Address, port, listen =>
            {
                if (Secure)
                {
                    listen.UseHttps(_certificate);
                }
            }));
            builder.Services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(1));
            builder.Services.AddSingleton(this);
            builder.Services.AddSignalR().AddMessagePackProtocol();
            var app = builder.Build();
            if (signalR)
            {
                app.MapHub<CliHub>("/sr/cli");
            }
            else
            {
                app.UseWebSockets();
                app.Map("/ws/cli", branch => branch.Run(context => ServeWebSocketAsync(context, app.Lifetime.ApplicationStopping)));
            }
            return app;
        }

        private async Task ServeWebSocketAsync(HttpContext context, CancellationToken stopping)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using (var socket = await context.WebSockets.AcceptWebSocketAsync())
            {
                var session = Open(line => socket.SendAsync(Encoding.UTF8.GetBytes(line), WebSocketMessageType.Text, true, CancellationToken.None), socket.Abort);
                await ReceiveAsync(session, async buffer =>
                {
                    var result = await socket.ReceiveAsync(buffer, stopping);
                    return result.MessageType == WebSocketMessageType.Close ? 0 : result.Count;
                }, stopping);
            }
        }

        /// <summary>
        /// Hands what a connection receives to its session until the connection ends.
        /// </summary>
        private async Task ReceiveAsync(Session session, Func<Memory<byte>, Task<int>> receive, CancellationToken ct)
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                while (!ct.IsCancellationRequested && (count = await receive(buffer)) > 0)
                {
                    await session.ReceiveAsync(Encoding.UTF8.GetString(buffer, 0, count));
                }
            }
            catch (Exception)
            {
                // The connection was dropped, or the device stops.
            }
            finally
            {
                Close(session);
            }
        }

        private static Dictionary<string, string> Row(string name, int pixelClockHz, int hActive, int hFrontPorch, int hSyncPulse,
            int hBackPorch, int vActive, int vFrontPorch, int vSyncPulse, int vBackPorch, string hSyncPolarity,
            string vSyncPolarity, string scanType, string aspect, int ceaId)
        {
            return new Dictionary<string, string>
            {
                ["Name"] = name,
                ["PixelClock"] = pixelClockHz.ToString(),
                ["HActive"] = hActive.ToString(),
                ["HFrontPorch"] = hFrontPorch.ToString(),
                ["HSyncPulse"] = hSyncPulse.ToString(),
                ["HBackPorch"] = hBackPorch.ToString(),
                ["VActive"] = vActive.ToString(),
                ["VFrontPorch"] = vFrontPorch.ToString(),
                ["VSyncPulse"] = vSyncPulse.ToString(),
                ["VBackPorch"] = vBackPorch.ToString(),
                ["HSyncPolarity"] = hSyncPolarity,
                ["VSyncPolarity"] = vSyncPolarity,
                ["ScanType"] = scanType,
                ["Aspect"] = aspect,
                ["CEAID"] = ceaId.ToString(),
            };
        }
    }
}
