using System;
using System.Net.Sockets;
using System.Text;
using MireVio.ModelViewer;

namespace MireVio
{
    /// <summary>
    /// Carries UTF-8 string messages between the two windows of the program, one datagram each,
    /// over a UDPNetworkChannel on loopback. The desktop window's senderPort is the hologram
    /// window's receiverPort and the other way round. Messages are raised on the thread that
    /// opened the communicator, which is the main thread.
    /// </summary>
    [Serializable]
    public class InterProcessCommunicator
    {
        [Flags]
        public enum Role
        {
            None = 0,
            Sender = 1 << 0,
            Receiver = 1 << 1,
            SenderAndReceiver = Sender | Receiver
        }

        public Role role = Role.SenderAndReceiver;
        public int senderPort;
        public int receiverPort;

        public event Action<string> OnMessageReceived;

        private UDPNetworkChannel channel;

        /// <summary>
        /// Binds the receiver port; the receive loop's continuations come back to the caller's
        /// SynchronizationContext.
        /// </summary>
        public void Open()
        {
            channel = UDPNetworkChannel.Create(role, senderPort, receiverPort);
            if (role.IncludesReceiver())
            {
                ReceiveLoop(channel);
            }
        }

        public void Close()
        {
            if (channel != null)
            {
                channel.Dispose();
                channel = null;
            }
        }

        /// <summary>
        /// Sending is not awaited; a closed communicator or one without the sender role sends
        /// nothing.
        /// </summary>
        public void SendData(string message)
        {
            if (channel == null || !role.IncludesSender())
            {
                return;
            }
            _ = channel.SendAsync(Encoding.UTF8.GetBytes(message));
        }

        private async void ReceiveLoop(UDPNetworkChannel receiving)
        {
            while (channel == receiving)
            {
                byte[] data;
                try
                {
                    data = await receiving.ReceiveAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    // Close disposes the socket, which ends the pending receive.
                    return;
                }
                if (channel == receiving)
                {
                    OnMessageReceived?.Invoke(Encoding.UTF8.GetString(data));
                }
            }
        }
    }

    public static class InterProcessCommunicatorRoleExtensions
    {
        public static bool IncludesSender(this InterProcessCommunicator.Role role)
        {
            return (role & InterProcessCommunicator.Role.Sender) != 0;
        }

        public static bool IncludesReceiver(this InterProcessCommunicator.Role role)
        {
            return (role & InterProcessCommunicator.Role.Receiver) != 0;
        }
    }
}
