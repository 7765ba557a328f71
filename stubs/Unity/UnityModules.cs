// Stand-in for Unity's UI, video, networking and scene modules and for TextMeshPro (TMPro), as the scripts call them.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.UI
{
    public class Selectable : Component
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Slider : Selectable
    {
        /// <summary>
        /// Setting value here neither clamps it nor raises an event; Unity's Slider clamps to
        /// minValue and maxValue and fires onValueChanged.
        /// </summary>
        public float value;
        public float maxValue = 1;
    }

    public class Image : Component
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Component
    {
        public VideoClip clip;
        public string url;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!string.IsNullOrEmpty(url) && !File.Exists(url)) Debug.LogError("VideoPlayer cannot read file " + url);
            else isPlaying = true;
        }

        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Networking
{
    // A real HTTP GET; the coroutine that yields SendWebRequest() resumes once the answer is in.
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly string url;

        UnityWebRequest(string url) => this.url = url;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public AsyncOperation SendWebRequest() => new AsyncOperation { task = Task.Run(Fetch) };

        async Task Fetch()
        {
            try
            {
                using var response = await client.GetAsync(url);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        /// <summary>
        /// A plain field here, so setting it triggers no layout or mesh update, as TextMeshPro's
        /// text property does.
        /// </summary>
        public string text;
    }
}
