// Stand-in for the CodePlex.JPMikkers TFTP client library, which no package registry serves. It holds
// only what UpdateManager calls, written from those calls: Upload is a real TFTP write (RFC 1350) in
// octet mode with the block size option (RFC 2348), retries of lost blocks and progress reports.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CodePlex.JPMikkers.TFTP.Client
{
    public class TFTPClient
    {
        private const ushort WriteRequest = 2, Data = 3, Acknowledge = 4, Error = 5, OptionAcknowledge = 6;
        private const int DefaultBlockSize = 512;
        private const int ResponseTimeoutMilliseconds = 2000;

        public class Settings
        {
            public int BlockSize { get; set; } = DefaultBlockSize;

            /// <summary>
            /// How many times a packet is sent again when no answer comes.
            /// </summary>
            public int Retries { get; set; } = 5;

            public EventHandler<ProgressEventArgs> OnProgress { get; set; }

            public TimeSpan ProgressInterval { get; set; } = TimeSpan.FromSeconds(1);
        }

        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs(long transferred)
            {
                Transferred = transferred;
            }

            public long Transferred { get; }
        }

        /// <summary>
        /// Writes the stream to the server as the named file. Throws IOException when the server
        /// refuses it and TimeoutException when it stops answering.
        /// </summary>
        public static void Upload(IPEndPoint endPoint, Stream stream, string remoteFileName, Settings settings)
        {
            using (var udp = new UdpClient(endPoint.AddressFamily))
            {
                udp.Client.ReceiveTimeout = ResponseTimeoutMilliseconds;
                var server = endPoint;

                // The server answers from a port of its own, which takes the rest of the transfer.
                var request = new MemoryStream();
                WriteUInt16(request, WriteRequest);
                WriteText(request, remoteFileName);
                WriteText(request, "octet");
                if (settings.BlockSize != DefaultBlockSize)
                {
                    WriteText(request, "blksize");
                    WriteText(request, settings.BlockSize.ToString());
                }
                var answer = Exchange(udp, request.ToArray(), ref server, true, settings.Retries,
                    (opcode, packet) => opcode == OptionAcknowledge || (opcode == Acknowledge && ReadUInt16(packet, 2) == 0));
                int blockSize = ReadUInt16(answer, 0) == OptionAcknowledge ? AcceptedBlockSize(answer, settings.BlockSize) : DefaultBlockSize;

                var buffer = new byte[blockSize];
                ushort block = 0;
                long transferred = 0;
                var lastReport = DateTime.UtcNow;
                int count;
                do
                {
                    count = stream.ReadAtLeast(buffer, blockSize, false);
                    block++;
                    var packet = new byte[4 + count];
                    packet[1] = (byte)Data;
                    packet[2] = (byte)(block >> 8);
                    packet[3] = (byte)block;
                    Array.Copy(buffer, 0, packet, 4, count);
                    ushort expected = block;
                    Exchange(udp, packet, ref server, false, settings.Retries,
                        (opcode, reply) => opcode == Acknowledge && ReadUInt16(reply, 2) == expected);
                    transferred += count;

                    if (DateTime.UtcNow - lastReport >= settings.ProgressInterval || count < blockSize)
                    {
                        lastReport = DateTime.UtcNow;
                        settings.OnProgress?.Invoke(null, new ProgressEventArgs(transferred));
                    }
                }
                while (count == blockSize);
            }
        }

        /// <summary>
        /// Sends the packet until the awaited answer comes, sending it again after each silent wait.
        /// Only the first exchange may learn the server's transfer port; later packets from other
        /// ports are ignored.
        /// </summary>
        private static byte[] Exchange(UdpClient udp, byte[] packet, ref IPEndPoint server, bool learnPort, int retries,
            Func<ushort, byte[], bool> isAnswer)
        {
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                udp.Send(packet, packet.Length, server);
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var reply = udp.Receive(ref from);
                        if (reply.Length < 4 || !from.Address.Equals(server.Address) || (!learnPort && from.Port != server.Port))
                        {
                            continue;
                        }
                        var opcode = ReadUInt16(reply, 0);
                        if (opcode == Error)
                        {
                            throw new IOException($"TFTP error {ReadUInt16(reply, 2)}: {Encoding.ASCII.GetString(reply, 4, reply.Length - 4).TrimEnd('\0')}");
                        }
                        if (isAnswer(opcode, reply))
                        {
                            server = from;
                            return reply;
                        }
                        // An answer to an earlier packet: keep waiting rather than send twice.
                    }
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                }
            }
            throw new TimeoutException($"No answer from the TFTP server at {server}");
        }

        /// <summary>
        /// The block size that the server's option acknowledgement names, which may not exceed the one asked for.
        /// </summary>
        private static int AcceptedBlockSize(byte[] optionAcknowledge, int requested)
        {
            var options = Encoding.ASCII.GetString(optionAcknowledge, 2, optionAcknowledge.Length - 2).Split('\0');
            for (int i = 0; i + 1 < options.Length; i += 2)
            {
                if (options[i].Equals("blksize", StringComparison.OrdinalIgnoreCase) && int.TryParse(options[i + 1], out int size)
                    && size >= 8 && size <= requested)
                {
                    return size;
                }
            }
            return DefaultBlockSize;
        }

        private static void WriteUInt16(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private static void WriteText(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.WriteByte(0);
        }

        private static ushort ReadUInt16(byte[] packet, int offset)
        {
            return (ushort)(packet[offset] << 8 | packet[offset + 1]);
        }
    }
}
