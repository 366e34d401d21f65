/*
 * Runs request and reply with a device over one IConnection. SendWaitResponseAsync lets one
 * command at a time register itself as pending, writes it and then waits. The read loop in
 * StartAsync splits what it reads into lines. Process gives each line to the registered handlers
 * first; otherwise it adds the line to the pending message as a value or an error, or on "!Done"
 * ends the wait. The pending message, its completion source and the ended flag are shared by both
 * sides under one lock. No reply can arrive unless StartAsync is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Messaging.Handlers;
using CORIOmaster.Core.Networking;

namespace CORIOmaster.Core.Messaging
{
    /// <summary>
    /// Sends one command at a time over its Connection and gathers the device's reply; StartAsync
    /// runs the loop that reads every line and hands lines outside a reply to the registered
    /// handlers.
    /// </summary>
    public class MessageProcessor
    {
        private const string Comms = "COMMS";

        private readonly Logger _logger;
        private readonly List<MessageHandler> _handlers = new List<MessageHandler>();
        /// <summary>
        /// Created with one slot, because replies carry nothing that ties them to their command;
        /// later senders wait their turn here.
        /// </summary>
        private readonly AsyncSemaphore _sending = new AsyncSemaphore(1);
        private readonly object _lock = new object();
        private CancellationTokenSource _cts;
        private Message _pending;
        /// <summary>
        /// Completed by Process on "!Done", or faulted by StartAsync's finally when reading ends.
        /// </summary>
        private TaskCompletionSource<bool> _reply;
        /// <summary>
        /// Set when the read loop ends, so a later send fails at once instead of waiting out the
        /// timeout.
        /// </summary>
        private bool _readingEnded;

        public MessageProcessor(Logger logger)
        {
            _logger = logger;
        }

        public IConnection Connection { get; set; }

        /// <summary>
        /// How long a reply may take, in milliseconds.
        /// </summary>
        public int ResponseTimeout { get; set; } = 15000;

        public void RegisterMessageHandler(MessageHandler handler)
        {
            _handlers.Add(handler);
        }

        /// <summary>
        /// Reads lines until stopped or the connection fails; a reply still awaited then fails with
        /// IOException.
        /// </summary>
        public async Task StartAsync()
        {
            // Each start makes a new token source, and StopAsync cancels the latest one.
            _cts = new CancellationTokenSource();
            _readingEnded = false;
            var ct = _cts.Token;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    var text = await Connection.ReadLineAsync(ct, CommandLanguage.Delimiter);
                    // One read can return several lines at once; empty pieces between adjacent
                    // delimiters are dropped.
                    foreach (var line in text.Split(new[] { CommandLanguage.Delimiter }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Process(line);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, cancellation included, ends the loop here and is not passed on to
                // the caller.
                Log($"Reading from {Connection.Name} ended: {ex.Message}");
            }
            finally
            {
                lock (_lock)
                {
                    _readingEnded = true;
                    // Faulting the awaited reply wakes its sender at once with IOException rather
                    // than at the timeout.
                    _reply?.TrySetException(new IOException($"The connection to {Connection.Name} was lost"));
                }
            }
        }

        public Task StopAsync()
        {
            _cts?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the command and completes when the device has ended its reply. Throws
        /// TimeoutException when no reply comes in time and IOException when the connection is lost.
        /// </summary>
        public async Task SendWaitResponseAsync(Message message)
        {
            await _sending.WaitAsync();
            try
            {
                // Without RunContinuationsAsynchronously, the sender's continuation could run
                // inside Process while the read loop still holds _lock.
                var reply = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                lock (_lock)
                {
                    // The check and the registration share one lock: if reading ends afterwards,
                    // its finally finds _reply and faults it.
                    if (_readingEnded || Connection == null || Connection.State != ConnectionState.Connected)
                    {
                        throw new IOException("Not connected to the device");
                    }
                    // Registered before the write, so reply lines that arrive right after the
                    // write find the pending message.
                    _pending = message;
                    _reply = reply;
                }
                Log("Send: " + message.LogText);
                try
                {
                    await Connection.WriteLineAsync(message.CommandText, CancellationToken.None, CommandLanguage.Delimiter);
                }
                catch (Exception ex) when (!(ex is IOException))
                {
                    // Write failures of other kinds are wrapped, so transport failures reach
                    // callers as IOException.
                    throw new IOException(ex.Message, ex);
                }

                // ResponseTimeout counts from the end of the write; the delay task is left to run
                // out on its own.
                if (await Task.WhenAny(reply.Task, Task.Delay(ResponseTimeout)) != reply.Task)
                {
                    throw new TimeoutException($"No reply from {Connection.Name} to {message.LogText}");
                }
                // The task has either succeeded or been faulted by the read loop; awaiting it
                // rethrows that IOException.
                await reply.Task;
                // A reply ended by "!Done" is Failed when it held at least one error line and
                // Success otherwise.
                message.ResponseCode = message.HasErrors ? ResponseCode.Failed : ResponseCode.Success;
                if (message.HasErrors)
                {
                    Log($"Errors: {string.Join("; ", message.Errors.Select(e => e.Code + " " + e.Description))}");
                }
            }
            finally
            {
                lock (_lock)
                {
                    // Cleared under the lock before the semaphore is released, so the next
                    // sender's registration never overlaps this one.
                    _pending = null;
                    _reply = null;
                }
                _sending.Release();
            }
        }

        private void Process(string line)
        {
            // Handlers are asked in registration order; a line one of them accepts never reaches
            // the pending message, and the result of Handle is ignored.
            var handler = _handlers.FirstOrDefault(h => h.CanHandle(line));
            if (handler != null)
            {
                try
                {
                    handler.Handle(line);
                }
                catch (Exception ex)
                {
                    Log($"Handling '{line}' failed: {ex.Message}");
                }
                return;
            }

            lock (_lock)
            {
                if (_pending == null)
                {
                    // With no command awaiting a reply, a line is only logged.
                    Log("Unexpected: " + line);
                }
                else if (line == CommandLanguage.EndOfReply)
                {
                    _reply.TrySetResult(true);
                }
                else if (CommandLanguage.TryParseError(line, out var error))
                {
                    // "!Error -132 Invalid user name or password" gives code -132 with that
                    // description; lines keep being collected until "!Done".
                    _pending.Errors.Add(error);
                }
                else
                {
                    _pending.Response.Add(line);
                }
            }
        }

        private void Log(string message)
        {
            // With no logger given, nothing is logged.
            _logger?.Log(Comms, message);
        }
    }
}
