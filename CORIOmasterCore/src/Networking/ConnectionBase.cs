/*
 * Base for line connections that has no transport of its own: subclasses connect, read and write
 * lines, clear buffers and set Name and State, which starts as Disconnected. It adds a helper that
 * looks for a delimiter inside a byte buffer.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CORIOmaster.Core.Networking
{
    public abstract class ConnectionBase : IConnection
    {
        public string Name { get; protected set; }

        public ConnectionState State { get; protected set; } = ConnectionState.Disconnected;

        public abstract Task ConnectAsync();

        public abstract Task DisconnectAsync();

        public abstract Task<string> ReadLineAsync(CancellationToken ct, string delimiter = "\r\n");

        public abstract Task WriteLineAsync(string line, CancellationToken ct, string delimiter = "\r\n");

        public abstract Task ClearBuffers();

        /// <summary>
        /// True when the buffer holds the delimiter's bytes anywhere.
        /// </summary>
        protected bool CheckForDelimiter(List<byte> buffer, byte[] delimiter)
        {
            // Tries every start where the whole delimiter still fits: a 5-byte buffer and a 2-byte
            // delimiter try starts 0 to 3; an empty delimiter matches at once.
            for (int start = 0; start + delimiter.Length <= buffer.Count; start++)
            {
                int i = 0;
                while (i < delimiter.Length && buffer[start + i] == delimiter[i])
                {
                    i++;
                }
                if (i == delimiter.Length)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
