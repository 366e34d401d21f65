using System;

namespace CORIOdiscover
{
    /// <summary>
    /// A stage that an update reached, with the reason when it failed.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(UpdateStates updateState)
        {
            UpdateState = updateState;
        }

        public UpdateStates UpdateState { get; }

        public string FailReason { get; set; }

        public bool HasErrors => !string.IsNullOrEmpty(FailReason);
    }

    /// <summary>
    /// How far the file being sent has got: a percentage and a text such as "(2500/10000 Kb)".
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double progressPercentage, string progressStatus)
        {
            ProgressPercentage = progressPercentage;
            ProgressStatus = progressStatus;
        }

        public double ProgressPercentage { get; }

        public string ProgressStatus { get; }
    }

    /// <summary>
    /// The file of the update package that starts being sent.
    /// </summary>
    public class SendFileChangedArgs : EventArgs
    {
        public SendFileChangedArgs(string fileName, long fileLength, int currentFileNumber, int totalFiles)
        {
            FileName = fileName;
            FileLength = fileLength;
            CurrentFileNumber = currentFileNumber;
            TotalFiles = totalFiles;
        }

        public string FileName { get; }

        public long FileLength { get; }

        public int CurrentFileNumber { get; }

        public int TotalFiles { get; }
    }

    /// <summary>
    /// The device did not come back after a restart. Like CORIOUpdateException, the text is kept in
    /// ErrorMessage.
    /// </summary>
    public class CORIODeviceRebootException : Exception
    {
        public string ErrorMessage { get; set; }

        public CORIODeviceRebootException(string message)
        {
            ErrorMessage = message;
        }
    }
}
