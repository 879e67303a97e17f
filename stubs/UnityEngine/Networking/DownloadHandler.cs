// Stand-in for Unity (UnityEngine.Networking): DownloadHandler, where a web request's body goes.
using System;

namespace UnityEngine.Networking {
    /// <summary>Receives a response body in chunks, on the request's background task.</summary>
    public abstract class DownloadHandler : IDisposable {
        public virtual string text => null;
        internal abstract void Receive(byte[] chunk, int count);
        internal virtual void Complete(bool success) { }
        public virtual void Dispose() { }
    }
}
