using CORIOgrapher.WPF.Networking;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Networking;
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace CORIOdiscover.Networking
{
    /// <summary>
    /// Basic websocket connection
    /// </summary>
    public class WebSocketConnection : ConnectionBase, IEthernetConnection
    {
        // Memory and properties
        #region

        private Encoding _encoding = Encoding.UTF8;
        private bool _isSecureConnection;
        private string _host;
        private int _port;
        private AsyncSemaphore _receiving = new AsyncSemaphore(initialCount: 1);
        private AsyncSemaphore _reading = new AsyncSemaphore(initialCount: 1);

        /// <summary>
        /// Context for websocket
        /// </summary>
        private WebSocketAsync _wsa;

        /// <summary>
        /// Creates a connection over the network via websockets
        /// </summary>
        public WebSocketConnection() : this(host: "192.168.1.200", port: 10001) { }

        /// <summary>
        /// Creates a connection over the network via websockets
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public WebSocketConnection(string host = "192.168.1.200", int port = 10001)
        {
            Host = host;
            Port = port;
        }

        /// <summary>
        /// Creates a connection over the network via websockets
        /// </summary>
        /// <param name="host"></param>
        /// <param name="isSecureConnection"></param>
        public WebSocketConnection(string host, bool isSecureConnection) : this(host: host, port: 10001)
        {
            IsSecureConnection = isSecureConnection;
        }

        /// <summary>
        /// Set to true to use wss instead of ws
        /// </summary>
        public bool IsSecureConnection
        {
            get => _isSecureConnection;
            set => _isSecureConnection = value;
        }

        /// <summary>
        /// Remote device host address.
        /// Assigning this value also modifies the Name property
        /// </summary>
        public string Host
        {
            get => _host;

            set => _host = base.Name = value;
        }

        /// <summary>
        /// Remote device port
        /// </summary>
        public int Port
        {
            get => _port;
            set => _port = value;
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
                State = ConnectionState.Connecting;
                if (_wsa != null && _wsa.ReadyState == WebSocketState.Open) await DisconnectAsync();

                // Determine wss or ws
                string protocol = IsSecureConnection ? "wss" : "ws";

                // Build and create new connection
                _wsa = new WebSocketAsync(protocol + "://" + Host + "/ws/cli/", allowSelfSignedCert: true);

                // Start the connection
                Task connectTask = _wsa.ConnectAsync();

                // Create a ten second long connection timeout task
                Task timeoutTask = Task.Delay(10000);

                // Check whether the connection started before the timeout task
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

                    // Choose connected state
                    State = ConnectionState.Connected;
                }
                else
                {
                    // Close the connection if still open or connected
                    if (_wsa.ReadyState == WebSocketState.Open ||
                        _wsa.ReadyState == WebSocketState.Connecting) await DisconnectAsync();

                    // Update state
                    State = ConnectionState.Disconnected;
                    throw new TimeoutException("Timed out trying to connect");
                }
            }
            catch (WebSocketException wsx)
            {
                ConnectionError error = ConnectionError.Unknown;

                switch (wsx.Code)
                {
                    case CloseStatusCode.Normal:
                        break;
                    case CloseStatusCode.Away:
                        break;
                    case CloseStatusCode.ProtocolError:
                        break;
                    case CloseStatusCode.UnsupportedData:
                        break;
                    case CloseStatusCode.Undefined:
                        break;
                    case CloseStatusCode.NoStatus:
                        break;
                    case CloseStatusCode.Abnormal:
                        break;
                    case CloseStatusCode.InvalidData:
                        break;
                    case CloseStatusCode.PolicyViolation:
                        break;
                    case CloseStatusCode.TooBig:
                        break;
                    case CloseStatusCode.MandatoryExtension:
                        break;
                    case CloseStatusCode.ServerError:
                        break;
                    case CloseStatusCode.TlsHandshakeFailure:
                        break;
                }

                throw new ConnectionException(error, wsx);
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
        public override Task DisconnectAsync()
        {
            return Task.Run(() =>
            {
                if (_wsa != null && _wsa.ReadyState != WebSocketState.Closed) _wsa.CloseAsync(CloseStatusCode.Normal);
                State = ConnectionState.Disconnected;
            });
        }

        /// <summary>
        /// Reads data from connected device
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public override async Task<string> ReadLineAsync(CancellationToken ct, string delimiter = "\r\n")
        {
                string incoming_string = await _wsa.ReadAsync(ct, "\r\n");
                byte[] delimiter_bytes = _encoding.GetBytes(delimiter);
                byte[] incoming_bytes = _encoding.GetBytes(incoming_string);

                // If the buffer contains a delimiter, write it out
                if (CheckForDelimiter(incoming_bytes.ToList(), delimiter_bytes)) return incoming_string;
                else return "";
        }

        /// <summary>
        /// Sends data to connected device
        /// </summary>
        /// <param name="line"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public override async Task WriteLineAsync(string line, CancellationToken ct, string delimiter = "\r\n")
        {
            // Write data
            await Task.Run(() => _wsa.SendAsync(line + delimiter, SendCompleted));

        }

        private void SendCompleted(bool obj) { }

        /// <summary>
        /// Buffer the console buffer
        /// </summary>
        /// <returns></returns>
        public override async Task ClearBuffers()
        {
        }

        #endregion
    }
}
