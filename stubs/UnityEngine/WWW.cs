// Stand-in for Unity's WWW: a real HTTP GET through HttpClient, sent through the proxy the http_proxy variable names,
// with isDone, text and error as Unity gives them. A coroutine yielding it waits until it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task task;
        public string url { get; private set; }
        public string text { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        /// <summary>Requests in flight; while there are any, the host paces frames at real time.</summary>
        internal static int Pending;

        public WWW(string url)
        {
            this.url = url;
            System.Threading.Interlocked.Increment(ref Pending);
            task = fetch().ContinueWith(t => System.Threading.Interlocked.Decrement(ref Pending));
        }

        async Task fetch()
        {
            try
            {
                // The proxy is read from http_proxy at each request, so a setting can point the game at a local server.
                var proxy = Environment.GetEnvironmentVariable("http_proxy");
                var handler = new HttpClientHandler();
                if (!string.IsNullOrEmpty(proxy)) { handler.Proxy = new System.Net.WebProxy(proxy); handler.UseProxy = true; }
                using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
                var resp = await client.GetAsync(url).ConfigureAwait(false);
                bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                text = System.Text.Encoding.UTF8.GetString(bytes);
                if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception ex)
            {
                text = "";
                error = ex.GetBaseException().Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
    }
}
