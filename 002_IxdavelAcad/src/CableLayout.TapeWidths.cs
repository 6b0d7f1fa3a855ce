using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Tape widths of gaps given as (from, to) offsets in metres: each gap's width in whole mm,
    /// formatted like the widths given in mm.
    /// </summary>
    internal static string FormatTapeWidths(IReadOnlyList<(double, double)> gaps) =>
        FormatTapeWidths(gaps.Select(g => (int)Math.Round(Math.Abs(g.Item2 - g.Item1) * 1000)).ToList());
}
