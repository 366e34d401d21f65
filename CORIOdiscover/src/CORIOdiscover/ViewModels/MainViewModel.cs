using System.Collections.ObjectModel;
using CORIOcontrol.Shared.DeviceManagement;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;

namespace CORIOdiscover.ViewModels
{
    /// <summary>
    /// The main window's model: the devices that discovery finds, and whether each may be used.
    /// It is plain C#, so the console program uses it too.
    /// </summary>
    public class MainViewModel
    {
        public MainViewModel()
        {
            CORIODeviceManager.Instance.CORIODeviceIPUpdated += OnDeviceIPUpdated;
        }

        public Logger Logger { get; set; }

        public ObservableCollection<CORIODeviceInfo> DeviceCollection => CORIOmaster.Core.Model.Instance.Devices;

        /// <summary>
        /// A device was found, came back or a scan was asked for: its accessibility is checked, and its
        /// row shows the result.
        /// </summary>
        private async void OnDeviceIPUpdated(object sender, System.EventArgs e)
        {
            var device = ((CORIODeviceIPUpdatedEventArgs)e).Device;
            device.Accessibility = AccessibilityStates.Verifying;
            device.Accessibility = await CORIODeviceManager.Instance.CheckConnectionAllowed(device, Logger);
        }
    }
}
