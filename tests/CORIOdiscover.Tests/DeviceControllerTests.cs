using System;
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
using Xunit;

namespace CORIOdiscover.Tests
{
    public class DeviceControllerTests
    {
        private static readonly Logger Logger = new Logger(new FakeLoggerProvider());

        public DeviceControllerTests()
        {
            StandIn.EnsureStarted();
        }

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

                var menu = device.Firmware.StartsWith("6") ? "CORIOmax" : "Device";
                Assert.Equal(device.ModelNumber, await controller.GetPropertyAsync(menu, "Model_Number"));
                Assert.Equal("4.5.7600", await controller.GetPropertyAsync("System", "API_Version"));
                Assert.Null(await controller.GetPropertyAsync("Nowhere", "Software_Version", true));
            }
        }

        [Fact]
        public async Task RefusesAWrongPassword()
        {
            using (var controller = new DeviceController(StandIn.Websocket.Info(), Logger))
            {
                await controller.ConnectAsync();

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
            var connection = new WebSocketConnection(StandIn.Websocket.Address, 10001);
            var processor = new MessageProcessor(Logger) { Connection = connection };
            await connection.ConnectAsync();
            _ = processor.StartAsync();
            try
            {
                var login = new LoginMessage { Username = "admin", Password = "adminpw" };
                await processor.SendWaitResponseAsync(login);
                var connect = new ConnectMessage { Username = "admin", Password = "adminpw" };
                await processor.SendWaitResponseAsync(connect);

                Assert.Equal(ResponseCode.Failed, login.ResponseCode);
                Assert.Equal(-113, login.Errors.Single().Code);
                Assert.Equal(ResponseCode.Success, connect.ResponseCode);
            }
            finally
            {
                await processor.StopAsync();
                await connection.DisconnectAsync();
            }
        }

        [Fact]
        public async Task EventLinesReachEventDetected()
        {
            using (var controller = new DeviceController(StandIn.Websocket.Info(), Logger))
            {
                var received = new TaskCompletionSource<CMEvent>();
                controller.EventDetected += (sender, e) => received.TrySetResult(e.ReceivedEvent);
                await controller.ConnectAsync();
                await controller.LoginAsync("admin", "adminpw", CancellationToken.None);
                await controller.RegisterEvent("SYSTEM");

                await controller.SetPropertyAsync("System", "StandbyMode", "On");
                await controller.SetPropertyAsync("System", "StandbyMode", "Off");

                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(15))));
                var e = await received.Task;
                Assert.Equal(("SYSTEM", "POWERMODE_CHANGED", "RESUMED"), (e.Category, e.EventName, e.Values.Single()));
            }
        }

        [Fact]
        public void ReadsEventLinesWithQuotedValues()
        {
            var e = CMEvent.FromEventMessage("!Event system,name_changed,\"Lobby, north\",2\r\n");

            Assert.Equal(("SYSTEM", "NAME_CHANGED"), (e.Category, e.EventName));
            Assert.Equal(new[] { "\"Lobby, north\"", "2" }, e.Values);
        }
    }
}
