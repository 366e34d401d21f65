/*
 * Binds one UDP client per local IPv4 address, receives on all of them in parallel and sends each
 * outgoing message through every one. Received datagrams are parsed into discovery messages and
 * passed to the subclass's ProcessMessage. Datagrams that fail to parse or to process are dropped,
 * as are send errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CORIOcontrol.Shared.DeviceManagement
{
    // Implements generic CORIO Discovery Protocol functionality
    public abstract class CORIODpEndpoint
    {
        private readonly List<UdpClient> udpClients = new List<UdpClient>();

        protected CORIODpEndpoint(int udpPort)
        {
            // If resolving the host or binding an address throws, the constructor returns early
            // and keeps only the clients bound before the failure; with none, the receive loop
            // ends at once and sends go nowhere.
            try
            {
                foreach (var address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        var localEndpoint = new IPEndPoint(address, udpPort);
                        udpClients.Add(new UdpClient(localEndpoint));
                    }
                }
            }
            catch
            {
                return;
            }
        }

        public void runMessageLoop()
        {
            var senderIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // Each client gets its own endless receive loop, so this call never returns while any
            // client exists; the manager runs it on a dedicated thread.
            Parallel.ForEach(udpClients, udpClient =>
            {
                while (true)
                {
                    try
                    {
                        var msgReceived = ReceiveMessage(udpClient, ref senderIPEndPoint);
                        if (msgReceived != null)
                        {
                            ProcessMessage(msgReceived, senderIPEndPoint);
                        }
                    }
                    catch
                    {
                        // malformed message, but don't worry about it; just go on to the next message
                    }
                }
            });
        }

        private UdpDiscoveryMessage ReceiveMessage(UdpClient udpClient, ref IPEndPoint senderIPEndPoint)
        {
            Byte[] receiveBytes = udpClient.Receive(ref senderIPEndPoint);
            try
            {
                // A packet that fails validation gives null, which the receive loop skips.
                return new UdpDiscoveryMessage(receiveBytes);
            }
            catch
            {
                return null;
            }
        }

        public void SendMessage(UdpDiscoveryMessage message, IPEndPoint recipient)
        {
            Byte[] sendBytes = message.ToByteArray();
            // Sends run concurrently, one per local interface, so a broadcast goes out on every
            // bound network; a failure on one client doesn't stop the others.
            Parallel.ForEach(udpClients, udpClient =>
            {
                try
                {
                    udpClient.Send(sendBytes, sendBytes.Length, recipient);
                }
                catch (Exception)
                {
                }
            });
        }

        protected abstract void ProcessMessage(UdpDiscoveryMessage msgReceived, IPEndPoint senderIPEndPoint);
    }
}
