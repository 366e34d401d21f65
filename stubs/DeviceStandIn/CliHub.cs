// Part of the device stand-in (see Program.cs): the SignalR hub of firmware from 6.00. A client is
// told ConnectionAccepted, reads the device's lines from the stream R and sends its commands on W.
using System;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace DeviceStandIn
{
    public class CliHub : Hub
    {
        private readonly Device _device;

        public CliHub(Device device)
        {
            _device = device;
        }

        private Session Session => (Session)Context.Items[nameof(Session)];

        private Channel<string> Output => (Channel<string>)Context.Items[nameof(Output)];

        public override async Task OnConnectedAsync()
        {
            var output = Channel.CreateUnbounded<string>();
            Context.Items[nameof(Output)] = output;
            Context.Items[nameof(Session)] = _device.Open(line => output.Writer.WriteAsync(line).AsTask(), Context.Abort);
            await Clients.Caller.SendAsync("ConnectionAccepted");
        }

        public ChannelReader<string> R()
        {
            return Output.Reader;
        }

        public async Task W(ChannelReader<string> input)
        {
            await foreach (var text in input.ReadAllAsync())
            {
                await Session.ReceiveAsync(text);
            }
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _device.Close(Session);
            Output.Writer.TryComplete();
            return base.OnDisconnectedAsync(exception);
        }
    }
}
