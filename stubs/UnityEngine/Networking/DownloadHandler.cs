// Stand-in for UnityEngine.Networking.DownloadHandler and DownloadHandlerBuffer (Unity's web request module): keep the answer's body.
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler
    {
        internal bool received;
        protected byte[] bytes;

        internal void Receive(byte[] data)
        {
            bytes = data;
            received = true;
        }

        public virtual string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
