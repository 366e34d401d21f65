using System.Threading;
using System.Threading.Tasks;

namespace CORIOmaster.Core.Networking
{
    /// <summary>
    /// A line connection to a device: commands go out and replies come back as delimited lines.
    /// </summary>
    public interface IConnection
    {
        string Name { get; }

        ConnectionState State { get; }

        Task ConnectAsync();

        Task DisconnectAsync();

        Task<string> ReadLineAsync(CancellationToken ct, string delimiter = "\r\n");

        Task WriteLineAsync(string line, CancellationToken ct, string delimiter = "\r\n");

        Task ClearBuffers();
    }

    /// <summary>
    /// A connection over the device's network port.
    /// </summary>
    public interface IEthernetConnection : IConnection
    {
    }

    /// <summary>
    /// A connection through the device's SignalR hub.
    /// </summary>
    public interface ISignalRConnection : IConnection
    {
    }
}
