using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MireVio;
using MireVio.ModelViewer;
using UnityEngine;
using Xunit;

namespace ViewerRuleTests
{
    public class NetworkChannelTests
    {
        internal static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static int FreeUdpPort()
        {
            using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        }

        static readonly TimeSpan Limit = TimeSpan.FromSeconds(5);

        // Host.Reset binds a context that only runs posted work in Step, so the awaits run on the pool.
        static void RunWithTimeout(Func<Task> scenario)
        {
            Task task = Task.Run(scenario);
            Assert.True(task.Wait(10000), "network scenario timed out");
        }

        [Fact]
        public void TcpFramesArriveInOrderWithPayloadAndTimestamp()
        {
            Host.Reset();
            int port = FreeTcpPort();
            RunWithTimeout(async () =>
            {
                TCPNetworkChannel receiver = null;
                TCPNetworkChannel sender = null;
                try
                {
                    var receiverTask = TCPNetworkChannel.Create(InterProcessCommunicator.Role.Receiver, 0, port, CancellationToken.None);
                    sender = await TCPNetworkChannel.Create(InterProcessCommunicator.Role.Sender, port, 0, CancellationToken.None).WaitAsync(Limit);
                    receiver = await receiverTask.WaitAsync(Limit);

                    byte[] largest = Enumerable.Range(0, 60000).Select(i => (byte)i).ToArray();
                    DateTime before = DateTime.Now;
                    Task first = sender.SendAsync(new byte[] { 1, 2, 3, 4, 5 }, 3);
                    Task second = sender.SendAsync(largest);
                    await Task.WhenAll(first, second).WaitAsync(Limit);
                    DateTime after = DateTime.Now;

                    var (data, fromTime) = await receiver.ReceiveAsync().WaitAsync(Limit);
                    Assert.Equal(new byte[] { 1, 2, 3 }, data);
                    Assert.InRange(fromTime, before, after);
                    Assert.Equal(largest, (await receiver.ReceiveAsync().WaitAsync(Limit)).data);

                    // Once the sender has closed, a receive ends instead of giving the last frame again.
                    sender.Dispose();
                    await Assert.ThrowsAsync<EndOfStreamException>(() => receiver.ReceiveAsync().WaitAsync(Limit));
                }
                finally
                {
                    sender?.Dispose();
                    receiver?.Dispose();
                }
            });
        }

        [Theory]
        [InlineData(0, false, 0)]
        [InlineData(60001, false, 0)]
        [InlineData(3, true, 3)]
        public void TcpInvalidHeaderIsRejectedAndNextFrameStillReads(int length, bool badTicks, int payloadBytes)
        {
            Host.Reset();
            int port = FreeTcpPort();
            RunWithTimeout(async () =>
            {
                TCPNetworkChannel receiver = null;
                using var raw = new TcpClient();
                try
                {
                    var receiverTask = TCPNetworkChannel.Create(InterProcessCommunicator.Role.Receiver, 0, port, CancellationToken.None);
                    await raw.ConnectAsync(IPAddress.Loopback, port).WaitAsync(Limit);
                    receiver = await receiverTask.WaitAsync(Limit);

                    long ticks = badTicks ? long.MaxValue : DateTime.Now.Ticks;
                    var bytes = BitConverter.GetBytes(length)
                        .Concat(BitConverter.GetBytes(ticks))
                        .Concat(new byte[payloadBytes])
                        .Concat(BitConverter.GetBytes(2))
                        .Concat(BitConverter.GetBytes(DateTime.Now.Ticks))
                        .Concat(new byte[] { 7, 8 })
                        .ToArray();
                    await raw.GetStream().WriteAsync(bytes, 0, bytes.Length);

                    await Assert.ThrowsAsync<IOException>(() => receiver.ReceiveAsync().WaitAsync(Limit));
                    Assert.Equal(new byte[] { 7, 8 }, (await receiver.ReceiveAsync().WaitAsync(Limit)).data);
                }
                finally
                {
                    receiver?.Dispose();
                }
            });
        }

        [Fact]
        public void CancelledWaitForAPeerReleasesThePort()
        {
            Host.Reset();
            int port = FreeTcpPort();
            RunWithTimeout(async () =>
            {
                using var cancel = new CancellationTokenSource();
                var receiverTask = TCPNetworkChannel.Create(InterProcessCommunicator.Role.Receiver, 0, port, cancel.Token);
                cancel.Cancel();
                await Assert.ThrowsAsync<TaskCanceledException>(() => receiverTask.WaitAsync(Limit));
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
            });
        }

        [Fact]
        public void RoleNoneCreatesNoChannel()
        {
            Host.Reset();
            RunWithTimeout(async () => Assert.Null(await TCPNetworkChannel.Create(InterProcessCommunicator.Role.None, 1, 1, CancellationToken.None)));
            Assert.Null(UDPNetworkChannel.Create(InterProcessCommunicator.Role.None, 1, 1));
        }

        [Fact]
        public void UdpDatagramArrivesWhole()
        {
            Host.Reset();
            int port = FreeUdpPort();
            RunWithTimeout(async () =>
            {
                UDPNetworkChannel receiver = null;
                UDPNetworkChannel sender = null;
                try
                {
                    receiver = UDPNetworkChannel.Create(InterProcessCommunicator.Role.Receiver, 0, port);
                    sender = UDPNetworkChannel.Create(InterProcessCommunicator.Role.Sender, port, 0);
                    Task<byte[]> received = receiver.ReceiveAsync();
                    await sender.SendAsync(new byte[] { 9, 8, 7, 6 }, 3);
                    Assert.Equal(new byte[] { 9, 8, 7 }, await received.WaitAsync(Limit));
                }
                finally
                {
                    sender?.Dispose();
                    receiver?.Dispose();
                }
            });
        }
    }
}
