using Microsoft.AspNetCore.SignalR.Client;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace CORIOdiscover.Networking
{
    /// <summary>
    /// Extension for hub connections
    /// </summary>
    public static class HubConnectionExtensions
    {
        /// <summary>
        /// Retrieves a hub context stream as a writeable channel
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="hubConnection"></param>
        /// <param name="methodName"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<ChannelWriter<TResult>> StreamAsWriterChannelAsync<TResult>(this HubConnection hubConnection,
                                                                               string methodName,
                                                                               CancellationToken cancellationToken = default)
        {
            // Unbounded, so writes never wait for the server; items queue in memory.
            var channel = Channel.CreateUnbounded<TResult>();

            // The invocation is deliberately not awaited, so the writer reaches the caller at once
            // while the hub method streams items from the reader.
            _ = hubConnection.InvokeAsync(methodName, channel.Reader, cancellationToken);

            // The caller owns completion; completing this writer ends the stream.
            return channel.Writer;
        }
    }
}
