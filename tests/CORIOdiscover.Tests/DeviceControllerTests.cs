/*
 * Exercises DeviceController and the connections beneath it against the StandIn devices and a
 * local WebSocketSharp server. It covers log-in and property reads over each transport, a refused
 * password, the old and new log-in messages, and events reaching EventDetected. It also covers the
 * parsing of event lines, cancelled and failed reads, and binary frames skipped by a read. Each
 * test opens its own controller or connection and closes it in a using or finally block, because
 * StandIn's devices are static and shared across tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CORIOdiscover.Device;
using CORIOdiscover.Helpers;
using CORIOdiscover.Networking;
using CORIOdiscover.ViewModels;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Messaging;
using CORIOmaster.Core.Messaging.Messages;
using CORIOmaster.Core.Networking;
using WebSocketSharp.Server;
using Xunit;

namespace CORIOdiscover.Tests
{
    public class DeviceControllerTests
    {
        /// <summary>
        /// One static logger serves all tests; nothing reads back what it records.
        /// </summary>
        private static readonly Logger Logger = new Logger(new FakeLoggerProvider());

        public DeviceControllerTests()
        {
            // xUnit creates a new instance for each test, so the StandIn devices are ensured
            // before every test.
            StandIn.EnsureStarted();
        }

        /// <summary>
        /// Each name must match a public static field of StandIn that holds a TestDevice. GetField
        /// returns null for any other name, and the GetValue call at the test's start then throws.
        /// </summary>
        public static TheoryData<string> Transports => new TheoryData<string> { "RawTcp", "Websocket", "SignalR", "SecureWebsocket", "SecureSignalR" };

        /// <summary>
        /// Each device serves only the transport of its firmware and secure flag, so a log-in
        /// and a read succeed only over the one that DeviceController picks.
        /// </summary>
        [Theory]
        [MemberData(nameof(Transports))]
        public async Task LogsInAndReadsOverTheTransportOfItsFirmware(string name)
        {
            var device = (TestDevice)typeof(StandIn).GetField(name).GetValue(null);
            using (var controller = new DeviceController(device.Info(), Logger))
            {
                await controller.ConnectAsync();
                await controller.LoginAsync("admin", "adminpw", CancellationToken.None);

                // Firmware whose version starts with "6" is read under the CORIOmax menu; all
                // other firmware is read under Device.
                var menu = device.Firmware.StartsWith("6") ? "CORIOmax" : "Device";
                Assert.Equal(device.ModelNumber, await controller.GetPropertyAsync(menu, "Model_Number"));
                Assert.Equal("4.5.7600", await controller.GetPropertyAsync("System", "API_Version"));
                // With the third argument true, reading a menu the device lacks yields null.
                Assert.Null(await controller.GetPropertyAsync("Nowhere", "Software_Version", true));
            }
        }

        [Fact]
        public async Task RefusesAWrongPassword()
        {
            using (var controller = new DeviceController(StandIn.Websocket.Info(), Logger))
            {
                await controller.ConnectAsync();

                // After the refused log-in, a later read fails with CORIOUpdateException.
                await Assert.ThrowsAsync<InvalidUsernameOrPasswordException>(() => controller.LoginAsync("admin", "wrong", CancellationToken.None));
                await Assert.ThrowsAsync<CORIOUpdateException>(() => controller.GetPropertyAsync("System", "API_Version"));
            }
        }

        /// <summary>
        /// Firmware from 4.06 answers the old log-in with -113 and takes ConnectMessage instead.
        /// </summary>
        [Fact]
        public async Task NewerFirmwareRefusesTheOldLogin()
        {
            // The connection is built by hand, below DeviceController, so both log-in messages can
            // be sent over one connection.
            var connection = new WebSocketConnection(StandIn.Websocket.Address, 10001);
            var processor = new MessageProcessor(Logger) { Connection = connection };
            await connection.ConnectAsync();
            // The processor's loop is started but not awaited; it runs until StopAsync in the
            // finally block.
            _ = processor.StartAsync();
            try
            {
                var login = new LoginMessage { Username = "admin", Password = "adminpw" };
                // The failed LoginMessage leaves the connection usable, so the ConnectMessage
                // after it can still succeed.
                await processor.SendWaitResponseAsync(login);
                var connect = new ConnectMessage { Username = "admin", Password = "adminpw" };
                await processor.SendWaitResponseAsync(connect);

                Assert.Equal(ResponseCode.Failed, login.ResponseCode);
                Assert.Equal(-113, login.Errors.Single().Code);
                Assert.Equal(ResponseCode.Success, connect.ResponseCode);
            }
            finally
            {
                // The processor is stopped before the connection it reads from is closed.
                await processor.StopAsync();
                await connection.DisconnectAsync();
            }
        }

        [Fact]
        public async Task EventLinesReachEventDetected()
        {
            using (var controller = new DeviceController(StandIn.Websocket.Info(), Logger))
            {
                // TrySetResult keeps only the first event; a later event, such as one from the
                // second standby change, would make SetResult throw.
                var received = new TaskCompletionSource<CMEvent>();
                // The handler is subscribed before connecting, so no event arriving after the
                // connection is missed.
                controller.EventDetected += (sender, e) => received.TrySetResult(e.ReceivedEvent);
                await controller.ConnectAsync();
                await controller.LoginAsync("admin", "adminpw", CancellationToken.None);
                await controller.RegisterEvent("SYSTEM");

                // Standby is turned on and then off; the first event to arrive is expected to be
                // the resume.
                await controller.SetPropertyAsync("System", "StandbyMode", "On");
                await controller.SetPropertyAsync("System", "StandbyMode", "Off");

                // WhenAny with a 15-second delay makes a missing event fail the test rather than
                // hang it.
                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(15))));
                var e = await received.Task;
                Assert.Equal(("SYSTEM", "POWERMODE_CHANGED", "RESUMED"), (e.Category, e.EventName, e.Values.Single()));
            }
        }

        [Fact]
        public async Task ReadsEventLinesWithQuotedValues()
        {
            // The category and event name come back upper-cased. The quoted value keeps its
            // quotes, its inner comma does not split it, and the trailing CRLF is dropped from the
            // last value.
            var e = CMEvent.FromEventMessage("!Event system,name_changed,\"Lobby, north\",2\r\n");

            Assert.Equal(("SYSTEM", "NAME_CHANGED"), (e.Category, e.EventName));
            Assert.Equal(new[] { "\"Lobby, north\"", "2" }, e.Values);

            // A value whose closing quote was cut off is read as it stands, and at once.
            var cut = "\"" + new string('a', 40);
            // The parse runs on its own task with a ten-second limit, so a parser stuck on the
            // unclosed quote fails the test instead of blocking it. The value expected is the rest
            // of the line, quote included, without the CRLF.
            var split = Task.Run(() => CMEvent.FromEventMessage("!Event system,name_changed," + cut + "\r\n"));
            Assert.Equal(new[] { cut }, (await split.WaitAsync(TimeSpan.FromSeconds(10))).Values);
        }

        /// <summary>
        /// MessageProcessor cancels its read when it stops; the read ends, and the connection
        /// reads on for the next processor.
        /// </summary>
        [Theory]
        [InlineData("Websocket")]
        [InlineData("SignalR")]
        public async Task ACancelledReadEndsAndTheNextOneReads(string name)
        {
            IConnection connection = name == "SignalR"
                ? new SignalRConnection(StandIn.SignalR.Address, false)
                : new WebSocketConnection(StandIn.Websocket.Address, 10001);
            await connection.ConnectAsync();
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    // The read is cancelled right after it starts, so it must end with
                    // OperationCanceledException or a subclass, which ThrowsAnyAsync accepts.
                    var read = connection.ReadLineAsync(cts.Token);
                    cts.Cancel();
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => read.WaitAsync(TimeSpan.FromSeconds(10)));
                }

                // This read is started before the command is written and must return the reply to
                // Connect, which shows the connection still reads after the cancelled read.
                var next = connection.ReadLineAsync(CancellationToken.None);
                await connection.WriteLineAsync(CommandLanguage.Call(CommandLanguage.Connect, "admin", "adminpw"), CancellationToken.None);
                Assert.Equal(CommandLanguage.EndOfReply + CommandLanguage.Delimiter, await next.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Not awaited, as DeviceController.Disconnect does.
                _ = connection.DisconnectAsync();
            }
        }

        [Fact]
        public async Task AReadFailsWhenTheDeviceDropsTheConnection()
        {
            // The test expects StandIn.Restarts to drop the connection after a Restart command.
            var connection = new WebSocketConnection(StandIn.Restarts.Address, 10001);
            await connection.ConnectAsync();
            // The commands log in with Connect and then ask for a restart; each reply is
            // EndOfReply followed by Delimiter.
            foreach (var command in new[] { CommandLanguage.Call(CommandLanguage.Connect, "admin", "adminpw"), CommandLanguage.Call(CommandLanguage.Restart) })
            {
                await connection.WriteLineAsync(command, CancellationToken.None);
                Assert.Equal(CommandLanguage.EndOfReply + CommandLanguage.Delimiter, await connection.ReadLineAsync(CancellationToken.None));
            }

            var read = connection.ReadLineAsync(CancellationToken.None);

            // The pending read must fault with IOException within 15 seconds once the device goes
            // away.
            await Assert.ThrowsAsync<IOException>(() => read.WaitAsync(TimeSpan.FromSeconds(15)));
        }

        /// <summary>
        /// A device's websocket that answers each command with a binary message before its text.
        /// </summary>
        public class SendsBinaryFirst : WebSocketBehavior
        {
            /// <summary>
            /// Every incoming message, whatever it says, gets a three-byte binary frame and then
            /// the reply text.
            /// </summary>
            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                Send(new byte[] { 1, 2, 3 });
                Send(CommandLanguage.EndOfReply + CommandLanguage.Delimiter);
            }
        }

        [Fact]
        public async Task AReadPassesOverBinaryMessages()
        {
            // A local server on port 80 serves SendsBinaryFirst at the CLI path.
            var server = new WebSocketServer("ws://127.0.0.1:80");
            server.AddWebSocketService<SendsBinaryFirst>("/ws/cli/");
            server.Start();
            try
            {
                // The test expects this connection to reach the server on port 80 at /ws/cli/,
                // even though it is given 10001.
                var connection = new WebSocketConnection("127.0.0.1", 10001);
                await connection.ConnectAsync();
                await connection.WriteLineAsync(CommandLanguage.Call(CommandLanguage.Logout), CancellationToken.None);

                // The read must skip the binary frame and return the text line; the ten-second
                // limit makes a stall fail the test instead of hanging it.
                Assert.Equal(CommandLanguage.EndOfReply + CommandLanguage.Delimiter, await connection.ReadLineAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // The server is stopped in the finally block so port 80 is released even when an
                // assert fails.
                server.Stop();
            }
        }
    }
}
