// Stand-in for Unity (UnityEngine.Networking): DownloadHandlerFile, writes the body straight to a file.
using System.IO;

namespace UnityEngine.Networking {
    /// <summary>Writes the body to path; with removeFileOnAbort a failed download leaves no file.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler {
        readonly string path;
        FileStream file;
        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) { this.path = path; }

        internal override void Receive(byte[] chunk, int count) => (file ??= File.Create(path)).Write(chunk, 0, count);
        internal override void Complete(bool success) {
            file?.Dispose();
            if (file == null && success) File.Create(path).Dispose();
            else if (!success && removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
    }
}
