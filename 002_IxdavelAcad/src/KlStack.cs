/*
 * Finds where two cable polylines run alongside each other and moves contact stretches apart. Near
 * samples one polyline against another to get distance intervals along it. OnTop uses those
 * intervals to collect lines touching a given line, Widen grows an interval over adjoining
 * contacts, and MinDistance measures closeness over given intervals. MoveApart merges intervals
 * into groups, offsets the matching stretch of the second line to one side, and splices that
 * offset into the first line in place. When no target point is given and the stretch lies on the
 * second line, it uses Clearance to pick the side.
 */
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    public static class KlStack
    {
        // Интервалы длиной ≥minLen не дальше tol от другой линии (дискретизация step).
        // skipEnds — отступ от концов линии, на котором контакт не учитывается.
        public static (double, double) Widen(Polyline a, Polyline b, double tol, double step,
                                             double d1, double d2)
        {
            // An empty or reversed range is returned as is. Otherwise each contact interval that
            // reaches within step of an end extends that end. For example, with d1=10, d2=20 and
            // step=1, the interval (5, 10.5) moves d1 to 5, and (19.5, 30) moves d2 to 30.
            if (d2 <= d1) return (d1, d2);
            foreach (var (p, q) in Near(a, b, tol, step, 2.0 * step, 0.0))
            {
                if (p <= d1 + step && q >= d1 - step) d1 = System.Math.Min(d1, p);
                if (p <= d2 + step && q >= d2 - step) d2 = System.Math.Max(d2, q);
            }
            return (d1, d2);
        }

        public static List<(double a, double b)> Near(Polyline a, Polyline b, double tol, double step,
                                                      double minLen, double skipEnds = 0)
        {
            var res = new List<(double, double)>();
            double L = a.Length;
            if (L <= 0 || step <= 0) return res;
            // Samples n+1 evenly spaced points, so the real spacing L/n never exceeds step. For
            // example, L=10 and step=3 give n=4 and samples at 0, 2.5, 5, 7.5 and 10.
            int n = System.Math.Max(2, (int)System.Math.Ceiling(L / step));
            double? start = null; double last = 0;
            for (int i = 0; i <= n; i++)
            {
                double d = L * i / n;
                // Samples inside the skipEnds margin at either end end any open run and are not
                // tested.
                if (d < skipEnds - 1e-9 || d > L - skipEnds + 1e-9)
                { Close(); continue; }
                var pt = a.GetPointAtDist(d);
                // Consecutive near samples form one run from its first to its last distance. The
                // intervals therefore come out ascending and non-overlapping.
                if (pt.DistanceTo(b.GetClosestPointTo(pt, false)) < tol)
                { start ??= d; last = d; }
                else Close();
            }
            Close();
            return res;

            void Close()
            {
                // A run shorter than minLen is dropped. A single near sample has length 0, so it
                // survives only when minLen is 0 or less.
                if (start is double s && last - s >= minLen)
                {
                    res.Add((s, last));
                }
                start = null;
            }
        }

        /// <summary>
        /// Any exception reading the extents yields null, so callers skip the box test or the line.
        /// </summary>
        static Extents3d? Box(Entity e) { try { return e.GeometricExtents; } catch { return null; } }
        /// <summary>
        /// True when the boxes are no more than pad apart along both X and Y.
        /// </summary>
        static bool Overlaps(Extents3d a, Extents3d b, double pad) =>
            a.MinPoint.X - pad <= b.MaxPoint.X && b.MinPoint.X - pad <= a.MaxPoint.X &&
            a.MinPoint.Y - pad <= b.MaxPoint.Y && b.MinPoint.Y - pad <= a.MaxPoint.Y;

        /// Все линии, подходящие к линии вплотную.
        public static List<KlLineRecord> OnTop(Database db, Transaction tr, ObjectId id, ProjectSettings s)
        {
            var res = new List<KlLineRecord>();
            if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline line) || line.Length <= 0) return res;
            // грубый отсев по габаритам
            if (Box(line) is not Extents3d lineBox) return res;
            foreach (var o in CableLayout.AllLines(db, tr))
            {
                if (o.Id == id) continue;
                if (!(tr.GetObject(o.Id, OpenMode.ForRead) is Polyline other)) continue;
                if (!(Box(other) is Extents3d otherBox) ||
                    !Overlaps(lineBox, otherBox, s.ToUnits(0.1))) continue;
                if (Near(line, other, s.ToUnits(0.05), s.ToUnits(0.5), s.ToUnits(1.0)).Count > 0) res.Add(o);
            }
            return res;
        }

        static double Clearance(Database db, Transaction tr, Polyline moved,
                                ICollection<ObjectId> skip, double max)
        {
            // The result is capped at max, so lines whose boxes lie farther apart than max cannot
            // lower it and are skipped exactly.
            double res = max;
            var movedBox = Box(moved);
            foreach (var o in CableLayout.AllLines(db, tr))
            {
                if (skip.Contains(o.Id)) continue;
                if (!(tr.GetObject(o.Id, OpenMode.ForRead) is Polyline other)) continue;
                if (movedBox is Extents3d mb && Box(other) is Extents3d ob &&
                    !Overlaps(mb, ob, max)) continue;
                // Only 11 points of moved, ends included, are measured against each other line, so
                // a closer approach between samples is missed.
                for (int j = 0; j <= 10; j++)
                {
                    var pt = moved.GetPointAtDist(moved.Length * j / 10.0);
                    res = System.Math.Min(res, pt.DistanceTo(other.GetClosestPointTo(pt, false)));
                }
            }
            return res;
        }

        /// Сдвинуть отрезок от второй линии на distM.
        /// toward задан — сторона ближе к нему; иначе, если отрезок лежит на второй линии,
        /// — самая свободная от остальных линий, а если нет — ближе к середине отрезка.

        public static double MinDistance(Polyline a, Polyline b,
                                         IEnumerable<(double a, double b)> parts, double step)
        {
            // Returns double.MaxValue when parts is empty. Each interval gets at least two
            // samples, because n is at least 1.
            double res = double.MaxValue;
            foreach (var (p, q) in parts)
                for (int i = 0, n = System.Math.Max(1, (int)System.Math.Ceiling((q - p) / step)); i <= n; i++)
                {
                    var pt = a.GetPointAtDist(p + (q - p) * i / n);
                    res = System.Math.Min(res, pt.DistanceTo(b.GetClosestPointTo(pt, false)));
                }
            return res;
        }

        public static int MoveApart(Database db, Transaction tr, Polyline line, Polyline pair,
            List<(double a, double b)> parts, double distM, ProjectSettings s,
            out string side, Point3d? toward = null)
        {
            double dist = s.ToUnits(distM);
            side = StringTable.GetString30();
            int n = 0;
            // близкие интервалы склеиваются в одну группу и сдвигаются одним переносом
            var groups = new List<(double a, double b)>();
            foreach (var part in parts.OrderBy(x => x.a))
            {
                // Intervals are merged when the gap to the previous group is under
                // max(2·dist+ToUnits(1), ToUnits(10)). A gap of at least 2·dist+1 keeps the spans
                // widened by dist below from overlapping. For example, with ToUnits as identity
                // and dist=2, (0,5), (12,20) and (40,45) become (0,20) and (40,45).
                if (groups.Count > 0 && part.a - groups[^1].b < System.Math.Max(2 * dist + s.ToUnits(1), s.ToUnits(10)))
                    groups[^1] = (groups[^1].a, System.Math.Max(groups[^1].b, part.b));
                else groups.Add(part);
            }
            // Groups are rewritten from the highest start down. Each rewrite changes only the line
            // from p−dist onward, so the distances of lower groups still point into the untouched
            // start of the line.
            foreach (var garg in groups.OrderByDescending(x => x.a))
            {
                var (p, q) = garg;
                var ptP = line.GetPointAtDist(p);
                var ptQ = line.GetPointAtDist(q);
                double cp = pair.GetDistAtPoint(pair.GetClosestPointTo(ptP, false));
                double cq = pair.GetDistAtPoint(pair.GetClosestPointTo(ptQ, false));
                // If both ends project onto nearly the same place on pair (less than ToUnits(0.5)
                // apart), there is no stretch to offset, and the group is skipped and not counted.
                if (System.Math.Abs(cq - cp) < s.ToUnits(0.5)) continue;
                // вырез из второй линии; on — середина отрезка лежит на второй линии
                using var sub = new Polyline { Elevation = pair.Elevation };
                foreach (var (pt2, bulge) in CableLayout.StretchVerts(pair, System.Math.Min(cp, cq), System.Math.Max(cp, cq)))
                    sub.AddVertexAt(sub.NumberOfVertices, pt2, bulge, 0, 0);
                var mid = line.GetPointAtDist((p + q) / 2);
                bool on = mid.DistanceTo(pair.GetClosestPointTo(mid, false)) < s.ToUnits(0.05);
                Polyline best = null; double bestV = double.MinValue;
                foreach (double sign in new[] { 1.0, -1.0 })
                {
                    DBObjectCollection raw;
                    // A side whose offset throws, or doesn't yield exactly one polyline, is
                    // dropped, and its results are disposed.
                    try { raw = sub.GetOffsetCurves(sign * dist); } catch { continue; }
                    if (raw.Count != 1 || !(raw[0] is Polyline cand))
                    {
                        foreach (DBObject o in raw) o.Dispose();
                        continue;
                    }
                    // если узловые точки заданы — сторона по ним; иначе по положению отрезка
                    double v = toward is Point3d tw
                        ? -cand.GetClosestPointTo(tw, false).DistanceTo(tw)
                        : on
                            ? Clearance(db, tr, cand, new[] { line.ObjectId, pair.ObjectId },
                                        s.ToUnits(30))
                            : -cand.GetClosestPointTo(mid, false).DistanceTo(mid);
                    // The higher score wins, and on a tie the positive side, tried first, is kept.
                    // With toward, the side nearer that point wins. On pair, the side with more
                    // clearance to other lines (up to ToUnits(30)) wins. Otherwise the side nearer
                    // the group's midpoint wins.
                    if (v > bestV) { best?.Dispose(); best = cand; bestV = v; }
                    else cand.Dispose();
                }
                if (best is null) continue;
                using (best)
                {
                    var mid2 = pair.GetPointAtDist((System.Math.Min(cp, cq) + System.Math.Max(cp, cq)) / 2);
                    var dPair = pair.GetFirstDerivative(pair.GetParameterAtPoint(mid2));
                    var dOff = best.GetClosestPointTo(mid2, false) - mid2;
                    // The sign of the cross product of pair's tangent and the offset vector tells
                    // on which side of pair's direction the offset lies, choosing one of two
                    // StringTable labels. side ends up describing the last group rewritten.
                    side = dPair.X * dOff.Y - dPair.Y * dOff.X > 0 ? StringTable.BdZ() : StringTable.Bdy();
                    // цепь просвета повёрнута к сдвинутой линии своим концом
                    var chain = best.StartPoint.DistanceTo(ptP) <= best.EndPoint.DistanceTo(ptP)
                        ? CableLayout.StretchVerts(best, 0, best.Length)
                        : CableLayout.StretchVerts(best, best.Length, 0);
                    // The line is cut from p−dist to q+dist, clamped to its length. For example,
                    // L=100, p=40, q=60 and dist=2 keep 0..38, then the offset chain, then
                    // 62..100.
                    double a1 = System.Math.Max(0, p - dist);
                    double b1 = System.Math.Min(line.Length, q + dist);
                    var rest1 = CableLayout.StretchVerts(line, 0, a1);
                    var rest2 = CableLayout.StretchVerts(line, b1, line.Length);
                    var res = new List<(Point2d, double)>();
                    for (int i = 0; i < rest1.Count - 1; i++) res.Add(rest1[i]);
                    // Zero bulges on the last vertex of the first piece and of the chain make the
                    // joins to the next piece straight segments.
                    res.Add((rest1[^1].Item1, 0));
                    for (int i = 0; i < chain.Count - 1; i++) res.Add(chain[i]);
                    res.Add((chain[^1].Item1, 0));
                    res.AddRange(rest2);
                    // совпадающие вершины схлопываются, выпуклость берётся от последней
                    var topo = new List<(Point2d pt, double bulge)>();
                    foreach (var (pt2, bulge) in res)
                        if (topo.Count == 0 || topo[^1].pt.GetDistanceTo(pt2) > 1e-9) topo.Add((pt2, bulge));
                        else topo[^1] = (topo[^1].pt, bulge);
                    if (!line.IsWriteEnabled) line.UpgradeOpen();
                    double? wOld = null;
                    try { wOld = line.ConstantWidth; } catch { }
                    int oldN = line.NumberOfVertices;
                    // The new vertices are appended before the old ones are removed from the
                    // front, so the polyline is never emptied. The entity is edited in place
                    // rather than replaced.
                    foreach (var (pt2, bulge) in topo)
                        line.AddVertexAt(line.NumberOfVertices, pt2, bulge, 0, 0);
                    for (int i = 0; i < oldN; i++) line.RemoveVertexAt(0);
                    // New vertices get zero widths, so a readable constant width is reapplied. If
                    // reading it threw, nothing is restored.
                    if (wOld is double w) line.ConstantWidth = w;
                }
                n++;
            }
            // n counts only groups actually rewritten.
            return n;
        }
    }
}
