/*
 * Logs in to a device, then swaps the login panel for the resolution table. A login attempt builds
 * a ResolutionReadWrite with the typed credentials and waits for one of two events. A failure
 * shows its reason and re-enables the button. A completed login on a supported API version builds
 * the page view model, which takes over the read/write object. Closing the window cancels pending
 * work and tears down whichever of the two is live.
 */
using System;
using System.Threading;
using System.Windows;
using CORIOdiscover.ResolutionEditor;
using CORIOdiscover.ViewModels;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;

namespace CORIOdiscover.Views
{
    /// <summary>
    /// Logs in to a device, then shows its resolution table through a ResolutionsPageViewModel
    /// until closed.
    /// </summary>
    public partial class ResolutionEditor : Window
    {
        private readonly CORIODeviceInfo _device;
        private readonly Logger _logger;
        /// <summary>
        /// One token covers the window's whole lifetime; OnClosed cancels it so a login still
        /// running is stopped.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private ResolutionReadWrite _readWrite;
        private ResolutionsPageViewModel _page;

        public ResolutionEditor(CORIODeviceInfo device, Logger logger)
        {
            InitializeComponent();
            // The row commands own their dialogs to the window of this name.
            Name = "ResolutionEditor";
            Title = "Resolution editor - " + device.UserFriendlyName;
            _device = device;
            _logger = logger;
        }

        private async void OnLogIn(object sender, RoutedEventArgs e)
        {
            // The button is re-enabled only by a failed state change or an unsupported version, so
            // only one attempt runs at a time.
            LogInButton.IsEnabled = false;
            LoginMessage.Text = "";
            // Each retry disposes the previous attempt's object before a new one is made with the
            // credentials as typed now.
            _readWrite?.Dispose();
            _readWrite = new ResolutionReadWrite(_device, _logger) { UserName = UserNameBox.Text, UserPassword = PasswordBox.Password };
            _readWrite.LoginCompleted += OnLoginCompleted;
            _readWrite.ReadResStateChanged += (s, args) =>
            {
                LoginMessage.Text = args.FailReason;
                LogInButton.IsEnabled = true;
            };
            await _readWrite.LoginTask(_cts.Token);
        }

        private void OnLoginCompleted(object sender, ResolutionReadWrite.ReadResEventArgs e)
        {
            // A too-old device drops its read/write object, so the next attempt starts from
            // nothing.
            if (!_readWrite.IsAPIVerSupported)
            {
                _readWrite.Dispose();
                _readWrite = null;
                LoginMessage.Text = "The device's firmware is too old for the resolution editor.";
                LogInButton.IsEnabled = true;
                return;
            }
            var deviceViewModel = new DeviceViewModel(_device);
            // From here the page owns _readWrite; OnClosed exits the page instead of disposing the
            // object itself.
            _page = new ResolutionsPageViewModel(deviceViewModel, _readWrite);
            deviceViewModel.Current = _page;
            DataContext = _page;
            LoginPanel.Visibility = Visibility.Collapsed;
            TablePanel.Visibility = Visibility.Visible;
            _page.Enter();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _cts.Cancel();
            // Once a page exists, its Exit is called; before login completes, only the read/write
            // object from the last attempt, if any, is disposed.
            if (_page != null)
            {
                _page.Exit();
            }
            else
            {
                _readWrite?.Dispose();
            }
        }
    }
}
