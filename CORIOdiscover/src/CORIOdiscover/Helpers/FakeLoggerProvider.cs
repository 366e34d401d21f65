using CORIOmaster.Core.Helpers;

namespace CORIOdiscover.Helpers
{
    /// <summary>
    /// Logger provider
    /// </summary>
    public class FakeLoggerProvider : ILoggerProvider
    {
        /// <summary>
        /// Stops and potentially writes to file
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// End of method timing
        /// </summary>
        public void EndLog()
        {
        }

        /// <summary>
        /// Writes to stream and buffer
        /// </summary>
        /// <param name="category"></param>
        /// <param name="message"></param>
        /// <param name="resetTimer"></param>
        public void Log(string category, string message, bool resetTimer = false)
        {
        }

        /// <summary>
        /// t = 0
        /// </summary>
        public void ResetTimer()
        {
        }

        /// <summary>
        /// Instantiates timing and file buffering
        /// </summary>
        public void StartLogger()
        {
        }
    }
}
