// Stand-in for UnityEngine.Networking's UnityWebRequest: nothing is downloaded; it only carries
// downloaded bytes (downloadHandler.data) for the app's browser cache.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; set; }
    }

    public class UnityWebRequest
    {
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
    }
}
