/*
 * Drives the window that installs a firmware package on one device. The user picks a ZIP through
 * SelectFirmwareFileCommand, which sets UpdatePackagePath and enables UpdateDeviceCommand. Update
 * may first ask about standby mode, then creates an UpdateManager, subscribes four handlers to its
 * events and starts it with a token from a fresh CancellationTokenSource. The handlers turn
 * manager events into bindable properties (status text, phase number, send-file progress and
 * counts, close-button label) and show message boxes for version checks, failures and errors.
 * CanCloseWindow is the one place that cancels the token, and Dispose unsubscribes the handlers
 * and releases the manager and token source.
 */
namespace CORIOdiscover.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using CORIOmaster.Core.Device;
    using CORIOmaster.ViewModels;
    using System.Text;
    using Microsoft.Win32;
    using CORIOmaster.ViewModels.Commanding;
    using System.Threading;
    using CORIOmaster.Core.Helpers;

    /// <summary>
    /// Implements IDataErrorInfo with no validation, and IDisposable so the token source and
    /// manager subscriptions can be released when the window goes away.
    /// </summary>
    public class UpdateDeviceViewModel : CMViewModelBase, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Device given to the constructor; it is passed to every UpdateManager and checked for
        /// IsStandbyMode before each run.
        /// </summary>
        CORIODeviceInfo _deviceToUpdate;
        /// <summary>
        /// Replaced at the start of each Update; its token goes to PerformUpdate and is cancelled
        /// from CanCloseWindow.
        /// </summary>
        CancellationTokenSource _cts;
        private bool _isUpdating;
        private bool _showProgress;
        private string _updatePackagePath;
        private string _updateStatus;
        private string _failedReason;
        private bool _hasUpdateErrors;
        /// <summary>
        /// Numeric value of the latest UpdateStates seen, shown against MaxProgressPhases;
        /// completion and a declined version check both jump it to the maximum.
        /// </summary>
        private int _updateProgressPhase;
        private int _maxProgressPhases;
        private string _closeButtonText;
        private bool _isSendingFile;
        private string _sendFileProgress;
        private string _sendFilePercentage;
        private string _sendFileCount;
        /// <summary>
        /// True only while the standby-exit dialog is open inside Update.
        /// </summary>
        private bool _isShowStandbyDialog = false;
        /// <summary>
        /// Defaults to true and is read once, when the manager is created, so a change during a run
        /// does not reach that run.
        /// </summary>
        private bool _saveSettings = true;

        /// <summary>
        /// Credentials start empty rather than null and are copied onto the manager just before
        /// PerformUpdate, so edits after the start do not reach a running update.
        /// </summary>
        private string _userName = "";
        private string _userPassword = "";
        /// <summary>
        /// Kept between runs so Update can dispose the previous manager and Dispose can unsubscribe
        /// from the latest one.
        /// </summary>
        private UpdateManager _manager = null;

        /// <summary>
        /// Raised by NotifyClosed with empty arguments when anything has subscribed.
        /// </summary>
        public EventHandler Closed;

        public RelayCommand UpdateDeviceCommand
        {
            get;
            private set;
        }

        public RelayCommand SelectFirmwareFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The update command is created with false and gets IsEnabled set to true from
        /// UpdatePackagePath's setter. MaxProgressPhases is fixed at 9 here, and the close button
        /// starts as "Close".
        /// </summary>
        public UpdateDeviceViewModel(CORIODeviceInfo deviceToUpdate, Logger logger)
        {
            Logger = logger;
            _deviceToUpdate = deviceToUpdate;

            UpdateDeviceCommand = new RelayCommand(Update, false);
            SelectFirmwareFileCommand = new RelayCommand(SelectFirmware, true);
            MaxProgressPhases = 9;
            CloseButtonText = "Close";
        }

        /// <summary>
        /// Like most setters here, this raises PropertyChanged only when the value really changes,
        /// so repeated assignments do not refresh bindings.
        /// </summary>
        public bool SaveSettings
        {
            get { return _saveSettings; }
            set
            {
                if (_saveSettings != value)
                {
                    _saveSettings = value;
                    OnPropertyChanged("SaveSettings");
                }
            }
        }
        public bool IsUpdating
        {
            get { return _isUpdating; }
            set
            {
                if (_isUpdating != value)
                {
                    _isUpdating = value;
                    OnPropertyChanged("IsUpdating");

                    // Disables the command once an update starts; setting false leaves IsEnabled
                    // alone, so the command comes back only when UpdatePackagePath changes.
                    if (value)
                    {
                        UpdateDeviceCommand.IsEnabled = false;
                    }
                }
            }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (_showProgress != value)
                {
                    _showProgress = value;
                    OnPropertyChanged("ShowProgress");
                }
            }
        }

        public string UpdatePackagePath
        {
            get { return _updatePackagePath; }
            set
            {
                if (_updatePackagePath != value)
                {
                    _updatePackagePath = value;
                    OnPropertyChanged("UpdatePackagePath");
                    // Any change of path enables the command, including choosing another file
                    // after a run has disabled it.
                    UpdateDeviceCommand.IsEnabled = true;
                }
            }
        }

        public string UpdateStatus
        {
            get { return _updateStatus; }
            set
            {
                if (_updateStatus != value)
                {
                    _updateStatus = value;
                    OnPropertyChanged("UpdateStatus");
                }
            }
        }

        public string FailedReason
        {
            get { return _failedReason; }
            set
            {
                if (_failedReason != value)
                {
                    _failedReason = value;
                    OnPropertyChanged("FailedReason");
                }
            }

        }

        public bool HasUpdateErrors
        {
            get { return _hasUpdateErrors; }
            set
            {
                if (_hasUpdateErrors != value)
                {
                    _hasUpdateErrors = value;
                    OnPropertyChanged("HasUpdateErrors");
                }
            }
        }

        public int UpdateProgressPhase
        {
            get { return _updateProgressPhase; }
            set
            {
                if (_updateProgressPhase != value)
                {
                    _updateProgressPhase = value;
                    OnPropertyChanged("UpdateProgressPhase");
                }
            }
        }

        public int MaxProgressPhases
        {
            get { return _maxProgressPhases; }
            set
            {
                if (_maxProgressPhases != value)
                {
                    _maxProgressPhases = value;
                    OnPropertyChanged("MaxProgressPhases");
                }
            }
        }

        public string CloseButtonText
        {
            get { return _closeButtonText; }
            set
            {
                if (_closeButtonText != value)
                {
                    _closeButtonText = value;
                    OnPropertyChanged("CloseButtonText");
                }
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        public string UserPassword
        {
            get { return _userPassword; }
            set
            {
                if (_userPassword != value)
                {
                    _userPassword = value;
                    OnPropertyChanged("UserPassword");
                }
            }
        }

        /// <summary>
        /// Set by the state handler: true while the state is SendFileToDevice, false for every
        /// other state.
        /// </summary>
        public bool IsSendingFile
        {
            get { return _isSendingFile; }
            set
            {
                if (_isSendingFile != value)
                {
                    _isSendingFile = value;
                    OnPropertyChanged("IsSendingFile");
                }
            }
        }

        public string SendFileProgress
        {
            get { return _sendFileProgress; }
            set
            {
                if (_sendFileProgress != value)
                {
                    _sendFileProgress = value;
                    OnPropertyChanged("SendFileProgress");
                }
            }
        }

        public string SendFilePercentage
        {
            get { return _sendFilePercentage; }
            set
            {
                if (_sendFilePercentage != value)
                {
                    _sendFilePercentage = value;
                    OnPropertyChanged("SendFilePercentage");
                }
            }
        }

        /// <summary>
        /// Holds text such as "3 of 12", built in _manager_SendFileChanged.
        /// </summary>
        public string SendFileCount
        {
            get { return _sendFileCount; }
            set
            {
                if (_sendFileCount != value)
                {
                    _sendFileCount = value;
                    OnPropertyChanged("SendFileCount");
                }
            }
        }

        public bool IsShowStandbyDialog
        {
            get { return _isShowStandbyDialog; }
            // Unlike the other setters, this one raises PropertyChanged on every assignment, even
            // when the value is unchanged.
            set {
                _isShowStandbyDialog = value;
                OnPropertyChanged("IsShowStandbyDialog");
            }
        }

        /// <summary>
        /// ShowDialog returns bool?, so only an explicit true sets the path; a cancelled dialog
        /// leaves the previous path and command state as they were.
        /// </summary>
        private void SelectFirmware()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "ZIP Archives|*.zip";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                UpdatePackagePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Starts one update run: handles the standby question, builds and wires a new manager,
        /// switches the UI into progress mode, then hands control to PerformUpdate.
        /// </summary>
        protected void Update()
        {
            // A new token source is created on every call, and CanCloseWindow cancels through it.
            // The one of an earlier update, which has ended, is released.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            //If the device is already in standby mode, a dialog will pop up asking whether to exit standby mode
            bool isShowDialog = true;
            // Stays false when the device is not in standby, so the manager gets false unless the
            // dialog's view model says otherwise.
            bool standbyAfterUpdate = false;
            if (_deviceToUpdate.IsStandbyMode)
            {
                // Raised around the modal dialog so bound views can react while it is open.
                IsShowStandbyDialog = true;
                Views.StandbyModeExitDialogView dialog = new Views.StandbyModeExitDialogView() { Owner = Application.Current.MainWindow };
                dialog.DataContext = new StandbyModeExitDialogViewModel();
                // OK in the dialog copies its StandbyAfterUpdate choice; closing it any other way
                // clears isShowDialog, so no manager is created and no property changes.
                if (dialog.ShowDialog() == true)
                    standbyAfterUpdate = (dialog.DataContext as StandbyModeExitDialogViewModel).StandbyAfterUpdate;
                else
                    isShowDialog = false;
                IsShowStandbyDialog = false;
            }

            if (isShowDialog)
            {
                // The manager of an earlier update has ended and raises no more events.
                _manager?.Dispose();
                // Path, SaveSettings and standbyAfterUpdate are captured here, so changing them
                // afterwards does not affect this run.
                _manager = new UpdateManager(_deviceToUpdate, UpdatePackagePath, SaveSettings, Logger, standbyAfterUpdate);

                // Subscribing before PerformUpdate keeps any event of this run from being missed;
                // Dispose removes these same four handlers.
                _manager.UpdateStateChanged += new EventHandler<UpdateEventArgs>(manager_UpdateStateChnaged);
                _manager.UpdateCompleted += new EventHandler<UpdateEventArgs>(manager_UpdateCompleted);
                _manager.ProgressUpdated += new EventHandler<ProgressEventArgs>(_manager_ProgressUpdated);
                _manager.SendFileChanged += new EventHandler<SendFileChangedArgs>(_manager_SendFileChanged);

                _manager.UserName = UserName;
                _manager.UserPassword = UserPassword;

                // Clears the error flag of an earlier run; setting IsUpdating disables the update
                // command, and the close button now reads "Cancel".
                HasUpdateErrors = false;
                IsUpdating = true;
                ShowProgress = true;
                CloseButtonText = "Cancel";

                _manager.PerformUpdate(_cts.Token, false);
            }
        }

        /// <summary>
        /// Failed always allows closing. While IsUpdating is true and the status text is none of
        /// Done, DoneWithErrors or Cancelled, the user is asked: No keeps the window open, Yes
        /// cancels the token and allows closing. Statuses are compared as enum name text, so
        /// "SendFileToDevice" during an update prompts while "Done" does not.
        /// </summary>
        public bool CanCloseWindow()
        {
            if (UpdateStatus == UpdateStates.Failed.ToString())
            {
                return true;
            }

            if (IsUpdating && UpdateStatus != UpdateStates.Done.ToString() && UpdateStatus != UpdateStates.DoneWithErrors.ToString() && UpdateStatus != UpdateStates.Cancelled.ToString())
            {
                StringBuilder sb = new StringBuilder("Warning: Cancelling a firmware update after it has started leaves the device in an unknown state, and may lose network settings.");
                // AppendLine("\n") leaves a blank line between the warning and the question.
                sb.AppendLine("\n");
                sb.AppendLine("Are you sure you wish to cancel the update?");
                if (MessageBox.Show(sb.ToString(), "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }
                else
                {
                    // Cancels the token that Update handed to PerformUpdate.
                    _cts.Cancel();
                }
            }

            return true;
        }

        /// <summary>
        /// Final manager event: stores the state name, hides progress, fills the phase to
        /// MaxProgressPhases and restores "Close". A message box appears only when HasErrors is set
        /// and the state is DoneWithErrors; every other completion is silent apart from the
        /// properties.
        /// </summary>
        void manager_UpdateCompleted(object sender, UpdateEventArgs e)
        {
            UpdateStatus = e.UpdateState.ToString();
            ShowProgress = false;
            UpdateProgressPhase = MaxProgressPhases;
            CloseButtonText = "Close";

            if (e.HasErrors && e.UpdateState == UpdateStates.DoneWithErrors)
            {
                Logger.Log("UPDATE", String.Format("Completed with Error -> Reason = {0}", e.FailReason), false);
                MessageBox.Show(e.FailReason, "Updated completed with errors", MessageBoxButton.OK);
            }

        }

        /// <summary>
        /// Handles each intermediate state; status text and IsSendingFile follow the state on every
        /// event.
        /// </summary>
        void manager_UpdateStateChnaged(object sender, UpdateEventArgs e)
        {
            UpdateStatus = e.UpdateState.ToString();
            if( e.UpdateState == UpdateStates.SendFileToDevice )
                IsSendingFile = true;
            else
                IsSendingFile = false;

            // Cleared on every event, so a refusal at an earlier check does not carry into later
            // states.
            _manager.bCancel = false;
            if (e.UpdateState == UpdateStates.CheckFileVersion)
            {
                // Shows the manager's strCurrentFirmwareMsg with Yes/No. No sets the phase to the
                // maximum, sets bCancel on the manager and empties the message; Yes shows progress
                // and records this state as the phase.
                if(MessageBox.Show(_manager.strCurrentFirmwareMsg, "Update Firmware", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    UpdateProgressPhase = MaxProgressPhases;
                    CloseButtonText = "Close";
                    _manager.bCancel = true;
                    _manager.strCurrentFirmwareMsg = "";
                }
                else
                {
                    ShowProgress = true;
                    UpdateProgressPhase = (int)e.UpdateState;
                }    
            }
            else if (e.UpdateState == UpdateStates.Failed)
            {
                // A failure is logged, shown in a box owned by the main window, kept in
                // FailedReason and flagged through HasUpdateErrors, while the phase stays where it
                // was.
                Logger.Log("UPDATE", String.Format("Failed -> Reason = {0}", e.FailReason), false);
                string strHead = "Update failed for the following reason:\n\n    {0}";
                string err = String.Format(strHead, e.FailReason);
                MessageBox.Show(Application.Current.MainWindow, err, "Update error", MessageBoxButton.OK);
                FailedReason = e.FailReason;
                HasUpdateErrors = true;
                ShowProgress = false;
                CloseButtonText = "Close";
            }
            else
            {
                // Every other state becomes the phase directly, so the bar shows the enum's
                // numeric value rather than a count of states seen.
                UpdateProgressPhase = (int)e.UpdateState;
            }
        }

        void _manager_ProgressUpdated(object sender, ProgressEventArgs e)
        {
            // When raised off the UI thread, this handler queues another call to itself on the
            // application dispatcher and leaves the properties to that call.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _manager_ProgressUpdated(sender, e);
                }));
                return;
            }
            SendFileProgress = e.ProgressStatus;
            // The percentage is stored as text, formatted by ToString on ProgressPercentage.
            SendFilePercentage = e.ProgressPercentage.ToString();
        }
        /// <summary>
        /// Uses the same dispatcher hop as _manager_ProgressUpdated, then formats current and total
        /// file numbers, e.g. 3 and 12 give "3 of 12".
        /// </summary>
        void _manager_SendFileChanged(object sender, SendFileChangedArgs e)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _manager_SendFileChanged(sender, e);
                }));
                return;
            }
            SendFileCount = String.Format("{0} of {1}",  e.CurrentFileNumber, e.TotalFiles);
        }

        private void NotifyClosed()
        {
            // Checked first because invoking a null delegate would throw.
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        #region  IDisposable members

        /// <summary>
        /// Public entry of the dispose pattern; it releases managed resources and skips the
        /// finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// disposing is true only when called from Dispose(). The flag turns repeat calls into
        /// no-ops. Handlers are removed with new delegate instances, which works because delegates
        /// compare equal when they share target and method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (_cts != null)
                    {
                        _cts.Dispose();
                    }
                    if (_manager != null)
                    {
                        _manager.UpdateStateChanged -= new EventHandler<UpdateEventArgs> (manager_UpdateStateChnaged);
                        _manager.UpdateCompleted -= new EventHandler<UpdateEventArgs>(manager_UpdateCompleted);
                        _manager.ProgressUpdated -= new EventHandler<ProgressEventArgs>(_manager_ProgressUpdated);
                        _manager.SendFileChanged -= new EventHandler<SendFileChangedArgs>(_manager_SendFileChanged);
                        _manager.Dispose();
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it touches neither the token source nor the manager and
        /// only sets the flag.
        /// </summary>
        ~UpdateDeviceViewModel()
        {
            Dispose(false);
        }
        #endregion


        /// <summary>
        /// Returning null for Error and for every column tells bindings there are no validation
        /// errors.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get { return null; }
        }
    }
}
