// Part of the device stand-in (see Program.cs): the TFTP server that a device runs between StartTFTP
// and StopTFTP, on UDP port 69 of its address. It takes writes (RFC 1350) with the block size option
// (RFC 2348) into a folder of its own.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public class TftpServer : IDisposable
    {
        private const int Port = 69;
        private const byte WriteRequest = 2, Data = 3, Acknowledge = 4, Error = 5, OptionAcknowledge = 6;
        private const int DefaultBlockSize = 512;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);
        private const int Retries = 5;

        private readonly IPAddress _address;
        private readonly string _folder;
        private readonly Action<string, long> _received;
        private readonly UdpClient _listener;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        /// <summary>
        /// Listens at once; reports each file that arrives whole.
        /// </summary>
        public TftpServer(IPAddress address, string folder, Action<string, long> received)
        {
            _address = address;
            _folder = folder;
            _received = received;
            Directory.CreateDirectory(folder);
            _listener = new UdpClient(new IPEndPoint(address, Port));
            _ = ListenAsync();
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Dispose();
        }

        private async Task ListenAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try
                {
                    request = await _listener.ReceiveAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }
                if (request.Buffer.Length > 2 && ReadUInt16(request.Buffer, 0) == WriteRequest)
                {
                    _ = ReceiveFileAsync(request.RemoteEndPoint, request.Buffer);
                }
                else
                {
                    await _listener.SendAsync(ErrorPacket(4, "Only writes are taken"), request.RemoteEndPoint);
                }
            }
        }

        /// <summary>
        /// Takes one file from a port of its own, acknowledging each block; the last block is the
        /// one shorter than the block size.
        /// </summary>
        private async Task ReceiveFileAsync(IPEndPoint client, byte[] request)
        {
            // The mode field, fields[1], is never read, so a netascii write is stored byte for
            // byte, where RFC 1350 has netascii text converted to local line endings.
            var fields = Encoding.ASCII.GetString(request, 2, request.Length - 2).Split('\0');
            var fileName = Path.GetFileName(fields[0]);
            int blockSize = DefaultBlockSize;
            byte[] answer = { 0, Acknowledge, 0, 0 };
            for (int i = 2; i + 1 < fields.Length; i += 2)
            {
                if (fields[i].Equals("blksize", StringComparison.OrdinalIgnoreCase) && int.TryParse(fields[i + 1], out int size) && size >= 8)
                {
                    blockSize = Math.Min(size, 65464);
                    answer = new byte[] { 0, OptionAcknowledge }.Concat(Encoding.ASCII.GetBytes($"blksize\0{blockSize}\0")).ToArray();
                }
            }

            using (var transfer = new UdpClient(new IPEndPoint(_address, 0)))
            using (var file = File.Create(Path.Combine(_folder, fileName)))
            {
                ushort expected = 1;
                int silentWaits = 0;
                await transfer.SendAsync(answer, client);
                while (silentWaits <= Retries && !_stop.IsCancellationRequested)
                {
                    UdpReceiveResult packet;
                    try
                    {
                        using (var wait = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token))
                        {
                            wait.CancelAfter(Timeout);
                            packet = await transfer.ReceiveAsync(wait.Token);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        silentWaits++;
                        await transfer.SendAsync(answer, client);
                        continue;
                    }
                    if (!packet.RemoteEndPoint.Equals(client))
                    {
                        await transfer.SendAsync(ErrorPacket(5, "Unknown transfer ID"), packet.RemoteEndPoint);
                        continue;
                    }
                    var data = packet.Buffer;
                    // An ERROR packet from the client lands here with any other non-DATA packet
                    // and is skipped, so the transfer waits on until its retries run out, whereas
                    // RFC 1350 ends a transfer at an error.
                    if (data.Length < 4 || ReadUInt16(data, 0) != Data)
                    {
                        continue;
                    }
                    silentWaits = 0;
                    if (ReadUInt16(data, 2) == expected)
                    {
                        await file.WriteAsync(data.AsMemory(4));
                        answer = new byte[] { 0, Acknowledge, data[2], data[3] };
                        expected++;
                        if (data.Length - 4 < blockSize)
                        {
                            await transfer.SendAsync(answer, client);
                            _received(fileName, file.Length);
                            return;
                        }
                    }
                    // A block sent again gets the last acknowledgement again.
                    await transfer.SendAsync(answer, client);
                }
            }
        }

        private static byte[] ErrorPacket(ushort code, string message)
        {
            return new byte[] { 0, Error, (byte)(code >> 8), (byte)code }.Concat(Encoding.ASCII.GetBytes(message + "\0")).ToArray();
        }

        private static ushort ReadUInt16(byte[] packet, int offset)
        {
            return (ushort)(packet[offset] << 8 | packet[offset + 1]);
        }
    }
}
