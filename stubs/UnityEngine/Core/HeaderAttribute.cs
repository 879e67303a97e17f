// Stand-in for Unity (UnityEngine): Header, an inspector heading above a field.
using System;

namespace UnityEngine {
    /// <summary>Inspector label above a field (no inspector here).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
