// Stand-in for Unity (UnityEngine): Tooltip, an inspector hover text for a field.
using System;

namespace UnityEngine {
    /// <summary>Inspector hover text for a field (no inspector here).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}
