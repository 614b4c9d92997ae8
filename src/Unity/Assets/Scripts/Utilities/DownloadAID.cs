using System;

namespace Assets.Scripts
{
    public class DownloadAID
    {
        public DownloadAID(long lFileSize, string sUrl, string sFolder, string sFileName)
        {
            throw new NotImplementedException("issue 5");
        }

        public void Start()
        {
            throw new NotImplementedException("issue 5");
        }

        public void Cancel()
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
