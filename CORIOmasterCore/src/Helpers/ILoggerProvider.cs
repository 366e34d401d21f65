using System;

namespace CORIOmaster.Core.Helpers
{
    /// <summary>
    /// Where a Logger writes: a provider times the entries from StartLogger or the last ResetTimer.
    /// </summary>
    public interface ILoggerProvider : IDisposable
    {
        void StartLogger();

        void Log(string category, string message, bool resetTimer = false);

        void EndLog();

        void ResetTimer();
    }
}
