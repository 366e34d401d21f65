/*
 * Receives discovery replies on system-assigned ports and hands each I_AM_HERE device to the
 * singleton manager, ignoring every other command.
 */
using CORIOmaster.Core;
using CORIOmaster.Core.Device;
using System.Net;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class CORIODpDeviceManagerEndpoint : CORIODpEndpoint
    {
        public CORIODpDeviceManagerEndpoint() : base(0)
        {

        }
        protected override void ProcessMessage(UdpDiscoveryMessage msgReceived, IPEndPoint senderIPEndPoint)
        {
            if (msgReceived.Command == UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_I_AM_HERE)
            {
                CORIODeviceInfo cdi = msgReceived.DeviceInfo;
                // The same object enters both queues, so the poller and the model update share one
                // instance.
                cdi.ConnectionState = CORIODeviceInfo.ConnectionStates.ONLINE;
                CORIODeviceManager.Instance.AddDeviceDiscovery(cdi);
                CORIODeviceManager.Instance.AddPolledDevices(cdi);
            }
        }
    }
}
