using System;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Share (0..1) of the lead's length along which the other line runs beside it: within 2 m,
    /// sampled every 0.5 m, in runs of at least 5 m, the lead's first and last 5 m left out.
    /// </summary>
    public static double ExtentMatches(Polyline lead, Polyline other, ProjectSettings s)
    {
        if (lead.Length <= 0) return 0;
        double beside = KlStack.Near(lead, other, s.ToUnits(2), s.ToUnits(0.5), s.ToUnits(5), s.ToUnits(5)).Sum(r => r.b - r.a);
        return Math.Min(1.0, Math.Max(0.0, beside / lead.Length));
    }

    /// <summary>Phase number a line's name ends with (…L1, …L2, …L3); 0 when it names none.</summary>
    public static int PhaseOrder(KlLineRecord line)
    {
        var m = Regex.Match(line.Name ?? "", @"L([1-3])\s*$");
        return m.Success ? m.Groups[1].Value[0] - '0' : 0;
    }
}
