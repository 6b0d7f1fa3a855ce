using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>
    /// Тексты подписи трассы (NZ route label): сверху — линии трассы, снизу — провод; провод
    /// каждого пролёта с его началом и концом вдоль трассы, м (по ним RouteLabelJig выбирает
    /// провод под курсором; вне пролётов — провод трассы).
    /// </summary>
    public static (string Top, string Wire, List<(double A, double B, string W)> Spans) RoutePreview(
        Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var route = Drawing.ReadRoute(tr, routeId, s);
        // An unmarked route has no line or wire to show: the label stays blank.
        if (route is null) return (StringTable.GetString30(), StringTable.GetString30(), new List<(double A, double B, string W)>());
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        double mpu = s.MetersPerUnit ?? 1.0;
        var spans = new List<(double A, double B, string W)>();
        foreach (var span in Drawing.Spans(db, tr, routeId, s))
        {
            if (span.From is null) continue;
            double a = pl.GetDistAtPoint(pl.GetClosestPointTo(span.From.Position, false)) * mpu;
            spans.Add((a, a + span.LengthM, span.WireText));
        }
        return (route.LineNames, Drawing.WireText(route, route.Section, s), spans);
    }

    /// <summary>
    /// Подпись трассы: выноска к точке трассы <paramref name="tip"/> с линиями трассы и проводом
    /// пролёта, в котором лежит точка.
    /// </summary>
    public static BlockReference CreateRouteLabel(Database db, Transaction tr, ObjectId routeId, Point3d tip, ProjectSettings s)
    {
        var (top, wire, spans) = RoutePreview(db, tr, routeId, s);
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        double d = pl.GetDistAtPoint(tip) * (s.MetersPerUnit ?? 1.0);
        // The 1 cm slack matches RouteLabelJig, so the label shows the wire the jig showed.
        foreach (var (a, b, w) in spans)
            if (d >= a - 0.01 && d <= b + 0.01) { wire = w; break; }
        var space = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
        return CreateLeader(db, tr, space, tip, top, wire, s, false, StringTable.LabelLayerName(), 7, 3.5,
            LeaderBoxes(db, tr), true, null, null, StringTable.LabelStyle());
    }
}
