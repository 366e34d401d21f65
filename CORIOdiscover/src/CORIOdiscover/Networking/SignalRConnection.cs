using CORIOmaster.Core.Networking;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Text;
namespace CORIOdiscover.Networking
{
    public class SignalRConnection : ConnectionBase, ISignalRConnection
    {
        // Memory and properties
        #region

        private string _host;
        private int _port;
        private bool _isSecureConnection;

        /// <summary>
        /// SignalR hub connection
        /// </summary>
        HubConnection _connection;

        /// <summary>
        /// The input channel from the server
        /// </summary>
        ChannelReader<string> _inputChannel;

        /// <summary>
        /// The output channel from the server
        /// </summary>
        ChannelWriter<string> _outputChannel;

        /// <summary>
        /// Creates a connection over the network via SignalR
        /// </summary>
        public SignalRConnection() : this(host: "192.168.0.10", isSecureConnection: false) { }

        /// <summary>
        /// Creates a connection over the network via SignalR
        /// </summary>
        /// <param name="host"></param>
        public SignalRConnection(string host = "192.168.0.10", bool isSecureConnection = false)
        {
            Host = host;
            IsSecureConnection = isSecureConnection;
        }

        /// <summary>
        /// Remote device host address.
        /// Assigning this value also modifies the Name property
        /// </summary>
        public string Host
        {
            get => _host;

            set => _host = Name = value;
        }

        /// <summary>
        /// Remote device port
        /// </summary>
        public int Port
        {
            get => _port;
            set => _port = value;
        }

        /// <summary>
        /// Set to true to use https instead of http
        /// </summary>
        public bool IsSecureConnection
        {
            get => _isSecureConnection;
            set => _isSecureConnection = value;
        }

        #endregion

        // Connection Management
        #region

        /// <summary>
        /// State of connection to device
        /// </summary>
        public override async Task ConnectAsync()
        {

            try
            {
                // Attempting to make connection
                State = ConnectionState.Connecting;

                // Clear resources if exist and connected
                if (_connection != null && _connection.State == HubConnectionState.Connected) await DisconnectAsync();

                // Determine https or http
                string protocol = IsSecureConnection ? "https" : "http";

                // Determine appropriate target post
                int port = IsSecureConnection ? 8443 : 8080;

                // Build URL
                Uri url = new Uri($"{protocol}://{Host}:{port}/sr/cli/");

                // Build and create new connection
                _connection = new HubConnectionBuilder()
                    .WithUrl(url, options =>
                    {
                        // Allows self-signed certificates
                        options.HttpMessageHandlerFactory = factory => new HttpClientHandler()
                        {
                            ServerCertificateCustomValidationCallback = (HttpRequestMessage message,
                                                                        X509Certificate2 cert,
                                                                        X509Chain chain,
                                                                        SslPolicyErrors errors) =>
                            {
                                return true;
                            }
                        };
                    })
                    .AddMessagePackProtocol()
                    .Build();

                // Tell the hub what to do when the connection is closed
                _connection.Closed += async error =>
                {
                    await DisconnectAsync();
                };

                // Custom exception handler to instantiate task errors
                TaskCompletionSource<bool> connect_tcs = new TaskCompletionSource<bool>();
                Task<bool> connectTask = connect_tcs.Task;

                // Generic handler for applicaition level health checks 
                _connection.On<int, string>("ConnectionRejected", async (code, message) =>
                {
                    connect_tcs.SetException(new SignalRException(ConnectionError.ClientConnectionLimitReached, "Client connection limit reached"));
                });

                _connection.On("ConnectionAccepted", async () =>
                {
                    connect_tcs.SetResult(true);
                });

                // Start the connection
                _ = _connection.StartAsync();

                // Create a five second long connection timeout task
                Task timeoutTask = Task.Delay(5000);

                // Check whether the hub connection started before the timeout task
                bool isConnected = await Task.WhenAny(connectTask, timeoutTask) == connectTask;

                // Check what the result was
                if (isConnected)
                {
                    if (connectTask.Status == TaskStatus.Faulted)
                    {
                        // Update state
                        State = ConnectionState.Disconnected;
                        throw connectTask.Exception.Flatten().InnerException;
                    }

                    // Build streams
                    _inputChannel = await _connection.StreamAsChannelAsync<string>("R");
                    _outputChannel = await _connection.StreamAsWriterChannelAsync<string>("W");

                    // Choose connected state
                    State = ConnectionState.Connected;
                }
                else
                {
                    // Close the connection if still open or connected
                    if (_connection != null &&
                        (_connection.State == HubConnectionState.Connected ||
                        _connection.State == HubConnectionState.Connecting)) await DisconnectAsync();

                    // Update state
                    State = ConnectionState.Disconnected;
                    throw new TimeoutException("Timed out trying to connect");
                }
            }
            catch (SignalRException srx)
            {
                throw new ConnectionException(srx.ConnectionError, srx);
            }
            catch (TimeoutException tox)
            {
                throw new ConnectionException(ConnectionError.Timeout, tox);
            }
            catch (Exception eox)
            {
                throw new ConnectionException(ConnectionError.Unknown, eox);
            }
        }

        /// <summary>
        /// WebSocket connection
        /// </summary>
        public static bool OnValidationCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }

        /// <summary>
        /// Disconnects from the device
        /// </summary>
        /// <returns></returns>
        public override async Task DisconnectAsync()
        {
            try
            {
                // Send closing message and close instance
                if (_connection != null && _connection.State != HubConnectionState.Disconnected) await _connection.StopAsync();
            }
            catch { }
            finally
            {
                // Reset channels
                if (_connection != null)
                {
                    _outputChannel?.Complete();
                    _outputChannel = null;
                    await _connection.DisposeAsync();
                    _connection = null;
                }
                State = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Reads data from connected device
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public override async Task<string> ReadLineAsync(CancellationToken ct, string delimiter = "\r\n")
        {
            StringBuilder buffer = new StringBuilder();
            string read = "";

            // Keep reading until new line is found
            while (!read.EndsWith(delimiter))
            {
                // Check for cancellation
                ct.ThrowIfCancellationRequested();

                // Wait to read; the channel completes when the device closes the connection
                if (!await _inputChannel.WaitToReadAsync(ct))
                {
                    throw new IOException($"{Name} closed the connection");
                }
                read = await _inputChannel.ReadAsync(ct);
                buffer.Append(read);
                
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Sends data to connected device
        /// </summary>
        /// <param name="line"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public override async Task WriteLineAsync(string line, CancellationToken ct, string delimiter = "\r\n")
        {
           await _outputChannel.WriteAsync(line + delimiter);
        }

        /// <summary>
        /// Buffer the console buffer
        /// </summary>
        /// <returns></returns>
        public override Task ClearBuffers()
        {
            return Task.CompletedTask;
        }
        #endregion
    }

    public class SignalRException : Exception
    {
        /// <summary>
        /// The connection error
        /// </summary>
        public ConnectionError ConnectionError { get; }

        /// <summary>
        /// New exception
        /// </summary>
        /// <param name="connectionError"></param>
        /// <param name="message"></param>
        public SignalRException(ConnectionError connectionError, string message) : base(message)
        {
            ConnectionError = connectionError;
        }
    }
}
