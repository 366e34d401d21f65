/*
 * Provides code-behind for a dialog driven by a ConfigureNetworkViewModel taken from DataContext.
 * Initialize must run after DataContext is set and before SetDeviceInfo, since both use the cached
 * view model. The view model's Closed event ends the dialog with DialogResult true, the close
 * button ends it with false, and Enter in the bound control runs ConfigureCommand.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels.Connections;

namespace CORIOmaster.WPF.Views.Getting_Started
{
    /// <summary>
    /// Interaction logic for ConfigureNetwork.xaml
    /// </summary>
    public partial class ConfigureNetwork : CommonWindow
    {
        #region Private Members

        private ConfigureNetworkViewModel configureNetworkViewModel;

        #endregion

        #region Constructors

        public ConfigureNetwork()
        { 
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void Initialize()
        {
            // If DataContext is not a ConfigureNetworkViewModel the cast gives null, and the
            // subscription below then throws.
            configureNetworkViewModel = this.DataContext as ConfigureNetworkViewModel;
            configureNetworkViewModel.Closed += this.ConfigureNetworkViewModelClosed;
            this.setPosition();
        }

        public void SetDeviceInfo(CORIODeviceInfo corioDeviceInfo)
        {
            configureNetworkViewModel.Initialize(corioDeviceInfo);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.RemoveCloseButton();
        }

        private void ConnectToSerialDevice_OnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Return)
            {
                 // The command is run without a parameter.
                 configureNetworkViewModel.ConfigureCommand.Execute(null);
            }
        }

        protected void ButtonCloseOnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown as a dialog closes it.
            DialogResult = false;
        }

        private void ConfigureNetworkViewModelClosed(object sender, EventArgs eventArgs)
        {
            DialogResult = true;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Detaching stops the view model from holding this window through its Closed event.
            configureNetworkViewModel.Closed -= ConfigureNetworkViewModelClosed;
        }

        private void setPosition()
        {
        }

        #endregion
    }
}
