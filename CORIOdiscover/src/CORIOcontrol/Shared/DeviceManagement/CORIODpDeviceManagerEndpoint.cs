/*
 * The device manager's endpoint binds an ephemeral port on local IPv4 addresses. It turns each
 * I_AM_HERE reply into an Online device record and passes that same object to both of the
 * manager's queues.
 */
using System.Collections.Generic;
using System.Net;
using CORIOmaster.Core.Device;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class CORIODpDeviceManagerEndpoint : CORIODpEndpoint
    {
        public CORIODpDeviceManagerEndpoint()
            : base(0)
        {
        }

        public void UseSpecificNetworkAddress(string networkAddress)
        {
            // Rebinds to only those local addresses whose text starts with networkAddress.
            SetupUdpClients(0, networkAddress);
        }

        public List<string> AllowedModelNames { get; set; }

        protected override void ProcessMessage(UdpDiscoveryMessage msgReceived, IPEndPoint senderIPEndPoint)
        {
            // If device is sending "Hello-Device".
            if (msgReceived.Command == UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_I_AM_HERE)
            {
                var deviceInformation = msgReceived.DeviceInfo;
                deviceInformation.ConnectionState = CORIODeviceInfo.ConnectionStates.Online;

                CORIODeviceManager.Instance.AddDeviceDiscovery(deviceInformation);
                CORIODeviceManager.Instance.AddPolledDevices(deviceInformation);
            }
        }
    }
}
