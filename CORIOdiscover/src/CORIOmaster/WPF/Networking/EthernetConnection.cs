/*
 * Gives the device's command port a line-based text connection over plain TCP. ConnectAsync moves
 * State from Connecting to Connected. It builds the UTF-8 reader and writer only after the socket
 * connects, so reads and writes need a successful connect first. A failed or timed-out connect
 * disposes the socket and leaves State at Disconnected. Each read returns one line with a
 * delimiter appended. Each write sends the line and its delimiter in one call.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CORIOmaster.Core.Networking;

namespace CORIOmaster.WPF.Networking
{
    /// <summary>
    /// A raw TCP line connection to the device's command port, for firmware below 4.06.
    /// </summary>
    public class EthernetConnection : ConnectionBase, IEthernetConnection
    {
        /// <summary>
        /// This value is in milliseconds (10 seconds) and is passed to Task.Delay.
        /// </summary>
        private const int ConnectTimeout = 10000;

        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        public EthernetConnection(string host, int port)
        {
            Host = host;
            Port = port;
            Name = host;
        }

        public string Host { get; }

        public int Port { get; }

        public override async Task ConnectAsync()
        {
            State = ConnectionState.Connecting;
            var client = new TcpClient();
            try
            {
                var connectTask = client.ConnectAsync(Host, Port);
                // The connect races the delay; if the delay finishes first, a Timeout error is
                // thrown and the catch disposes the client.
                if (await Task.WhenAny(connectTask, Task.Delay(ConnectTimeout)) != connectTask)
                {
                    throw new ConnectionException(ConnectionError.Timeout, new TimeoutException("Timed out trying to connect"));
                }
                // Awaiting the finished task again raises its exception if the connect itself
                // failed.
                await connectTask;
            }
            catch (Exception ex)
            {
                client.Dispose();
                State = ConnectionState.Disconnected;
                // A ConnectionException, such as the timeout, passes through unchanged; any other
                // error is wrapped as Unknown.
                throw ex as ConnectionException ?? new ConnectionException(ConnectionError.Unknown, ex);
            }

            _client = client;
            var stream = client.GetStream();
            _reader = new StreamReader(stream, Encoding.UTF8);
            // UTF8Encoding(false) writes no byte order mark, and AutoFlush sends each write at
            // once.
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            State = ConnectionState.Connected;
        }

        public override Task DisconnectAsync()
        {
            _client?.Dispose();
            _client = null;
            State = ConnectionState.Disconnected;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the next line, with its delimiter; throws IOException when the device has closed
        /// the connection.
        /// </summary>
        public override async Task<string> ReadLineAsync(CancellationToken ct, string delimiter = "\r\n")
        {
            var line = await _reader.ReadLineAsync(ct);
            if (line == null)
            {
                throw new IOException($"{Name} closed the connection");
            }
            // StreamReader strips the line end, so the given delimiter is added back. For example,
            // a device line "OK\n" comes back as "OK\r\n".
            return line + delimiter;
        }

        public override Task WriteLineAsync(string line, CancellationToken ct, string delimiter = "\r\n")
        {
            return _writer.WriteAsync((line + delimiter).AsMemory(), ct);
        }

        public override Task ClearBuffers()
        {
            // This drops only text already buffered in the reader, not data still waiting in the
            // socket.
            _reader?.DiscardBufferedData();
            return Task.CompletedTask;
        }
    }
}
