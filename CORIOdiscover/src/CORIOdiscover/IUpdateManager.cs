/*
 * Declares the update steps and the contract of an update runner. Credentials are set through
 * properties, and PerformUpdate runs asynchronously under a cancellation token. It reports
 * progress, file transfer, state changes and completion through events. The runner is disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CORIOdiscover
{
    public enum UpdateStates
    {
        Login,
        CheckFileName,
        BackupSettings,
        SendFileToDevice,
        UpdateFirmware,
        ReconfigureNetwork,
        UpdateMedia4KModules,
        RestoreBackup,
        ReturnToStandby,
        Done,
        DoneWithErrors,
        Failed,
        CheckFileVersion,
        Cancelled,
    }
    public interface IUpdateManager : IDisposable
    {
        string UserName { get; set; }
        string UserPassword { get; set; }
        event EventHandler<ProgressEventArgs> ProgressUpdated;
        event EventHandler<SendFileChangedArgs> SendFileChanged;
        event EventHandler<UpdateEventArgs> UpdateCompleted;
        event EventHandler<UpdateEventArgs> UpdateStateChanged;

        Task PerformUpdate(CancellationToken ct, bool forceUpdate = false);
    }
}
