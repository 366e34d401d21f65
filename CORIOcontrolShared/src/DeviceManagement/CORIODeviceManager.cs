/*
 * Runs CORIO-DP device discovery as a singleton. A receiver thread collects replies, and a poller
 * thread broadcasts IDENTIFY each round and works out which known devices stopped answering. An
 * async loop merges the results into Model.Instance.Devices. The endpoint feeds each reply into
 * two queues: the discovery queue, which the poller drains after each response window, and the
 * polled queue, which the async loop consumes one item at a time. Nothing runs until
 * BeginDeviceManagement is called, though ConfigureDevice and RequestDeviceScan call it themselves
 * when needed.
 */
using CORIOmaster.Core;
using CORIOmaster.Core.Device;
using CORIOcontrol.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public class CORIODeviceManager
    {
        /// <summary>
        /// Devices to merge into the model: filled by the receiver for each reply and by the poller
        /// for each device that missed a round, consumed by PollAndUpdateDeviceCollectionAsync.
        /// </summary>
        private AsyncProducerConsumerCollection<CORIODeviceInfo> _PolledDevices
            = new AsyncProducerConsumerCollection<CORIODeviceInfo>();
        /// <summary>
        /// Replies received during the current response window; the poller drains it with TakeAll
        /// once the window has elapsed.
        /// </summary>
        private AsyncProducerConsumerCollection<CORIODeviceInfo> _DeviceDiscoveryQueue
            = new AsyncProducerConsumerCollection<CORIODeviceInfo>();
        /// <summary>
        /// Non-null only while the poller sits in its post-scan wait, so RequestDeviceScan has a
        /// thread to interrupt.
        /// </summary>
        private Thread _PollIntervalWaitThread = null;
        /// <summary>
        /// Set by RequestDeviceScan and cleared at the start of every round; if it is set when a
        /// round ends, the poller skips the wait and the discovery-ended event and broadcasts again
        /// at once.
        /// </summary>
        private bool _RequestDeviceScan = false;

        public bool DeviceScanInProgress { get; private set; }
        public static readonly int CORIO_DP_PORT = 10001;
        public static CORIODeviceManager Instance = new CORIODeviceManager();

        /// <summary>
        /// With both windows at 4000 ms an idle poller broadcasts about every 8 seconds: 4 s
        /// collecting replies, then 4 s waiting.
        /// </summary>
        private static readonly int IDENTIFY_RESPONSE_WINDOW = 4000;  // 4 sec
        private static readonly int IDENTIFY_POST_RESPONSE_WINDOW_INTERVAL = 4000;  // 4 sec

        /// <summary>
        /// Consecutive missed rounds at which a device is marked OFFLINE; with the default 1 the
        /// first missed round already does it.
        /// </summary>
        public uint MaxUnansweredBroadcasts = 1;

        /// <summary>
        /// Port 0 lets the system choose the local port for each bound address, and replies come
        /// back to that port.
        /// </summary>
        private CORIODpDeviceManagerEndpoint _endpoint = new CORIODpDeviceManagerEndpoint();
        private bool _DeviceManagementStarted = false;

        private CORIODeviceManager()
        {
        }

        public void BeginDeviceManagement()
        {
            // A second call starts no new threads; it only asks for an immediate scan.
            if (_DeviceManagementStarted)
            {
                // Request a Device Scan
                RequestDeviceScan();
                return;
            }
            _DeviceManagementStarted = true;
            var rxThread = new Thread(() => _endpoint.runMessageLoop());
            var txThread = new Thread(() =>
            {
                var broadcastMessage = new UdpDiscoveryMessage(UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_IDENTIFY);
                var endpoint = new IPEndPoint(IPAddress.Broadcast, CORIO_DP_PORT);
                List<CORIODeviceInfo> respondedDevList = new List<CORIODeviceInfo>();
                while (true)
                {
                    _RequestDeviceScan = false;
                    DeviceScanInProgress = true;
                    _endpoint.SendMessage(broadcastMessage, endpoint);
                    // Replies arrive on the receiver thread during this sleep and pile up in the
                    // discovery queue.
                    Thread.Sleep(IDENTIFY_RESPONSE_WINDOW);

                    List<CORIODeviceInfo> allDevices = _DeviceDiscoveryQueue.TakeAll();

                    // Handling unanswered devices
                    foreach (CORIODeviceInfo cdi in respondedDevList)
                    {
                        // respondedDevList holds the previous round's devices, so only a device
                        // seen last round and absent now counts as unanswered.
                        if (LookupDevice(allDevices, cdi.SerialNumber) == null)
                        {
                            // This device didn't respond
                            // May mean that the device may have failed
                            if (++cdi.UnansweredBroadcastsCount >= MaxUnansweredBroadcasts)
                            {
                                // The counter grows on every missed round; with
                                // MaxUnansweredBroadcasts = 3 a device keeps its state through two
                                // misses and goes OFFLINE on the third.
                                cdi.ConnectionState = CORIODeviceInfo.ConnectionStates.OFFLINE;
                            }
                            // Offline is passed for every miss, so an update in progress moves to
                            // FLIGHT_PORT even before the OFFLINE threshold is reached.
                            CheckFirmwareUpdateStatus(cdi, true);
                            // Carrying the silent device into this round's list keeps it tracked,
                            // so next round it is checked, counted and queued again if still
                            // absent.
                            allDevices.Add(cdi);

                            // I mean to add an unanswered device, not all the devices I know
                            _PolledDevices.Add(cdi);
                        }
                    }

                    respondedDevList = allDevices;

                    if (!_RequestDeviceScan)
                    {
                        // Handlers of DeviceDiscoveryEnded run on this poller thread, and the next
                        // round cannot start until they return.
                        DeviceScanInProgress = false;
                        // Notify others like, the Device Page that the current device discovery has ended
                        NotifyDevicedDiscoveryEnded();

                        // Wait for a while
                        // If a Device Discovery request comes while we are sleeping
                        // we will be interrupted with a ThreadInterruptedException
                        // and we will ignore it and just run the discovery again
                        _PollIntervalWaitThread = new Thread(() =>
                        {
                            try
                            {
                                Thread.Sleep(IDENTIFY_POST_RESPONSE_WINDOW_INTERVAL);
                            }
                            catch (ThreadInterruptedException)
                            {
                            }
                        });

                        _PollIntervalWaitThread.IsBackground = true;
                        _PollIntervalWaitThread.Name = "CORIO-DP Poll-Wait";
                        _PollIntervalWaitThread.Start();
                        // Join blocks the poller until the sleep ends or RequestDeviceScan
                        // interrupts it, so an interrupt cuts the wait short.
                        _PollIntervalWaitThread.Join();
                        _PollIntervalWaitThread = null;
                    }
                }
            });

            rxThread.IsBackground = true;
            rxThread.Name = "CORIO-DP Receiver";
            txThread.IsBackground = true;
            txThread.Name = "CORIO-DP Poller";
            rxThread.Start();
            // Gives the receiver thread time to start before the first IDENTIFY broadcast; it also
            // blocks the caller, including ConfigureDevice or RequestDeviceScan on first use, for
            // half a second.
            Thread.Sleep(500);

            txThread.Start();

            // Not awaited: the merge loop carries on by itself from its first await.
            PollAndUpdateDeviceCollectionAsync();
        }

        /// <summary>
        /// Linear search by serial number; with duplicates the first match wins, and an empty list
        /// gives null.
        /// </summary>
        private static CORIODeviceInfo LookupDevice(IList<CORIODeviceInfo> list, string serialNumber)
        {
            foreach (CORIODeviceInfo cdi in list)
            {
                if (cdi.SerialNumber.Equals(serialNumber))
                    return cdi;
            }

            return null;
        }

        #region Device Discovery Ended event definition
        public event EventHandler DeviceDiscoveryEnded;

        private void NotifyDevicedDiscoveryEnded()
        {
            EventHandler handler = DeviceDiscoveryEnded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// An unseen serial number is added to the model as the received object itself. For a known
        /// serial the new values are copied into the existing entry, whose firmware-update state is
        /// then advanced from the incoming connection state.
        /// </summary>
        async private void PollAndUpdateDeviceCollectionAsync()
        {
            while (true)
            {
                // Do not busy-wait
                // We will be notified by the rx thread
                // when there's something to take
                CORIODeviceInfo cdevInfo = await _PolledDevices.Take();

                CORIODeviceInfo existingDev = LookupDevice(Model.Instance.Devices, cdevInfo.SerialNumber);
                if (existingDev == null)
                {
                    Model.Instance.Devices.Add(cdevInfo);
                    continue;
                }

                // The state is saved and restored around CopyFrom so the entry keeps its own
                // firmware-update state through the copy.
                var nextFUState = existingDev.FirmwareUpdateState;
                existingDev.CopyFrom(cdevInfo);
                existingDev.FirmwareUpdateState = nextFUState;

                // Offline here means the incoming entry is marked OFFLINE, which for a silent
                // device happens only once the unanswered threshold is reached.
                CheckFirmwareUpdateStatus(existingDev, cdevInfo.ConnectionState == CORIODeviceInfo.ConnectionStates.OFFLINE);
                continue;
            }
        }

        /// <summary>
        /// UPDATE_IN_PROGRESS plus offline becomes FLIGHT_PORT, FLIGHT_PORT plus online becomes
        /// IDLE, and every other combination is left as it is. Traced: a device mid-update misses a
        /// round and goes to FLIGHT_PORT, then answers the next round and goes to IDLE.
        /// </summary>
        private void CheckFirmwareUpdateStatus(CORIODeviceInfo cdi, bool itIsOffline)
        {
            CORIODeviceInfo.FirmwareUpdateStatus nextFUState = cdi.FirmwareUpdateState;

            if (nextFUState == CORIODeviceInfo.FirmwareUpdateStatus.UPDATE_IN_PROGRESS)
            {
                if (itIsOffline)
                {
                    // Device rebooted probably
                    nextFUState = CORIODeviceInfo.FirmwareUpdateStatus.FLIGHT_PORT;
                }
            }
            else if (nextFUState == CORIODeviceInfo.FirmwareUpdateStatus.FLIGHT_PORT)
            {
                if (!itIsOffline)
                {
                    // Device rebooted successfully
                    nextFUState = CORIODeviceInfo.FirmwareUpdateStatus.IDLE;
                }
            }
            cdi.FirmwareUpdateState = nextFUState;
        }

        /// <summary>
        /// Called from the receiver thread; the collection locks internally while the poller and
        /// the merge loop read from it.
        /// </summary>
        public void AddDeviceDiscovery(CORIODeviceInfo cdi)
        {
            _DeviceDiscoveryQueue.Add(cdi);
        }

        public void AddPolledDevices(CORIODeviceInfo cdi)
        {
            _PolledDevices.Add(cdi);
        }

        public void ConfigureDevice(CORIODeviceInfo devInfo)
        {
            if(devInfo == null)
            {
                throw new ArgumentException("devInfo cannot be null");
            }

            // Set to configuring immediately
            // to convey to the UI that I've made the request
            // and it's processing at the moment
            devInfo.ConnectionState = CORIODeviceInfo.ConnectionStates.CONFIGURING;

            // Begin Device management if it is not started so that when we are done configuring
            // we are able to connect back to the device after it reboots
            if(!_DeviceManagementStarted)
            {
                BeginDeviceManagement();
            }

            // The message carries the device's full settings and is broadcast on port 10001
            // through every local interface instead of being sent to the device's current address.
            UdpDiscoveryMessage configureMessage = new UdpDiscoveryMessage(
                    UdpDiscoveryMessage.CommandCode.CORIO_DP_CMD_CONFIGURE,
                    devInfo);

            _endpoint.SendMessage(configureMessage, new IPEndPoint(IPAddress.Broadcast, CORIO_DP_PORT));
        }

        public void RequestDeviceScan()
        {
            if (!_DeviceManagementStarted)
            {
                BeginDeviceManagement();
            }

            // The poller reads this when a response window ends and then broadcasts again without
            // waiting.
            _RequestDeviceScan = true;

            // Copied into a local first, as the poller may clear the field at any time.
            var pollIntervalWaitThread = _PollIntervalWaitThread;
            if (pollIntervalWaitThread != null)
            {
                pollIntervalWaitThread.Interrupt();
            }
        }
    }
}
