/*
 * Base UDP endpoint for the discovery protocol. It binds one UdpClient per local IPv4 address,
 * sends each message out through all of them, and runs a blocking receive loop per client that
 * parses datagrams and hands them to the subclass's ProcessMessage. The constructor builds the
 * client list, so it exists before runMessageLoop or SendMessage is called.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using CORIOdiscover.DeviceManagement;

namespace CORIOcontrol.Shared.DeviceManagement
{
    public abstract class CORIODpEndpoint
    {
        private readonly List<UdpClient> udpClients = new List<UdpClient>();

        protected CORIODpEndpoint(int udpPort)
        {
            SetupUdpClients(udpPort);
        }

        /// <summary>
        /// A non-empty networkAdderss keeps only addresses whose text starts with it, so "10.0"
        /// matches 10.0.5.1. Any exception ends the loop but keeps the clients made so far.
        /// </summary>
        protected void SetupUdpClients(int udpPort, string networkAdderss = "")
        {
            try
            {
                // We only care about IP4 addresses.
                udpClients.Clear();
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (string.IsNullOrEmpty(networkAdderss) || ip.ToString().StartsWith(networkAdderss))
                        {
                            var recvEndPoint = new IPEndPoint(ip, udpPort);
                            udpClients.Add(new UdpClient(recvEndPoint));
                        }
                    }
                }
            }
            catch
            { 
            }
        }

        // Blocks while listening for commands.
        public void runMessageLoop()
        {
            var senderIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // Parallel.ForEach blocks until every per-client loop ends, and they never do, so the
            // caller's thread stays here. With no clients it returns at once.
            Parallel.ForEach(udpClients, (udpClient) =>
            {
                while (true)
                {
                    try
                    {
                        // Wait for messages.
                        var msgReceived = ReceiveMessage(udpClient, ref senderIPEndPoint);
                        // Null means a malformed packet. Any other exception is swallowed and the
                        // loop keeps receiving.
                        if (msgReceived != null) ProcessMessage(msgReceived, senderIPEndPoint);
                    }
                    catch
                    {
                    }
                }
            });
        }

        private UdpDiscoveryMessage ReceiveMessage(UdpClient udpClient, ref IPEndPoint senderIPEndPoint)
        {
            byte[] receivedBytes = udpClient.Receive(ref senderIPEndPoint);
            try
            {
                return UdpDiscoveryMessageFactory.Create(receivedBytes);
            }
            catch
            {
                // ignore malformed packets
                return null;
            }
        }

        public void SendMessage(UdpDiscoveryMessage message, IPEndPoint recipient)
        {
            var sendBytes = message.ToByteArray();

            // Sends the same bytes from each bound client, so a broadcast leaves through every
            // local interface; a failure on one client does not stop the others.
            Parallel.ForEach(udpClients, (udpClient) =>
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
