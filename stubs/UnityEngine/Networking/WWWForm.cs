// Stand-in for UnityEngine.WWWForm (Unity's web request module): text fields, sent url-encoded.
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's WWWForm, there are no binary fields and no multipart body, and data and
    /// headers are internal.
    /// </summary>
    public class WWWForm
    {
        private readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            AddField(fieldName, value, Encoding.UTF8);
        }

        public void AddField(string fieldName, string value, Encoding e)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(HttpUtility.UrlEncode(fieldName, e)).Append('=').Append(HttpUtility.UrlEncode(value, e));
        }

        internal byte[] data { get { return Encoding.ASCII.GetBytes(fields.ToString()); } }

        internal Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}
