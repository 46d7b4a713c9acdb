// Stand-in for UnityEngine.WWW (Unity's web request module): a GET, or a POST of bytes or a form, that a coroutine can yield on until done.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly WebTransfer transfer;

        public WWW(string url)
        {
            transfer = new WebTransfer("GET", url, null, new Dictionary<string, string>(), null, false);
        }

        public WWW(string url, WWWForm form)
            : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            transfer = new WebTransfer(postData == null ? "GET" : "POST", url, postData, headers ?? new Dictionary<string, string>(),
                                       "application/x-www-form-urlencoded", false);
        }

        public override bool keepWaiting { get { return !isDone; } }

        public bool isDone { get { return transfer.Poll(); } }

        public float progress { get { return transfer.progress; } }

        // The system error, or the HTTP status ("404 Not Found") when the server refused; null when all went well.
        public string error
        {
            get
            {
                if (!isDone) return null;
                if (transfer.error != null) return transfer.error;
                return transfer.responseCode >= 400 ? transfer.statusLine.Substring(transfer.statusLine.IndexOf(' ') + 1) : null;
            }
        }

        public byte[] bytes { get { return isDone ? transfer.body : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        // The answer's headers, and its status line under "STATUS".
        public Dictionary<string, string> responseHeaders { get { return isDone ? transfer.headers : new Dictionary<string, string>(); } }

        public void Dispose()
        {
            transfer.Abort();
        }
    }
}
