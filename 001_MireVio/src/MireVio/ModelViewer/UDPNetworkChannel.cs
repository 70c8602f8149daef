/*
 * Sends and receives raw datagrams on loopback UDP, using an unbound client to send to senderPort
 * and a client bound to receiverPort to receive. Unlike the TCP channel, nothing adds a length or
 * timestamp header: each SendAsync call is one datagram and each ReceiveAsync returns one whole
 * datagram.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.ModelViewer
{
    public class UDPNetworkChannel : IDisposable
    {
        /// <summary>
        /// Used for both socket buffer sizes; SendAsync compares each length against the send
        /// buffer.
        /// </summary>
        public const int MaxBufferSize = 60000;

        private UdpClient client;
        private UdpClient server;
        private IPEndPoint sendEndpoint;
        private IPEndPoint receiveEndpoint;

        private UDPNetworkChannel() { }

        public static UDPNetworkChannel Create(InterProcessCommunicator.Role role, int senderPort, int receiverPort)
        {
            if (role == InterProcessCommunicator.Role.None)
            {
                return null;
            }

            UDPNetworkChannel channel = new UDPNetworkChannel();

            if (role.IncludesSender())
            {
                channel.sendEndpoint = new IPEndPoint(IPAddress.Loopback, senderPort);
                channel.client = new UdpClient();
                channel.client.Client.SendBufferSize = MaxBufferSize;
            }

            if (role.IncludesReceiver())
            {
                channel.receiveEndpoint = new IPEndPoint(IPAddress.Loopback, receiverPort);
                channel.server = new UdpClient(channel.receiveEndpoint);
                channel.server.Client.ReceiveBufferSize = MaxBufferSize;
            }
            return channel;
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }

            if (server != null)
            {
                server.Dispose();
                server = null;
            }
        }

        public async Task SendAsync(byte[] data, int length = -1)
        {
            if (data == null)
            {
                return;
            }
            if (length <= 0)
            {
                length = data.Length;
            }
            // Only logs; the datagram is still handed to the socket.
            if (length > client.Client.SendBufferSize)
            {
                Debug.LogError("Attempting to send more bytes in one socket API call than the buffer supports! (" + length + "/" + client.Client.SendBufferSize + ")");
            }

            try
            {
                // Sends the first length bytes of data as a single datagram to senderPort on
                // loopback.
                await client.SendAsync(data, length, sendEndpoint);
            }
            catch (Exception)
            {
                Debug.LogError("An error occurred while trying to send " + length + " / " + data.Length + " from a byte[].");
                throw;
            }
        }

        public async Task<byte[]> ReceiveAsync()
        {
            // Waits for the next datagram from any sender; Buffer holds exactly that datagram's
            // bytes.
            var data = await server.ReceiveAsync();
            return data.Buffer;
        }
    }
}
