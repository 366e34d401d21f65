using System;

namespace CORIOmaster.Core.Messaging.Handlers
{
    /// <summary>
    /// Takes the lines that arrive outside a reply, such as events: MessageProcessor hands each
    /// line to the first registered handler whose CanHandle takes it.
    /// </summary>
    public abstract class MessageHandler
    {
        private readonly Func<string, bool> _handler;

        protected MessageHandler(Func<string, bool> handler)
        {
            _handler = handler;
        }

        public abstract bool CanHandle(string line);

        public bool Handle(string line)
        {
            return _handler(line);
        }
    }
}
