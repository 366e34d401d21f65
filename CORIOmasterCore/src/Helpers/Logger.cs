/*
 * Passes each start, log, timer-reset and end call, with its arguments unchanged, to a logger
 * provider that does the actual work. The provider can be replaced at any time through its
 * settable property.
 */
namespace CORIOmaster.Core.Helpers
{
    public class Logger
    {
        public Logger(ILoggerProvider loggerProvider)
        {
            LoggerProvider = loggerProvider;
        }

        public ILoggerProvider LoggerProvider { get; set; }

        public void StartLogger()
        {
            LoggerProvider.StartLogger();
        }

        public void Log(string category, string message, bool resetTimer = false)
        {
            LoggerProvider.Log(category, message, resetTimer);
        }

        public void EndLog()
        {
            LoggerProvider.EndLog();
        }

        public void ResetTimer()
        {
            LoggerProvider.ResetTimer();
        }
    }
}
