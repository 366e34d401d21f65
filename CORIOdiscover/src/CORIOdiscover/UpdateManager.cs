/*
 * Runs a complete firmware update of one networked device. It can wake the device from standby,
 * then logs in and checks the firmware file against the installed version and model. It can back
 * up settings first, then uploads every entry of a zip package over TFTP and triggers the update.
 * It then waits for the reboot and for an optional media-module update before restoring settings,
 * the admin timeout and standby. PerformUpdate is the public entry point and calls the private
 * steps in a fixed order, all sharing the _deviceComms connection. Waits on device progress depend
 * on FirmwareUpdateState and ConnectionState of the shared device info being changed by code
 * outside this class, and on device events completing TaskCompletionSource fields.
 */
using CodePlex.JPMikkers.TFTP.Client;
using CORIOdiscover.Core.Device;
using CORIOdiscover.Device;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Extensions;
using CORIOmaster.Core.Device;
using CORIOcontrol.Shared.DeviceManagement;
using CORIOdiscover.Variants;
using CORIOdiscover.ViewModels;
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CORIOdiscover
{
    /// <summary>
    /// Holds the state of one update run; fields such as the stored admin timeout, DeviceMenuName
    /// and _avipUpdateFailed carry values from one step of PerformUpdate to a later one.
    /// </summary>
    public class UpdateManager : IDisposable, IUpdateManager
    {
        #region Variables
        /// <summary>
        /// The standard TFTP port, used as the device endpoint for every file upload in
        /// SendFilesToDevice.
        /// </summary>
        private const int Port = 69;
        /// <summary>
        /// Seconds; when no READY or UPDATEFAILED event arrives within this time, the module wait
        /// returns false and the run ends as DoneWithErrors.
        /// </summary>
        private const int AVIPTimeoutDuration = 720; // 4K module updates can be quite long duration depending on number of modules and downstream displays.
        /// <summary>
        /// Seconds WaitForPowermodeResumed allows for a RESUMED event; without one PerformUpdate
        /// throws and reports Failed.
        /// </summary>
        private const int PowermodeResumeTimeoutDuration = 30;
        /// <summary>
        /// The live device info: this class writes its network fields and FirmwareUpdateState, and
        /// polls its ConnectionState and FirmwareUpdateState.
        /// </summary>
        private CORIODeviceInfo _deviceToUpdate;
        /// <summary>
        /// Copy taken in the constructor before any step runs, so ReconfigureNetworkSettings can
        /// put back the network settings the device had before the update.
        /// </summary>
        private CORIODeviceInfo _originalDeviceInfo;
        private bool _saveDeviceSettings;
        private string _updatePackagePath;
        private DeviceController _deviceComms;
        /// <summary>
        /// Completed by the event handler with true on READY or false on UPDATEFAILED; a new one is
        /// created for each wait.
        /// </summary>
        private TaskCompletionSource<bool> _avipUpdateTcs;
        /// <summary>
        /// Set from the module wait result and read at the end to choose DoneWithErrors over Done;
        /// cleared after a run that reaches the end.
        /// </summary>
        private bool _avipUpdateFailed = false;
        private TaskCompletionSource<bool> _powermodeResumeTcs;
        /// <summary>
        /// Used for every login except the compatibility login; the constructor that takes an admin
        /// user replaces both values.
        /// </summary>
        private string DefaultUserName { get; set; } = "admin";
        private string DefaultPassword { get; set; } = "adminpw";
        private readonly string UpdateCategory = "UPDATE";

        /// <summary>
        /// Tried first when reading Software_Version; when that read returns null, DeviceMenuName
        /// falls back to "Device".
        /// </summary>
        private readonly string DefaultDeviceMenuName = "CORIOmax"; // Use "Device" for backwards compatiblity until update cycle moves to CORIOmax.
        private string DeviceMenuName { get; set; }
        private Logger Logger { get; set; }
        /// <summary>
        /// Filled by StoreAdminTimeout and written back by ResetAdminTimeout; stays 300 when the
        /// stored read cannot be parsed as an integer.
        /// </summary>
        private int _currentAdminTimeout = 300;
        /// <summary>
        /// When true, standby is switched back on at the end of a run and also after the user
        /// declines the version prompt.
        /// </summary>
        private bool _returnToStandby = false;

        private int _maxWaitRetires = 30; // reboot possibility of lockup
        /// <summary>
        /// Milliseconds to wait before the first ConnectionState check in WaitForDeviceReboot (120
        /// s).
        /// </summary>
        private int _waitForRebootInitialWait = 120000;
        private int _waitForRebootMS = 30000;

        /// <summary>
        /// Gate in UpdateMedia4KModules: below this API version the module update is not started.
        /// </summary>
        private Version MinimumSupportedAVIPAPIVersion = new Version("4.3.7133"); // version on device must be equal to or greater than this version
        /// <summary>
        /// Gate in WaitForSystemUpdateStatusReady: below this API version no event is registered
        /// and the wait result is false.
        /// </summary>
        private Version MinimumSupportedAVIPUpdateStatusAPIVersion = new Version("4.4.7513"); // version on device must be equal to or greater than this version
        #endregion

        public event EventHandler<UpdateEventArgs> UpdateStateChanged;
        public event EventHandler<UpdateEventArgs> UpdateCompleted;

        public event EventHandler<ProgressEventArgs> ProgressUpdated;
        public event EventHandler<SendFileChangedArgs> SendFileChanged;

        /// <summary>
        /// Text of the last version prompt, set by PromptMessage just before it raises
        /// CheckFileVersion so handlers can display it.
        /// </summary>
        public string strCurrentFirmwareMsg = "";
        /// <summary>
        /// Read by PromptMessage right after the CheckFileVersion handlers return, so a handler
        /// must set it before returning; true stops the update as Cancelled.
        /// </summary>
        public bool bCancel = false;

        /// <summary>
        /// Used only for the first login in PerformUpdate, which stores and clears the admin
        /// timeout; all later logins use DefaultUserName and DefaultPassword.
        /// </summary>
        public string UserName { get; set; }
        public string UserPassword { get; set; }

        /// <summary>
        /// Each of the event raisers invokes its event synchronously on the caller's thread and
        /// does nothing when no handler is attached; PromptMessage relies on this to read bCancel
        /// afterwards.
        /// </summary>
        protected virtual void OnUpdateStateChanged(UpdateEventArgs args)
        {
            if (UpdateStateChanged != null)
            {
                UpdateStateChanged(this, args);
            }
        }

        protected virtual void OnUpdateCompleted(UpdateEventArgs args)
        {
            if (UpdateCompleted != null)
            {
                UpdateCompleted(this, args);
            }
        }
        protected void OnProgressUpdated(ProgressEventArgs args)
        {
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, args);
            }
        }

        protected void OnSendFilechanged(SendFileChangedArgs args)
        {
            if (SendFileChanged != null)
            {
                SendFileChanged(this, args);
            }
        }

        /// <summary>
        /// Constructor specifying a custom admin username and password
        /// </summary>
        public UpdateManager(CORIODeviceInfo deviceToUpdate, string updatePackagePath, bool saveDeviceSettings,
            string adminUser, string adminPassword, Logger logger, bool returnToStandby = false)
           : this (deviceToUpdate, updatePackagePath, saveDeviceSettings, logger, returnToStandby)
        {
            // Assigned after the chained constructor has run, so these replace the default
            // credentials for every later login.
            DefaultUserName = adminUser;
            DefaultPassword = adminPassword;
        }


        /// <summary>
        /// Constructor using the default admin username and password
        /// </summary>
        public UpdateManager(CORIODeviceInfo deviceToUpdate, string updatePackagePath, bool saveDeviceSettings, Logger logger, bool returnToStandby = false)
        {
            Logger = logger;
            _deviceToUpdate = deviceToUpdate;
            // A copy, so later changes to _deviceToUpdate do not alter the saved network settings.
            _originalDeviceInfo = new CORIODeviceInfo(deviceToUpdate);
            _saveDeviceSettings = saveDeviceSettings;
            _updatePackagePath = updatePackagePath;
            // This first controller is not connected here; the first reconnect disposes it and
            // opens a new one.
            _deviceComms = new DeviceController(_deviceToUpdate, Logger);
            _returnToStandby = returnToStandby;

        }

        /// <summary>
        /// Started and reset around each file upload on the worker thread; Reset also stops it, so
        /// each file is timed from zero.
        /// </summary>
        Stopwatch fileTransferDuration = new Stopwatch();

        #region Public Methods
        /// <summary>
        /// Handled failures never escape: a reboot timeout becomes UpdateCompleted with
        /// DoneWithErrors, a CORIOUpdateException, IOException or other exception becomes
        /// UpdateStateChanged with Failed, and cancellation ends the run with no event at all.
        /// forceUpdate skips the compatibility check and its prompt.
        /// </summary>
        public async Task PerformUpdate(CancellationToken ct, bool forceUpdate = false)
        {
            Logger.Log(UpdateCategory, "Update started", false);

            try
            {
                // ExitStandbyModeAsync always returns true, so the power-resume wait always
                // follows; no RESUMED event within 30 s aborts the run as Failed.
                if (_deviceToUpdate.IsStandbyMode)
                {
                    Logger.Log(UpdateCategory, "Device in standby", true);
                    if (await ExitStandbyModeAsync(ct))
                    {
                        if (await WaitForDeviceToExitStandby(ct) == false)
                        {
                            throw new CORIOUpdateException("Device could not exit standby mode");
                        }
                    }
                }

                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.Login));

                Logger.Log(UpdateCategory, "Stage -> Check firmware compatibility", true);

                // This login stores Admin_Timeout and then clears it to 0. The stored value is
                // written back near the end of the update.
                await ReconnectToDeviceAndLogin(UserName, UserPassword, ct, true);
                // Read from the shared device info right after login; null, empty or the single
                // rejected constant stops the run before anything on the device changes.
                string serialNumber = _deviceToUpdate.SerialNumber;

                if (!IsSerialNumberValid(serialNumber))
                {
                    throw new CORIOUpdateException("Invalid Serial Number");
                }

                // Probes which menu exists; the result is reused by the firmware check and by
                // UpdateFimrware through DeviceMenuName.
                var modelProperty = await _deviceComms.GetPropertyAsync(DefaultDeviceMenuName, "Software_Version", true);
                DeviceMenuName = (modelProperty == null) ? "Device" : DefaultDeviceMenuName;

                if (!forceUpdate)
                {
                    OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.CheckFileName));
                    // data exchange for firmwareupdate file check is done in prompt message to handle async request
                    bool shouldContinue = await ValidateCompatibilityOfFirmwareFile(_updatePackagePath, ct);

                    // A declined prompt is not an error: the device optionally returns to standby
                    // and UpdateCompleted reports Cancelled.
                    if (!shouldContinue)
                    {
                        if (_returnToStandby)
                            await ReturnToStandby(ct);

                        OnUpdateCompleted(new UpdateEventArgs(UpdateStates.Cancelled));
                        return;
                    }
                }


                // The backup is taken before any file is sent; the matching restore happens in the
                // later _saveDeviceSettings branch.
                if (_saveDeviceSettings)
                {
                    OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.BackupSettings));
                    Logger.Log(UpdateCategory, "Stage -> Backup settings", true);
                    await BackupDeviceSettings(ct);
                    ct.ThrowIfCancellationRequested();
                }

                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.SendFileToDevice));
                Logger.Log(UpdateCategory, "Stage -> Send files to device", true);

                await SendFilesToDevice(ct);
                ct.ThrowIfCancellationRequested();

                // Force delay between sending files and firmware update. Seeing control server unavailable issues otherwise
                await Task.Delay(5000);

                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.UpdateFirmware));
                Logger.Log(UpdateCategory, "Stage -> Firmware update", true);

                // Once the update is triggered the connection is disposed, and the following wait
                // only polls FirmwareUpdateState until outside code clears it.
                await UpdateFimrware(ct);
                ct.ThrowIfCancellationRequested();
                _deviceComms.Dispose();
                _deviceComms = null;

                await WaitForUpdateToComplete(ct);
                ct.ThrowIfCancellationRequested();

                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.ReconfigureNetwork));
                Logger.Log(UpdateCategory, "Stage -> Reconfigure network", true);
                // Writes back the pre-update address settings and applies them through
                // CORIODeviceManager, so the reboot wait can see the device at its original
                // address.
                ReconfigureNetworkSettings();
                ct.ThrowIfCancellationRequested();

                // On timeout this throws CORIODeviceRebootException, which PerformUpdate reports
                // as DoneWithErrors.
                await WaitForDeviceReboot(ct);
                ct.ThrowIfCancellationRequested();


                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.UpdateMedia4KModules));
                Logger.Log(UpdateCategory, "Stage -> Update Media_4K modules", true);
                // True only when a module update was started; matrix models and devices below the
                // minimum API version return false and skip the wait.
                if (await UpdateMedia4KModules(ct))
                {
                    Logger.Log(UpdateCategory, "Stage -> Update Media_4K modules -> Wait for AVIP update", true);
                    ct.ThrowIfCancellationRequested();

                    // Same pattern as the main update: drop the connection, wait for
                    // FirmwareUpdateState to be cleared, then reconnect inside
                    // WaitForSystemUpdateStatusReady.
                    _deviceComms.Dispose();
                    _deviceComms = null;
                    await WaitForUpdateToComplete(ct);
                    ct.ThrowIfCancellationRequested();

                    var media4KAVIPUpdateReady = await WaitForSystemUpdateStatusReady(ct);
                    // Any result other than READY (timeout, UPDATEFAILED, cancelled delay or an
                    // API version below the status minimum) marks the modules as failed, but the
                    // restore steps still run.
                    _avipUpdateFailed = !media4KAVIPUpdateReady;

                    Logger.Log(UpdateCategory, "Stage -> Update Media_4K modules -> AVIP update complete", true);
                }

                if (_saveDeviceSettings)
                {                    
                    OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.RestoreBackup));
                    Logger.Log(UpdateCategory, "Stage -> Restore backup", true);

                    // This login clears the admin timeout again without storing it, so
                    // _currentAdminTimeout still holds the value read at the first login.
                    await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct);
                    ct.ThrowIfCancellationRequested();

                    await RestoreDeviceSettings(ct);
                    ct.ThrowIfCancellationRequested();
                    // The backup was taken with the admin timeout cleared
                    await ResetAdminTimeout(ct);

                    // Restart after the restore and the timeout write, then wait again for the
                    // device to report Connected.
                    await RebootDevice(ct);
                    ct.ThrowIfCancellationRequested();

                    await WaitForDeviceReboot(ct);
                }
                else
                {
                    // restore the admin timeout 
                    Logger.Log(UpdateCategory, "Stage -> Restore Admin timeout", true);

                    await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct);
                    ct.ThrowIfCancellationRequested();
                    await ResetAdminTimeout(ct);

                    await DoLogout(ct);
                }


                if (_returnToStandby)
                {
                    OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.ReturnToStandby));
                    Logger.Log(UpdateCategory, "Stage -> Re-enable standby mode", true);

                    await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct);
                    ct.ThrowIfCancellationRequested();

                    await ReturnToStandby(ct);
                    await DoLogout(ct);
                }

                // The failure text lists recovery steps for the user and goes out as FailReason of
                // DoneWithErrors.
                if (_avipUpdateFailed == true)
                {
                    StringBuilder sb = new StringBuilder("One or more Streaming media and 4K input module failed to update");
                    sb.AppendLine("\n");
                    sb.AppendLine("\t1. Restart your CORIOmaster");
                    sb.AppendLine("\t2. In CORIOgrapher check the status of each module");
                    sb.AppendLine("\t3. If the update failed, start the update again in CORIOdiscover");
                    sb.AppendLine("\n");
                    sb.AppendLine("Select the ? button in CORIOgrapher for more help");
                    OnUpdateCompleted(new UpdateEventArgs(UpdateStates.DoneWithErrors) { FailReason = sb.ToString() });
                }
                else
                {
                    OnUpdateCompleted(new UpdateEventArgs(UpdateStates.Done));
                }

				Logger.Log(UpdateCategory, "Update completed", false);

                await Task.Delay(500);
                _deviceComms.Disconnect();
                // Cleared so a later run on the same instance does not inherit the failure.
                _avipUpdateFailed = false;
            }
            catch (CORIODeviceRebootException ex)
            {
                // A reboot timeout counts as completed with errors, not as Failed, and goes to
                // UpdateCompleted instead of UpdateStateChanged.
                OnUpdateCompleted(new UpdateEventArgs(UpdateStates.DoneWithErrors) { FailReason = ex.ErrorMessage });
            }
            catch (CORIOUpdateException ex)
            {
                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.Failed) { FailReason = ex.ErrorMessage });
            }
            catch (System.IO.IOException ex)
            {
                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.Failed) { FailReason = "Communcation with device failed: " + ex.Message });
            }
            catch (OperationCanceledException)
            {
                // Actually cancelled
            }
            catch (Exception ex)
            {
                OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.Failed) { FailReason = "Update failed: " + ex.Message });
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Connects without logging in: waits 1.5 s and opens a new controller; on any exception
        /// waits 3 s and tries once more, and a second failure becomes a CORIOUpdateException
        /// carrying the inner message.
        /// </summary>
        private async Task ReconnectToDevice()
        {
            var loginFailed = false;

            try
            {
                await Task.Delay(1500);
                await ReopenDeviceComms();
            }
            catch (Exception)
            {
                loginFailed = true;
            }

            // retry login if initial attempt failed
            if (loginFailed)
            {
                try
                {
                    await Task.Delay(3000);
                    await ReopenDeviceComms();
                }
                catch (Exception ex)
                {
                    throw new CORIOUpdateException("Could not connect to device (" + ex?.Message + ")");
                }
            }
        }

        /// <summary>
        /// Up to three rounds of reconnect and login. The counter is increased before each try, so
        /// after a third failure the loop ends; every failure sets lastException, so a run with no
        /// success always rethrows the last error.
        /// </summary>
        private async Task ReconnectToDeviceAndLogin(string username, string password, CancellationToken ct, bool saveAdminTimeout = false, bool clearAdminTimeout = true)
        {
            const int MaxLoginAttempts = 3;
            var random = new Random();
            var loginSuccess = false;
            var loginAttempts = 1;
            Exception lastException = null;

            while (loginAttempts <= MaxLoginAttempts)
            {
                if (loginAttempts > 1)
                {
                    // Random.Next excludes its upper bound, so the pause before a retry is 3 to 6
                    // whole seconds.
                    await Task.Delay(TimeSpan.FromSeconds(random.Next(3, 7)));
                }
                
                loginAttempts++;

                try
                {
                    await ReconnectToDevice();
                    await DoLogin(username, password, ct, saveAdminTimeout, clearAdminTimeout);
                    loginSuccess = true;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    continue;
                }

                break;
            }

            if (!loginSuccess && lastException != null)
            {
                throw lastException;
            }
        }

        /// <summary>
        /// The old controller is disposed before the new one is created, so only one connection is
        /// held at a time.
        /// </summary>
        private async Task ReopenDeviceComms()
        {
            if (_deviceComms != null)
                _deviceComms.Dispose();

            _deviceComms = new DeviceController(_deviceToUpdate, Logger);
            await _deviceComms.ConnectAsync();
        }

        /// <summary>
        /// Storing must come before clearing; in the other order StoreAdminTimeout would read back
        /// the 0 just written and the original value would be lost.
        /// </summary>
        private async Task DoLogin(string username, string password, CancellationToken ct, bool saveAdminTimeout = false, bool clearAdminTimeout = true)
        {
            await _deviceComms.LoginAsync(username, password, ct, false);

            // Store Admin Timeout
            if (saveAdminTimeout)
                await StoreAdminTimeout(ct);

            // Clear Admin Timeout
            if (clearAdminTimeout)
                await ClearAdminTimeout(ct);
        }

        private async Task DoLogout(CancellationToken ct)
        {
            await _deviceComms.LogoutAsync(ct);
        }

        private async Task ClearAdminTimeout(CancellationToken ct)
        {
            // Clear Admin Timeout
            await _deviceComms.SetPropertyAsync <int>("System.Security", "Admin_Timeout", 0);
        }

        /// <summary>
        /// A failed parse, including a null read, leaves _currentAdminTimeout unchanged: 300, or
        /// the value stored by an earlier login.
        /// </summary>
        private async Task StoreAdminTimeout(CancellationToken ct)
        {
            var timeout = await _deviceComms.GetPropertyAsync("System.Security", "Admin_Timeout", false);
            int timeoutval = 0;

            if (int.TryParse(timeout, out timeoutval))
            {
                _currentAdminTimeout = timeoutval;
            }
        }

        private async Task ResetAdminTimeout(CancellationToken ct)
        {
            await _deviceComms.SetPropertyAsync<int>("System.Security", "Admin_Timeout", _currentAdminTimeout);
        }

        /// <summary>
        /// Three outcomes: a supported file asks for confirmation only when it is not newer than
        /// the installed firmware, an also-supported variant always asks, and any other file
        /// throws. Example: installed 350.2 and file 350.1 prompts with "older than".
        /// </summary>
        private async Task<bool> ValidateCompatibilityOfFirmwareFile(string firmwarePath, CancellationToken ct)
        {
            var shouldContinue = true;

            string deviceFirmwareVersion = await _deviceComms.GetPropertyAsync(DeviceMenuName, "Software_Version", false);
            string deviceModelID = await _deviceComms.GetPropertyAsync(DeviceMenuName, "Model_Number", false);
            string updateFileBaseName = System.IO.Path.GetFileNameWithoutExtension(firmwarePath);
            string updateFilename = System.IO.Path.GetFileName(firmwarePath);

            Logger.Log(UpdateCategory, $"Validate firmware -> Installed = {deviceFirmwareVersion}, Update File = {firmwarePath}", false);

            var productVariant = ProductVariantFactory.CreateByModelID(deviceModelID);
            var firmwareInfo = FirmwareFileInfo.FromFileName(updateFilename);

            if (productVariant.IsFirmwareFileSupported(firmwareInfo))
            {
                // ExtractInstalledVersion prefers _deviceToUpdate.FirmwareVersion when set, so the
                // string read above is only used as a fallback.
                var version = ExtractInstalledVersion(deviceFirmwareVersion);

                if (firmwareInfo.Version <= version)
                {
                    string compareText = version > firmwareInfo.Version ?
                        "older than" : "the same as";

                    shouldContinue = PromptMessage("The firmware that you are about to install is " +
                                                   compareText +
                                                   " the firmware installed on the device.\n" +
                                                   "\nAre you sure you want to install this firmware?");
                }
            }
            else if (productVariant.AlsoSupported(firmwareInfo))
            {
                var firmwareVariant = ProductVariantFactory.CreateByVariantID(firmwareInfo.VariantID, firmwareInfo.Designator);
                // An unknown variant leaves the name part of the message empty instead of printing
                // its model and name.
                var variantName = firmwareVariant is UnknownProductVariant ?
                    "" :
                    " " + firmwareVariant.Model + " (" + firmwareVariant.Name + ")";

                shouldContinue = PromptMessage(string.Format("You are about to install the {0}" +
                                                             "{1} firmware onto a {2} ({3}).\n" +
                                                             "\nAre you sure you want to install this firmware?",
                    firmwareInfo, variantName, productVariant.Model, productVariant.Name));
            }
            else
            {
                throw new CORIOUpdateException("Incorrect firmware file " +
                                               updateFileBaseName +
                                               " for " + productVariant.Model + " (" + productVariant.Name + ").");
            }

            return shouldContinue;
        }

        /// <summary>
        /// Returns true to continue; the answer depends entirely on bCancel as left by handlers of
        /// the CheckFileVersion event.
        /// </summary>
        private bool PromptMessage(string message)
        {
            strCurrentFirmwareMsg = message;
            OnUpdateStateChanged(new UpdateEventArgs(UpdateStates.CheckFileVersion));

            return !bCancel;
        }

        public enum FirmwareValidationResults
        {
            Success,
            InvalidFileName,
            older,
            same,
            MatrixToMaster,
            MasterToMatrix,
            MXToMasterMatrix,
            MasterToMasterMini,
            MasterToMasterMicro,
            MasterMiniToMaster,
            MasterMicroToMaster,
        }

        /// <summary>
        /// True unless the serial is null, empty or equal to the one constant compared against.
        /// </summary>
        private bool IsSerialNumberValid(string serialNumber)
        {
            return (!String.IsNullOrEmpty(serialNumber)) && (serialNumber != "0000000000000");
        }

        private async Task BackupDeviceSettings(CancellationToken ct)
        {
            await _deviceComms.BackupToSDCardAsync();
        }

        private async Task RestoreDeviceSettings(CancellationToken ct)
        {
            await _deviceComms.RestoreFromSDCardAsync();
        }

        /// <summary>
        /// Starts the device's TFTP service, uploads each zip entry one after another in archive
        /// order, then stops the service. Each upload blocks, so it runs on a LongRunning task; the
        /// entry's Name, without folder, is the remote file name, while FullName is only reported.
        /// </summary>
        private async Task SendFilesToDevice(CancellationToken ct)
        {
            await StartTFTPService(ct);

            byte[] deviceIP = _deviceToUpdate.IPAddress.GetAddressBytes();
            IPAddress ipAddress = new IPAddress(deviceIP);

            Logger.Log(UpdateCategory, "Opening update file: " + _updatePackagePath, false);

            using (ZipArchive zip = ZipFile.OpenRead(_updatePackagePath))
            {
				int fileCount = 0;
				int totalFiles = zip.Entries.Count;

                foreach (var file in zip.Entries)
                {
					fileCount++;
					// fileCount is raised before the event, so the first file is reported as 1 of
					// totalFiles.
					OnSendFilechanged(new SendFileChangedArgs(file.FullName, file.Length, fileCount, totalFiles));

					// Fresh settings per file: 1024-byte blocks, 15 retries, and OnProgress called
					// about once a second.
					TFTPClient.Settings settings = new TFTPClient.Settings()
					{
						BlockSize = 1024,
						Retries = 15,
						OnProgress = OnProgress,
                        ProgressInterval = TimeSpan.FromMilliseconds(1000)
					};

                    Logger.Log(UpdateCategory, $"Uploading file: {file.FullName} {file.Length}", false);

                    // Set before the upload starts, so OnProgress scales the progress of this
                    // entry against its own length.
                    _fileLength = file.Length;
                    // File upload can take a long time when recovering filesystemcorruption. Remove the timeout.
                    await Task.Factory.StartNew(() =>
                    {
                        fileTransferDuration.Start();
                        using (var stream = file.Open())
                            TFTPClient.Upload(new IPEndPoint(ipAddress, Port), stream, file.Name, settings);
                        fileTransferDuration.Reset();
                    }, TaskCreationOptions.LongRunning);
                    Logger.Log(UpdateCategory, "Uploading file: " + file.FullName + " done", false);

                }
            }

            await StopTFTPService(ct);
        }

        /// <summary>
        /// Shared between SendFilesToDevice and OnProgress; holds the uncompressed length of the
        /// entry being uploaded.
        /// </summary>
        private long _fileLength = 0;

		private void OnProgress(object sender, TFTPClient.ProgressEventArgs e)
		{
            // Example: 2,500,000 of 10,000,000 bytes gives initial 2500, full 10000, 25 %, and
            // "(2500/10000 Kb)". Integer division drops the remainder, and a full of 0 is shown as
            // "?".
            // Both are in the unit of the file's length, which the label names.
            var initial = _fileLength >= 1000 ? e.Transferred / 1000 : e.Transferred;
            var full = _fileLength >= 1000 ? _fileLength / 1000 : _fileLength;

			// Math.Round uses banker's rounding, so 12.5 % shows as 12; nothing transferred yet
			// shows 0.
			double percentage = Math.Round((e.Transferred > 0) ? (100.0 * e.Transferred) / _fileLength : 0.0, 0);

			string details = string.Format("({0}/{1} {2})", initial,
                (full == 0) ? "?" : full.ToString(), (_fileLength >= 1000) ? "Kb" : "bytes");

			OnProgressUpdated(new ProgressEventArgs(percentage, details));
		}

		/// <summary>
		/// Sets MainUpdateActive locally so WaitForUpdateToComplete has a state to wait on until
		/// outside code clears it.
		/// </summary>
		private async Task UpdateFimrware(CancellationToken ct)
        {
            await _deviceComms.FirmwareUpdateAsync(DeviceMenuName);
            _deviceToUpdate.FirmwareUpdateState = CORIODeviceInfo.FirmwareUpdateStatus.MainUpdateActive;
        }

        private async Task WaitForUpdateToComplete(CancellationToken ct)
        {
            // Returns only after code outside this method sets FirmwareUpdateState back to
            // NoUpdatePending, or ends when ct is cancelled. It polls every 5 s with no upper limit.
            while (_deviceToUpdate.FirmwareUpdateState != CORIODeviceInfo.FirmwareUpdateStatus.NoUpdatePending)
                await Task.Delay(5000, ct);
        }

        private async Task StartTFTPService(CancellationToken ct)
        {
            await _deviceComms.StartTFTPAsync();
        }

        private async Task StopTFTPService(CancellationToken ct)
        {
            await _deviceComms.StopTFTPAsync();
        }

        private void ReconfigureNetworkSettings()
        {
            _deviceToUpdate.DhcpEnabled = _originalDeviceInfo.DhcpEnabled;
            _deviceToUpdate.IPAddress = _originalDeviceInfo.IPAddress;
            _deviceToUpdate.IPSubnetMask = _originalDeviceInfo.IPSubnetMask;
            _deviceToUpdate.IPGateway = _originalDeviceInfo.IPGateway;
            CORIODeviceManager.Instance.ConfigureDevice(_deviceToUpdate);
        }

        /// <summary>
        /// Returns false without starting anything for matrix models or an API below
        /// MinimumSupportedAVIPAPIVersion; otherwise starts the module update and returns true.
        /// </summary>
        private async Task<bool> UpdateMedia4KModules(CancellationToken ct)
        {
            if (IsMatrix(_deviceToUpdate.ModelName))
            {
                // CORIOmatrix has no AVIP modules
                return false;
            }

            // login again as user might want to collapse menus; the device still holds the
            // cleared admin timeout, so the stored one is kept
            await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct, false, true);

            // If API version is < MinimumSupportedAVIPAPIVersion do not perform update and return false.
            if (!await ValidateAPIVersion(MinimumSupportedAVIPAPIVersion))
            {
                return false;
            }

            // The menu is probed again because the device now runs the new firmware.
            var modelProperty = await _deviceComms.GetPropertyAsync(DefaultDeviceMenuName, "Software_Version", true);
            DeviceMenuName = (modelProperty == null) ? "Device" : DefaultDeviceMenuName;

            ct.ThrowIfCancellationRequested();

            await _deviceComms.MediaCardUpdateAsync(DeviceMenuName);
            // Marked active again so the caller's WaitForUpdateToComplete waits for this second
            // update.
            _deviceToUpdate.FirmwareUpdateState = CORIODeviceInfo.FirmwareUpdateStatus.MainUpdateActive;
            return true;
        }

        /// <summary>
        /// Reconnects, waits for the module result when the API is new enough, and always
        /// disconnects before returning; older APIs return false without waiting.
        /// </summary>
        private async Task<bool> WaitForSystemUpdateStatusReady(CancellationToken ct)
        {
            // login again as user might want to collapse menus
            await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct);

            var returnVal = false;
            // If API version is < MinimumSupportedAPIVersion do not register events or check the property. 
            if (await ValidateAPIVersion(MinimumSupportedAVIPUpdateStatusAPIVersion))
            {
                await _deviceComms.RegisterEvent("SYSTEM");
                // The wait subscribes its handler before its first await, so a READY event that
                // arrives while the property is read is not lost.
                var waitTask = WaitForMedia4KModulesUpdateComplete(ct);

                // check status property after registering for the event. Avoids race conditions.
                returnVal = await ValidateModuleUpdateStatus();
                if (returnVal == false)
                {
                    // neither the event or the properety were set to READY? Wait for the event with a timeout.
                    returnVal = await waitTask;
                }
            }

            _deviceComms.Disconnect();
            return returnVal;
        }

        /// <summary>
        /// Version.Parse throws on null or malformed text, which ends PerformUpdate as Failed.
        /// Versions compare part by part, so "4.4.100" passes 4.3.7133 but not 4.4.7513.
        /// </summary>
        private async Task<bool> ValidateAPIVersion(Version minimumSupportedAPIVersion)
        {
            var apiVersion = await _deviceComms.GetPropertyAsync("System", "API_Version", false);
            var apiVersionReceived = Version.Parse(apiVersion);

            if (apiVersionReceived < minimumSupportedAPIVersion)
            {
                return false;
            }

            return true;
        }

        private async Task<bool> ValidateModuleUpdateStatus()
        {
            var updateStatus = await _deviceComms.GetPropertyAsync("System", "ModuleUpdateStatus", false);
            // The comparison ignores case, so "ready" also counts.
            return updateStatus.ToUpperInvariant() == "READY";
        }

        /// <summary>
        /// Returns the event's result when it arrives first, and false on timeout. A cancelled ct
        /// completes the delay as cancelled, which WhenAny returns normally, so cancellation also
        /// yields false rather than an exception.
        /// </summary>
        private async Task<bool> WaitForMedia4KModulesUpdateComplete(CancellationToken ct)
        {
            _avipUpdateTcs = new TaskCompletionSource<bool>();
            try
            {
                _deviceComms.EventDetected += _deviceComms_EventDetected;

                var completedTask = await Task.WhenAny(_avipUpdateTcs.Task, Task.Delay(TimeSpan.FromSeconds(AVIPTimeoutDuration), ct));
                if (completedTask == _avipUpdateTcs.Task)
                    return _avipUpdateTcs.Task.Result;
            }
            finally
            {
                // Unsubscribing in finally keeps the shared handler from running for this wait
                // after it returns.
                _deviceComms.EventDetected -= _deviceComms_EventDetected;
            }

            return false;
        }

        private async Task ReturnToStandby(CancellationToken ct)
        {
            await _deviceComms.SetPropertyAsync("System", "StandbyMode", "On");
        }

        /// <summary>
        /// Logs in without storing or clearing the admin timeout, registers for SYSTEM events, then
        /// requests StandbyMode Off; it returns true whenever no exception is thrown.
        /// </summary>
        private async Task<bool> ExitStandbyModeAsync(CancellationToken ct)
        {
            await ReconnectToDeviceAndLogin(DefaultUserName, DefaultPassword, ct, false, false);
            ct.ThrowIfCancellationRequested();
            
            Logger.Log(UpdateCategory, $"Exit standby mode: StandbyMode = Off", false);
            
            await _deviceComms.RegisterEvent("SYSTEM");
            await _deviceComms.SetPropertyAsync("System", "StandbyMode", "Off");

            return true;
        }

        private async Task<bool> WaitForDeviceToExitStandby(CancellationToken ct)
        {
            bool poweredOn = await WaitForPowermodeResumed(ct);

            // The connection is dropped whatever the outcome; the next step reconnects with its
            // own login.
            _deviceComms.Disconnect();

            return poweredOn;
        }

        /// <summary>
        /// Works like the module wait, with a 30 s limit; cancellation or timeout gives false.
        /// </summary>
        private async Task<bool> WaitForPowermodeResumed(CancellationToken ct)
        {
            _powermodeResumeTcs = new TaskCompletionSource<bool>();
            try
            {
                _deviceComms.EventDetected += _deviceComms_EventDetected;

                var completedTask = await Task.WhenAny(_powermodeResumeTcs.Task, Task.Delay(TimeSpan.FromSeconds(PowermodeResumeTimeoutDuration), ct));
                if (completedTask == _powermodeResumeTcs.Task)
                    return _powermodeResumeTcs.Task.Result;
            }
            finally
            {
                _deviceComms.EventDetected -= _deviceComms_EventDetected;
            }

            return false;
        }
        /// <summary>
        /// One handler serves both the module update wait and the power-resume wait. Only the first
        /// value of an event is read. A repeated event, or one for the wait that is not running,
        /// changes nothing.
        /// </summary>
        private void _deviceComms_EventDetected(object sender, CMEventArgs args)
        {
            CMEvent evt = args.ReceivedEvent;
            switch(evt.Category)
            {
                case "SYSTEM":
                    switch (evt.EventName)
                    {
                        case "UPDATE_STATUS":
                            switch (evt.Values[0].ToUpperInvariant())
                            {
                                case "READY":
                                    _avipUpdateTcs?.TrySetResult(true);
                                    break;

                                case "UPDATEFAILED":
                                    _avipUpdateTcs?.TrySetResult(false);
                                    break;
                            }
                            break;

                        case "POWERMODE_CHANGED":
                            switch (evt.Values[0].ToUpperInvariant())
                            {
                                case "RESUMED":
                                    _powermodeResumeTcs?.TrySetResult(true);
                                    break;
                            }
                            break;
                    }
                    break;
            }
        }

        private async Task WaitForDeviceReboot(CancellationToken ct)
        {
            int retryCount = 0;
            // Unlike the event waits, a cancelled ct here throws, which PerformUpdate catches
            // without raising any event.
            await Task.Delay(_waitForRebootInitialWait, ct);
            
            // The loop runs while retryCount is 0 to 30, which is 31 waits. Worst case: 120 s
            // initial + 31 × 30 s = 1050 s, about 17.5 minutes, before the reboot exception.
            // ConnectionState must be updated elsewhere; a cancel ends the wait.
            while (_deviceToUpdate.ConnectionState != CORIODeviceInfo.ConnectionStates.Connected && retryCount <= _maxWaitRetires)
            {
                await Task.Delay(_waitForRebootMS, ct);
                retryCount++;
            }

            // Checked once more after the loop, since the loop also ends when the retries run out.
            if (_deviceToUpdate.ConnectionState != CORIODeviceInfo.ConnectionStates.Connected)
            {
                throw new CORIODeviceRebootException("Device has not rebooted");
            }
        }

        /// <summary>
        /// The 2 s pause lets the shutdown begin before WaitForDeviceReboot starts its long initial
        /// wait.
        /// </summary>
        private async Task RebootDevice(CancellationToken ct)
        {
            await _deviceComms.RestartAsync();
            await Task.Delay(2000); // Give device time to begin shutdown process
        }

        private async Task SaveDeviceSettings(CancellationToken ct)
        {
            await _deviceComms.SaveAllSettingsAsync();
        }

        private Version ExtractFirmwareVersion(string fileName)
        {
            // M350 install files: m350bd.bdl
            // Backup files:       m350bd_bk.zip
            fileName = fileName.ToUpperInvariant();
            int major = Convert.ToInt32(fileName.Substring(1, 3));
            int minor = StringExtensions.ToInt32Base36(fileName.Substring(5, 2));

            return new Version(major, minor);
        }

        /// <summary>
        /// Three sources in order: the device info's FirmwareVersion, then a "V1." string rebuilt
        /// into five digits, then the regex form. The first two end in the shared parse below:
        /// first three characters are the major, last two are read by ToInt32Base36 as the minor.
        /// </summary>
        private Version ExtractInstalledVersion(string version)
        {
            string v = "";
            int major = 0;
            int minor = 0;
            // Deprecated: V1.40.00
            if (!string.IsNullOrEmpty(_deviceToUpdate.FirmwareVersion))
            {
                v = _deviceToUpdate.FirmwareVersion;
            }
            else if (version.StartsWith("V1."))
            {
                // V1.40.00 gives 14000, read below as major 140 and minor 00
                var startIndex = version.IndexOf('.') + 1;
                var endIndex = version.IndexOf('.', startIndex);
                v = "1" + version.Substring(startIndex, (endIndex - startIndex)) + version.Substring(endIndex + 1);
            }
            else
            {
                // Supports format: V350MD_01 and M350MD_01_XX_DEVELOPMENT
                var regex = new Regex(@"(?<DESIGNATOR>[mgv])(?<MAJOR>[0-9][0-9][0-9])(?<STAGE>[_pfb])(?<MINOR>[a-z0-9][a-z0-9]).*$",
                    RegexOptions.IgnoreCase);
                // For "M350P1A" the groups are MAJOR "350", STAGE "P" and MINOR "1A"; a match
                // returns straight away without the shared parse.
                var match = regex.Match(version);
                if (match.Success)
                {
                    major = Convert.ToInt32(match.Groups["MAJOR"].Value);
                    minor = StringExtensions.ToInt32Base36(match.Groups["MINOR"].Value);
                    return new Version(major, minor);
                }
            }

            // Both this and the next line need v to hold at least three characters.
            major = int.Parse(v.Substring(0, 3));
            minor = StringExtensions.ToInt32Base36(v.Substring(v.Length - 2, 2));
            return new Version(major, minor);
        }

        /// <summary>
        /// Case-insensitive search for "MATRIX" in the model name.
        /// </summary>
        private bool IsMatrix(string product)
        {
            return (product.ToUpperInvariant().IndexOf("MATRIX") > 0);
        }
        #endregion

        #region IDisposable Implementation

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing; the controller is disposed only on the
        /// Dispose() path, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (_deviceComms != null)
                        _deviceComms.Dispose();
                }

                disposed = true;
            }
        }

        ~UpdateManager()
        {
            Dispose(false);
        }

        #endregion
    }

    /// <summary>
    /// The message goes only into ErrorMessage, not to the base constructor, so PerformUpdate reads
    /// ErrorMessage and not Message when reporting Failed.
    /// </summary>
    public class CORIOUpdateException : Exception
    {
        public string ErrorMessage { get; set; }
        public CORIOUpdateException(string message)
        {
            this.ErrorMessage = message;
        }
    }
}
