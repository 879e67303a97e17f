// Stand-in for Unity (UnityEngine.Networking): UnityWebRequest, an HTTP request run over HttpClient on a background task.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
    /// <summary>
    /// One HTTP request. SendWebRequest starts it in the background; a coroutine yields the returned
    /// operation until it is done. UNITY_STANDIN_URL_REWRITE="fromPrefix=toPrefix" redirects URLs.
    /// </summary>
    public class UnityWebRequest : IDisposable {
        public const string kHttpVerbGET = "GET";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage request;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        long received, expected = -1;

        public string url { get; }
        /// <summary>Seconds before the request gives up; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public float downloadProgress => done ? 1f : expected > 0 ? (float)Interlocked.Read(ref received) / expected : 0f;
        public bool isDone => done;

        public UnityWebRequest(string url, string method) {
            this.url = url;
            request = new HttpRequestMessage(new HttpMethod(method), Rewrite(url));
        }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        static string Rewrite(string url) {
            var rule = Environment.GetEnvironmentVariable("UNITY_STANDIN_URL_REWRITE");
            int eq = rule?.IndexOf('=') ?? -1;
            return eq > 0 && url.StartsWith(rule.Substring(0, eq), StringComparison.Ordinal) ? rule.Substring(eq + 1) + url.Substring(eq) : url;
        }

        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        /// <summary>
        /// Unity throws if a request is sent a second time. Here nothing stops a second send, which
        /// would start another run of the same request message.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() {
            result = Result.InProgress;
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run() {
            try {
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                expected = response.Content.Headers.ContentLength ?? -1;
                using var body = await response.Content.ReadAsStreamAsync(cancel.Token);
                var chunk = new byte[81920];
                int n;
                while ((n = await body.ReadAsync(chunk, cancel.Token)) > 0) {
                    downloadHandler?.Receive(chunk, n);
                    Interlocked.Add(ref received, n);
                }
                if (response.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase; }
            } catch (OperationCanceledException) {
                result = Result.ConnectionError; error = "Request timeout";
            } catch (Exception e) {
                result = Result.ConnectionError; error = e.InnerException?.Message ?? e.Message;
            }
            downloadHandler?.Complete(result == Result.Success);
            done = true;
        }

        /// <summary>Aborts a request still running and releases the download handler.</summary>
        public void Dispose() {
            // Unity's Dispose aborts a running request and, by default, also disposes its download
            // handler. Here a request that is still running is only cancelled, and its handler is
            // not disposed.
            if (!done) cancel.Cancel();
            if (done) downloadHandler?.Dispose();
        }
    }
}
