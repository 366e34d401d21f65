/*
 * Exception signalling that a backup to an SD card failed; it carries a default message or a
 * caller-supplied message and inner exception.
 */
using System;

namespace CORIOdiscover.Device
{
    internal class BackupToSDCardFailedException : Exception
    {
        /// <summary>
        /// Chains to the message-only constructor with fixed default text.
        /// </summary>
        public BackupToSDCardFailedException() : this("Backup To SD Card failed")
        {
        }

        public BackupToSDCardFailedException(string message) : base(message)
        {
        }

        public BackupToSDCardFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
