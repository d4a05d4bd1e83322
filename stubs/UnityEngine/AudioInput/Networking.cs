// Stand-in for the engine's networking (UnityEngine.Networking): UnityWebRequest does a real HTTP GET; the old multiplayer classes answer as a lone local host would.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();

        public string url { get; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        // As in the old API: a failure to connect or read, not an HTTP status.
        public bool isError => error != null;

        UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        // Completes (isDone) when the GET has finished, so a coroutine yielding it waits for the answer.
        public UnityWebRequestAsyncOperation Send()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                        downloadHandler.text = await response.Content.ReadAsStringAsync();
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                op.Complete();
            });
            return op;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }
}
