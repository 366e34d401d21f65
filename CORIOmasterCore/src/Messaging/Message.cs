using System.Collections.Generic;
using CORIOmaster.Core.Messaging.Errors;

namespace CORIOmaster.Core.Messaging
{
    public enum ResponseCode
    {
        None,
        Success,
        Failed,
    }

    /// <summary>
    /// One command and, once MessageProcessor has sent it, the device's reply: its lines, its errors
    /// and whether it failed.
    /// </summary>
    public abstract class Message
    {
        public virtual string CommandText { get; set; }

        public List<string> Response { get; } = new List<string>();

        public List<MessageError> Errors { get; } = new List<MessageError>();

        public bool HasErrors => Errors.Count > 0;

        public ResponseCode ResponseCode { get; set; }

        /// <summary>
        /// What the log shows of the command.
        /// </summary>
        public virtual string LogText => CommandText;
    }
}
