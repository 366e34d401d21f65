/*
 * Backs the dialog for adding or editing one Resolution. It builds five timing view models around
 * that Resolution, applies whichever one is selected, and surfaces the Resolution's validation
 * state. The Resolution setter moves the ErrorsChanged subscription from the old object to the new
 * one, and SyncErrors then re-raises HasErrors, CurrentErrors and NoErrors so bound views refresh.
 * The view can close in two ways: CloseWindowCommand closes the Window passed as its parameter,
 * and ExitCommand raises RequestClose for the owner to handle.
 */
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;
using CORIOmaster.ViewModels.Commanding;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace CORIOdiscover.ViewModels
{
    public class AddEditResolutionViewModel : CMViewModelBase , ICloseable
    {
        public event EventHandler RequestClose;
        public Resolution Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {

                if (_resolution != null)
                {
                    // The method group compares equal to the one added, so the old Resolution
                    // stops raising into this view model.
                    _resolution.ErrorsChanged -= SyncErrors;
                }
                _resolution = value;                
                // A null value fails at this subscription, so a Resolution must always be
                // supplied.
                _resolution.ErrorsChanged += SyncErrors;

                OnPropertyChanged(nameof(Resolution));         
                
            }
        }
        private void CloseWindow()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        // Sync error states to parent
        private void SyncErrors(object s, DataErrorsChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(CurrentErrors));
            OnPropertyChanged(nameof(NoErrors));
        }

        private Resolution _resolution;
        public TimingViewModel SelectedTimingViewModel
        {
            get { return _selectedTimingViewModel; }
            set
            {
                _selectedTimingViewModel = value;
                // Every selection, including the one made in the constructor, calls SwitchTo and
                // then ApplyTiming on the chosen timing before notifying the view.
                _selectedTimingViewModel.SwitchTo();
                _selectedTimingViewModel.ApplyTiming();
                OnPropertyChanged(nameof(SelectedTimingViewModel));
            }
        }
        private TimingViewModel _selectedTimingViewModel;

        public ObservableCollection<TimingViewModel> TimingViewModels
        {
            get { return _timingViewModels; }
            set { _timingViewModels = value; }
        }

        public RelayCommand ExitCommand;
        private ObservableCollection<TimingViewModel> _timingViewModels = new ObservableCollection<TimingViewModel>();

        public AddEditResolutionViewModel(CORIODeviceInfo scaler, Resolution resolution) : base()
        {
            // Set first because each timing view model below is handed the Resolution property,
            // which would otherwise still be null.
            Resolution = resolution;

            _scaler = scaler;
            TimingViewModels.Add(new ManualTimingViewModel(Resolution));
            TimingViewModels.Add(new CVTStandardTimingViewModel(Resolution));
            TimingViewModels.Add(new CVTReducedBlankingTimingViewModel(Resolution));
            TimingViewModels.Add(new DMTTimingViewModel(Resolution));
            TimingViewModels.Add(new CEATimingViewModel(Resolution));
            // Assigned through the setter, so the manual timing is switched to and applied as soon
            // as this view model exists.
            SelectedTimingViewModel = TimingViewModels[0];

           
            // The two CloseWindow overloads are picked by delegate type: the generic command takes
            // the Window overload, and ExitCommand takes the parameterless one that raises
            // RequestClose.
            CloseWindowCommand = new RelayCommand<Window>(CloseWindow);
            ExitCommand = new RelayCommand(CloseWindow);
            
        }
        /// <summary>
        /// These three are read straight from the Resolution, and SyncErrors raises their
        /// notifications whenever its errors change.
        /// </summary>
        public bool HasErrors => _resolution.HasErrors;
        public bool NoErrors => !_resolution.HasErrors;
        public string CurrentErrors => _resolution.CurrentErrors;


        public RelayCommand<Window> CloseWindowCommand { get; private set; }


        private void CloseWindow(Window window)
        {
            window?.Close();
        }
        CORIODeviceInfo _scaler;

    }
}
