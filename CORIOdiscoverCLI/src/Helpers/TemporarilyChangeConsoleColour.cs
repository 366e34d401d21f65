/*
 * Sets the console foreground colour for the lifetime of a using block, remembering the previous
 * colour and restoring it on Dispose.
 */
using System;

namespace CORIOdiscover.CLI.Helpers
{
    public class TemporarilyChangeConsoleColour :IDisposable
    {
        private ConsoleColor _foregroundColor;
        public TemporarilyChangeConsoleColour(ConsoleColor foregroundColor)
        {
            _foregroundColor = Console.ForegroundColor;
            Console.ForegroundColor = foregroundColor;
        }
        public void Dispose()
        {
            Console.ForegroundColor = _foregroundColor;
        }
    }
}
