/*
 * Loads and holds the device's resolution table for the editor page and gives each entry a
 * ResolutionViewModel. Entering the page clears Parent.Scaler.Resolutions, creates a fresh
 * cancellation token source, awaits the read and then clears IsLoading. Leaving the page cancels
 * that source, disposes the row collection and logs out. Rows use the same token source and
 * ReadingRes for their writes, so any operation still running when the page is left holds the
 * cancelled token.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.MVVM;
using CORIOdiscover.ResolutionEditor;
using CORIOmaster.ViewModels.Commanding;


namespace CORIOdiscover.ViewModels
{
    public class ResolutionsPageViewModel : DevicePageViewModelBase
    {
        private CORIODeviceInfo _selectedDevice;
        /// <summary>
        /// Public so row commands can pass its token. It stays null until OnEnter runs and is
        /// replaced on every entry.
        /// </summary>
        public CancellationTokenSource _cts;
        private bool _isCustomOnlyFiltered = false;

        private ResolutionViewModel _selectedItem;

        public bool IsCustomOnlyFiltered
        {
            get { return _isCustomOnlyFiltered; }
            set { _isCustomOnlyFiltered = value; }
        }

        public ResolutionViewModel SelectedItem
        {
            get { return _selectedItem; }

            set
            {
                _selectedItem = value;

                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Starts true and goes false once a read ends, whether it succeeded or failed; nothing
        /// here sets it back to true.
        /// </summary>
        private bool _isLoading = true;

        public bool IsLoading
        {
            get { return _isLoading; }

            set
            {
                _isLoading = value;

                OnPropertyChanged("IsLoading");
            }
        }

        private ObservableViewModelCollection<ResolutionViewModel, Resolution> _resolutionViewModels;
        public ObservableViewModelCollection<ResolutionViewModel, Resolution> ResolutionViewModels
        {
            get { return _resolutionViewModels; }

            set
            {
                _resolutionViewModels = value;
                OnPropertyChanged("ResolutionViewModels");
            }
        }

        private ResolutionReadWrite _readingRes = null;
        public ResolutionReadWrite ReadingRes
        {
            get { return _readingRes; }
        }

        public ResolutionsPageViewModel(DeviceViewModel parent, ResolutionReadWrite readingRes)
            : base(parent)
        {
            _selectedDevice = Parent.Scaler;
            _readingRes = readingRes;

            // Built from the device's Resolutions list with a factory that makes one
            // ResolutionViewModel per Resolution, each holding this page as its parent.
            ResolutionViewModels = new ObservableViewModelCollection<ResolutionViewModel, Resolution>(
                _selectedDevice.Resolutions, (Resolution r) => { return new ResolutionViewModel(this, r); });

            }
        
        private RelayCommand _helpCommand;
        public RelayCommand HelpCommand
        {
            get
            {
                return _helpCommand ?? (_helpCommand = new RelayCommand(DoHelpCommand, true));
            }
        }

        public void DoHelpCommand()
        {
            try
            {
                // Opens the guide PDF from the Help folder under the application's base directory
                // through the shell, so the system's default viewer handles it. Any failure, such
                // as a missing file, is ignored.
                Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "\\Help\\ResolutionEditorGuide.pdf") { UseShellExecute = true });
            }
            catch { }
        }

        protected override async void OnEnter()
        {
            //read the current resolution table from the device
            try
            {
                // Emptied before reading, so entries from an earlier visit are gone before the new
                // read starts.
                Parent.Scaler.Resolutions.Clear();

                _cts = new CancellationTokenSource();

                await _readingRes.DoRead(_cts.Token);

                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
                // Said only while the page is open: leaving it cancels the read.
                if (_cts?.IsCancellationRequested != true)
                {
                    var reason = ex is CORIOUpdateException update ? update.ErrorMessage : ex.Message;
                    System.Windows.MessageBox.Show("The resolutions could not be read from the device:\n\n" + reason, "Resolution editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        protected override async void OnExit()
        {
            try
            {
                if (_cts != null)
                {
                    // Cancelling first signals any read or row write still holding this token
                    // before the collection is disposed and the session is logged out.
                    _cts.Cancel();
                }

                ResolutionViewModels.Dispose();

                // Logout gets CancellationToken.None, so the token just cancelled does not affect
                // it.
                await _readingRes.DoLogout(CancellationToken.None);

                base.OnExit();
            }
            catch (Exception) { /*Do nothing*/ }
        }
    }


}
