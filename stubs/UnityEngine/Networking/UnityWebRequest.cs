// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation (Unity's web request module): real HTTP, sent with Send().
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly System.Random random = new System.Random();
        private readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        private readonly string url;
        private readonly string method;
        private WebTransfer transfer;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            useHttpContinue = true;
        }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool useHttpContinue { get; set; }

        public void SetRequestHeader(string name, string value)
        {
            if (transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public AsyncOperation Send()
        {
            if (transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            byte[] data = uploadHandler != null ? uploadHandler.data : null;
            string contentType = uploadHandler != null ? uploadHandler.contentType ?? "application/octet-stream" : null;
            transfer = new WebTransfer(method, url, data, requestHeaders, contentType, useHttpContinue);
            return new UnityWebRequestAsyncOperation(this);
        }

        internal bool Poll()
        {
            if (transfer == null || !transfer.Poll()) return false;
            if (downloadHandler != null && !downloadHandler.received) downloadHandler.Receive(transfer.body);
            return true;
        }

        internal float progress { get { return transfer == null ? 0f : transfer.progress; } }

        public bool isDone { get { return Poll(); } }

        // A system error (no connection, aborted): no HTTP answer at all.
        public bool isError { get { return isDone && transfer.error != null; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (transfer.error != null) return transfer.error;
                return transfer.responseCode >= 400 ? transfer.statusLine : null;
            }
        }

        public long responseCode { get { return isDone ? transfer.responseCode : 0; } }

        // Forty random letters and digits, as a multipart boundary.
        public static byte[] GenerateBoundary()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] boundary = new byte[40];
            lock (random)
                for (int i = 0; i < boundary.Length; i++) boundary[i] = (byte)chars[random.Next(chars.Length)];
            return boundary;
        }

        /// <summary>
        /// Only aborts the transfer and leaves the upload and download handlers undisposed, unlike
        /// Unity, which disposes them with the request.
        /// </summary>
        public void Dispose()
        {
            if (transfer != null) transfer.Abort();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; private set; }

        public override bool isDone { get { return webRequest.Poll(); } }

        public override float progress { get { return webRequest.progress; } }
    }
}
