// Stand-in for Unity (UnityEngine): SerializeField, a private field saved and copied like a public one.
using System;

namespace UnityEngine {
    /// <summary>A private field Instantiate copies like a public one.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
