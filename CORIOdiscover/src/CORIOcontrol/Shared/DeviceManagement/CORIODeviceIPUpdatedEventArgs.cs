/*
 * Event arguments for CORIODeviceIPUpdated, carrying the device record the device manager raised
 * it for.
 */
using System;
using CORIOmaster.Core.Device;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class CORIODeviceIPUpdatedEventArgs : EventArgs
    {
        public CORIODeviceInfo Device { get; set; }

        public CORIODeviceIPUpdatedEventArgs(CORIODeviceInfo device)
        {
            Device = device;
        }

    }
}
