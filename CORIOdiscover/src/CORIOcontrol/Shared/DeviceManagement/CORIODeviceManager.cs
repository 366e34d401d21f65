/*
 * Runs UDP discovery of CORIO devices through one shared manager. A receiver thread runs the
 * endpoint's message loop, which puts each reply into both queues. A poller thread broadcasts an
 * identify message, waits for replies, marks devices that stopped answering as Offline and
 * requeues them, then idles before the next round unless a scan was requested. An async loop takes
 * each queued record and merges it by serial number into CORIOmaster.Core.Model.Instance.Devices.
 * It raises CORIODeviceIPUpdated for new devices, for devices back online and for devices flagged
 * for an accessibility check. ConfigureDevice and RequestDeviceScan start this machinery if
 * BeginDeviceManagement has not run yet.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CORIOcontrol.Shared.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using CORIOdiscover.DeviceManagement;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class CORIODeviceManager
    {
        /// <summary>
        /// Destination UDP port for identify and configure messages; the local clients bind an
        /// ephemeral port instead.
        /// </summary>
        public static readonly int CORIO_DP_PORT = 10001;
        /// <summary>
        /// The constructor is private and the endpoint calls back into this instance, so all
        /// discovery state lives here.
        /// </summary>
        public static CORIODeviceManager Instance = new CORIODeviceManager();
        /// <summary>
        /// Milliseconds the poller waits for replies after each broadcast. With the idle gap below,
        /// a round takes about 8 s when no scan is requested.
        /// </summary>
        private static readonly int IDENTIFY_RESPONSE_WINDOW = 4000;
        private static readonly int IDENTIFY_POST_RESPONSE_WINDOW_INTERVAL = 4000;

        /// <summary>
        /// Where discovery messages go: the broadcast address, unless the environment variable
        /// CORIO_DP_ADDRESS names another.
        /// </summary>
        private static IPAddress DiscoveryAddress =>
            Environment.GetEnvironmentVariable("CORIO_DP_ADDRESS") is string address ? IPAddress.Parse(address) : IPAddress.Broadcast;

        /// <summary>
        /// A tracked device goes Offline once its UnansweredBroadcastsCount reaches this value
        /// (compared with &gt;=). With 1, a single silent round is enough.
        /// </summary>
        public uint MaxUnansweredBroadcasts = 1;

        private readonly CORIODpDeviceManagerEndpoint _endpoint = new CORIODpDeviceManagerEndpoint();
        /// <summary>
        /// Every reply and every missed-device record lands in the polled queue for the merge loop.
        /// The discovery queue is drained whole after each response window.
        /// </summary>
        private readonly AsyncProducerConsumerCollection<CORIODeviceInfo> _PolledDevices = new AsyncProducerConsumerCollection<CORIODeviceInfo>();
        private readonly AsyncProducerConsumerCollection<CORIODeviceInfo> _DeviceDiscoveryQueue = new AsyncProducerConsumerCollection<CORIODeviceInfo>();
        /// <summary>
        /// Non-null only while the poller sits in its idle wait, so RequestDeviceScan can interrupt
        /// it and cut the wait short.
        /// </summary>
        private Thread _PollIntervalWaitThread;
        /// <summary>
        /// Set by RequestDeviceScan and cleared at the start of each round. If it is set during the
        /// response window, the round ends without the idle wait and without raising
        /// DeviceDiscoveryEnded.
        /// </summary>
        private bool _RequestDeviceScan = false;
        private bool _DeviceManagementStarted = false;


        public bool DeviceScanInProgress { get; private set; } = false;

        private CORIODeviceManager()
        {
        }

        public void UseSpecificNetworkAddress(string networkAddress)
        {
            _endpoint.UseSpecificNetworkAddress(networkAddress);
        }

        public void BeginDeviceManagement(List<string> allowedDevices = null)
        {
            // if this is called more than once, just trigger a new scan
            if (_DeviceManagementStarted)
            {
                RequestDeviceScan();
                return;
            }
            _DeviceManagementStarted = true;

            //""Hello-Device" handling
            _endpoint.AllowedModelNames = allowedDevices;
            // This thread blocks inside runMessageLoop for good, feeding both queues from each
            // reply.
            var messageReceiver = new Thread(() => _endpoint.runMessageLoop())
            {
                IsBackground = true,
                Name = "CORIO-DP Receiver"
            };

            //Request "Hello-Device"
            var deviceRequestSender = new Thread(() =>
            {
                // Send "identify" broadcast
                // Wait 4 sec for CORIO units
                // Additional 4 sec to find new or changed devices
                // Request device scan if already scanning (will always do a broadcast)
                var identifyMessage = UdpDiscoveryMessageFactory.CreateIdentifyMessage();
                var broadcastTo = new IPEndPoint(DiscoveryAddress, CORIO_DP_PORT);

                // Holds last round's devices: the replies received then, plus any devices carried
                // forward as missed.
                List<CORIODeviceInfo> pastUnansweredDevices = new List<CORIODeviceInfo>();

                while (true)
                {
                    _RequestDeviceScan = false;
                    DeviceScanInProgress = true;

                    _endpoint.SendMessage(identifyMessage, broadcastTo);
                    Thread.Sleep(IDENTIFY_RESPONSE_WINDOW);

                    // Despite its name, this list starts as every reply received in this window.
                    var unansweredDevices = _DeviceDiscoveryQueue.TakeAll();

                    foreach (var device in pastUnansweredDevices)  // previously unanswered
                    {
                        // Trace: device A replied last round but not this one, so it is not found
                        // here. Its count goes up, it may go Offline, and it is added to this
                        // round's list so it is checked again next round.
                        if (LookupDevice(unansweredDevices, device.SerialNumber) == null)
                        {
                            device.UnansweredBroadcastsCount += 1;
                            if (device.UnansweredBroadcastsCount >= MaxUnansweredBroadcasts)
                                device.ConnectionState = CORIODeviceInfo.ConnectionStates.Offline;

                            // call the function which marks it as having fw issues until it's online
                            CheckFirmwareUpdateStatus(device, true);

                            unansweredDevices.Add(device);
                            // Sending the missed record through the merge loop lets the model pick
                            // up its Offline state and adjusted firmware status.
                            _PolledDevices.Add(device);
                        }
                    }

                    pastUnansweredDevices = unansweredDevices;

                    // RequestDeviceScan may have set the flag while this round slept; in that case
                    // the next broadcast starts at once.
                    if (!_RequestDeviceScan)
                    {
                        DeviceScanInProgress = false;
                        NotifyDevicedDiscoveryEnded();

                        //Wait for the specified interval
                        _PollIntervalWaitThread = new Thread(() =>
                        {
                            try
                            {
                                Thread.Sleep(IDENTIFY_POST_RESPONSE_WINDOW_INTERVAL);
                            }
                            catch (ThreadInterruptedException)
                            {
                            }
                        }) { IsBackground = true, Name = "CORIO-DP Poll-Wait" };
                        _PollIntervalWaitThread.Start();
                        _PollIntervalWaitThread.Join();
                        _PollIntervalWaitThread = null;
                    }
                }

            }) { IsBackground = true, Name = "CORIO-DP Poller" };

            messageReceiver.Start();
            Thread.Sleep(500); //wait a little for the receiver thread to get up and running
            deviceRequestSender.Start();

            // This call is not awaited: the merge loop runs on its own and never completes.
            PollAndUpdateDeviceCollectionAsync();
        }

        public void AddDeviceDiscovery(CORIODeviceInfo cdi)
        {
            _DeviceDiscoveryQueue.Add(cdi);
        }

        public void AddPolledDevices(CORIODeviceInfo cdi)
        {
            _PolledDevices.Add(cdi);
        }

        // hand it back
        public event EventHandler DeviceDiscoveryEnded;
        private void NotifyDevicedDiscoveryEnded()
        {
            DeviceDiscoveryEnded?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CORIODeviceIPUpdated;
        private void NotifyCORIODeviceIPUpdated(CORIODeviceInfo device)
        {
            CORIODeviceIPUpdated?.Invoke(this, new CORIODeviceIPUpdatedEventArgs(device));
        }

        /// <summary>
        /// Linear search by SerialNumber; returns the first match, or null when none matches.
        /// </summary>
        private static CORIODeviceInfo LookupDevice(IList<CORIODeviceInfo> list, string serialNumber)
        {
            foreach (var device in list)
            {
                if (device.SerialNumber.Equals(serialNumber))
                    return device;
            }
            return null;
        }

        private async void PollAndUpdateDeviceCollectionAsync()
        {
            while (true)
            {
                var pulledInfo = await _PolledDevices.Take(); //if the device thread crashes, this thread will die
                // Matching on SerialNumber keeps one model record per device. When none exists,
                // the pulled object itself is added.
                var existingInfo = LookupDevice(CORIOmaster.Core.Model.Instance.Devices, pulledInfo.SerialNumber);
                if (existingInfo == null)
                {
                    CORIOmaster.Core.Model.Instance.Devices.Add(pulledInfo);
                    NotifyCORIODeviceIPUpdated(pulledInfo);
                }
                else
                {
                    // let's not be so quick to change a fw update status

                    var fuStatus = existingInfo.FirmwareUpdateState;
                    // This is worked out before CopyFrom, which can overwrite existingInfo's
                    // connection state.
                    var switchedBackOnline = ((pulledInfo.ConnectionState == CORIODeviceInfo.ConnectionStates.Online) &&
                                (existingInfo.ConnectionState == CORIODeviceInfo.ConnectionStates.Offline));
                    

                    existingInfo.CopyFrom(pulledInfo);

                    // Restores the firmware status that CopyFrom may have replaced, so that only
                    // CheckFirmwareUpdateStatus below moves it.
                    existingInfo.FirmwareUpdateState = fuStatus;
                    // call the function which sets the fw issue. since that's an actual algo


                    CheckFirmwareUpdateStatus(existingInfo, (pulledInfo.ConnectionState == CORIODeviceInfo.ConnectionStates.Offline));
                    

                    // RequestDeviceScan sets ForceAccessibilityCheck on every model device, so
                    // each device that answers afterwards raises exactly one IP-updated event.
                    if (switchedBackOnline || existingInfo.ForceAccessibilityCheck)
                    {
                        existingInfo.ForceAccessibilityCheck = false;
                        NotifyCORIODeviceIPUpdated(existingInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Returns BeingUsed without connecting when the device is in use. Otherwise a successful
        /// ConnectAsync gives Accessible and any exception gives Locked. The controller is disposed
        /// on every path, including the early return.
        /// </summary>
        public async Task<AccessibilityStates> CheckConnectionAllowed(CORIODeviceInfo cdi, Logger logger)
        {
            AccessibilityStates aState = AccessibilityStates.Locked;
            CORIOdiscover.Device.DeviceController dc = new CORIOdiscover.Device.DeviceController(cdi, logger);

            try
            {
                if (cdi.IsInUse)
                    return AccessibilityStates.BeingUsed;

                await dc.ConnectAsync();

                aState = AccessibilityStates.Accessible;
            }
            catch
            {
                aState = AccessibilityStates.Locked;
            }
            finally
            {
                if (dc != null)
                    dc.Dispose();
            }

            return aState;
        }

        /// <summary>
        /// Statuses other than these two stay as they are. Example: ReadyAndWaiting seen offline
        /// becomes RequiredAndWaiting, and the next online merge turns it into Unnecessary.
        /// </summary>
        private void CheckFirmwareUpdateStatus(CORIODeviceInfo cdi, bool itIsOffline)
        {
            CORIODeviceInfo.FirmwareUpdateStatus origValue = cdi.FirmwareUpdateState;
            CORIODeviceInfo.FirmwareUpdateStatus newValue = origValue;

            // A device that is waiting for an update and goes offline is assumed
            // to still require it; once it is back online it no longer does.
            if (cdi.FirmwareUpdateState == CORIODeviceInfo.FirmwareUpdateStatus.ReadyAndWaiting)
            {
                if (itIsOffline)
                    newValue = CORIODeviceInfo.FirmwareUpdateStatus.RequiredAndWaiting;
            }
            else if (cdi.FirmwareUpdateState == CORIODeviceInfo.FirmwareUpdateStatus.RequiredAndWaiting)
            {
                if (!itIsOffline)
                    newValue = CORIODeviceInfo.FirmwareUpdateStatus.Unnecessary;
            }

            cdi.FirmwareUpdateState = newValue;
        }

        /// <summary>
        /// Marks the device Connecting before sending, starts device management if needed, then
        /// sends a CONFIGURE message carrying devInfo from every bound client. No reply is awaited
        /// here.
        /// </summary>
        public void ConfigureDevice(CORIODeviceInfo devInfo)
        {
            if (devInfo == null)
            {
                throw new ArgumentException("devInfo cannot be null");
            }

            devInfo.ConnectionState = CORIODeviceInfo.ConnectionStates.Connecting;

            if (!_DeviceManagementStarted)
            {
                BeginDeviceManagement();
            }

            _endpoint.SendMessage(
                new UdpDiscoveryV1Message(UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_CONFIGURE,
                    devInfo),
                new IPEndPoint(DiscoveryAddress, CORIO_DP_PORT));

        }

        /// <summary>
        /// Flagging every model device makes the merge loop raise an IP-updated event for each
        /// device that answers next.
        /// </summary>
        public void RequestDeviceScan()
        {
            if (!_DeviceManagementStarted)
            {
                BeginDeviceManagement();
            }
            //crude
            foreach (var device in CORIOmaster.Core.Model.Instance.Devices)
                device.ForceAccessibilityCheck = true;

            // allow the running poll/identify loop to immediately skip its inner interval to immediately start polling again
            _RequestDeviceScan = true;
            // Null outside the idle wait; in that case the flag alone makes the poller skip its
            // next wait.
            _PollIntervalWaitThread?.Interrupt();
        }
    }
}
