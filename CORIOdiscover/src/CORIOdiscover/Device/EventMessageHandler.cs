/*
 * Matches incoming text lines that start with "!Event " (with the trailing space) and passes the
 * given callback to the MessageHandler base.
 */
using System;
using CORIOmaster.Core.Messaging.Handlers;

namespace CORIOdiscover.Device
{
    public class EventMessageHandler : MessageHandler
    {
        public EventMessageHandler(Func<string, bool> handler) : base(handler) { }

        public override bool CanHandle(string line)
        {
            return line.StartsWith("!Event ");
        }
    }
}
