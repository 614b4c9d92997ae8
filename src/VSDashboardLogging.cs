/*
 * Awake sets up the ApogeeComms log folders and fixes this run's file name to the second it
 * starts. Log then appends one formatted line per call, always to that file and to the Unity log
 * only for a summary. Log builds its path from the name Awake sets, so Awake must run first.
 */
using System;
using System.IO;
using Apogee.Comms;
using UnityEngine;

namespace VSDashboardLogs
{
    /// <summary>
    /// The dashboard's own log: one timestamped VS_Dashboard_Log_ file per run, under the ApogeeAID log folder.
    /// A summary message also goes to the Unity log; an urgent one is marked "!!".
    /// </summary>
    public class VSDashboardLogging : MonoBehaviour
    {
        public enum eSeverity
        {
            eInformation,
            eWarning,
            eError
        }

        /// <summary>
        /// Static, so every instance and every thread (a TcpClient reader thread among them)
        /// appends under the same lock, and lines never interleave.
        /// </summary>
        public static readonly object logLock = new object();

        string m_sLogName = "";

        void Awake()
        {
            ApogeeComms.SetupApogeeLogs();
            ApogeeComms.primaryLogDirectory.CreateSubdirectory(ApogeeComms.sVSLogFilePath);
            // The name carries the start time to the second, so each run gets its own file.
            m_sLogName = "VS_Dashboard_Log_" + string.Format("{0:dd-MMM-yyyy_hh-mm-ss}", DateTime.Now) + ".log";
        }

        public string GetCurrentVSDashboardLogName()
        {
            return m_sLogName;
        }

        public void Log(eSeverity severity, string sMessage, bool bSummary = false, bool bUrgent = false)
        {
            // Each line is a millisecond timestamp, then the severity's enum name in brackets such
            // as [eWarning], then "!!" when urgent, then the message.
            string sLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, severity, bUrgent ? "!!" : "", sMessage);
            lock (logLock)
            {
                // An IOException is swallowed, so a failed write loses that one line without
                // disturbing the caller.
                try
                {
                    File.AppendAllText(Path.Combine(ApogeeComms.primaryLogDirectory.FullName, ApogeeComms.sVSLogFilePath, m_sLogName),
                        sLine + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
            if (bSummary)
            {
                Debug.Log(sLine);
            }
        }
    }
}
