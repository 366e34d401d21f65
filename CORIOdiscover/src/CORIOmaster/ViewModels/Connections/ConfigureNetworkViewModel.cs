/*
 * Backs a dialog that switches a device between static and DHCP addressing. Initialize loads the
 * current settings, and the bound properties then hold the user's edits. Every edit recomputes
 * ConfigureCommand.IsEnabled from CanConfigure. Configure copies the device info, applies the
 * edits, marks the original device as communicating, sends the copy through the device manager
 * singleton and raises Closed. The IDataErrorInfo indexer supplies per-field messages in static
 * mode only. Initialize must run before Configure, because Configure dereferences deviceInfo.
 */
using CORIOcontrol.Shared.DeviceManagement;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using CORIOmaster.Core.Networking;
using CORIOmaster.ViewModels.Commanding;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace CORIOmaster.ViewModels.Connections
{
    public class ConfigureNetworkViewModel : CMViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Event raised when the dialog is closed by a user selection.
        /// </summary>
        public EventHandler Closed;

        /// <summary>
        /// Sentinel meaning no address entered; both CanConfigure and the error indexer treat it as
        /// invalid.
        /// </summary>
        private const string IPNone = "0.0.0.0";

        /// <summary>
        /// The index follows the order of Configurations: 0 is Static and 1 is DHCP.
        /// </summary>
        private int selectedConfigurationIndex;
        private bool isDHCP;
        private string ipAddress = IPNone;
        private string ipSubnetMask = IPNone;
        private string ipGateway = IPNone;
        protected CORIODeviceInfo deviceInfo;

        public ConfigureNetworkViewModel()
        {
            // Only add viewmodels to be changeable during run-time in this statement:
            if (!IsDesignTime)
            {
                // The list and the command are created only at run time, so they are null in the
                // designer.
                this.Configurations = new ObservableCollection<string>()
                {
                    "Static",
                    "DHCP"
                };

                this.ConfigureCommand = new RelayCommand(Configure);
            }
        }

        public ObservableCollection<string> Configurations { get; set; }

        public int SelectedConfigurationIndex
        {
            get { return selectedConfigurationIndex; }
            set
            {
                if (selectedConfigurationIndex != value)
                {
                    selectedConfigurationIndex = value;
                    OnPropertyChanged("SelectedConfigurationIndex");
                    // Any index other than 1 selects static mode.
                    IsDHCP = (value == 1);
                }
            }
        }

        public bool IsDHCP
        {
            get { return isDHCP; }
            set
            {
                if (isDHCP != value)
                {
                    isDHCP = value;
                    OnPropertyChanged("IsDHCP");

                    // The error indexer depends on IsDHCP, so re-raising the three address
                    // properties makes bindings re-evaluate their validation when the mode flips.
                    OnPropertyChanged(PropertyNameHelper.GetPropertyName<string>(() => IPAddress));
                    OnPropertyChanged(PropertyNameHelper.GetPropertyName<string>(() => IPSubnetMask));
                    OnPropertyChanged(PropertyNameHelper.GetPropertyName<string>(() => IPGateway));

                    RaiseConfigureCommandCanExecuted();
                }
            }
        }

        public string IPAddress
        {
            get { return ipAddress; }
            set
            {
                if (ipAddress != value)
                {
                    ipAddress = value;
                    OnPropertyChanged("IPAddress");
                    RaiseConfigureCommandCanExecuted();
                }
            }
        }

        public string IPSubnetMask
        {
            get { return ipSubnetMask; }
            set
            {
                if (ipSubnetMask != value)
                {
                    ipSubnetMask = value;
                    OnPropertyChanged("IPSubnetMask");
                    RaiseConfigureCommandCanExecuted();
                }
            }
        }

        public string IPGateway
        {
            get { return ipGateway; }
            set
            {
                if (ipGateway != value)
                {
                    ipGateway = value;
                    OnPropertyChanged("IPGateway");
                    RaiseConfigureCommandCanExecuted();
                }
            }
        }

        public bool CanConfigure
        {
            get
            {
                return IsDHCP || ((IPAddress != IPNone) && (IPGateway != IPNone) && (IPSubnetMask != IPNone)
                    && IPAddressHolder.TryParse(IPAddress, out _) && IPAddressHolder.TryParse(IPGateway, out _) && IPAddressHolder.TryParse(IPSubnetMask, out _));
            }
        }

        public RelayCommand ConfigureCommand
        {
            get; private set;
        }

        public void Initialize(CORIODeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            // IsDHCP is set before SelectedConfigurationIndex, so the index setter's own IsDHCP
            // assignment is then a no-op.
            IsDHCP = deviceInfo.DhcpEnabled;
            IPAddress = deviceInfo.IPAddress.ToString();
            IPSubnetMask = deviceInfo.IPSubnetMask.ToString();
            IPGateway = deviceInfo.IPGateway.ToString();
            SelectedConfigurationIndex = (IsDHCP) ? 1 : 0;
            // The setters refresh the command only when a value changes, so this call covers the
            // case where the incoming values match the current ones.
            RaiseConfigureCommandCanExecuted();
        }

        protected void Configure()
        {
            // Clone all device info
            var newDI = new CORIODeviceInfo(deviceInfo);

            if (IsDHCP)
            {
                newDI.DhcpEnabled = true;
            }
            else
            {
                newDI.DhcpEnabled = false;
                // Parse is reached only when the command is enabled, which CanConfigure allows
                // only after TryParse has succeeded on all three fields.
                newDI.IPAddress = IPAddressHolder.Parse(IPAddress);
                newDI.IPSubnetMask = IPAddressHolder.Parse(IPSubnetMask);
                newDI.IPGateway = IPAddressHolder.Parse(IPGateway);
            }

            // Set the device to communicating and hope something makes its way back.
            deviceInfo.ConnectionState = CORIODeviceInfo.ConnectionStates.Communicating;

            // Send the command to the network
            CORIODeviceManager.Instance.ConfigureDevice(newDI);

            // Closed is raised right after sending; there is no wait for any reply.
            NotifyClosed();
        }

        #region IDataErrorInfo
        public string Error
        {
            get
            {
                // Only per-property errors are reported.
                return string.Empty;
            }
        }

        public string this[string propertyName]
        {

            get
            {
                string error = string.Empty;
                // In DHCP mode the fields are not used, so no field reports an error.
                if (!IsDHCP)
                {
                    // A null name becomes empty, so none of the comparisons below match it.
                    propertyName = propertyName ?? string.Empty;

                    if (propertyName == PropertyNameHelper.GetPropertyName<string>(() => IPAddress))
                    {
                        if (IPAddress == IPNone)
                        {
                            error = string.Format("Invalid Value", "IP Address");
                        }
                        else
                        {
                            int octetValue;
                            int.TryParse(IPAddress.Split('.')[0], out octetValue);
                            if (octetValue < 1 || octetValue > 223)
                            {
                                error = string.Format("Invalid Value", "IP Address");
                            }
                        }
                    }

                    if (propertyName == PropertyNameHelper.GetPropertyName<string>(() => IPGateway))
                    {
                        if (IPGateway == IPNone)
                        {
                            error = string.Format("Invalid Value", "Default Gateway");
                        }
                        else
                        {
                            int octetValue;
                            int.TryParse(IPGateway.Split('.')[0], out octetValue);
                            if (octetValue < 1 || octetValue > 223)
                            {
                                error = string.Format("Invalid Value", "Default Gateway");
                            }
                        }
                    }

                    if (propertyName == PropertyNameHelper.GetPropertyName<string>(() => IPSubnetMask))
                    {
                        // The mask is only compared with the sentinel; its octets are not checked.
                        if (IPSubnetMask == IPNone)
                        {
                            error = string.Format("Invalid Value", "SubnetMask");
                        }
                    }
                }

                return error;
            }
        }
        #endregion

        private void RaiseConfigureCommandCanExecuted()
        {
            // Pushes the current CanConfigure result into the command, whose setter then raises
            // CanExecuteChanged.
            ConfigureCommand.IsEnabled = CanConfigure;
        }

        private void NotifyClosed()
        {
            // Copying to a local first keeps an unsubscribe between the check and the call from
            // causing a null invocation.
            EventHandler handler = this.Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
