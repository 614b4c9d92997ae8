using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace Assets.Scripts
{
    public class FileDownloader
    {
        /// <summary>
        /// One client shared by all downloads and threads, with a 30-second timeout.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // AID_UPDATE_SERVER (e.g. http://127.0.0.1:8701) replaces the scheme and host of every URL; unset, the URL is used as written.
        private static Uri Address(string sUrl)
        {
            string sServer = Environment.GetEnvironmentVariable("AID_UPDATE_SERVER");
            return string.IsNullOrEmpty(sServer) ? new Uri(sUrl) : new Uri(new Uri(sServer), new Uri(sUrl).PathAndQuery);
        }

        // Fetches sUrl into sLocalPath, creating its folders; returns "Success" or the error, leaving no partial file.
        public string DownloadFile(string sUrl, string sLocalPath, Action<long> onProgress = null, CancellationToken token = default)
        {
            try
            {
                // A bare file name has no folder part, so this throws and the call returns the
                // error message.
                Directory.CreateDirectory(Path.GetDirectoryName(sLocalPath));
                // ResponseHeadersRead lets the body be read as a stream in 8 KB chunks, which also
                // allows progress reports, instead of buffering it whole.
                using (HttpResponseMessage response = s_client.Send(new HttpRequestMessage(HttpMethod.Get, Address(sUrl)), HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    using (Stream source = response.Content.ReadAsStream(token))
                    using (FileStream target = File.Create(sLocalPath))
                    {
                        byte[] buffer = new byte[8192];
                        long lBytes = 0;
                        int iRead;
                        while ((iRead = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Checked after each chunk, so a cancel throws here and the catch
                            // deletes the partial file.
                            token.ThrowIfCancellationRequested();
                            target.Write(buffer, 0, iRead);
                            lBytes += iRead;
                            // Reports the running total of bytes, on the downloading thread.
                            onProgress?.Invoke(lBytes);
                        }
                    }
                }
                return "Success";
            }
            catch (Exception e)
            {
                // Deletes whatever file is at sLocalPath, including one that existed before this
                // call.
                if (File.Exists(sLocalPath))
                {
                    File.Delete(sLocalPath);
                }
                return e.Message;
            }
        }
    }
}
