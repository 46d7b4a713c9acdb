// Stand-in for UnityEngine.Networking.UploadHandler and UploadHandlerRaw (Unity's web request module): the body to send.
namespace UnityEngine.Networking
{
    public abstract class UploadHandler
    {
        internal byte[] data;

        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
