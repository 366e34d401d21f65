/*
 * Walks a caller through the stages of a device firmware update using only timed delays and
 * events. PerformUpdate raises UpdateStateChanged for each stage, logs it, awaits a Task.Delay or
 * a private helper that just waits, and checks the cancellation token between stages. In the shown
 * code the bool-returning helpers return true, so the run ends by raising UpdateCompleted with
 * Done. The first login receives the public UserName and UserPassword properties, while the
 * restore login receives the credentials passed to the constructor. ProgressUpdated and
 * SendFileChanged are raised only through their protected helpers, which PerformUpdate does not
 * call.
 */
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CORIOdiscover
{
    /// <summary>
    /// Fake implementation of IUpdateManager for development/testing.
    /// Simulates the update process without actually communicating with a device.
    /// </summary>
    public class FakeUpdateManager : IUpdateManager, IDisposable
    {
        /// <summary>
        /// Held for the whole run; only its SerialNumber is read, and that value is not used
        /// further.
        /// </summary>
        private CORIODeviceInfo _deviceToUpdate;
        private string _updatePackagePath;

        public string UserName { get; set; }
        public string UserPassword { get; set; }

        public event EventHandler<ProgressEventArgs> ProgressUpdated;
        public event EventHandler<SendFileChangedArgs> SendFileChanged;
        public event EventHandler<UpdateEventArgs> UpdateCompleted;
        public event EventHandler<UpdateEventArgs> UpdateStateChanged;

        private Logger Logger { get; set; }
        /// <summary>
        /// This initial value is replaced in the constructor by adminUser, which then becomes the
        /// username for the restore-stage login.
        /// </summary>
        private string DefaultUserName { get; set; } = "admin";
        private string DefaultPassword { get; set; } = "<password>";
        /// <summary>
        /// Tag passed as the first argument of every Logger.Log call in this class.
        /// </summary>
        private readonly string UpdateCategory = "FAKE_UPDATE";

        /// <param name="deviceToUpdate">Device configuration to update</param>
        /// <param name="updatePackagePath">Update package (.gz) path</param>
        /// <param name="adminUser">Admin username</param>
        /// <param name="adminPassword">Admin password</param>
        /// <param name="logger">Logger instance</param>
        public FakeUpdateManager(
            CORIODeviceInfo deviceToUpdate,
            string updatePackagePath,
            string adminUser,
            string adminPassword,
            Logger logger
        )
        {
            Logger = logger;
            DefaultUserName = adminUser;
            DefaultPassword = adminPassword;
            _deviceToUpdate = deviceToUpdate;
            _updatePackagePath = updatePackagePath;
        }

        /// <param name="ct">Cancellation token for cancelling the update process</param>
        /// <param name="forceUpdate">Force updating the same device version</param>
        public async Task PerformUpdate(CancellationToken ct, bool forceUpdate = false)
        {
            // On the path taken here the delays add up to about 48.5 seconds: 3000 + 2000 + 2000 +
            // 5000 + 5000 + 5000 + 5000 + 5000 + 5000 + 2000 + 2000 + 2000 + 5000 + 500 ms.
            Logger.Log(UpdateCategory, "Update started", false);

            // Initial delay
            await Task.Delay(3000);

            OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.Login));
            Logger.Log(UpdateCategory, "Stage -> Check firmware compatibility", true);
            // UserName and UserPassword are forwarded exactly as they are when PerformUpdate
            // starts, so a caller must set them first if they matter; the helper ignores them and
            // only waits.
            await ReconnectToDeviceAndLogin(UserName, UserPassword, ct, false);

            var serialNumber = _deviceToUpdate.SerialNumber;

            // Fixed to true, so the backup stage and the restore branch below run.
            bool saveDeviceSettings = true;

            if (saveDeviceSettings)
            {
                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.BackupSettings));
                Logger.Log(UpdateCategory, "Stage -> Backup settings", true);
                await Task.Delay(2000);
                // Task.Delay is not given ct, so a cancel is noticed only here, after the full
                // wait, and reaches the caller as OperationCanceledException without raising
                // UpdateCompleted.
                ct.ThrowIfCancellationRequested();
            }

            // --- First update process ---
            OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.SendFileToDevice));
            Logger.Log(UpdateCategory, "Stage -> Send files to device", true);
            await Task.Delay(5000);
            ct.ThrowIfCancellationRequested();

            OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.UpdateFirmware));
            Logger.Log(UpdateCategory, "Stage -> Firmware update", true);
            await Task.Delay(5000);
            ct.ThrowIfCancellationRequested();
            
            // Waits another five seconds before moving on to network reconfiguration.
            await WaitForUpdateToComplete(ct);
            ct.ThrowIfCancellationRequested();

            OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.ReconfigureNetwork));
            Logger.Log(UpdateCategory, "Stage -> Reconfigure network", true);
            ct.ThrowIfCancellationRequested();
            ct.ThrowIfCancellationRequested();

            OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.UpdateMedia4KModules));
            Logger.Log(UpdateCategory, "Stage -> Update Media_4K modules", true);
            // Set only from the status check below; it decides between Done and DoneWithErrors at
            // the end.
            bool avipUpdateFailed = false;

            // The helper returns true after five seconds, so this branch runs.
            if (await UpdateMedia4KModules(ct))
            {
               Logger.Log(UpdateCategory, "Stage -> Update Media_4K modules -> Wait for AVIP update", true);
               
               ct.ThrowIfCancellationRequested();
               await WaitForUpdateToComplete(ct);
               ct.ThrowIfCancellationRequested();
               
               // True means the status became ready, so the flag is its inverse; here it stays
               // false.
               var avipUpdateStatus = await WaitForSystemUpdateStatusReady(ct);
               avipUpdateFailed = !avipUpdateStatus;
               
               Logger.Log(UpdateCategory, "Stage -> Update Media_4K modules -> AVIP update complete", true);
            }

            if (saveDeviceSettings)
            {
                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.RestoreBackup));
                Logger.Log(UpdateCategory, "Stage -> Restore backup", true);
                // Logs in with the credentials passed to the constructor rather than the UserName
                // and UserPassword properties used at the start.
                await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct);

                ct.ThrowIfCancellationRequested();
                await RestoreDeviceSettings(ct);

                ct.ThrowIfCancellationRequested();
                await RebootDevice(ct);
              
                ct.ThrowIfCancellationRequested();
                await WaitForDeviceReboot(ct);
            }
            else
            {
               // The user HAS NOT explicitly decided to save the settings.
               // However, it is necessary to still reset the admin timeout in any case!
               Logger.Log(UpdateCategory, "Stage -> Restore Admin timeout", true);

               await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct);

               ct.ThrowIfCancellationRequested();
               await ResetAdminTimeout(ct);

               await DoLogout(ct);
            }

            if (avipUpdateFailed)
            {
               // AppendLine("\n") writes the newline inside the string plus a line terminator, so
               // each of these calls leaves a blank line around the numbered steps.
               StringBuilder sb = new StringBuilder("One or more Streaming media and 4K input module failed to update");
               sb.AppendLine("\n");
               sb.AppendLine("\t1. Restart your CORIOmaster");
               sb.AppendLine("\t2. In CORIOgrapher check the status of each module");
               sb.AppendLine("\t3. If the update failed, start the update again in CORIOdiscover");
               sb.AppendLine("\n");
               sb.AppendLine("Select the ? button in CORIOgrapher for more help");
               // The failure text goes in FailReason so subscribers can show it along with the
               // DoneWithErrors state.
               OnUpdateCompleted(new UpdateEventArgs(UpdateStates.DoneWithErrors) { FailReason = sb.ToString() });
            }
            else
            {
               OnUpdateCompleted(new UpdateEventArgs(UpdateStates.Done));
            }
            
            // UpdateCompleted has already been raised, so this wait and the final log entry happen
            // after subscribers have seen the result.
            await Task.Delay(500);
            Logger.Log(UpdateCategory, "Update completed", false);
        }

        /// <summary>
        /// Invokes through the null-conditional operator, so raising with no subscribers does
        /// nothing; the method is virtual so subclasses can intercept each stage change.
        /// </summary>
        protected virtual void OnUpdateStateChanged(UpdateEventArgs args)
        {
            UpdateStateChanged?.Invoke(this, args);
        }

        protected virtual void OnUpdateCompleted(UpdateEventArgs args)
        {
            UpdateCompleted?.Invoke(this, args);
        }

        protected void OnProgressUpdated(ProgressEventArgs args)
        {
            ProgressUpdated?.Invoke(this, args);
        }

        protected void OnSendFilechanged(SendFileChangedArgs args)
        {
            SendFileChanged?.Invoke(this, args);
        }

        // ---- REST API Simulation Methods --------------------------------

        private async Task ReconnectToDeviceAndLogin(string username, string password, CancellationToken ct, bool saveAdminTimeout = false, bool clearAdminTimeout = true)
        {
            // None of the parameters are used; each simulation helper only waits its fixed time.
            await Task.Delay(2000); 
        }

        private async Task WaitForUpdateToComplete(CancellationToken ct)
        {
            await Task.Delay(5000);
        }

        private async Task<bool> UpdateMedia4KModules(CancellationToken ct)
        {
            await Task.Delay(5000);
            return true;
        }

        private async Task<bool> WaitForSystemUpdateStatusReady(CancellationToken ct)
        {
            await Task.Delay(5000);
            return true;
        }

        private async Task RestoreDeviceSettings(CancellationToken ct)
        {
            await Task.Delay(2000);
        }

        private async Task WaitForDeviceReboot(CancellationToken ct)
        {
            await Task.Delay(5000);
        }

        private async Task RebootDevice(CancellationToken ct)
        {
            await Task.Delay(2000);
        }

        private async Task ResetAdminTimeout(CancellationToken ct)
        {
            await Task.Delay(2000);
        }

        private async Task DoLogout(CancellationToken ct)
        {
            await Task.Delay(1000);
        }

        // ---- Dispose ------------------------------------------------
        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // Disposal only sets this flag, and repeated calls return here.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        private bool _disposed = false;

        ~FakeUpdateManager()
        {
            // Passes false so that a finalizer call does not take the managed-cleanup path.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
