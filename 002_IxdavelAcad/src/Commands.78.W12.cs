using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public partial class Commands
{
    // The name of the trench a piece of a line lies in; empty for a piece of its own.
    private static string PieceTrench(LinePiece piece) => piece.Shared?.Trench.Name ?? "";

    // The names of the trenches a line lies in, in the plan's order of its pieces.
    private static IEnumerable<string> TrenchesOnLine(KlPlan plan, KlLineRecord line) =>
        plan.Layout.TryGetValue(line.Id, out var lay)
            ? lay.Pieces.Select(PieceTrench).Where(n => n.Length > 0).Distinct()
            : Enumerable.Empty<string>();

    // The plan's state for the named trenches and lines: each trench with its length and lines,
    // each line with its pieces, their laying, trench and manual current.
    private static void WriteReport(StringBuilder log, string stage, KlPlan plan, ISet<string> trenches, ISet<string> names)
    {
        log.AppendLine(stage + ":");
        foreach (var t in plan.Trenches.Where(t => trenches.Contains(t.Name)))
            log.AppendLine($"  траншея {t.Name}: {FormatNumberValue(t.LengthM)} м, линий {t.Count}: "
                + string.Join(", ", t.Members.Select(id => plan.Line(id)?.Name ?? CableLayout.HandleOf(id))));
        foreach (var lay in plan.Layout.Values.Where(l => names.Contains(l.Line.Name)))
        {
            log.AppendLine($"  линия {lay.Line.Name}: {FormatNumberValue(lay.LengthM)} м");
            foreach (var p in lay.Pieces)
                log.AppendLine($"    {FormatNumberValue(p.FromM)}–{FormatNumberValue(p.ToM)} м "
                    + Ixdavel.Core.Kl.LayingKinds.Title(p.Laying.Kind)
                    + (PieceTrench(p).Length > 0 ? " в траншее " + PieceTrench(p) : "")
                    + (p.Laying.ManualA > 0 ? "; " + App.Num(p.Laying.ManualA, "0.#") + " А" : ""));
        }
    }

    // The pipe symbols of the cable lines in model space: live polylines on the pipe layer.
    private static List<Polyline> CollectPolylines(Transaction tr, BlockTableRecord ms) =>
        ms.Cast<ObjectId>().Where(id => !id.IsErased)
            .Select(id => tr.GetObject(id, OpenMode.ForRead) as Polyline)
            .Where(p => p != null && p.Layer == StringTable.PipeLayer()).ToList();

    // The cable of every line of the project (name and cable text), one line each.
    private static string DescribeProject(Database db)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var text = string.Join("; ", CableLayout.AllLines(db, tr)
            .Select(l => l.Name + " " + l.CableText(CableLayout.Reference)));
        tr.Commit();
        return text;
    }
}
