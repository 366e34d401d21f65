/*
 * Sets up the application's shared state in order, then routes each toolbar action to a dialog for
 * the selected device. The constructor starts a logger and hands it to the main view model, which
 * becomes the data context and drives the device rows. Device management starts only after that,
 * so the view model already holds the logger. Every dialog handler does nothing without a
 * selection. Closing the window ends the log.
 */
using System;
using System.Windows;
using CORIOcontrol.Shared.DeviceManagement;
using CORIOdiscover.Helpers;
using CORIOdiscover.ViewModels;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using CORIOmaster.ViewModels.Connections;
using CORIOmaster.WPF.Views.Getting_Started;

namespace CORIOdiscover.Views
{
    /// <summary>
    /// The device list; it starts logging and device management, and opens the dialogs for the
    /// selected device.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            // This single logger is passed to the view model and on to the update and resolution
            // dialogs; OnClosed ends it.
            var logger = new Logger(new LoggerProvider());
            logger.StartLogger();
            _viewModel = new MainViewModel { Logger = logger };
            DataContext = _viewModel;
            CORIODeviceManager.Instance.BeginDeviceManagement();
        }

        /// <summary>
        /// This is null when nothing is selected, or when the selected item is not a
        /// CORIODeviceInfo.
        /// </summary>
        private CORIODeviceInfo SelectedDevice => Devices.SelectedItem as CORIODeviceInfo;

        private void OnConfigureNetwork(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice == null)
            {
                return;
            }
            var dialog = new ConfigureNetwork { Owner = this, DataContext = new ConfigureNetworkViewModel() };
            dialog.Initialize();
            dialog.SetDeviceInfo(SelectedDevice);
            dialog.ShowDialog();
        }

        private void OnUpdateFirmware(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice == null)
            {
                return;
            }
            // ShowDialog blocks until the dialog closes, so the using disposes the update view
            // model right after the user is done with it.
            using (var viewModel = new UpdateDeviceViewModel(SelectedDevice, _viewModel.Logger))
            {
                new UpdateDevice { Owner = this, DataContext = viewModel }.ShowDialog();
            }
        }

        private void OnEditResolutions(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice == null)
            {
                return;
            }
            new ResolutionEditor(SelectedDevice, _viewModel.Logger) { Owner = this }.ShowDialog();
        }

        protected override void OnClosed(EventArgs e)
        {
            _viewModel.Logger.EndLog();
            base.OnClosed(e);
        }
    }
}
