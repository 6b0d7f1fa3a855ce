/*
 * NZ_KL_VYVESTI reroutes selected cable lines through a lead-out. The user selects lines and picks
 * an outlet point, which snaps to the nearest trench holding those lines. If no such trench is
 * found it snaps to the first line. Further points come from CollectRoutePoints.
 * LayLinesAlongRoute keeps each line on one side of the outlet, inserts the lead-out points and
 * rejoins the original line end if needed. It drops laying marks on the replaced stretch, rebuilds
 * the trenches of rerouted lines and returns the summary text that the command reports after
 * syncing layers.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

/// <summary>Вывод кабельных линий: перекладка участка линии по выносу от точки вывода.</summary>
public partial class Commands
{
    /// <summary>Выводит выбранные кабельные линии по указанному выносу и показывает сводку.</summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_KL_VYVESTI", CommandFlags.Modal)]
    public void KlLeadOut()
    {
        ErrorLog.Run(GenLang.Command, RunLeadOut);
    }

    private void RunLeadOut()
    {
        Document doc = Doc;
        Editor editor = doc.Editor;
        Database db = doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);

        // Stops when EnsureMetersPerUnit returns false, because later tolerances and lengths go
        // through s.ToUnits and s.MetersPerUnit.
        if (!EnsureMetersPerUnit(s)) return;

        List<ObjectId> lineIds = SelectObjectIds(editor, KlLang.ImportRouteMessage);
        List<ObjectId> lines;

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Only ids that Kl.ReadLine accepts as cable lines stay, and Distinct drops duplicate
            // ids.
            lines = lineIds.Where(id => Kl.ReadLine(tr, id) != null).Distinct().ToList();
            tr.Commit();
        }

        if (lines.Count == 0)
        {
            Report(KlLang.ImportRouteEmpty);
            return;
        }

        PromptPointOptions pointOptions = new(KlLang.PickLeadOutPoint);
        PromptPointResult result = editor.GetPoint(pointOptions);
        if (result.Status != PromptStatus.OK) return;

        Point3d anchor = SnapToNearestTrench(db, s, lines,
            result.Value.TransformBy(editor.CurrentUserCoordinateSystem));
        // At least two points are required, because the first is dropped before laying and at
        // least one lead-out point must remain.
        List<Point3d> foots = CollectRoutePoints(editor, s, anchor, null, null,
            KlLang.LeadOutNextPoint, KlLang.LeadOutPointKeywords, 6, null, null);
        if (foots == null || foots.Count < 2)
        {
            Report(KlLang.ImportRouteLost);
            return;
        }

        string message = LayLinesAlongRoute(db, s, lines, anchor, foots.Skip(1).ToList());
        SyncDrawingLayers(db, s);
        Report(message);
    }

    /// <summary>Точка вывода: ближайшая к указанной точка траншей, в которых лежат выбранные линии.</summary>
    internal static Point3d SnapToNearestTrench(Database db, ProjectSettings s, List<ObjectId> lineIds,
                                                Point3d anchor)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        Point3d outlet = anchor;
        // best starts at double.MaxValue, which marks that no matching trench was found and
        // triggers the fallback below.
        double best = double.MaxValue;
        // Only trenches that list at least one of the selected line ids among their members are
        // considered.
        foreach (TrenchRecord t in Kl.AllTrenches(db, tr, s)
                                     .Where(t => t.Members.Any(lineIds.Contains)))
        {
            var cl = tr.GetObject(t.Id, OpenMode.ForRead) as Polyline;
            if (cl == null) continue;

            // The query point is moved to the polyline's elevation so the distance is measured in
            // its plane. Passing false keeps the result on the curve itself, not on an extension.
            Point3d c = cl.GetClosestPointTo(
                new Point3d(anchor.X, anchor.Y, cl.Elevation), false);
            if (c.DistanceTo(anchor) < best)
            {
                best = c.DistanceTo(anchor);
                outlet = c;
            }
        }

        // Траншеи нет — ближайшая к точке вывода точка первой линии.
        if (best == double.MaxValue)
        {
            // If the first id is not a Polyline, outlet stays at the picked point.
            if (tr.GetObject(lineIds[0], OpenMode.ForRead) is Polyline first)
            {
                outlet = first.GetClosestPointTo(
                    new Point3d(anchor.X, anchor.Y, first.Elevation), false);
            }
        }

        tr.Commit();
        return outlet;
    }

    /// <summary>Перекладывает указанные линии от точки вывода по выносу и заново строит их траншеи.
    /// Возвращает текст сводки.</summary>
    internal static string LayLinesAlongRoute(Database db, ProjectSettings s, List<ObjectId> lineIds,
                                              Point3d anchor, List<Point3d> foots)
    {
        // When MetersPerUnit is unset, one drawing unit is treated as one metre for the reported
        // length.
        double factor = s.MetersPerUnit ?? 1.0;
        var done = new List<KlLineRecord>();
        var skipped = new List<string>();
        int defer = 0;

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in lineIds)
            {
                KlLineRecord line = Kl.ReadLine(tr, id);
                if (line == null) continue;

                Polyline src = tr.GetObject(id, OpenMode.ForWrite) as Polyline;
                if (src == null || src.Length <= 0) continue;

                Point3d onSrc = src.GetClosestPointTo(new Point3d(anchor.X, anchor.Y, src.Elevation), false);
                // A line whose nearest point lies farther than s.ToUnits(2) from the outlet is
                // skipped with a reason, because the outlet is not on it.
                if (onSrc.DistanceTo(new Point3d(anchor.X, anchor.Y, src.Elevation)) > s.ToUnits(2))
                {
                    skipped.Add(line.Name + KlLang.OutletOffLine); // точка вывода не на этой линии
                    continue;
                }

                double proj = Kl.DistAt(src, new Point2d(onSrc.X, onSrc.Y));
                if (proj < s.ToUnits(0.5) || src.Length - proj < s.ToUnits(0.5))
                {
                    skipped.Add(line.Name + KlLang.OutletAtEnd); // точка вывода у конца линии
                    continue;
                }

                // Вынос уходит к тому концу линии, к которому ближе его последняя точка.
                Point3d lead = foots[foots.Count - 1];
                // On a tie between both ends the lead-out goes toward the end point.
                bool towardEnd = src.EndPoint.DistanceTo(lead) <= src.StartPoint.DistanceTo(lead);

                // lo..hi is the replaced stretch. For length 100 and proj 40 toward the end it is
                // 40..100, and the part from 0 to 40 is kept.
                double lo = towardEnd ? proj : 0;
                double hi = towardEnd ? src.Length : proj;

                // Отметки прокладки на перекладываемом участке — заново.
                int before = line.Laying.Count;
                // Only laying marks lying wholly inside lo..hi are removed, and their count adds
                // to defer for the summary.
                line.Laying.RemoveAll(l => Kl.DistAt(src, l.Start) >= lo && Kl.DistAt(src, l.End) <= hi);
                defer += before - line.Laying.Count;

                var verts = new List<(Point2d Pt, double Bulge)>();
                if (towardEnd)
                {
                    // The kept part runs from the start to the outlet. Its last bulge is zeroed
                    // because the next segment goes straight to a lead-out point.
                    verts.AddRange(Kl.StretchVerts(src, 0, proj));
                    if (verts.Count > 0) verts[verts.Count - 1] = (verts[verts.Count - 1].Pt, 0);
                    foreach (Point3d f in foots)
                        verts.Add((new Point2d(f.X, f.Y), 0));
                    // The original end point is appended unless the last lead-out point already
                    // lies within s.ToUnits(0.05) of it.
                    if (new Point2d(foots[foots.Count - 1].X, foots[foots.Count - 1].Y)
                        .GetDistanceTo(new Point2d(src.EndPoint.X, src.EndPoint.Y)) > s.ToUnits(0.05))
                    {
                        verts.Add((new Point2d(src.EndPoint.X, src.EndPoint.Y), 0));
                    }
                }
                else
                {
                    // Toward the start the path begins at the line start, walks the lead-out
                    // points from last to first, and then follows the original line from the
                    // outlet to its end.
                    verts.Add((new Point2d(src.StartPoint.X, src.StartPoint.Y), 0));
                    foreach (Point3d f in foots.AsEnumerable().Reverse())
                        verts.Add((new Point2d(f.X, f.Y), 0));
                    // Точка выноса, совпадающая с началом линии, — лишняя.
                    if (verts.Count >= 2 && verts[0].Pt.GetDistanceTo(verts[1].Pt) < s.ToUnits(0.05))
                        verts.RemoveAt(1);

                    verts.AddRange(Kl.StretchVerts(src, proj, src.Length));
                }

                var lay = new Polyline();
                try
                {
                    // Consecutive identical points are dropped so the polyline gets no zero-length
                    // segments.
                    foreach ((Point2d pt, double bulge) in verts.Where((_, i) =>
                                 i == 0 || !verts[i].Pt.IsEqualTo(verts[i - 1].Pt)))
                    {
                        lay.AddVertexAt(lay.NumberOfVertices, pt, bulge, 0, 0);
                    }
                    // The continue still runs the finally block, so lay is disposed on this path
                    // too.
                    if (lay.NumberOfVertices < 2) { skipped.Add(line.Name); continue; }

                    // lay only holds the built vertices. Kl.CopyVertices works with it and the
                    // opened line, and lay is disposed afterwards in finally.
                    Kl.CopyVertices(src, lay);

                    Kl.WriteLine(tr, line);
                    done.Add(line);
                }
                finally
                {
                    lay.Dispose();
                }
            }

            // Траншеи переложенных линий — заново.
            if (done.Count > 0)
            {
                // Trenches are rebuilt once for all rerouted lines together, after every line has
                // its new geometry.
                Kl.RebuildTrenches(db, tr, s,
                    new HashSet<ObjectId>(done.Select(c => c.Id)));
            }

            tr.Commit();
        }

        // When every line was skipped, the message lists only the skipped names with their
        // reasons.
        if (done.Count == 0)
        {
            return KlLang.NotLaid + string.Join(KlLang.Comma, skipped) + KlLang.OutParens;
        }

        string cut = KlLang.Normalized;
        // The gate is the midpoint of the first lead-out segment. With lead-out points (0,0) and
        // (10,0) it is (5,0), and with one point it lies midway between anchor and that point.
        if (done.Count >= 2 && foots.Count >= 1)
        {
            // Несколько линий — общая траншея от середины первого участка выноса.
            Point3d gate = foots.Count >= 2
                ? foots[0] + (foots[1] - foots[0]) / 2
                : anchor + (foots[0] - anchor) / 2;
            cut = DescribeJoinedTrench(db, s, done[0].Id, gate,
                            done.Skip(1).Select(l => l.Id).ToList());
        }

        // outLen sums the segments from the anchor through all lead-out points. With anchor (0,0)
        // and points (3,4) and (3,10) it is 5 + 6 = 11 units, then scaled by factor.
        double outLen = 0;
        Point3d prev = anchor;
        foreach (Point3d f in foots) { outLen += prev.DistanceTo(f); prev = f; }
        string defers = defer > 0
            ? KlLang.DeferPrefix + defer + KlLang.DeferSuffix : KlLang.Normalized;
        string cutText = cut.Length > 0 ? KlLang.CutSeparator + cut : KlLang.Normalized;
        string notCut = skipped.Count > 0
            ? KlLang.CutDash + string.Join(KlLang.Comma, skipped) + KlLang.OutParens : KlLang.Normalized;
        // The summary joins the laid names, the lead-out length, deferred marks, the joined trench
        // text and the skipped lines, and every optional part collapses to KlLang.Normalized when
        // it is empty.
        return KlLang.Laid + string.Join(KlLang.Comma, done.Select(l => l.Name))
             + KlLang.TwoSpacesCopyright + App.Num(outLen * factor, KlLang.Meters)
             + KlLang.TwoSpaces + defers + cutText + notCut
             + KlLang.Batch;
    }
}
