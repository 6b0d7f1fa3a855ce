/*
 * Handles routing tasks for a cable layout drawing in AutoCAD: it reorders model-space draw order,
 * places text labels along polylines without overlap, and rewrites polyline vertices.
 * StretchVerts, InsertVertex and the distance/parameter helpers work in drawing units. LayOnAxis
 * and SnapToLead instead convert polylines to route points in meters (MetersPerUnit, default 1.0),
 * let RouteGeometry compute the result, then map it back. ApplyAxisLay and SnapToLead both rebuild
 * a polyline by appending the new vertices and then deleting the old ones from the front. Methods
 * taking a Transaction work inside the caller's open transaction and never commit it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Przenosi obiekt <paramref name="entityId"/> pod pierwszy (w kolejności rysowania) z obiektów
    /// <paramref name="candidates"/> należących do tego samego rysunku.
    /// </summary>
    internal static void MoveBelowFirstMatch(Database db, Transaction tr, ObjectId entityId, IEnumerable<ObjectId> candidates)
    {
        // Any exception is logged and swallowed, so the caller carries on without the reorder.
        try
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            // Opened for write because MoveBelow changes it.
            var dot = (DrawOrderTable)tr.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);

            // Only candidates from this database are kept, and the set collapses duplicates; with
            // none left there is nothing to anchor to.
            var matches = new HashSet<ObjectId>(candidates.Where(id => id.Database == db));
            if (matches.Count == 0) return;

            var anchor = ObjectId.Null;
            // The scan walks the full draw order from the first drawn entity, so the first hit is
            // the earliest-drawn candidate; if no candidate is in the table, nothing moves.
            foreach (ObjectId id in dot.GetFullDrawOrder(0))
            {
                if (matches.Contains(id)) { anchor = id; break; }
            }
            if (!anchor.IsNull) dot.MoveBelow(new ObjectIdCollection { entityId }, anchor);
        }
        catch (Exception ex) { ErrorLog.Note(ex, StringTable.Cra(), StringTable.CqV()); }
    }

    /// <summary>
    /// Jednorazowo porządkuje kolejność rysowania: wykopy pod ich pierwszymi liniami, następnie na wierzch
    /// wybrane obiekty, odprowadzenia i rury; zwraca liczbę przeniesionych obiektów.
    /// </summary>
    internal static int ArrangeDrawOrder(Database db, Transaction tr, KlPlan plan)
    {
        // Opened read-only; it is upgraded to write only at the end, when the marker entry is
        // stored.
        var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (dict.Contains(StringTable.BwW())) return 0;              // już raz ustawione
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        // Three buckets filled in one pass over model space, classified first by DXF class name
        // and then by the kind read through NzStore or, for block references, by Labels.IsLeader.
        var trench = new ObjectIdCollection();
        var branch = new ObjectIdCollection();
        var pipe = new ObjectIdCollection();
        foreach (ObjectId id in ms)
        {
            var dxfName = id.ObjectClass.DxfName;
            if (dxfName == StringTable.CrB())
            {
                if (NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.Crb()) trench.Add(id);
            }
            else if (dxfName == StringTable.fn())
            {
                if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br && Labels.IsLeader(tr, br)) branch.Add(id);
            }
            else if (dxfName == StringTable.awb()
                && NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.aPj()) pipe.Add(id);
        }
        var dot = (DrawOrderTable)tr.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
        // Position of each entity in the current draw order, used to find the earliest-drawn
        // member of each trench.
        var index = new Dictionary<ObjectId, int>();
        var idx = 0;
        foreach (ObjectId id in dot.GetFullDrawOrder(0)) index[id] = idx++;
        // Only trench records whose entity is a Polyline are handled; each goes directly below its
        // earliest-drawn member, and members absent from the index are ignored.
        foreach (var rec in plan.Trenches.Where(t => t.Id.GetObject(OpenMode.ForRead) is Polyline))
        {
            var first = rec.Members.Where(index.ContainsKey).OrderBy(id => index[id])
                .FirstOrDefault();
            if (!first.IsNull) dot.MoveBelow(new ObjectIdCollection { rec.Id }, first);
        }
        // Each MoveToTop lands above the previous one, so the final stack from the top is pipes,
        // then branches, then trenches, all above the per-trench moves made just before.
        if (trench.Count > 0) dot.MoveToTop(trench);
        if (branch.Count > 0) dot.MoveToTop(branch);
        if (pipe.Count > 0) dot.MoveToTop(pipe);
        dict.UpgradeOpen();
        // The Xrecord stores one text value under the marker key and is registered with the
        // transaction after SetAt so it is saved with the dictionary.
        var marker = new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, StringTable.GetString13())) };
        dict.SetAt(StringTable.BwW(), marker);
        tr.AddNewlyCreatedDBObject(marker, true);
        // The count adds the three moved buckets to every polyline trench record, including
        // records for which MoveBelow found no member to anchor to.
        return trench.Count + branch.Count + pipe.Count
            + plan.Trenches.Count(t => t.Id.GetObject(OpenMode.ForRead) is Polyline);
    }

    /// <summary>
    /// Rozmieszcza etykiety wzdłuż polilinii tak, by nie nachodziły na etykiety już ustawione: najpierw
    /// przesuwa je wzdłuż trasy, a gdy to nie wystarcza — wzdłuż normalnej. Zwraca położenie i przesunięcie każdej.
    /// </summary>
    internal static Dictionary<string, (double At, Vector3d NormalHint)> PlaceLabels(Dictionary<string,
        (Polyline Pl, double Dist, string Label, double MinX, double MaxX)> labels, ProjectSettings settings, double height,
        Database db, IReadOnlyList<Polyline>? lines = null)
    {
        var viewAngle = DrawingMath.GetViewAngle(db);
        var drawnLabels = new List<Point2d[]>();
        // Every segment of the optional extra polylines, kept as straight vertex pairs; the box
        // and crossing helpers test labels against them.
        var segs = new List<(Polyline Line, Point2d A, Point2d B)>();
        foreach (var ln in lines ?? Array.Empty<Polyline>())
        {
            for (var i = 0; i + 1 < ln.NumberOfVertices; i++) segs.Add((ln, ln.GetPoint2dAt(i), ln.GetPoint2dAt(i + 1)));
        }
        var result = new Dictionary<string, (double At, Vector3d NormalHint)>(StringComparer.Ordinal);
        // Labels on longer polylines are placed first and claim space; equal lengths are ordered
        // by key so the result repeats. Each placed box joins drawnLabels, and later labels must
        // avoid it.
        foreach (var kv in labels.OrderByDescending(p => p.Value.Pl.Length).ThenBy(p => p.Key, StringComparer.Ordinal))
        {
            var (pl, dist, label, minX, maxX) = kv.Value;
            var firstAt = dist;
            // First try: the requested distance with no normal offset.
            var box = RouteBoxCorners(pl, dist, label, new Vector3d(), settings, height, viewAngle, segs);
            var bestN = new Vector3d();
            if (drawnLabels.Any(o => BoxesOverlap(o, box)))
            {
                // Szukanie wolnego miejsca wzdłuż trasy, naprzemiennie w obie strony.
                var step = Math.Max(height * 0.5, 1e-6);
                // Estimated half text width at 0.75·height per character: height 2 and a
                // 4-character label give 0.75·2·4/2 = 3, so candidates must stay 1.5 inside [minX,
                // maxX], with a step of 1.
                var halfWidth = 0.75 * height * Math.Max(1, label.Length) / 2.0;
                // Candidates alternate between dist+n·step and dist−n·step for up to 200 steps,
                // and the first free one wins; the loop also ends once both directions have left
                // the [minX, maxX] range.
                for (var n = 1; n <= 200; n++)
                {
                    var done = false;
                    foreach (var sign in new[] { 1, -1 })
                    {
                        var cand = dist + sign * n * step;
                        if (cand < minX + halfWidth * 0.5 || cand > maxX - halfWidth * 0.5) continue;
                        var r = RouteBoxCorners(pl, cand, label, new Vector3d(), settings, height, viewAngle, segs);
                        if (drawnLabels.Any(o => BoxesOverlap(o, r))) continue;
                        firstAt = cand;
                        box = r;
                        done = true;
                        break;
                    }
                    if (done || dist + n * step > maxX && dist - n * step < minX) break;
                }
                if (drawnLabels.Any(o => BoxesOverlap(o, box)))
                {
                    // Przesunięcie wzdłuż trasy nie pomogło — odsuwamy etykietę wzdłuż normalnej do trasy.
                    var pt = pl.GetPointAtDist(Math.Max(0.0, Math.Min(pl.Length, dist)));
                    Vector3d tan;
                    // Tangent at that point; if the parameter lookup throws or the derivative is
                    // near zero, the x axis is used instead.
                    try { tan = pl.GetFirstDerivative(pl.GetParameterAtPoint(pl.GetClosestPointTo(pt, false))); }
                    catch { tan = new Vector3d(1, 0, 0); }
                    if (tan.Length < 1e-12) tan = new Vector3d(1, 0, 0);
                    // Left-hand normal, flipped if needed so that it points to the side where
                    // TkPlace would put the label by default (shift is that default offset).
                    var normal = new Vector3d(-tan.Y, tan.X, 0).GetNormal();
                    var orig = TkPlace(pl, pt, label, viewAngle, settings, height,
                        TkAngle(pl, pt, viewAngle, settings));
                    var shift = orig - pt;
                    if (shift.DotProduct(normal) < 0) normal = -normal;
                    var others = CrossingSegmentIndices(pl, dist, settings, height, viewAngle, segs);
                    const int steps = 8;
                    var bestCollisions = int.MaxValue;
                    // Each ring m tries two pushes: further out on the default side by
                    // m·1.3·height, and across the line past the mirrored default offset by
                    // 2·|shift| plus (m−1)·1.3·height. With height 2, ring 1 tries 2.6 and
                    // 2·|shift|. After ring 3 the search stops unless no overlap-free push has
                    // been found yet, and a push with zero crossings ends it at once.
                    for (var m = 1; m <= steps && (bestCollisions > 0 && (m <= 3 || bestCollisions >= int.MaxValue)); m++)
                    {
                        var dirs = new[] { normal * (m * 1.3 * height), -normal * (2.0 * shift.Length + (m - 1) * 1.3 * height) };
                        foreach (var v in dirs)
                        {
                            var b = RouteBoxCorners(pl, dist, label, v, settings, height, viewAngle, segs);
                            // A push that overlaps placed labels is skipped; among the rest, the
                            // one crossing the fewest polylines in others is kept.
                            if (drawnLabels.Any(o => BoxesOverlap(o, b))) continue;
                            var pushCollisions = CountCrossedPolylines(b, others, settings, height, viewAngle, segs);
                            // TkLog is optional; when it is null nothing is logged.
                            TkLog?.Add(StringTable.CrC() + label + StringTable.Crc() + v.Length.ToString(StringTable.tl())
                                + StringTable.GetString53() + (v.DotProduct(normal) > 0 ? StringTable.Text879() : StringTable.CrD())
                                + StringTable.Crd() + pushCollisions + StringTable.CrE() + others.Count);
                            if (pushCollisions < bestCollisions)
                            {
                                bestCollisions = pushCollisions;
                                firstAt = dist;
                                bestN = v;
                                box = b;
                                if (pushCollisions == 0) break;
                            }
                        }
                    }
                }
            }
            // The box is recorded even if every attempt still overlaps; in that case the original
            // distance and a zero offset are returned.
            drawnLabels.Add(box);
            result[kv.Key] = (firstAt, bestN);
        }
        return result;
    }

    /// <summary>Segmenty wykopów z planu rysunku.</summary>
    public static List<Ixdavel.Core.Kl.TrenchSegment> AllSegments(Database db, Transaction tr, ProjectSettings s)
        => Plan(db, tr, s).Segments;

    /// <summary>
    /// Wierzchołki (punkt, bulge) odcinka polilinii między odległościami <paramref name="d1"/> i <paramref name="d2"/>;
    /// gdy d2 &lt; d1 — w odwrotnej kolejności.
    /// </summary>
    public static List<(Point2d Pt, double Bul)> StretchVerts(Polyline pl, double d1, double d2)
    {
        var len = pl.Length;
        // Both ends are clamped to [0, length] and sorted, so the stretch is always built forward
        // and reversed at the end when d2 < d1.
        var lo = Math.Max(0, Math.Min(len, Math.Min(d1, d2)));
        var hi = Math.Max(0, Math.Min(len, Math.Max(d1, d2)));
        var loParam = ParameterAtDistance(pl, lo);
        var hiParam = ParameterAtDistance(pl, hi);
        var n = pl.NumberOfVertices - 1;
        // The 1e-9 tolerance keeps a distance that lands on a vertex from being floored into the
        // previous segment, and the cap keeps the index at most the last vertex.
        var loSeg = Math.Min((int)Math.Floor(loParam + 1e-9), n);
        // The first vertex sits at lo. Its bulge is the segment bulge passed through
        // TaperedTangent with the parameter span actually covered: lo at parameter 1.25 and hi at
        // 3.0 give 2 − 1.25 = 0.75.
        var list = new List<(Point2d, double)>
        {
            (PointAtDistance(pl, lo), loSeg < n ? TaperedTangent(pl.GetBulgeAt(loSeg), Math.Min(loSeg + 1, hiParam) - loParam) : 0.0),
        };
        // Whole vertices strictly between lo and hi follow, each bulge adjusted the same way when
        // hi cuts the segment it starts.
        for (var i = loSeg + 1; i < hiParam - 1e-9 && i <= n; i++)
        {
            list.Add((pl.GetPoint2dAt(i), i < n ? TaperedTangent(pl.GetBulgeAt(i), Math.Min(i + 1, hiParam) - i) : 0.0));
        }
        // The end point at hi carries bulge 0 since no segment follows it.
        list.Add((PointAtDistance(pl, hi), 0.0));
        if (d2 >= d1) return list;
        var rev = new List<(Point2d, double)>();
        // Reversal flips the points and moves each bulge to the other end of its segment with its
        // sign changed: [(P0,b0),(P1,b1),(P2,0)] becomes [(P2,−b1),(P1,−b0),(P0,0)].
        for (var j = 0; j < list.Count; j++)
        {
            rev.Add((list[list.Count - 1 - j].Item1, j < list.Count - 1 ? -list[list.Count - 2 - j].Item2 : 0.0));
        }
        return rev;
    }

    /// <summary>
    /// Wstawia wierzchołek w odległości <paramref name="dist"/> wzdłuż polilinii, dzieląc bulge segmentu.
    /// Bez zmian, gdy dist jest na końcu polilinii lub w odległości ±1e‑7 od istniejącego wierzchołka.
    /// </summary>
    public static void InsertVertex(Polyline pl, double dist)
    {
        // Distances at or beyond either end are ignored.
        if (dist <= 1e-9 || dist >= pl.Length - 1e-9) return;
        var param = ParameterAtDistance(pl, dist);
        var seg = (int)Math.Floor(param);
        // t is the fraction of segment seg at which the new vertex falls.
        var t = param - seg;
        if (seg >= pl.NumberOfVertices - 1) return;
        if (dist - pl.GetDistanceAtParameter(seg) < 1e-7 || pl.GetDistanceAtParameter(seg + 1) - dist < 1e-7) return;
        var pt = PointAtDistance(pl, dist);
        var bulge = pl.GetBulgeAt(seg);
        if (!pl.IsWriteEnabled) pl.UpgradeOpen();
        // Widths are read before the edit. Afterwards the first half runs at the old start width
        // and the new second half at the old end width, each constant.
        var sw = pl.GetStartWidthAt(seg);
        var ew = pl.GetEndWidthAt(seg);
        // The segment bulge is split between the two halves via TaperedTangent with t and 1 − t.
        pl.SetBulgeAt(seg, TaperedTangent(bulge, t));
        pl.AddVertexAt(seg + 1, pt, TaperedTangent(bulge, 1.0 - t), ew, ew);
        pl.SetStartWidthAt(seg, sw);
        pl.SetEndWidthAt(seg, sw);
    }

    /// <summary>
    /// Nakłada linię na oś wykopu na odcinkach wspólnych wyznaczonych przez RouteGeometry.AxisLays.
    /// </summary>
    public static bool LayOnAxis(Transaction tr, ObjectId lineId, ObjectId trenchId, ProjectSettings s,
        double gapM = 5.0, bool alongAll = false)
    {
        if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline line || tr.GetObject(trenchId, OpenMode.ForRead) is not Polyline trench)
            return false;
        if (line.NumberOfVertices < 2 || trench.NumberOfVertices < 2) return false;
        // Without MetersPerUnit, drawing units are taken as meters.
        var mpu = s.MetersPerUnit ?? 1.0;
        var tp = ToRoutePoints(trench, mpu);
        // AxisLays works on route points in meters using the shared AxisTolM tolerance; a null
        // result means there is nothing to lay.
        var lays = Ixdavel.Core.Kl.RouteGeometry.AxisLays(tp, ToRoutePoints(line, mpu), gapM, AxisTolM, 1.0, alongAll);
        if (lays == null) return false;
        // od końca, żeby zmiana liczby wierzchołków nie przesunęła kolejnych odcinków
        foreach (var lay in lays.OrderByDescending(l => l.LineFromM))
        {
            ApplyAxisLay(line, trench, tp, lay, mpu);
        }
        // Returns true whenever AxisLays returned a list, even an empty one.
        return true;
    }

    /// <summary>
    /// Dociąga linię do przyłącza (RouteGeometry.SnapToLead) i zastępuje jej wierzchołki wynikiem.
    /// </summary>
    public static Ixdavel.Core.Kl.SnapResult? SnapToLead(Transaction tr, ObjectId lineId, ObjectId leadId, ProjectSettings s)
    {
        // Snapping a line to itself is refused.
        if (lineId == leadId) return null;
        if (tr.GetObject(lineId, OpenMode.ForRead) is not Polyline line
            || tr.GetObject(leadId, OpenMode.ForRead) is not Polyline lead) return null;
        if (line.NumberOfVertices < 2 || lead.NumberOfVertices < 2) return null;
        var mpu = s.MetersPerUnit ?? 1.0;
        // SampleVertices feeds both polylines in meters, and the result vertices come back in
        // meters with their bulges.
        var result = Ixdavel.Core.Kl.RouteGeometry.SnapToLead(SampleVertices(lead, mpu), SampleVertices(line, mpu), AxisTolM, SnapMergeM);
        if (result == null) return null;
        line.UpgradeOpen();
        // The constant width is reused for the new vertices; if reading it throws, width 0 is
        // used.
        double savedWidth = 0;
        try { savedWidth = line.ConstantWidth; } catch { }
        var oldCount = line.NumberOfVertices;
        // New vertices are appended after the old ones, and the old ones are then removed from the
        // front, so the vertex count never drops below the original. Dividing by mpu converts
        // meters back to drawing units.
        for (var i = 0; i < result.Verts.Count; i++)
            line.AddVertexAt(oldCount + i,
                new Point2d(result.Verts[i].Item1.X / mpu, result.Verts[i].Item1.Y / mpu),
                result.Verts[i].Item2, savedWidth, savedWidth);
        for (var j = 0; j < oldCount; j++) line.RemoveVertexAt(0);
        return result;
    }

    /// <summary>
    /// Zastępuje fragment linii odcinkiem osi wykopu według jednego <see cref="Ixdavel.Core.Kl.AxisLay"/>,
    /// zachowując szerokość stałą polilinii.
    /// </summary>
    private static void ApplyAxisLay(Polyline line, Polyline trench, IReadOnlyList<Ixdavel.Core.Kl.RoutePoint> tp,
        Ixdavel.Core.Kl.AxisLay lay, double mpu)
    {
        // Route points and length are recomputed from the current line on every call, because
        // earlier lays may already have changed its vertices.
        var lp = ToRoutePoints(line, mpu);
        var llen = Ixdavel.Core.Kl.RouteGeometry.Length(lp);
        var tlen = Ixdavel.Core.Kl.RouteGeometry.Length(tp);
        // Lay distances in meters along the route are mapped to distances along each curve.
        var r1 = RouteDistanceToCurve(line, lp, llen, lay.LineFromM, mpu);
        var r2 = RouteDistanceToCurve(line, lp, llen, lay.LineToM, mpu);
        var t1 = RouteDistanceToCurve(trench, tp, tlen, lay.AxisFromM, mpu);
        var t2 = RouteDistanceToCurve(trench, tp, tlen, lay.AxisToM, mpu);
        // An empty or inverted line range leaves the line unchanged.
        if (r2 - r1 < 1e-9) return;
        // początek linii, odcinek osi wykopu, koniec linii
        var list = new List<(Point2d Pt, double Bul)>();
        list.AddRange(StretchVerts(line, 0, r1));
        // For a reversed lay the trench stretch runs from t2 back to t1, so StretchVerts returns
        // it with reversed points and negated bulges.
        list.AddRange(lay.Reversed ? StretchVerts(trench, t2, t1) : StretchVerts(trench, t1, t2));
        list.AddRange(StretchVerts(line, r2, line.Length));
        var merged = new List<(Point2d Pt, double Bul)>();
        foreach (var v in list)
        {
            // Adjacent pieces share end points. Duplicates within 1e-7 are merged, keeping the
            // first point but the later bulge, so a joint takes the bulge of the piece starting
            // there rather than the 0 of the piece ending there.
            if (merged.Count > 0 && merged[merged.Count - 1].Pt.GetDistanceTo(v.Pt) <= 1e-7)
            {
                merged[merged.Count - 1] = (merged[merged.Count - 1].Pt, v.Bul);
                continue;
            }
            merged.Add(v);
        }
        if (merged.Count < 2) return;
        // bez zmian, gdy geometria jest już taka sama
        bool noop = merged.Count == line.NumberOfVertices;
        // The last vertex's bulge is not compared because no segment follows it.
        for (var i = 0; noop && i < merged.Count; i++)
            noop = line.GetPoint2dAt(i).GetDistanceTo(merged[i].Pt) < 1e-7
                && (i == merged.Count - 1 || Math.Abs(line.GetBulgeAt(i) - merged[i].Bul) < 1e-9);
        if (noop) return;
        if (!line.IsWriteEnabled) line.UpgradeOpen();
        double savedWidth = 0;
        try { savedWidth = line.ConstantWidth; } catch { }
        var cnt = line.NumberOfVertices;
        for (var k = 0; k < merged.Count; k++)
            line.AddVertexAt(line.NumberOfVertices, merged[k].Pt, merged[k].Bul, 0, 0);
        for (var k = 0; k < cnt; k++) line.RemoveVertexAt(0);
        line.ConstantWidth = savedWidth;
    }
}
