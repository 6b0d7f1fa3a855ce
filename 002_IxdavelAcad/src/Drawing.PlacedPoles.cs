using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Geo;
using PL = Ixdavel.Core.Placement;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// Moves a pole block to its placed point and updates its data; routes that start at this pole
    /// follow it with their first vertex. Remarks go to the notes.
    static void PlaceRoutePole(
        Database db, Transaction tr, ProjectSettings s, Polyline rpl, ObjectId routeId,
        PoleRecord pole, PL.PlacedPole pp, Point3d p, List<string> notes, double mpu)
    {
        // Re-read the pole: its stored data may have changed since it was collected.
        PoleRecord fresh = ReadPole(tr, pole.Id) ?? pole;
        var r = (BlockReference)tr.GetObject(fresh.Id, OpenMode.ForWrite);
        var at = r.Position;
        // Compares in plan only: the old position takes the new Z, so a change of elevation alone
        // never counts as a move.
        var prev = new Point3d(at.X, at.Y, p.Z);
        // Distance in drawing units times metres per unit, compared against the on-route tolerance
        // in metres.
        var moved = prev.DistanceTo(p) * mpu > OnRouteToleranceM;
        var oldNum = fresh.Number;
        r.Position = p;
        // A hand-set strut is never turned; without a computed direction the current rotation
        // stays.
        if (fresh.StrutManual is null) r.Rotation = pp.StrutDirectionRad ?? r.Rotation;

        fresh.Number = pp.Number;
        fresh.Synced = p;
        fresh.RouteId = routeId;
        // Keeps only the first placement warning that starts with the shift prefix; empty when
        // there is none.
        fresh.Shift = pp.Warnings.FirstOrDefault(w => w.StartsWith("сдвиг:")) ?? "";
        if (moved) {
            // The route-mark lock is swapped for its dotted form only when it was present, so a
            // move leaves a trace of the lost lock.
            if (fresh.Locks.Remove("🔀")) fresh.Locks.Add("🔀•");
            // After a real move a locked mark is replaced anyway: the lock is dropped and the note
            // names the old mark, old number and new mark.
            if (fresh.MarkLocked) { fresh.Locks.Remove("🔒"); notes.Add($"  ⚠ {fresh.Mark} на п.{oldNum} стоит 🔒 — знак не тронут (ставили вручную) → {pp.Mark}"); }
            fresh.Mark = pp.Mark;
        }
        else {
            // Without a move a locked mark is kept as it is.
            if (!fresh.MarkLocked) fresh.Mark = pp.Mark;
            if (fresh.PlaceFreed) {
                var sl = Network.PoleTurnAngle(rpl, fresh, s);
                // Only turns above 0.05 are reported, so rounding noise gives no note.
                if (sl > 0.05) notes.Add($"  ⚠ {oldNum}: не совмещён на {App.Num(sl, StringTable.eX())} м, потому что этой вершиной заведует сеть. Чтобы внедрить её в трассу — ⚙ сброшу.");
            }
        }
        UpdatePole(db, tr, fresh, s);

        // Copies the results back into the caller's record, so later steps see the new id, number
        // and mark.
        pole.Id = fresh.Id; pole.Number = fresh.Number; pole.Mark = fresh.Mark;
        // Following routes and checking boards is needed only when the pole really moved.
        if (!moved) return;

        // Routes that start at this pole get their first vertex moved with it.
        foreach (var otherId in AllRoutes(db, tr).Where(i => i != routeId)) {
            var opl = (Polyline)tr.GetObject(otherId, OpenMode.ForRead);
            // Only routes whose start pole is this pole follow it.
            if (StartPoleOf(tr, opl) != fresh.Id) continue;
            opl.UpgradeOpen();
            opl.SetPointAt(0, new Point2d(p.X, p.Y));
            // The stored asset length no longer matches the moved first vertex and is removed.
            UpdateRouteData(tr, opl, d => d.Remove("NzAssetLengthM"));
        }

        // A board that now stands further than its service span — a note, not a change.
        foreach (var v in DistributionBoard.All(db, tr).Where(v => v.PoleId == fresh.Id)) {
            // A board without a service span is never checked.
            if (DistributionBoard.MaxServiceSpanM(v, s) is not double maxSpan) continue;
            // 0.05 m of slack keeps a board standing exactly at its span from raising a note.
            if (DistributionBoard.LengthM(db, tr, v, s) is double d && d > maxSpan + 0.05)
                notes.Add($"  ⚠ {fresh.Number}: ВРУ «{DistributionBoard.Title(v)}» теперь стоит {App.Num(d, StringTable.qB())} м от опоры — дальше "
                    + $"{App.Num(maxSpan, StringTable.eW())} м (длина обслуживания).");
        }
    }

    /// On a route that starts at no pole and has no source, turns the struts of the first and last poles
    /// along their end spans, unless set by hand or the pole starts another route.
    public static void SeriesStrutsAtEnds(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        // Routes fed from a source, or starting at a pole, keep their end struts.
        var ri = ReadRoute(tr, routeId, s); if (ri is null || !ri.SourceId.IsNull || !ri.StartPoleId.IsNull) return;
        var on = OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s).OrderBy(t => t.Dist).Select(t => t.Po).ToList();
        // Needs two poles, so that each end has a neighbour to aim along.
        if (on.Count < 2) return;
        var mpu = s.MetersPerUnit ?? 1.0;
        var padEnds = new HashSet<ObjectId>(AllRoutes(db, tr).Where(i => i != routeId)
            .Select(i => StartPoleOf(tr, (Polyline)tr.GetObject(i, OpenMode.ForRead)))); // poles that start other routes keep their struts
        // Each end is paired with its nearest neighbour: first with second, last with the one
        // before it.
        foreach (var (end, nb) in new[] { (on[0], on[1]), (on[^1], on[^2]) }) {
            if (padEnds.Contains(end.Id)) continue;
            if (end.StrutManual is null && App.Reference.Supports.TryGetValue(end.Mark, out var sup)
                && sup.StrutPlacement != "at-support") {
                var st = RoutePlacer.StrutDirection(sup.StrutPlacement, new Pt(end.Position.X, end.Position.Y), new Pt(nb.Position.X, nb.Position.Y), null);
                if (st is not null) {
                    var br = (BlockReference)tr.GetObject(end.Id, OpenMode.ForRead);
                    // Angles are compared modulo 2π, so 0 and 2π count as equal and the block is
                    // not opened for write without need.
                    if (!(Math.Abs(Math.IEEERemainder(br.Rotation - (double)st, 2 * Math.PI)) < 1e-6)) {
                        br.UpgradeOpen();
                        br.Rotation = (double)st;
                    }
                }
            }
        }
    }

    /// Stretches of a placement result with their lengths and spans, and the vertices with remarks, as notes.
    static void DescribePlacement(PlacementResult res, List<string> notes)
    {
        var holder = new PlacementHolder();
        holder.result = res;
        var lines = new List<string>();
        foreach (var st in holder.result.Stretches) {
            var from = st.FromPole >= 0 ? FormatPoleLabel(st.FromPole, ref holder) : StringTable.CLK();
            var to = st.ToPole >= 0 ? FormatPoleLabel(st.ToPole, ref holder) : StringTable.CLk();
            lines.Add(st.Spans <= 1
                ? $"{from}{StringTable.wV()}{to}{StringTable.mV()}{App.Num(st.LengthM, StringTable.qB())}{StringTable.CLL()}"
                : $"{from}{StringTable.wV()}{to}{StringTable.mV()}{App.Num(st.LengthM, StringTable.qB())}{StringTable.uO()}{st.Spans}"
                    + $"{StringTable.GetString53()}{PluralWord(st.Spans)}{StringTable.BiJ()}{App.Num(st.LengthM / st.Spans, StringTable.qB())}"
                    + $"{StringTable.CLl()}{App.Num(st.MaxSpanM, StringTable.eX())}{StringTable.aWg()}");
        }
        // At most 15 stretches are listed; the rest are given as a count, e.g. 18 stretches show
        // 15 and "3".
        if (lines.Count > 0)
            notes.Add(StringTable.CLM() + string.Join(StringTable.GetString63(), lines.Take(15).Select(l => "  " + l))
                + (lines.Count <= 15 ? "" : $"{StringTable.CLm()}{lines.Count - 15}"));
        var vertices = holder.result.Poles.Where(p => p.IsVertex && p.Warnings.Count > 0).Select(p => p.Number).ToList();
        if (vertices.Count > 0)
            notes.Add(StringTable.CLN() + string.Join(StringTable.Fc(), vertices.Take(20)) + (vertices.Count > 20 ? StringTable.CLn() : "") + StringTable.GetString203());
    }

    /// Slides the placed poles along the route off buildings and kerbs nearby;
    /// every pole moved, or left without a place, gets a note.
    static void SlidePolesOffObstacles(
        Database db, Transaction tr, ProjectSettings s, List<Pt> pts, PlacementResult res, List<PoleRecord> kept, double mpu, List<string> notes)
    {
        // With fewer than two poles there is no span to slide along.
        if (res.Poles.Count < 2) return;
        List<GeoShape> shapes;
        try { shapes = GeoScan.Shapes(db, tr, s, new[] { pts }, 12, out _); }
        catch (System.IO.IOException) { return; } // surroundings unavailable: placement stays as is
        var kerbs = Kerbs.All(db, tr, s);
        var vli = GeoScan.VliData;
        if (shapes.Count == 0 && kerbs.Count == 0) return; // nothing nearby
        // Offsets are measured from the axis when the settings ask for it; otherwise the
        // half-width of the first named pole type is used, or 0 when that type is unknown.
        var half = s.ProximityFromAxis ? 0.0 : GeoScan.PostHalfM(res.Poles.Select(p => p.Mark).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? "") ?? 0.0;
        var scale = s.MetersPerUnit ?? 1.0;
        var near = new ProximityDescriber { half = half, shapes = shapes, kerbs = kerbs, RoadNorms = vli, Points = pts, kept = kept, Scale = scale };
        var coord = res.Poles.Select(near.AxisOffset).ToList();
        // Vertices and poles standing on a kept pole are fixed.
        var vertex = res.Poles.Select(near.IsOnPoint).ToList();
        // The slides come back in the order of the poles, so index i of slides matches index i of
        // res.Poles.
        var slides = Ixdavel.Core.Geo.AvoidPlacement.All(coord, vertex, mpu,
            near.DescribePoint, 0.25);
        for (var i = 0; i < slides.Count; i++) {
            var pl = res.Poles[i]; var sl = slides[i];
            if (sl.Moved) {
                pl.Point = Ixdavel.Core.Geo.AvoidPlacement.PointAt(pts, sl.Station);
                pl.Warnings.Add($"{StringTable.bVR()}{FormatMeters(Math.Abs(sl.Station - coord[i]))} м влево-вправо ({sl.Reason}");
                notes.Add($"  ↷ п.{pl.Number} сдвинута на {FormatMeters(Math.Abs(sl.Station - coord[i]))} м ({sl.Reason}).");
            }
            else if (sl.NoPlace && pl.IsVertex) notes.Add($"  ⚠ п.{pl.Number}: {sl.Reason}.");
            else if (sl.NoPlace && vertex[i]) notes.Add($"  ⚠ п.{pl.Number}: {sl.Reason} — вершину оставил где встала, поднять ручкой.");
            else if (sl.NoPlace) notes.Add($"  ⚠ п.{pl.Number} — {sl.Reason} (на контуре).");
        }
        // Spans are recomputed after every slide; the last pole gets 0.
        for (var i = 0; i < res.Poles.Count; i++)
            res.Poles[i].SpanToNextM = i < res.Poles.Count - 1 ? res.Poles[i].Point.DistanceTo(res.Poles[i + 1].Point) : 0;
    }

    /// <summary>
    /// Orders poles by station. When a feed-point pole is not first, the run up to it is reversed
    /// and the rest follow, e.g. stations 1,2,3(feed),4 give 3,2,1,4.
    /// </summary>
    public static List<(PoleRecord rec, double at)> NumberingOrder(List<(PoleRecord rec, double at)> own)
    {
        var ordered = own.OrderBy(t => t.at).ToList();
        var feedIndex = ordered.FindIndex(t => t.rec.FeedPoint);
        // -1 (no feed point) and 0 (already first) keep plain station order.
        if (feedIndex <= 0) return ordered;
        var res = new List<(PoleRecord, double)>();
        for (var i = feedIndex; i >= 0; i--) res.Add(ordered[i]);
        for (var i = feedIndex + 1; i < ordered.Count; i++) res.Add(ordered[i]);
        return res;
    }

    /// Numbers the own poles of a route that starts at no pole, from first on; returns how many changed.
    public static int RenumberRoute(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, int first)
    {
        // Routes that start at a pole are numbered from their head instead, through RenumberFrom.
        if (!StartPoleOf(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead)).IsNull) return 0;
        var n = first; var changed = 0;
        foreach (var (p, _) in NumberingOrder(OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s))) {
            var number = (n++).ToString(CultureInfo.InvariantCulture);
            if (p.Number != number) {
                p.Number = number;
                UpdatePole(db, tr, p, s); changed++;
            }
            // Branches are renumbered even when this pole's number stayed the same.
            RenumberFrom(db, tr, p, s);
        }
        return changed;
    }

    /// Branch letter stored on the route, or null.
    public static string OwnBranchLetter(Transaction tr, ObjectId routeId) =>
        NzStore.Read(tr, tr.GetObject(routeId, OpenMode.ForRead)) is { } d
        && d.TryGetValue(StringTable.CLq(), out var l) ? l : null;

    /// Branch letter of a route from this head, by the order of the routes starting there; empty for the first one.
    public static string BranchLetter(Database db, Transaction tr, ObjectId routeId, ObjectId headId)
    {
        var own = OwnBranchLetter(tr, routeId); if (own is not null) return own;
        // Handle order keeps the letters stable across runs.
        var all = AllRoutes(db, tr).Where(i => StartPoleOf(tr, (Polyline)tr.GetObject(i, OpenMode.ForRead)) == headId).OrderBy(i => i.Handle.Value).ToList();
        var idx = all.IndexOf(routeId);
        // The first route at a head gets no letter; the next ones take letters in turn, and once
        // the letters run out the bare index is used.
        return idx <= 0 ? "" : idx <= StringTable.CLR().Length ? StringTable.CLR()[idx - 1].ToString() : idx.ToString(CultureInfo.InvariantCulture);
    }

    /// Prefix of a branched number: head “3” + branch letter “A” + “-” → “3A-”.
    public static string BranchPrefix(Database db, Transaction tr, ObjectId routeId, PoleRecord head)
        => head.Number + BranchLetter(db, tr, routeId, head.Id) + "-";

    /// Next free index among the branch’s poles: one above the highest, not the count.
    public static int NextBranchNumber(IEnumerable<PoleRecord> own, string prefix)
        => own.Select(p => PoleMaker.BranchIndex(p.Number, prefix)).DefaultIfEmpty(0).Max() + 1;

    /// Renumbers the poles of every route starting at this pole, and recursively those branching from them.
    public static void RenumberFrom(Database db, Transaction tr, PoleRecord head, ProjectSettings s, HashSet<ObjectId> seen = null)
    {
        // The seen set keeps a route from being numbered twice and stops cycles in the recursion.
        seen ??= new HashSet<ObjectId>();
        foreach (var rid in AllRoutes(db, tr)) {
            var rl = (Polyline)tr.GetObject(rid, OpenMode.ForRead);
            if (StartPoleOf(tr, rl) != head.Id || !seen.Add(rid)) continue;
            // From a route end the plain numbers go on; elsewhere the branch gets its own prefix.
            var hn = 0;
            // Numbers simply go on only from a route end whose number is a plain integer, e.g.
            // head 7 gives 8, 9; any other head gets a prefix such as "7A-1".
            var cont = IsRouteEnd(tr, head, s) && int.TryParse(head.Number, NumberStyles.None, CultureInfo.InvariantCulture, out hn);
            var pref = cont ? "" : BranchPrefix(db, tr, rid, head);
            int j = 0;
            foreach (var (p, _) in OwnPolesOnRoute(db, tr, rl, s)) {
                j++;
                var number = cont ? (hn + j).ToString(CultureInfo.InvariantCulture) : pref + j.ToString(CultureInfo.InvariantCulture);
                if (p.Number != number) {
                    p.Number = number;
                    UpdatePole(db, tr, p, s);
                }
                RenumberFrom(db, tr, p, s, seen);
            }
        }
    }

    /// <summary>
    /// Only values 1 to 3 are accepted; anything else, signed or missing, gives the fallback.
    /// </summary>
    static int ReadIntOrDefault(string key, int fallback, ref AttributeBag bag) => int.TryParse(bag.Tags.GetValueOrDefault(key), NumberStyles.None, CultureInfo.InvariantCulture, out var v) && v >= 1 && v <= 3 ? v : fallback;
    static readonly HashSet<Database> SymbolsChecked = new();

    static void AddEntityToBlock(Entity entity, ref BlockBuildContext context) { entity.Layer = StringTable.GetString342(); context.BlockRecord.AppendEntity(entity); context.Transaction.AddNewlyCreatedDBObject(entity, true); }

    static readonly List<string> OwnLookNotes = new();

    static bool FindRouteNear(Point2d point, out ObjectId routeId, ref OverlapContext context)
    {
        routeId = ObjectId.Null;
        foreach (Polyline c in context.SeenRoutes) {
            var p = new Point3d(point.X, point.Y, c.Elevation);
            // Returns the first seen route within the tolerance, not the closest one.
            if (c.GetClosestPointTo(p, false).DistanceTo(p) <= context.Tolerance) { routeId = c.ObjectId; return true; }
        }
        return false;
    }

    static readonly List<string> SpanLabelNotes = new();
    static bool IsPointInBounds(Point3d point, ref Bounds bounds) => point.X >= bounds.Left && point.X <= bounds.Right && point.Y >= bounds.Bottom && point.Y <= bounds.Top;
}
