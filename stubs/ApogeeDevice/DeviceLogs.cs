// Part of the APOGEE launch monitor stand-in: answers the AID's request for the device's logs (GrabLatestLog).
using System;
using System.Collections.Generic;
using System.Text;

namespace ApogeeDevice
{
    // Logs: GrabLatestLog gets each log file as "IncomingZipFile" and its base64 text, then "LogsSent"; after the
    // console line "set logging off", "ApogeeLoggingDisabled" instead.
    public partial class Device
    {
        public readonly Dictionary<string, string> Logs = new Dictionary<string, string>
        {
            ["ApogeeService.log"] = "Service started\nAID linked\n",
            ["ApogeeCameras.log"] = "Club camera initialized\nBall camera initialized\n"
        };
        public bool bLoggingDisabled;

        private void RegisterLogs()
        {
            Register("GrabLatestLog", json =>
            {
                if (bLoggingDisabled)
                {
                    SendUpdate("ApogeeLoggingDisabled", null);
                    return;
                }
                foreach (KeyValuePair<string, string> log in Logs)
                {
                    byte[] abData = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(log.Value)));
                    lock (m_sendLock)
                    {
                        Send("IncomingZipFile", new { Bytes = abData.Length, FileName = log.Key });
                        try
                        {
                            m_client?.Send(abData);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                Send("LogsSent", new { FileCount = Logs.Count });
            });
        }
    }
}
