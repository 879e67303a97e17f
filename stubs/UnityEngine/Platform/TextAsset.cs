// Stand-in for Unity (UnityEngine): TextAsset, a text or binary file asset.
using System.Text;

namespace UnityEngine {
    /// <summary>The contents of a text or binary asset file.</summary>
    public class TextAsset : Object {
        readonly byte[] bytes;
        public string text => Encoding.UTF8.GetString(bytes);

        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
    }
}
