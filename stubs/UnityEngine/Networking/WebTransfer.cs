// Stand-in for the HTTP transport under Unity's UnityWebRequest and WWW: one request through .NET's HttpClient on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebTransfer
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly Task task;
        private long received;
        private long expected = -1;

        // Filled in on the worker thread before the task completes.
        public long responseCode;
        public string statusLine;
        public string error;
        public byte[] body = new byte[0];
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WebTransfer(string method, string url, byte[] data, IEnumerable<KeyValuePair<string, string>> requestHeaders, string contentType, bool expectContinue)
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (data != null)
            {
                message.Content = new ByteArrayContent(data);
                if (contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                message.Headers.ExpectContinue = expectContinue;
            }
            foreach (KeyValuePair<string, string> h in requestHeaders)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                if (message.Content == null) continue;
                message.Content.Headers.Remove(h.Key);
                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            task = Task.Run(() => Run(message));
        }

        private async Task Run(HttpRequestMessage message)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    statusLine = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                    headers["STATUS"] = statusLine;
                    expected = response.Content.Headers.ContentLength ?? -1;
                    var memory = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        byte[] buffer = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            memory.Write(buffer, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    body = memory.ToArray();
                    // The status code is set only after the whole body has been read, so a failed
                    // or aborted read leaves it 0, while Unity's UnityWebRequest has it once the
                    // headers arrive.
                    responseCode = (int)response.StatusCode;
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request aborted";
            }
            catch (Exception e)
            {
                error = (e.GetBaseException().Message);
            }
        }

        public bool isDone { get { return task.IsCompleted; } }

        /// <summary>
        /// Done, after waiting at most one frame's real time for it: while a transfer is open, the simulated
        /// frames run no faster than real ones, so timeouts counted in game seconds keep their meaning.
        /// </summary>
        public bool Poll()
        {
            if (!task.IsCompleted) task.Wait(TimeSpan.FromSeconds(Engine.FrameTime));
            return task.IsCompleted;
        }

        public float progress
        {
            get
            {
                if (task.IsCompleted) return 1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public void Abort()
        {
            if (!task.IsCompleted) cancel.Cancel();
            task.Wait();
        }
    }
}
