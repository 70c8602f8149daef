/*
 * Pairs two communicators on crossed ports taken from NetworkChannelTests.FreeUdpPort. It shows
 * that received messages wait until a frame runs, then arrive on the main thread with non-ASCII
 * text intact. After one side closes, nothing more is delivered in either direction, not even a
 * message sent just before the close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MireVio;
using UnityEngine;
using Xunit;

namespace ViewerRuleTests
{
    public class InterProcessCommunicatorTests
    {
        /// <summary>
        /// Runs frames with a 10 ms pause between them until done returns true or the time limit
        /// passes.
        /// </summary>
        static void StepFor(int milliseconds, Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds && !done())
            {
                Host.Step();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void MessagesArriveInAFrameOnTheMainThreadUntilClosed()
        {
            Host.Reset();
            int portA = NetworkChannelTests.FreeUdpPort();
            int portB;
            // The loop repeats until the two ports differ, so that each side listens on its own
            // port.
            do
            {
                portB = NetworkChannelTests.FreeUdpPort();
            }
            while (portB == portA);
            // Each side sends to the other's receive port.
            var a = new InterProcessCommunicator { senderPort = portB, receiverPort = portA };
            var b = new InterProcessCommunicator { senderPort = portA, receiverPort = portB };
            var atA = new List<(string message, int thread)>();
            var atB = new List<(string message, int thread)>();
            a.OnMessageReceived += m => atA.Add((m, Environment.CurrentManagedThreadId));
            b.OnMessageReceived += m => atB.Add((m, Environment.CurrentManagedThreadId));
            int mainThread = Environment.CurrentManagedThreadId;
            try
            {
                a.Open();
                b.Open();
                a.SendData("Modell geladen: Grüße ✓");
                b.SendData("SelectAll:true é");
                Thread.Sleep(200);
                // Even after 200 ms nothing has arrived, because delivery happens only while
                // frames run.
                Assert.Empty(atA);
                Assert.Empty(atB);

                StepFor(5000, () => atA.Count > 0 && atB.Count > 0);
                Assert.Equal(new[] { ("SelectAll:true é", mainThread) }, atA);
                Assert.Equal(new[] { ("Modell geladen: Grüße ✓", mainThread) }, atB);

                b.SendData("in flight");
                Thread.Sleep(200);
                a.Close();
                a.SendData("from closed");
                b.SendData("to closed");
                // With a predicate that never holds, this runs frames for the full 300 ms, giving
                // any late message a chance to arrive.
                StepFor(300, () => false);
                Assert.Single(atA);
                Assert.Single(atB);
            }
            finally
            {
                a.Close();
                b.Close();
            }
        }
    }
}
