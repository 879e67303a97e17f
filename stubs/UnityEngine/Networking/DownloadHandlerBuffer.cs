// Stand-in for Unity (UnityEngine.Networking): DownloadHandlerBuffer, keeps the body in memory.
using System.IO;
using System.Text;

namespace UnityEngine.Networking {
    /// <summary>Holds the body; text is it read as UTF-8.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler {
        readonly MemoryStream data = new MemoryStream();
        public override string text { get { lock (data) return Encoding.UTF8.GetString(data.ToArray()); } }
        internal override void Receive(byte[] chunk, int count) { lock (data) data.Write(chunk, 0, count); }
    }
}
