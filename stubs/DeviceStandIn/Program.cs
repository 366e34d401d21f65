// Stand-in for the video-wall processors that CORIOdiscover manages, so that the programs can be
// tried and tested on a machine with no device. It is not a device's firmware, only what the
// programs ask of one, done for real: discovery on UDP port 10001 of 127.0.0.1, the command server
// that a device's firmware calls for (raw TCP, websocket or SignalR, over TLS when secure) on a
// loopback address of its own, the command language of CORIOmaster.Core.Messaging, TFTP uploads
// and restarts.
//
//     dotnet run --project stubs/DeviceStandIn [-- device ...]
//
// Each device is one argument: address,serial number,model name,model number,friendly name,
// firmware,secure,standby[,user name,password]. With none it starts two. It binds ports 69, 80, 443
// and 10001, so it needs the right to bind low ports, and runs until stopped.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public static class Program
    {
        private static readonly string[] DefaultDevices =
        {
            "127.0.0.10,2218031005149,CORIOmaster,C3-540,Lobby wall,350_01,false,false",
            "127.0.0.11,2219051002237,CORIOmaster2,CM2-547-m5,Control room,610_02,false,false",
        };

        public static async Task<int> Main(string[] args)
        {
            var certificate = CreateSelfSignedCertificate();
            Device[] devices;
            try
            {
                devices = (args.Length > 0 ? args : DefaultDevices).Select(spec => new Device(spec, certificate)).ToArray();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine($"Usage: DeviceStandIn [{Device.Usage}] ...");
                return 1;
            }

            var discovery = new Discovery(devices);
            foreach (var device in devices)
            {
                await device.StartAsync();
                device.Log($"{device.ModelNumber} {device.Firmware} at {device.Address}{(device.Secure ? ", secure" : "")}");
            }
            var discovering = discovery.RunAsync();
            Console.WriteLine($"Ready: {devices.Length} devices");

            // Each device's web server would take the signals for itself; the stand-in takes them
            // for all of them.
            var stop = new TaskCompletionSource<bool>();
            Action<PosixSignalContext> stopping = context =>
            {
                context.Cancel = true;
                stop.TrySetResult(true);
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stopping))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stopping))
            {
                await Task.WhenAny(stop.Task, discovering);
            }
            foreach (var device in devices)
            {
                await device.StopAsync();
            }
            await (discovering.IsFaulted ? discovering : Task.CompletedTask);
            return 0;
        }

        /// <summary>
        /// The certificate that secure devices serve, made at each start.
        /// </summary>
        private static X509Certificate2 CreateSelfSignedCertificate()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=CORIO device stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                {
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                }
            }
        }
    }
}
