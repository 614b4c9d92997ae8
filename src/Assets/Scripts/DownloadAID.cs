using System.IO;
using System.Threading;
using UnityEngine;

namespace Assets.Scripts
{
    public class DownloadAID
    {
        private readonly long m_lFileSize;
        private readonly string m_sUrl;
        private readonly string m_sFilePath;
        /// <summary>
        /// Created once per instance. After Cancel, every later Start ends at once with the
        /// cancellation message.
        /// </summary>
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

        public DownloadAID(long lFileSize, string sUrl, string sFolder, string sFileName)
        {
            m_lFileSize = lFileSize;
            m_sUrl = sUrl + "/" + sFileName;
            m_sFilePath = Path.Combine(sFolder, sFileName);
        }

        /// <summary>
        /// Progress is bytes received divided by the given size: 4096 of 8192 bytes gives 50. A
        /// size of 0 yields infinity. A failed download is only logged.
        /// </summary>
        public void Start()
        {
            API_Table.dAIDDownloadPercentage = 0;
            new Thread(() =>
            {
                string sResult = new FileDownloader().DownloadFile(m_sUrl, m_sFilePath,
                    lBytes => API_Table.dAIDDownloadPercentage = 100.0 * lBytes / m_lFileSize, m_cancel.Token);
                Debug.Log("AID download of " + m_sUrl + ": " + sResult);
                if (sResult == "Success")
                {
                    API_Table.bAIDDownloadComplete = true;
                }
            }) { IsBackground = true }.Start();
        }

        public void Cancel()
        {
            m_cancel.Cancel();
        }
    }
}
