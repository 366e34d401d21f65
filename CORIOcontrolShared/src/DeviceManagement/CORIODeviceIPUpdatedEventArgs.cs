using CORIOmaster.Core.Device;
using System;

namespace CORIOcontrol.Shared.DeviceManagement {
    /// <summary>
    /// Event parameters for device IP update event.
    /// </summary>
    public class CORIODeviceIPUpdatedEventArgs : EventArgs {
        public CORIODeviceInfo Device { get; set; }

        /// <summary>
        /// The device is stored as given, with no null check, and can be replaced later through the
        /// setter.
        /// </summary>
        public CORIODeviceIPUpdatedEventArgs(CORIODeviceInfo device) {
            Device = device;
        }
    }
}
