/*
 * Carries a ConnectionError reason; its message is the inner exception's, or the reason's name
 * when none is given.
 */
using System;

namespace CORIOmaster.Core.Networking
{
    public class ConnectionException : Exception
    {
        public ConnectionError ConnectionError { get; }

        public ConnectionException(ConnectionError connectionError, Exception innerException)
            : base(innerException?.Message ?? connectionError.ToString(), innerException)
        {
            ConnectionError = connectionError;
        }
    }
}
