using CORIOmaster.Core.Helpers;
using System;
using System.IO;

namespace CORIOdiscover.Helpers
{
    public class LoggerProvider : ILoggerProvider, IDisposable
    {
        protected string UsageFilePath { get; set; }

        // This private (mutable) member variable holds the private file handle. Initially there
        // isn't a file handle so the value is null. When a file handle is required one is
        // allocated. The file handle variable is private because we don't want attached code to
        // manage the content of this file
        private StreamWriter _logfile = null;

        // Start time used to compute the elapsed time of each entry
        public DateTime TimerStartUtc { get; set; }

        /// <summary>
        /// Must run before Log or EndLog, since WriteEntry opens the path that this sets.
        /// </summary>
        public void StartLogger()
        {
            // The timer is set before the header, so the header entries show an elapsed time near
            // 0.00.
            TimerStartUtc = DateTime.UtcNow;
            OneTimeWriteHeader();
        }

        #region Utility functions

        private void OneTimeWriteHeader()
        {
            GenerateLogFileName();
            GenerateLogFileHeader();
        }

        #region Log File generation functions

        protected virtual void GenerateLogFileName()
        {
            // Build the file path and the file name

            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Put the filepath together. Make sure folder exists
            string path = System.IO.Path.Combine(folder, "CORIOdiscover");
            System.IO.Directory.CreateDirectory(path);

            int nNumber = 0;

            while (true)
            {
                // Try to get a file that doesn't exist.

                // make the filename
                try
                {
                    // The first try is CORIOdiscover.log, then CORIOdiscover1.log,
                    // CORIOdiscover2.log and so on.
                    UsageFilePath = System.IO.Path.Combine(path, "CORIOdiscover" + (nNumber == 0 ? "" : nNumber.ToString()) + ".log");

                    if (File.Exists(UsageFilePath))
                    {
                        // Deleting means each run starts a fresh file. If the delete throws, for
                        // example because another process holds the file, the catch moves on to
                        // the next number.
                        File.Delete(UsageFilePath);
                    }
                    break;
                }
                catch
                {
                }

                nNumber++;
            }
        }

        private void GenerateLogFileHeader()
        {
            // Generate a file header for the log
            WriteEntry(String.Format("{0}", Environment.NewLine));
            WriteEntry(String.Format("*** Logger Started at {0}{1}", DateTime.UtcNow, Environment.NewLine));
            WriteEntry(String.Format("*** Version: {0}{1}", App.Version, Environment.NewLine));
            WriteEntry(String.Format("{0}", Environment.NewLine));
        }

        #endregion

        public void Log(string category, string message, bool resetTimer = false)
        {
            if (resetTimer)
            {
                // The reset happens before the write, so this entry shows an elapsed time near
                // 0.00.
                ResetTimer();
            }
            WriteEntry(String.Format("{0}: {1}{2}", category, message, Environment.NewLine));
        }

        public void EndLog()
        {
            WriteEntry(String.Format("*** Logger Stopped at {0}", DateTime.UtcNow));
        }

        public void ResetTimer()
        {
            // Reset the starting time for timer intervals
            TimerStartUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The file opens on the first entry. The open is outside the try, so only write failures
        /// are ignored.
        /// </summary>
        private void WriteEntry(string entry)
        {
            // Open the file
            if (_logfile == null)
            {
                // FileShare.ReadWrite lets other programs read the log while it is open.
                FileStream fs1 = new FileStream(UsageFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                _logfile = new StreamWriter(fs1);
                // Each entry reaches the disk at once, even if Dispose never runs.
                _logfile.AutoFlush = true;
            }

            // annotate the string and then write the result to the file
            string pentry = PrependWithTime(entry);
            try
            {
                _logfile.Write(pentry);
            }
            catch
            {
                // do nothing, we don't care too much about this situation
            }
        }

        private string PrependWithTime(string input)
        {
            // Compute the elapsed time in seconds
            double elapsed = (DateTime.UtcNow - TimerStartUtc).TotalSeconds;

            // Format into date/time string
            return String.Format("{0} {1,6:0.00} {2}", DateTime.Now, elapsed, input);
        }

        #endregion

        #region Destructors

        ~LoggerProvider()
        {
            try
            {
                // Do not re-create Dispose clean-up code here. Calling Dispose(false) is
                // optimal in terms of readability and maintainability.
                Dispose(false);
            }
            catch
            {
                // Do nothing
            }
        }

        #endregion

        #region IDisposable Support
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose of any other "insteresting" objects
                    _logfile?.Close();
                    _logfile = null;
                }
                // Indicate that the instance has been disposed.
                disposed = true;
            }
        }

        #endregion
    }
}
