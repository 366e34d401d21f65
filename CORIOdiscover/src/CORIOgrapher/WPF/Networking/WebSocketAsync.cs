using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using WebSocketSharp;

namespace CORIOgrapher.WPF.Networking
{
    public class WebSocketAsync
    {
        private WebSocket _ws;

        private TaskCompletionSource<bool> _connectTcs;
        private TaskCompletionSource<bool> _closeTcs;
        private TaskCompletionSource<String> _readTcs;

        private SemaphoreSlim _reading = new SemaphoreSlim(0, 1);
        private Queue<String> _data = new Queue<String>();
        private Encoding _encoding = Encoding.UTF8;

        public WebSocketAsync(String url, bool allowSelfSignedCert = false)
        {
            _ws = new WebSocket(url);
            _ws.OnMessage += new EventHandler<MessageEventArgs>(_ws_OnMessage);
            _ws.OnOpen += _ws_OnOpen;
            _ws.OnClose += _ws_OnClose;
            _ws.OnError += _ws_OnError;
            // The library refuses an SSL configuration for a ws:// address.
            if (_ws.IsSecure)
            {
                _ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                _ws.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => {
                    if (allowSelfSignedCert) {
                        return true;
                    }       
                    return sslPolicyErrors == SslPolicyErrors.None; 
                };
            }
        }

        void _ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
        }

        private void _ws_OnOpen(object sender, EventArgs e)
        {
            _connectTcs.SetResult(true);
            _connectTcs = null;
        }

        private async void _ws_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                // Waits for a read, however long; a cancelled read leaves the message for the next
                await _reading.WaitAsync();
                // Ignores data that is not text, and leaves the read to the next message
                if (e.IsText)
                {
                    _readTcs.SetResult(e.Data);
                }
                else
                {
                    _reading.Release();
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void _ws_OnClose(object sender, CloseEventArgs e)
        {
            if (_closeTcs != null)
            {
                _closeTcs.SetResult(e.WasClean);
                _ws.OnClose -= _ws_OnClose;
                _ws.OnOpen -= _ws_OnOpen;
                _ws.OnMessage -= _ws_OnMessage;
                _closeTcs = null;
            }

            if (_connectTcs != null)
            {
                _connectTcs.SetException(new Exception($"{e.Reason} ({e.Code})"));
            }

            // A read still waiting fails, as no message follows the close
            if (_reading.Wait(0))
            {
                _readTcs.TrySetException(new IOException($"The connection closed: {e.Reason} ({e.Code})"));
            }
        }

        public Task ConnectAsync()
        {
            // The caller goes on after OnOpen has returned: a message that arrives while the library
            // is still in OnOpen is never handed on, nor is any after it.
            _connectTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Task.Run(() => _ws.Connect());
            return _connectTcs.Task;
        }

        public async Task SendAsync(String dataToSend, Action<bool> sendComplete)
        {
            await Task.Run(() => _ws.Send(dataToSend));
        }

        public Task<String> ReadAsync(CancellationToken ct, String delimiter = "\r\n")
        {
            var readTcs = _readTcs = new TaskCompletionSource<String>();
            _reading.Release();
            // A cancelled read takes its permit back, unless a message has taken it already
            var cancelled = ct.Register(() =>
            {
                if (_reading.Wait(0))
                {
                    readTcs.TrySetCanceled(ct);
                }
            });
            readTcs.Task.ContinueWith(t => cancelled.Dispose());
            return readTcs.Task;
        }

        public Task CloseAsync(CloseStatusCode closeCode)
        {
            _closeTcs = new TaskCompletionSource<bool>();
            Task.Run(() => _ws.Close(closeCode));
            return _closeTcs.Task;
        }

        public WebSocketState ReadyState
        {
            get
            {
                return _ws.ReadyState;
            }
        }
    }
}
