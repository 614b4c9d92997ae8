using System;
using Apogee.Comms;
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
        public int ExpectedBinaryBytesLeft;
        public int ExpectedZipBinaryBytesLeft;

        public TcpClient(int iPort, string sIPAddress)
        {
            throw new NotImplementedException("issue 3");
        }

        public bool Connected
        {
            get { throw new NotImplementedException("issue 3"); }
        }

        public void SetLog(VSDashboardLogging logs)
        {
            throw new NotImplementedException("issue 3");
        }

        public void StartConnecting()
        {
            throw new NotImplementedException("issue 3");
        }

        public void AddMessageToSendQueue(BaseMessage message)
        {
            throw new NotImplementedException("issue 3");
        }

        public void SendString(string sMessage)
        {
            throw new NotImplementedException("issue 3");
        }

        public void Disconnect()
        {
            throw new NotImplementedException("issue 3");
        }

        public void Close()
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
