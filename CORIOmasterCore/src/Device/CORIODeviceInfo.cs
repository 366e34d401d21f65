using System.Collections.ObjectModel;
using CORIOmaster.Core.Networking;

namespace CORIOmaster.Core.Device
{
    /// <summary>
    /// A device as discovery reports it, with the state the program keeps about it.
    /// </summary>
    public class CORIODeviceInfo : Model
    {
        public enum ConnectionStates
        {
            Offline,
            Online,
            Connected = Online,
            Connecting,
            Communicating,
        }

        /// <summary>
        /// An update that has started waits for the device to restart: it goes offline
        /// (RequiredAndWaiting) and the update is over once it answers again (Unnecessary).
        /// </summary>
        public enum FirmwareUpdateStatus
        {
            Unnecessary,
            NoUpdatePending = Unnecessary,
            ReadyAndWaiting,
            MainUpdateActive = ReadyAndWaiting,
            RequiredAndWaiting,
        }

        private bool _dhcpEnabled;
        private ConnectionType _connectionType;
        private IPAddressHolder _ipAddress = new IPAddressHolder(0);
        private IPAddressHolder _ipSubnetMask = new IPAddressHolder(0);
        private IPAddressHolder _ipGateway = new IPAddressHolder(0);
        private int _commandPort;
        private string _firmwareVersion = "";
        private string _serialNumber = "";
        private string _modelName = "";
        private string _modelNumber = "";
        private string _userFriendlyName = "";
        private string _userLoggedIn = "";
        private bool _isSecureConnection;
        private PowerMode _powerMode;
        private ConnectionStates _connectionState;
        private FirmwareUpdateStatus _firmwareUpdateState;
        private AccessibilityStates _accessibility;

        public CORIODeviceInfo()
        {
        }

        public CORIODeviceInfo(CORIODeviceInfo other)
        {
            CopyFrom(other);
        }

        public bool DhcpEnabled { get => _dhcpEnabled; set => SetProperty(ref _dhcpEnabled, value); }
        public ConnectionType ConnectionType { get => _connectionType; set => SetProperty(ref _connectionType, value); }
        public IPAddressHolder IPAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
        public IPAddressHolder IPSubnetMask { get => _ipSubnetMask; set => SetProperty(ref _ipSubnetMask, value); }
        public IPAddressHolder IPGateway { get => _ipGateway; set => SetProperty(ref _ipGateway, value); }
        public int CommandPort { get => _commandPort; set => SetProperty(ref _commandPort, value); }
        public string FirmwareVersion { get => _firmwareVersion; set => SetProperty(ref _firmwareVersion, value); }
        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }
        public string ModelName { get => _modelName; set => SetProperty(ref _modelName, value); }
        public string ModelNumber { get => _modelNumber; set => SetProperty(ref _modelNumber, value); }
        public string UserFriendlyName { get => _userFriendlyName; set => SetProperty(ref _userFriendlyName, value); }

        public string UserLoggedIn
        {
            get => _userLoggedIn;
            set
            {
                if (SetProperty(ref _userLoggedIn, value))
                {
                    OnPropertyChanged(nameof(IsInUse));
                }
            }
        }

        public bool IsSecureConnection { get => _isSecureConnection; set => SetProperty(ref _isSecureConnection, value); }

        public PowerMode PowerMode
        {
            get => _powerMode;
            set
            {
                if (SetProperty(ref _powerMode, value))
                {
                    OnPropertyChanged(nameof(IsStandbyMode));
                }
            }
        }

        public ConnectionStates ConnectionState { get => _connectionState; set => SetProperty(ref _connectionState, value); }
        public FirmwareUpdateStatus FirmwareUpdateState { get => _firmwareUpdateState; set => SetProperty(ref _firmwareUpdateState, value); }

        /// <summary>
        /// Whether the program may use the device, as the last accessibility check found it.
        /// </summary>
        public AccessibilityStates Accessibility { get => _accessibility; set => SetProperty(ref _accessibility, value); }

        /// <summary>
        /// Discovery rounds in a row that the device has not answered.
        /// </summary>
        public uint UnansweredBroadcastsCount { get; set; }

        /// <summary>
        /// Set by the device manager when a scan is asked for; it is not part of what a device reports.
        /// </summary>
        public bool ForceAccessibilityCheck { get; set; }

        public bool IsInUse => !string.IsNullOrEmpty(UserLoggedIn);

        public bool IsStandbyMode => PowerMode == PowerMode.Standby;

        /// <summary>
        /// The device's resolution table, as the resolution editor last read it.
        /// </summary>
        public ObservableCollection<Resolution> Resolutions { get; } = new ObservableCollection<Resolution>();

        public int ResolutionsCount { get; set; }

        /// <summary>
        /// Copies what the device reports and its connection and update state; the device manager's
        /// own flag, the accessibility and the resolution table stay as they are.
        /// </summary>
        public void CopyFrom(CORIODeviceInfo other)
        {
            DhcpEnabled = other.DhcpEnabled;
            ConnectionType = other.ConnectionType;
            IPAddress = other.IPAddress;
            IPSubnetMask = other.IPSubnetMask;
            IPGateway = other.IPGateway;
            CommandPort = other.CommandPort;
            FirmwareVersion = other.FirmwareVersion;
            SerialNumber = other.SerialNumber;
            ModelName = other.ModelName;
            ModelNumber = other.ModelNumber;
            UserFriendlyName = other.UserFriendlyName;
            UserLoggedIn = other.UserLoggedIn;
            IsSecureConnection = other.IsSecureConnection;
            PowerMode = other.PowerMode;
            ConnectionState = other.ConnectionState;
            FirmwareUpdateState = other.FirmwareUpdateState;
            UnansweredBroadcastsCount = other.UnansweredBroadcastsCount;
        }

        public override string ToString()
        {
            return $"{SerialNumber} {ModelName} {IPAddress} {FirmwareVersion} {UserFriendlyName}";
        }
    }
}
