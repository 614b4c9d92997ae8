/*
 * Checks the framing of Apogee.Socket.TcpClient against a loopback listener, where the test plays
 * the device through the socket it accepts. The constructor wires every client callback to append
 * a line to m_lsReceived or count a disconnect, then connects and checks that the client's first
 * bytes are the handshake. Each test then sends raw bytes and Expect compares the whole ordered
 * list. The message callback arms the binary and zip byte counters when it sees the matching
 * message, so the client's counters decide which following bytes are raw payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace AID.Tests
{
    // Apogee.Socket.TcpClient's framing against a listener the test plays the device on.
    public class TcpClientTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, which is read back from LocalEndpoint for the
        /// client.
        /// </summary>
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Apogee.Socket.TcpClient m_client;
        private readonly Socket m_device;
        private readonly List<string> m_lsReceived = new List<string>();
        /// <summary>
        /// Raised with Interlocked because the disconnect callback can run off the test thread.
        /// </summary>
        private int m_iDisconnects;

        public TcpClientTests()
        {
            m_listener.Start();
            m_client = new Apogee.Socket.TcpClient(((IPEndPoint)m_listener.LocalEndpoint).Port, "127.0.0.1");
            m_client.HandleAuthorized = bAuthorized => Add("authorized " + bAuthorized);
            m_client.HandleReceivedMessage = sMessage =>
            {
                Add(sMessage);
                if (sMessage.Contains("IncomingBinaryImage"))
                {
                    // Four raw bytes, matching the four that the binary test sends straight after
                    // this message.
                    m_client.ExpectedBinaryBytesLeft = 4;
                }
                if (sMessage.Contains("IncomingZipFile"))
                {
                    // Three zip bytes, matching "ab" in the first send plus "c" in the second.
                    m_client.ExpectedZipBinaryBytesLeft = 3;
                }
            };
            m_client.HandleReceivedBinary = (buffer, iOffset, iLength) => Add("binary " + Convert.ToHexString(buffer, iOffset, iLength));
            m_client.HandleReceivedZipBinary = (buffer, iOffset, iLength) => Add("zip " + Encoding.ASCII.GetString(buffer, iOffset, iLength));
            m_client.HandleDisconnected = sReason => Interlocked.Increment(ref m_iDisconnects);
            m_client.StartConnecting();
            m_device = m_listener.AcceptSocket();
            // NoDelay sends each small write without waiting to coalesce it, which helps keep the
            // tests' split points.
            m_device.NoDelay = true;

            byte[] buffer = new byte[64];
            // A single Receive is taken to hold the whole handshake.
            int iRead = m_device.Receive(buffer);
            Assert.Equal("{\"Type\":\"Handshake\"}\0", Encoding.ASCII.GetString(buffer, 0, iRead));
            Assert.True(m_client.Connected);
        }

        public void Dispose()
        {
            m_client.Close();
            m_device.Close();
            m_listener.Stop();
        }

        [Fact]
        public void MessagesSplitAcrossReadsAndSharingOneRead()
        {
            m_device.Send(Encoding.ASCII.GetBytes("{\"Type\":\"Handshake\",\"Autho"));
            // The pause makes the two sends likely to arrive as separate reads: the first message
            // spans both reads, and the second read also holds two whole messages.
            Thread.Sleep(100);
            m_device.Send(Encoding.ASCII.GetBytes("rized\":true}\0{\"Type\":\"Ping\"}\0{\"Type\":\"A\"}\0"));

            // The authorized handshake raises the authorized callback first, then delivers the
            // message itself.
            Expect("authorized True", "{\"Type\":\"Handshake\",\"Authorized\":true}", "{\"Type\":\"Ping\"}", "{\"Type\":\"A\"}");
        }

        [Fact]
        public void BinaryFollowingAMessageInTheSameRead()
        {
            List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes("{\"Type\":\"IncomingBinaryImage\"}\0"));
            // The payload holds zero bytes, so it has to be counted off rather than split at each
            // NUL.
            bytes.AddRange(new byte[] { 0x89, 0, 0x50, 0 });
            bytes.AddRange(Encoding.ASCII.GetBytes("{\"Type\":\"IncomingZipFile\"}\0ab"));
            m_device.Send(bytes.ToArray());
            Thread.Sleep(100);
            // The last zip byte and a normal message share the second read, so the zip payload
            // arrives as two chunks ("ab", then "c").
            m_device.Send(Encoding.ASCII.GetBytes("c{\"Type\":\"B\"}\0"));

            Expect("{\"Type\":\"IncomingBinaryImage\"}", "binary 89005000", "{\"Type\":\"IncomingZipFile\"}", "zip ab", "zip c",
                "{\"Type\":\"B\"}");
            // Both counters must be spent once their payloads are delivered.
            Assert.Equal(0, m_client.ExpectedBinaryBytesLeft + m_client.ExpectedZipBinaryBytesLeft);
        }

        [Fact]
        public void DeviceClosingTheLinkDisconnectsOnce()
        {
            m_device.Close();

            WaitFor(() => m_iDisconnects == 1);
            Assert.False(m_client.Connected);
            // Closing after the device has already dropped the link must not raise the callback a
            // second time.
            m_client.Close();
            Assert.Equal(1, m_iDisconnects);
        }

        private void Add(string sItem)
        {
            lock (m_lsReceived)
            {
                m_lsReceived.Add(sItem);
            }
        }

        private void Expect(params string[] asItems)
        {
            // Waits until at least as many items have arrived, then compares under the lock; any
            // extra item makes the lists unequal.
            WaitFor(() => m_lsReceived.Count >= asItems.Length);
            lock (m_lsReceived)
            {
                Assert.Equal(asItems, m_lsReceived);
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 5 s; the final assert evaluates the condition again, so
            // a timeout fails the test.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }
    }
}
