using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Txt = App.Text.StringTable;

namespace Ixdavel.Acad;

// Helpers of the KL self-test (Commands.SelfTestKl.cs).
public partial class Commands {
    /// <summary>The plan checks that report something, one a line; empty when the only row is the
    /// "no remarks" row.</summary>
    private static string JoinChecks(Database db, Transaction tr, ProjectSettings s) =>
        string.Join(Environment.NewLine, CableLayout.Checks(db, tr, s).Rows
            .Where(r => !(r[1] == Txt.XD() && r[3] == Txt.CVS()))
            .Select(r => string.Join(Txt.Nm(), r.Skip(1))));

    /// <summary>Trench step labels (lines or multilines tagged as TK labels) standing in model space.</summary>
    private static int CountModelEntries(Transaction tr, BlockTableRecord ms) =>
        ms.Cast<ObjectId>().Count(id => !id.IsErased
            && (id.ObjectClass.DxfName == Txt.LineDxfName() || id.ObjectClass.DxfName == Txt.MultilineDxfName())
            && NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead))?.GetValueOrDefault(Txt.KindKey()) == Txt.TkLabelAppName());

    /// <summary>The pipe outline drawn for a laying mark: a pipe symbol on the pipes layer whose
    /// pipe ends are the mark's ends (either way round).</summary>
    private static bool IsMatchingPolyline(Transaction tr, ObjectId id, LayingMark mark) {
        if (id.IsErased || id.ObjectClass.DxfName != KlOverview.AcDbPolyline) return false;
        if (tr.GetObject(id, OpenMode.ForRead) is not Polyline p ||
            !string.Equals(p.Layer, KlOverview.LayerName, StringComparison.OrdinalIgnoreCase)) return false;
        var data = NzStore.Read(tr, p);
        if (data?.GetValueOrDefault(KlOverview.KindKey) != KlOverview.KindPipe) return false;
        if (KlPlanEdits.PipeEnds(p, KlPlanEdits.Side(data)) is not { } ends) return false;
        const double tol = 0.05;
        return ends.A.GetDistanceTo(mark.Start) < tol && ends.B.GetDistanceTo(mark.End) < tol
            || ends.A.GetDistanceTo(mark.End) < tol && ends.B.GetDistanceTo(mark.Start) < tol;
    }

    private static Dictionary<string, string> ReadData(Transaction tr, ObjectId id) =>
        NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));

    /// <summary>Size of a trench segment: type, width and depth.</summary>
    private static string TrenchSizeLabel(Ixdavel.Core.Kl.TrenchSegment segment) =>
        $"{segment.Type?.Name}:{segment.WidthMm}x{segment.TrenchDepthMm}";
}
