using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>A piece of a line's layout that reaches the end of the line (within 1 mm).</summary>
    private static bool IsLayoutEnd(LineLayout lay, LinePiece p) => p.ToM >= lay.LengthM - 1e-3;

    /// <summary>The line's own trench segment over a piece that lies in no shared trench.</summary>
    private static TrenchSegment OwnSegment(KlLineRecord line, LinePiece p) =>
        new TrenchSegment { Own = true, TrenchId = line.TrenchId, TrenchName = line.Name, FromM = p.FromM, ToM = p.ToM };

    /// <summary>The line carrying the first cable of a trench segment; the null id when it carries none.</summary>
    private static ObjectId LineOf(KlPlan d, TrenchSegment g)
    {
        string h = g.Cables.FirstOrDefault()?.LineId;
        return h == null ? ObjectId.Null : d.Lines.FirstOrDefault(l => HandleOf(l.Id) == h)?.Id ?? ObjectId.Null;
    }

    /// <summary>
    /// Name of the substation a line is fed from, the key lines are ordered by: up through the
    /// lines that end where it starts to a substation at a start; a line with no start object
    /// takes the substation standing within <paramref name="near"/> of its first vertex. Empty
    /// when none is found.
    /// </summary>
    private static string TpContext(Transaction tr, KlPlan d, ObjectId lineId, double near)
    {
        if (d.Db == null) return "";
        var tps = FeedChecks.All(d.Db, tr);
        var line = d.Line(lineId);
        var seen = new HashSet<ObjectId>();
        while (line != null && seen.Add(line.Id))
        {
            if (line.StartId.IsNull)
            {
                if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices == 0) return "";
                var at = pl.GetPoint3dAt(0);
                return tps.FirstOrDefault(t => t.Position.DistanceTo(at) <= near)?.Name ?? "";
            }
            var tp = tps.FirstOrDefault(t => t.Id == line.StartId);
            if (tp != null) return tp.Name;
            line = d.Lines.FirstOrDefault(l => l.EndId == line.StartId && !seen.Contains(l.Id));
        }
        return "";
    }

    /// <summary>
    /// A trench section no line runs through: every line in it leaves the trench inside the
    /// section (its last stretch on the trench ends within the section's range), so nothing
    /// continues beyond it. A section without lines, or one a line merely passes, is none.
    /// </summary>
    private static bool IsDeadFork(KlPlan d, TkSection x)
    {
        var ids = x.Segments.SelectMany(g => g.Cables).Select(c => c.LineId).Distinct().ToList();
        if (ids.Count == 0) return false;
        foreach (string h in ids)
        {
            var line = d.Lines.FirstOrDefault(l => HandleOf(l.Id) == h);
            if (line == null || !d.Layout.TryGetValue(line.Id, out var lay)) return false;
            var spans = lay.Shared.Where(g => HandleOf(g.Trench.Id) == x.TrenchId).ToList();
            if (spans.Count == 0) return false;
            var last = spans.OrderBy(g => g.ToM).Last();
            double end = last.TrenchAt(last.ToM);
            if (end < x.FromM - 1e-6 || end > x.ToM + 1e-6) return false;
        }
        return true;
    }
}
