using System;

namespace Assets.Scripts
{
    public class FileDownloader
    {
        public FileDownloader()
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
