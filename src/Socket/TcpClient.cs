/*
 * Keeps one TCP connection to a device. A background thread connects and then reads. Text messages
 * arrive separated by zero bytes and go to HandleReceivedMessage. While one of the two
 * Expected…BytesLeft counters is positive, raw bytes go to the matching binary handler instead.
 * Every handler runs on that reader thread. Handlers should be assigned before StartConnecting,
 * because a handshake goes out as soon as the socket connects. Sends, disconnects and the
 * connected flag share m_sendLock, and Lose runs its close-and-notify step once per connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Apogee.Comms;
using Apogee.Comms.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VSDashboardLogs;

namespace Apogee.Socket
{
    public class TcpClient
    {
        public delegate void AuthorizedDelegate(bool authorized);
        public delegate void HandleReceivedMessageDelegate(string message);
        public delegate void HandleReceivedBinaryDelegate(byte[] buffer, int iOffset, int iLength);
        public delegate void HandleReceivedZipBinaryDelegate(byte[] buffer, int iOffset, int iLength);
        public delegate void DisconnectedDelegate(string message);

        public string Name;
        public AuthorizedDelegate HandleAuthorized;
        public HandleReceivedMessageDelegate HandleReceivedMessage;
        public HandleReceivedBinaryDelegate HandleReceivedBinary;
        public HandleReceivedZipBinaryDelegate HandleReceivedZipBinary;
        public DisconnectedDelegate HandleDisconnected;
        public bool bSendingBinaryFile;
        /// <summary>
        /// While positive, incoming bytes skip text parsing and go to HandleReceivedBinary. The
        /// counter is decremented on the reader thread by each chunk handed over.
        /// </summary>
        public int ExpectedBinaryBytesLeft;
        public int ExpectedZipBinaryBytesLeft;

        private readonly int m_iPort;
        private readonly string m_sIPAddress;
        private readonly object m_sendLock = new object();
        private System.Net.Sockets.Socket m_socket;
        private VSDashboardLogging m_logs;
        /// <summary>
        /// Volatile because the reader thread writes it, while Connected reads it from any thread
        /// without taking the lock.
        /// </summary>
        private volatile bool m_bConnected;

        public TcpClient(int iPort, string sIPAddress)
        {
            m_iPort = iPort;
            m_sIPAddress = sIPAddress;
        }

        public bool Connected
        {
            get { return m_bConnected; }
        }

        public void SetLog(VSDashboardLogging logs)
        {
            m_logs = logs;
        }

        public void StartConnecting()
        {
            Thread thread = new Thread(ConnectAndRead);
            thread.IsBackground = true;
            thread.Start();
        }

        public void AddMessageToSendQueue(BaseMessage message)
        {
            SendString(JsonConvert.SerializeObject(message));
        }

        public void SendString(string sMessage)
        {
            // The encoder's capacity is the string's length plus one. Only the first
            // BaseStream.Length bytes of its buffer are sent.
            MessageEncoder encoder = new MessageEncoder(sMessage.Length + 1);
            encoder.Write(sMessage);
            bool bFailed = false;
            // The connected check and the Send sit under the same lock Lose uses. A send therefore
            // never overlaps the socket being closed, and a message sent while disconnected is
            // dropped with a warning.
            lock (m_sendLock)
            {
                if (!m_bConnected)
                {
                    Log(VSDashboardLogging.eSeverity.eWarning, "Not connected, message dropped");
                    return;
                }
                try
                {
                    m_socket.Send(encoder.GetBuffer(), 0, (int)encoder.BaseStream.Length, SocketFlags.None);
                }
                catch (Exception e)
                {
                    Log(VSDashboardLogging.eSeverity.eError, "Send failed: " + e.Message);
                    bFailed = true;
                }
            }
            // Lose is called after the lock is released, so HandleDisconnected does not run while
            // m_sendLock is held.
            if (bFailed)
            {
                Lose("Send failed");
            }
        }

        public void Disconnect()
        {
            Lose("Disconnected");
        }

        public void Close()
        {
            Lose("Closed");
        }

        private void ConnectAndRead()
        {
            try
            {
                // If connecting fails, the error is logged and the thread ends. m_bConnected stays
                // false and HandleDisconnected is never called.
                m_socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_socket.NoDelay = true;
                m_socket.Connect(IPAddress.Parse(m_sIPAddress), m_iPort);
            }
            catch (Exception e)
            {
                Log(VSDashboardLogging.eSeverity.eWarning, "Could not connect to " + m_sIPAddress + ":" + m_iPort + ": " + e.Message);
                m_socket.Close();
                return;
            }
            m_bConnected = true;
            Log(VSDashboardLogging.eSeverity.eInformation, "Connected to " + m_sIPAddress + ":" + m_iPort);
            // The handshake goes first. The reply's Authorized flag reaches HandleAuthorized
            // through Dispatch.
            AddMessageToSendQueue(new HandshakeMessage());

            byte[] buffer = new byte[65536];
            // Collects the text of a message that spans several reads, until its zero byte
            // arrives.
            MemoryStream message = new MemoryStream();
            try
            {
                int iRead;
                // Receive returns 0 when the peer closes. That ends the loop and falls through to
                // Lose.
                while ((iRead = m_socket.Receive(buffer)) > 0)
                {
                    int iPos = 0;
                    while (iPos < iRead)
                    {
                        // Binary mode is checked on every pass, so a handler called from Dispatch
                        // can set a counter and the rest of the same buffer is routed to it.
                        // Example: the counter is 100 and 300 bytes are read; the first 100 go to
                        // HandleReceivedBinary, the counter drops to 0, and the other 200 are
                        // parsed again from here. If both counters are set, the plain binary bytes
                        // are taken first.
                        if (ExpectedBinaryBytesLeft > 0)
                        {
                            int iLength = Math.Min(iRead - iPos, ExpectedBinaryBytesLeft);
                            ExpectedBinaryBytesLeft -= iLength;
                            HandleReceivedBinary?.Invoke(buffer, iPos, iLength);
                            iPos += iLength;
                        }
                        else if (ExpectedZipBinaryBytesLeft > 0)
                        {
                            int iLength = Math.Min(iRead - iPos, ExpectedZipBinaryBytesLeft);
                            ExpectedZipBinaryBytesLeft -= iLength;
                            HandleReceivedZipBinary?.Invoke(buffer, iPos, iLength);
                            iPos += iLength;
                        }
                        else
                        {
                            // Looks for the zero byte that ends the current message. If there is
                            // none, the rest is buffered and the loop waits for the next read. If
                            // one is found, the text up to it is decoded as ASCII and the zero
                            // byte itself is skipped.
                            int iEnd = Array.IndexOf(buffer, (byte)0, iPos, iRead - iPos);
                            if (iEnd < 0)
                            {
                                message.Write(buffer, iPos, iRead - iPos);
                                break;
                            }
                            message.Write(buffer, iPos, iEnd - iPos);
                            iPos = iEnd + 1;
                            string sMessage = Encoding.ASCII.GetString(message.GetBuffer(), 0, (int)message.Length);
                            message.SetLength(0);
                            // Consecutive zero bytes produce empty strings, which are dropped.
                            if (sMessage.Length > 0)
                            {
                                Dispatch(sMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After Lose has closed the socket, Receive throws. m_bConnected is already false
                // by then, so that expected error is not logged.
                if (m_bConnected)
                {
                    Log(VSDashboardLogging.eSeverity.eWarning, "Read failed: " + e.Message);
                }
            }
            Lose("Connection lost");
        }

        private void Dispatch(string sMessage)
        {
            try
            {
                // A plain substring test is done before any JSON parsing. A handshake message
                // still goes on to HandleReceivedMessage afterwards. Exceptions thrown by either
                // handler are logged, and reading continues.
                if (sMessage.Contains("\"Handshake\"") && HandleAuthorized != null)
                {
                    HandleAuthorized(JObject.Parse(sMessage).Value<bool>("Authorized"));
                }
                HandleReceivedMessage?.Invoke(sMessage);
            }
            catch (Exception e)
            {
                Log(VSDashboardLogging.eSeverity.eError, "Failed to handle message: " + sMessage + " " + e.Message);
            }
        }

        /// <summary>
        /// Disconnect, Close, a failed send and the end of reading all come here. Only the first
        /// call while connected closes the socket, logs and raises HandleDisconnected; later calls
        /// return at once.
        /// </summary>
        private void Lose(string sReason)
        {
            lock (m_sendLock)
            {
                if (!m_bConnected)
                {
                    return;
                }
                m_bConnected = false;
                m_socket.Close();
            }
            Log(VSDashboardLogging.eSeverity.eWarning, sReason + ": " + m_sIPAddress + ":" + m_iPort);
            HandleDisconnected?.Invoke(sReason);
        }

        /// <summary>
        /// Nothing is written until SetLog is called. Each line is prefixed with Name so that
        /// several clients can be told apart.
        /// </summary>
        private void Log(VSDashboardLogging.eSeverity severity, string sMessage)
        {
            if (m_logs != null)
            {
                m_logs.Log(severity, Name + " TcpClient: " + sMessage);
            }
        }
    }
}
