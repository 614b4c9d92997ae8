using System;

namespace Assets.Scripts
{
    public class Download
    {
        public static string DownloadManifest(FileDownloader fileDownloader, string sUrl, string sLocalPath)
        {
            throw new NotImplementedException("issue 5");
        }

        public void Start()
        {
            throw new NotImplementedException("issue 5");
        }

        public void Pause()
        {
            throw new NotImplementedException("issue 5");
        }

        public bool LocalVersionExists()
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
