// Stand-in for Unity's extra modules that src/ uses: UnityEngine.Networking (UnityWebRequest over HttpClient),
// UnityEngine.UI (InputField), UnityEngine.InputSystem (Keyboard) and TextMeshPro.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient s_client = new HttpClient();

        public string url { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        /// Sends on a worker; the operation completes on the frame loop's thread.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    // A timeout of 0 gives a 100-second limit here, while in Unity 0 means no
                    // timeout.
                    using var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100));
                    using var resp = await s_client.GetAsync(url, cts.Token);
                    var bytes = await resp.Content.ReadAsByteArrayAsync();
                    Engine.Post(() =>
                    {
                        downloadHandler.data = bytes;
                        result = resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                        if (!resp.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        op.progress = 1; op.isDone = true;
                    });
                }
                catch (Exception e)
                {
                    Engine.Post(() => { result = Result.ConnectionError; error = e.Message; op.progress = 1; op.isDone = true; });
                }
            });
            return op;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        /// <summary>
        /// Does nothing here; Unity's Select makes this object the EventSystem's selection.
        /// </summary>
        public virtual void Select() { }
    }

    public class InputField : Selectable
    {
        public string text = "";
        public bool shouldActivateOnSelect = true;
        public bool isFocused { get; private set; }
        public void ActivateInputField() => isFocused = true;
        public override void Select() => isFocused = true;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice { }
    public class Keyboard : InputDevice
    {
        public bool imeEnabled { get; private set; }
        public void SetIMEEnabled(bool enabled) => imeEnabled = enabled;
    }
    public static class InputSystem
    {
        static readonly Keyboard s_keyboard = new Keyboard();
        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice => s_keyboard as TDevice;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
    public class TextMeshPro : TMP_Text { }
}
