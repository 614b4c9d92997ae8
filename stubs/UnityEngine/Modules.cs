// Stand-in for the engine modules src/ calls beside the core: UnityEngine.SceneManagement, UnityEngine.Video and
// UnityEngine.Networking (a real multipart HTTP POST).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            PlayerLoop.RequestScene(sceneBuildIndex);
        }
    }
}

namespace UnityEngine.Video
{
    // Plays for `length` seconds of player time from when it is enabled, then reaches its loop point.
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public double length;
        public double time;
        public bool isPlaying;

        private void OnEnable()
        {
            time = 0;
            isPlaying = true;
        }

        /// <summary>
        /// Nothing is decoded: time grows by Time.deltaTime from OnEnable, and on reaching length
        /// playback stops and loopPointReached fires once, whereas Unity's VideoPlayer plays a real
        /// clip and can keep looping.
        /// </summary>
        private void Update()
        {
            if (!isPlaying)
                return;
            time += Time.deltaTime;
            if (time >= length)
            {
                isPlaying = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string sField, byte[] data, string sFileName, string sMimeType)> m_files =
            new List<(string, byte[], string, string)>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_files.Add((fieldName, contents, fileName, mimeType));
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task m_task;

        public override bool isDone { get { return m_task.IsCompleted; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private readonly string m_sUrl;
        private readonly WWWForm m_form;
        private readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();

        public Result result { get; private set; }
        public long responseCode { get; private set; }

        private UnityWebRequest(string sUrl, WWWForm form)
        {
            m_sUrl = sUrl;
            m_form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, formData);
        }

        public void SetRequestHeader(string name, string value)
        {
            m_headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            result = Result.InProgress;
            // The request runs on a thread-pool task, so result and responseCode change outside
            // the player loop, whereas Unity updates them on the main thread.
            return new UnityWebRequestAsyncOperation { m_task = Task.Run(Send) };
        }

        private async Task Send()
        {
            try
            {
                using (var client = new HttpClient())
                using (var content = new MultipartFormDataContent())
                using (var request = new HttpRequestMessage(HttpMethod.Post, m_sUrl))
                {
                    foreach (var file in m_form.m_files)
                    {
                        var part = new ByteArrayContent(file.data);
                        part.Headers.TryAddWithoutValidation("Content-Type", file.sMimeType);
                        content.Add(part, file.sField, file.sFileName);
                    }
                    foreach (KeyValuePair<string, string> header in m_headers)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    request.Content = content;
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        responseCode = (long)response.StatusCode;
                        result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
        }
    }
}
