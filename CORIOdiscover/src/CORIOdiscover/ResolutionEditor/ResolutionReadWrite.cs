/*
 * Connects to a device through a DeviceController, logs in, reads the device's resolution table
 * into its CORIODeviceInfo, and writes or resets single resolution entries. LoginTask has to run
 * first: it connects, logs in and checks the API version, then raises LoginCompleted, or
 * disconnects and raises ReadResStateChanged with Failed. DoRead lists the Resolutions node and
 * fetches each numbered entry, appending it to the device info's list and count.
 * DoUpdateResolution and DoResetResolution wrap their property writes in a batch and then save all
 * settings. The controller is created in the constructor and disposed with this object.
 */
using CORIOdiscover.Device;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using CORIOdiscover.Helpers;

namespace CORIOdiscover.ResolutionEditor
{
    public class ResolutionReadWrite : IDisposable
    {
        /// <summary>
        /// Within this class only Done and Failed are ever raised: Done through LoginCompleted and
        /// Failed through ReadResStateChanged.
        /// </summary>
        public enum ReadResStates { Login, ReadResolution, Done, Failed };

        /// <summary>
        /// Raised with Failed and a FailReason when login fails; a cancelled login raises nothing.
        /// </summary>
        public event EventHandler<ReadResEventArgs> ReadResStateChanged;
        /// <summary>
        /// Raised with Done only after connecting, logging in and reading the API version have all
        /// succeeded.
        /// </summary>
        public event EventHandler<ReadResEventArgs> LoginCompleted;

        protected virtual void OnReadResStateChanged(ReadResEventArgs args)
        {
            ReadResStateChanged?.Invoke(this, args);
        }
        protected virtual void OnLoginCompleted(ReadResEventArgs args)
        {
            LoginCompleted?.Invoke(this, args);
        }

        public class ReadResEventArgs : EventArgs
        {
            public ReadResStates ReadResState { get; set; }
            public string FailReason { get; set; }

            public ReadResEventArgs(ReadResStates readResState) : base()
            {
                ReadResState = readResState;
            }
        }

        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public bool hasError;
        /// <summary>
        /// Set by LoginTask from CheckAPIVersion, so it stays false until a login has got that far.
        /// </summary>
        public bool IsAPIVerSupported;

        private Logger Logger { get; set; }

        private CORIODeviceInfo _deviceToReadRes;
        private DeviceController _deviceComms;

        private bool disposed;

        public ResolutionReadWrite(CORIODeviceInfo deviceToReadRes, Logger logger)
        {
            Logger = logger;
            _deviceToReadRes = deviceToReadRes;
            // The controller is only created here; the connection is opened later, in DoLogin.
            _deviceComms = new DeviceController(_deviceToReadRes, Logger);
        }

        /// <summary>
        /// Changes r in place: a missing name is filled in, then the entry is marked General if it
        /// is wider than 3840, taller than 2528 or clocked above 297, and SingleSource otherwise.
        /// For example, 3840x2160 at 594 becomes General because of the clock alone, while
        /// 1920x1080 at 148.5 stays SingleSource.
        /// </summary>
        public void ApplyResolutionRules(Resolution r)
        {
            if (string.IsNullOrEmpty(r.Name))
            {
                r.ApplyAutoName();
            }
            var rule1Res = (r.HActive > 3840 || r.VActive > 2528);
            var rule1AClk = r.PixelClock > new decimal(297);
            var willBeGeneral = (rule1Res || rule1AClk);
            r.Availability = willBeGeneral ? ResolutionAvailability.General : ResolutionAvailability.SingleSource;
        }

        /// <summary>
        /// Each failure is turned into a Failed event rather than rethrown, so callers must watch
        /// the events. A bad version string from CheckAPIVersion ends up in the general catch. A
        /// cancellation is swallowed without raising any event and without disconnecting.
        /// </summary>
        public async Task LoginTask(CancellationToken ct)
        {
            try
            {
                await DoLogin(ct);
                IsAPIVerSupported = await CheckAPIVersion();
                OnLoginCompleted(new ReadResEventArgs(ReadResStates.Done));
            }
            catch (InvalidUsernameOrPasswordException ex)
            {
                HandleLoginFailed(ex.Message);
            }
            catch (TooManyUsersLoggedInException ex)
            {
                HandleLoginFailed(ex.Message);
            }
            catch (TimeoutException ex)
            {
                HandleLoginFailed(ex.Message);
            }
            catch (System.IO.IOException)
            {
                // The IOException text is replaced with a fixed message.
                HandleLoginFailed("Communication with device failed.");
            }
            catch (OperationCanceledException)
            {
                // nothing to do, user cancelled login.
            }
            catch (Exception ex)
            {
                HandleLoginFailed(ex.Message);
            }
        }

        private void HandleLoginFailed(string errorMessage)
        {
            // The connection is closed before the event is raised, so handlers already see it as
            // closed.
            _deviceComms.Disconnect();
            OnReadResStateChanged(new ReadResEventArgs(ReadResStates.Failed) { FailReason = errorMessage });
        }

        private async Task DoLogin(CancellationToken ct)
        {
            await _deviceComms.ConnectAsync();
            await _deviceComms.LoginAsync(UserName, UserPassword, ct, false);
        }

        public async Task<bool> CheckAPIVersion()
        {
            // Version compares its parts in order, so 3.1.4000 and 3.2.0 pass while 3.0.9999 and
            // 3.1.3862 fail. Version.Parse throws if the reply is not a version string.
            var minimumSupportedAPI = new Version(3, 1, 3863);
            var result = await _deviceComms.GetPropertyAsync("System", "API_Version", false);
            var version = Version.Parse(result);

            if (version >= minimumSupportedAPI) return true;
            return false;
        }

        public Task DoLogout(CancellationToken ct)
        {
            return _deviceComms.LogoutAsync(ct);
        }

        /// <summary>
        /// Persists the device's settings. It is called only after EndBatchAsync, so that the
        /// batched writes are in place before the save.
        /// </summary>
        private Task SaveAllSettings(CancellationToken ct)
        {
            return _deviceComms.SaveAllSettingsAsync();
        }

        /// <summary>
        /// Entries are appended to the device info. The list is not cleared here, so reading twice
        /// adds every entry again. Names from which TryGetItemNumber takes no number are skipped.
        /// Where it takes a number such as 12, the entry is fetched as Resolutions.Resolution12.
        /// </summary>
        public async Task DoRead(CancellationToken ct)
        {
            Logger.ResetTimer();
            string[] resolutionNumbers = await GetData(@"Resolutions", ct);
            foreach (string resolutionNumber in resolutionNumbers)
            {
                if (StringExtensions.TryGetItemNumber(resolutionNumber, "Resolution", out int number))
                {
                    string[] data = await GetData($"Resolutions.Resolution{number}", ct);
                    AddResolution(data, number);
                }
            }
        }


        /// <summary>
        /// The rules run first, so an auto-filled name counts as a change against orig. Only the
        /// fields that differ from orig are sent. When isCopy is set, all fifteen fields are sent,
        /// so the target slot gets every value. Availability is worked out here but never written
        /// to the device.
        /// </summary>
        public async Task DoUpdateResolution(Resolution resolution, Resolution orig, bool isCopy, CancellationToken ct)
        {
            ApplyResolutionRules(resolution);

            // Reduce network talk
            await _deviceComms.StartBatchAsync(true);

            var path = $"Resolutions.Resolution{resolution.Number}";
            if (resolution.Name != orig.Name || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "Name", resolution.Name);
            }
            if (resolution.VActive != orig.VActive || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "VActive", resolution.VActive);
            }
            if (resolution.HActive != orig.HActive || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "HActive", resolution.HActive);
            }
            if (resolution.PixelClock != orig.PixelClock || isCopy)
            {
                // The device takes the clock as an int, so the decimal is scaled by a million:
                // 148.5 becomes 148500000. Any fraction left after scaling is cut off. Values
                // above 2147.483647 make the conversion throw an OverflowException.
                await _deviceComms.SetPropertyAsync(path, "PixelClock", (int)(resolution.PixelClock * new decimal(1000000)));
            }
            if (resolution.HorizontalFrontPorch != orig.HorizontalFrontPorch || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "HFrontPorch", resolution.HorizontalFrontPorch);
            }
            if (resolution.VerticalFrontPorch != orig.VerticalFrontPorch || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "VFrontPorch", resolution.VerticalFrontPorch);
            }
            if (resolution.HorizontalBackPorch != orig.HorizontalBackPorch || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "HBackPorch", resolution.HorizontalBackPorch);
            }
            if (resolution.VerticalBackPorch != orig.VerticalBackPorch || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "VBackPorch", resolution.VerticalBackPorch);
            }
            if (resolution.HorizontalSyncPulse != orig.HorizontalSyncPulse || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "HSyncPulse", resolution.HorizontalSyncPulse);
            }
            if (resolution.VerticalSyncPulse != orig.VerticalSyncPulse || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "VSyncPulse", resolution.VerticalSyncPulse);
            }
            if (resolution.CEAID != orig.CEAID || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "CEAID", resolution.CEAID);
            }
            if (resolution.HSyncPolarity != orig.HSyncPolarity || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "HSyncPolarity", resolution.HSyncPolarity);
            }
            if (resolution.VSyncPolarity != orig.VSyncPolarity || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "VSyncPolarity", resolution.VSyncPolarity);
            }
            if (resolution.ScanType != orig.ScanType || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "ScanType", resolution.ScanType);
            }
            if (resolution.Aspect != orig.Aspect || isCopy)
            {
                await _deviceComms.SetPropertyAsync(path, "Aspect", resolution.Aspect);
            }

            // OK, share our results
            await _deviceComms.EndBatchAsync();

            await SaveAllSettings(ct);
        }

        /// <summary>
        /// Keeps the entry's name but zeroes every timing and count. Polarity, scan type and aspect
        /// go back to Positive, Progressive and 4:3. Unlike an update, the rules are not applied
        /// and nothing is compared first.
        /// </summary>
        public async Task DoResetResolution(Resolution resolution, CancellationToken ct)
        {
            // Reduce network talk
            await _deviceComms.StartBatchAsync(true);

            var path = $"Resolutions.Resolution{resolution.Number}";
            await _deviceComms.SetPropertyAsync(path, "Name", resolution.Name);
            await _deviceComms.SetPropertyAsync(path, "VActive", 0);
            await _deviceComms.SetPropertyAsync(path, "HActive", 0);
            await _deviceComms.SetPropertyAsync(path, "PixelClock", 0);
            await _deviceComms.SetPropertyAsync(path, "HFrontPorch", 0);
            await _deviceComms.SetPropertyAsync(path, "VFrontPorch", 0);
            await _deviceComms.SetPropertyAsync(path, "HBackPorch", 0);
            await _deviceComms.SetPropertyAsync(path, "VBackPorch", 0);
            await _deviceComms.SetPropertyAsync(path, "HSyncPulse", 0);
            await _deviceComms.SetPropertyAsync(path, "VSyncPulse", 0);
            await _deviceComms.SetPropertyAsync(path, "CEAID", 0);
            await _deviceComms.SetPropertyAsync(path, "HSyncPolarity", SyncPolarity.Positive);
            await _deviceComms.SetPropertyAsync(path, "VSyncPolarity", SyncPolarity.Positive);
            await _deviceComms.SetPropertyAsync(path, "ScanType", ScanTypes.Progressive);
            await _deviceComms.SetPropertyAsync(path, "Aspect", "4:3");
            
            // OK, share our results
            await _deviceComms.EndBatchAsync();

            await SaveAllSettings(ct);
        }

        private void AddResolution(string[] lines, int number)
        {
            // Slots numbered below 1000 are read-only: 999 is locked, 1000 is editable.
            var resolution = new Resolution() { Number = number, IsReadOnly = (number < 1000) };
            foreach (string line in lines)
            {
                // Each raw line is handed to Resolution.SetProperty, which does the parsing.
                resolution.SetProperty(line);
            }
            // The rules run after every line has been applied, so Availability is based on the
            // values read from the device.
            ApplyResolutionRules(resolution);
            _deviceToReadRes.Resolutions.Add(resolution);
            // The count is raised together with each Add so that it matches the list.
            _deviceToReadRes.ResolutionsCount++;
        }

        private Task<string[]> GetData(string query, CancellationToken ct)
        {
            return _deviceComms.GetDataAsync(query);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The controller is disposed only on an explicit Dispose call, and only once. On the
        /// finalizer path (disposing false) no managed objects are touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _deviceComms?.Dispose();
                }
                disposed = true;
            }
        }

        ~ResolutionReadWrite()
        {
            Dispose(false);
        }
    }
}
