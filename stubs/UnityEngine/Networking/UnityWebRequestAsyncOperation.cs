// Stand-in for Unity (UnityEngine.Networking): the operation SendWebRequest returns.
namespace UnityEngine.Networking {
    /// <summary>Done when its web request has finished, well or badly.</summary>
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        public override bool isDone => request.isDone;
    }
}
