/*
 * Carries length-prefixed, timestamped frames between two local processes over loopback TCP, one
 * direction per socket. Create first connects an outgoing client for the sender role, then listens
 * for and accepts one incoming peer for the receiver role. A channel with both roles therefore
 * needs the peer already listening on senderPort before its own listener opens. SendAsync chains
 * each write behind the previous one so frames never interleave, and ReceiveAsync reads one whole
 * frame at a time. On the wire each frame is a 4-byte length, the sender's 8-byte DateTime.Now
 * ticks, then the payload, all in BitConverter's machine byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.ModelViewer
{
    public class TCPNetworkChannel : IDisposable
    {
        /// <summary>
        /// Caps the payload length a receiver accepts and sets both socket buffer sizes;
        /// ReceiveAsync rejects any frame whose length is outside 1 to 60000.
        /// </summary>
        private const int MaxBufferSize = 60000;

        private TcpClient client;
        private TcpListener server;
        private NetworkStream clientStream;
        private NetworkStream serverStream;
        private TcpClient serverClient;
        private byte[] readLengthBuffer;
        private byte[] readBuffer;
        /// <summary>
        /// Sends not yet seen to finish, in call order; its last entry is what the next send waits
        /// on. It is null unless the channel has the sender role.
        /// </summary>
        private List<Task> pendingWrites;

        /// <summary>
        /// A Task.Delay with infinite timeout never completes except as canceled when cancelToken
        /// fires, so Create races connect and accept against it.
        /// </summary>
        private Task cancelTask;
        private CancellationToken cancelToken;

        private bool disposed;

        internal int framesSent;
        internal int framesReceived;
        internal int framesProcessed;

        private TCPNetworkChannel() { }

        public static async Task<TCPNetworkChannel> Create(InterProcessCommunicator.Role role, int senderPort, int receiverPort, CancellationToken cancelToken)
        {
            if (role == InterProcessCommunicator.Role.None)
            {
                return null;
            }

            TCPNetworkChannel channel = new TCPNetworkChannel();
            channel.cancelToken = cancelToken;
            channel.cancelTask = Task.Delay(-1, cancelToken);

            if (role.IncludesSender())
            {
                channel.pendingWrites = new List<Task>();
                channel.client = new TcpClient();
                // WhenAny returns whichever task finishes first, and IsCanceled holds only when
                // that is cancelTask.
                if ((await Task.WhenAny(channel.client.ConnectAsync(IPAddress.Loopback, senderPort), channel.cancelTask)).IsCanceled)
                {
                    channel.Dispose();
                    throw new TaskCanceledException();
                }
                channel.client.SendBufferSize = MaxBufferSize;
                channel.clientStream = channel.client.GetStream();
            }

            if (role.IncludesReceiver())
            {
                channel.readLengthBuffer = new byte[4];
                channel.readBuffer = new byte[MaxBufferSize];
                channel.server = new TcpListener(IPAddress.Loopback, receiverPort);
                channel.server.Server.ReceiveBufferSize = MaxBufferSize;
                channel.server.Start();
                Task<TcpClient> acceptClientTask = channel.server.AcceptTcpClientAsync();
                if ((await Task.WhenAny(acceptClientTask, channel.cancelTask)).IsCanceled)
                {
                    channel.Dispose();
                    throw new TaskCanceledException();
                }
                // Reading Result does not wait here, since WhenAny has already seen
                // acceptClientTask finish.
                channel.serverClient = acceptClientTask.Result;
                channel.serverStream = channel.serverClient.GetStream();
            }


            return channel;
        }

        public void Dispose()
        {
            disposed = true;
            if (pendingWrites != null)
            {
                // Clearing drops only the chain; sends already started keep running against the
                // stream disposed below.
                pendingWrites.Clear();
            }

            if (clientStream != null)
            {
                clientStream.Dispose();
                clientStream = null;
            }

            if (client != null)
            {
                client.Close();
                client = null;
            }

            if (serverStream != null)
            {
                serverStream.Dispose();
                serverStream = null;
            }

            if (server != null)
            {
                server.Stop();
                server = null;
            }
        }

        /// <summary>
        /// With length &lt;= 0 the whole array is sent. Example: SendAsync(buf, 100) puts 112 bytes
        /// on the stream: 4 of length, 8 of ticks and the first 100 bytes of buf.
        /// </summary>
        public Task SendAsync(byte[] data, int length = -1)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("TCPNetworkChannel");
            }

            if (data == null)
            {
                return Task.CompletedTask;
            }

            if (length <= 0)
            {
                length = data.Length;
            }


            if (clientStream == null || !clientStream.CanWrite)
            {
                throw new InvalidOperationException("Client stream is not available for writing.");
            }

            Task task;
            // Handing the previous task to SendTask makes writes run one after another in call
            // order, even when the caller does not await them.
            if (pendingWrites.Count > 0)
            {
                var lastWrite = pendingWrites[pendingWrites.Count - 1];
                task = SendTask(data, length, lastWrite);
            }
            else
            {
                task = SendTask(data, length, null);
            }
            pendingWrites.Add(task);
            return task;
        }

        private async Task SendTask(byte[] data, int length, Task waitFirst)
        {
            try
            {
                // Taken before waiting on earlier writes, so the time sent is when the send was
                // requested, not when its bytes go out.
                DateTime now = DateTime.Now;
                if (waitFirst != null && waitFirst.IsCompleted == false)
                {
                    // If the earlier write fails, this await throws and this send fails too.
                    await waitFirst;
                }

                // Walked backwards so RemoveAt does not shift entries not yet checked.
                for (int i = pendingWrites.Count - 1; i >= 0; i--)
                {
                    if (pendingWrites[i].IsCompleted)
                    {
                        pendingWrites.RemoveAt(i);
                    }
                }

                // Header and payload go out as three writes; the chaining above keeps another
                // frame from landing between them.
                byte[] lengthData = BitConverter.GetBytes(length);
                byte[] dateTimeBytes = BitConverter.GetBytes(now.Ticks);
                await clientStream.WriteAsync(lengthData, 0, lengthData.Length);
                await clientStream.WriteAsync(dateTimeBytes, 0, dateTimeBytes.Length);
                await clientStream.WriteAsync(data, 0, length);
                framesSent++;
            }
            catch (Exception exc)
            {
                // Handle send errors
                Debug.LogError("An error occurred while sending data: " + exc.Message);
                throw;
            }
        }

        /// <summary>
        /// A read of 0 means the peer closed the stream, which ends the read with an
        /// EndOfStreamException.
        /// </summary>
        private async Task ReadFullyAsync(byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                // ReadAsync may return fewer bytes than asked, so the loop keeps filling the rest
                // of the buffer until count bytes have arrived.
                int read = await serverStream.ReadAsync(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
        }

        /// <summary>
        /// Returns a copy of one frame's payload and the sender's timestamp as local time. When
        /// disposed or canceled it reads nothing and returns an empty array with DateTime.MinValue.
        /// </summary>
        public async Task<(byte[] data, DateTime fromTime)> ReceiveAsync()
        {
            if (serverStream == null || !serverStream.CanRead)
            {
                throw new InvalidOperationException("Server stream is not available for reading.");
            }
            Exception exception = null;
            bool discard = false;

            DateTime fromTime = DateTime.MinValue;
            try
            {
                if (disposed || cancelToken.IsCancellationRequested)
                {
                    return (new byte[0], fromTime);
                }

                await ReadFullyAsync(readLengthBuffer, 4);

                // Decoded in this machine's byte order, matching BitConverter.GetBytes on the
                // sending side.
                var receivedLength = BitConverter.ToInt32(readLengthBuffer);

                // A bad length is only flagged; reading continues, and the error is thrown once
                // the header has been consumed.
                if (receivedLength <= 0 || receivedLength > MaxBufferSize)
                {
                    discard = true;
                    exception = new IOException("Invalid length received (" + receivedLength + ").");
                }

                // The ticks land at the start of readBuffer, which the payload read below
                // overwrites, so they are decoded before that read.
                await ReadFullyAsync(readBuffer, 8);

                long dateTimeTicks;
                if (discard == false)
                {
                    dateTimeTicks = BitConverter.ToInt64(readBuffer);
                    // Out-of-range ticks would make the DateTime constructor throw, so they are
                    // flagged here. The payload is still read because the length is valid, which
                    // leaves the stream at the next frame.
                    if (dateTimeTicks < DateTime.MinValue.Ticks || dateTimeTicks > DateTime.MaxValue.Ticks)
                    {
                        discard = true;
                        exception = new IOException("Invalid DateTime ticks value (" + dateTimeTicks + ")!");
                    }
                }
                else
                {
                    dateTimeTicks = long.MinValue;
                }

                if (discard == false)
                {
                    fromTime = new DateTime(dateTimeTicks, DateTimeKind.Local);
                }

                // Only a length from 0 to MaxBufferSize has its payload consumed. For 0 nothing is
                // read and the earlier flag rejects the frame. A header length of 70000 skips this
                // read and throws the length error.
                if (receivedLength >= 0 && receivedLength <= MaxBufferSize)
                {
                    await ReadFullyAsync(readBuffer, receivedLength);
                }

                if (exception != null)
                {
                    throw exception;
                }

                // Create a new byte array containing only the received data
                byte[] receivedData = new byte[receivedLength];
                // Copied out because readBuffer is reused by the next receive.
                Array.Copy(readBuffer, receivedData, receivedLength);

                framesReceived++; // Increment the received frame counter

                return (receivedData, fromTime);
            }
            catch (Exception exc)
            {
                // Logged and rethrown, including the EndOfStreamException raised when the peer
                // closes the connection.
                Debug.LogException(exc);
                // Handle receive errors
                throw;
            }
        }
    }
}
