using System;
using System.Collections.Generic;
namespace Ixdavel.Core.Kl;
public sealed class LayoutResult {
    /// <summary>
    /// Slot index per line id, with case-sensitive keys.
    /// </summary>
    public Dictionary<string, int> Slot { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Number of trenches; at least one by default.
    /// </summary>
    public int Count { get; set; } = 1;
    public List<string> Warnings { get; } = new();
    /// <summary>The lines did not fit the slot limit and were laid greedily.</summary>
    public bool Capped { get; set; }
}
