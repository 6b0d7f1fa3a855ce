/*
 * Provides planar polyline geometry over lists of RoutePoint: arc length, the point at a given arc
 * length, sub-polylines, and the closest point on a line. Building on these, RunsNear and
 * CrossRuns sample one line at a fixed step and group the samples that lie near another line into
 * runs. AxisLays turns those runs into matched axis and line ranges, and LayOnAxis splices the
 * matching axis piece into the line. SnapToLead works on point-and-b pairs, where a b of zero
 * marks a straight segment. It moves vertices onto the straight parts of a lead line, inserts lead
 * vertices, then removes redundant ones. All methods are static and keep no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Kl
{
    /// <summary>Геометрия линий: длина, точка по длине, подотрезок, наложение на ось, подгонка к ведущей линии.</summary>
    public static class RouteGeometry
    {
        /// <summary>
        /// Sums the Euclidean lengths of consecutive segments, so an empty or one-point list has
        /// length 0.
        /// </summary>
        public static double Length(IReadOnlyList<RoutePoint> p)
        {
            double s = 0;
            for (int i = 1; i < p.Count; i++) s += Dist(p[i - 1], p[i]);
            return s;
        }
        private static double Dist(RoutePoint a, RoutePoint b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>Точка на линии на дуговой длине <paramref name="m"/> от начала.</summary>
        public static RoutePoint PointAt(IReadOnlyList<RoutePoint> p, double m)
        {
            // An empty list yields default(RoutePoint); a negative or zero m yields the first
            // point.
            if (p.Count == 0) return default;
            if (m <= 0) return p[0];
            double acc = 0;
            for (int i = 1; i < p.Count; i++)
            {
                double seg = Dist(p[i - 1], p[i]);
                // Walks the segments, keeping the cumulative length in acc, until it reaches the
                // first one whose end is at or beyond m. Zero-length segments are skipped, which
                // avoids dividing by zero. Example: for (0,0),(3,4),(3,10) and m=7, the first
                // segment ends at 5, and the second gives k=2/6, so the result is (3,6).
                if (m <= acc + seg && seg > 1e-12)
                {
                    double k = (m - acc) / seg;
                    return new RoutePoint(p[i - 1].X + (p[i].X - p[i - 1].X) * k, p[i - 1].Y + (p[i].Y - p[i - 1].Y) * k);
                }
                acc += seg;
            }
            // When m exceeds the total length, the last point is returned.
            return p[p.Count - 1];
        }

        /// <summary>Подотрезок линии между двумя длинами (концы — точки на линии).</summary>
        public static List<RoutePoint> Sub(IReadOnlyList<RoutePoint> p, double fromM, double toM)
        {
            var res = new List<RoutePoint>();
            double L = Length(p);
            // Both bounds are clamped to [0, L]. If fromM ≥ toM, the following check returns an
            // empty list, so the result is never reversed.
            fromM = Math.Max(0, Math.Min(L, fromM));
            toM = Math.Max(0, Math.Min(L, toM));
            if (toM - fromM < 1e-9 || p.Count < 2) return res;
            res.Add(PointAt(p, fromM));
            double acc = 0;
            // Only interior vertices strictly inside (fromM, toM), with a 1e-9 margin, are copied.
            // This keeps a vertex that coincides with an interpolated end point from appearing
            // twice.
            for (int i = 1; i < p.Count - 1; i++)
            {
                acc += Dist(p[i - 1], p[i]);
                if (acc > fromM + 1e-9 && acc < toM - 1e-9) res.Add(p[i]);
            }
            res.Add(PointAt(p, toM));
            return res;
        }

        /// <summary>Ближайшая к (x,y) точка на линии: (минЗазор, длинаВдоль).</summary>
        public static (double MinGap, double AlongM) Closest(IReadOnlyList<RoutePoint> p, double x, double y)
        {
            // Projects the point onto each segment, clamping the projection to the segment, and
            // keeps the smallest gap together with the arc length of its foot point. Because the
            // comparison is strict, the first of several equal gaps wins. An empty list returns
            // (double.MaxValue, 0).
            double best = double.MaxValue, bestAlong = 0, acc = 0;
            if (p.Count == 1) return (Dist(p[0], new RoutePoint(x, y)), 0);
            for (int i = 1; i < p.Count; i++)
            {
                double dx = p[i].X - p[i - 1].X, dy = p[i].Y - p[i - 1].Y;
                double seg2 = dx * dx + dy * dy, seg = Math.Sqrt(seg2);
                // A zero-length segment is treated as its start point (t=0).
                double t = seg2 < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((x - p[i - 1].X) * dx + (y - p[i - 1].Y) * dy) / seg2));
                double cx = p[i - 1].X + dx * t, cy = p[i - 1].Y + dy * t;
                double g = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                if (g < best) { best = g; bestAlong = acc + seg * t; }
                acc += seg;
            }
            return (best, bestAlong);
        }

        /// <summary>Непрерывные отрезки оси (длиной ≥ minLenM), вдоль которых линия лежит ближе tolM.</summary>
        public static List<NearRun> RunsNear(IReadOnlyList<RoutePoint> a, IReadOnlyList<RoutePoint> b, double tolM, double minLenM, double stepM = 1)
        {
            var runs = new List<NearRun>();
            double total = Length(a);
            if (a.Count < 2 || b.Count < 2 || total <= 0) return runs;
            // n is the number of intervals; the actual sample spacing is total/n, which never
            // exceeds stepM. Example: total 10.3 and step 1 give n=11, so samples fall about 0.936
            // apart.
            int n = Math.Max(1, (int)Math.Ceiling(total / stepM));
            NearRun cur = null;
            for (int i = 0; i <= n; i++)
            {
                double m = total * i / n;
                var pt = PointAt(a, m);
                double g = Closest(b, pt.X, pt.Y).MinGap;
                bool close = g <= tolM + 1e-9;
                if (close)
                {
                    // Runs begin and end at sample positions, so a run holding a single sample has
                    // FromM equal to ToM. The run also records the smallest and largest gap seen
                    // along it.
                    if (cur == null) cur = new NearRun { FromM = m, ToM = m, MinGapM = g, MaxGapM = g };
                    else { cur.ToM = m; cur.MinGapM = Math.Min(cur.MinGapM, g); cur.MaxGapM = Math.Max(cur.MaxGapM, g); }
                }
                else if (cur != null)
                {
                    // A run is closed at the first far sample and is kept only if it meets
                    // minLenM, with a small tolerance.
                    if (cur.Length >= minLenM - 1e-9) runs.Add(cur);
                    cur = null;
                }
            }
            // A run still open at the last sample is closed here under the same length rule.
            if (cur != null && cur.Length >= minLenM - 1e-9) runs.Add(cur);
            return runs;
        }

        /// <summary>Участки оси, на которые ложится линия, и соответствующие им участки линии (в её длине).</summary>
        public static List<AxisLay> AxisLays(IReadOnlyList<RoutePoint> axis, IReadOnlyList<RoutePoint> line, double gapM, double tolM, double endSnapM, bool alongAll = false)
        {
            // Degenerate input returns null. The cross branch also returns null when it finds no
            // spans, while the near branch may return an empty list.
            double total = Length(axis), lineTotal = Length(line);
            if (axis.Count < 2 || line.Count < 2 || total <= 0 || lineTotal <= 0) return null;
            var spans = new List<(double, double, bool)>(); // axisFrom, axisTo, endSnapEligible
            // With alongAll, the tight-run search is skipped, which forces the CrossRuns branch
            // below.
            var near = alongAll ? new List<NearRun>() : RunsNear(axis, line, tolM, 0.5, 0.25);
            if (near.Count > 0)
            {
                // промежутки между близкими участками внутри одного участка с допуском max(gapM, tolM)
                foreach (var loose in RunsNear(axis, line, Math.Max(gapM, tolM), 0.5, 0.25))
                {
                    var segs = near.Where(r => r.FromM >= loose.FromM - 0.25 && r.ToM <= loose.ToM + 0.25).OrderBy(r => r.FromM).ToList();
                    for (int i = 1; i < segs.Count; i++)
                        spans.Add((Math.Max(segs[i - 1].FromM, segs[i - 1].ToM - 0.5), Math.Min(segs[i].ToM, segs[i].FromM + 0.5), false));
                }
            }
            else
            {
                // The minimum run length passed to CrossRuns is 2, or half the axis length for
                // short axes.
                double endPad = Math.Min(2, total / 2);
                var runs = CrossRuns(axis, line, gapM, endPad, 0.25);
                for (int i = 0; i < runs.Count; i++)
                {
                    double a = runs[i].f, b = runs[i].t;
                    // With alongAll, a run that starts less than 2·gapM+1 after the previous
                    // span's end extends that span. Example: with gapM=1, a previous end at 10 and
                    // a start at 12.5 (less than 13) merge into one span.
                    if (alongAll && spans.Count > 0 && a - spans[spans.Count - 1].Item2 < 2 * gapM + 1) spans[spans.Count - 1] = (spans[spans.Count - 1].Item1, b, true);
                    else spans.Add((a, b, true));
                }
                if (spans.Count == 0) return null;
            }
            var lays = new List<AxisLay>();
            foreach (var (rawF, rawT, snap) in spans)
            {
                // For eligible spans, a start within endSnapM of the axis start moves to 0, and an
                // end within endSnapM of the axis end moves to the full axis length.
                double f = snap && rawF < endSnapM ? 0 : rawF;
                double t = snap && total - rawT < endSnapM ? total : rawT;
                if (t - f < 0.25) continue;
                var pA = PointAt(axis, f);
                var pB = PointAt(axis, t);
                // Finds the arc positions on the line nearest to both ends of the axis span. If
                // the position for the span's start is past the one for its end, the line runs
                // against the axis.
                var (gA, aA) = Closest(line, pA.X, pA.Y);
                var (gB, aB) = Closest(line, pB.X, pB.Y);
                bool reversed = aA > aB;
                // The line range is widened at each end by that end's gap and clamped to [0,
                // lineTotal]. Example: aA=5, gA=0.3, aB=20, gB=0.2 give lo=4.7 and hi=20.2.
                double lo = Math.Max(0, (reversed ? aB : aA) - (reversed ? gB : gA));
                double hi = Math.Min(lineTotal, (reversed ? aA : aB) + (reversed ? gA : gB));
                if (hi - lo < 1e-6) continue;
                lays.Add(new AxisLay { AxisFromM = f, AxisToM = t, LineFromM = lo, LineToM = hi, Reversed = reversed });
            }
            return lays;
        }

        /// <summary>Участки оси (длиной ≥ minLenM), вдоль которых линия лежит ближе tolM и идёт параллельно оси (в пределах 15°):
        /// отрезком, параллельным оси, или вершиной, у которой параллелен один из соседних отрезков. Точки у вершин
        /// засчитываются, только если рядом (в 3 м) есть точка с параллельным отрезком и зазор не намного больше.</summary>
        static List<(double f, double t)> CrossRuns(IReadOnlyList<RoutePoint> axis, IReadOnlyList<RoutePoint> p, double tolM, double minLenM, double stepM)
        {
            double total = Length(axis);
            int n = Math.Max(1, (int)Math.Ceiling(total / stepM));
            var gapS = new double[n + 1];
            int[] along = new int[n + 1]; // 0 — не вдоль оси, 1 — параллельный отрезок линии, 2 — вершина линии с параллельным соседним отрезком
            for (int i = 0; i <= n; i++)
            {
                double m = total * i / n;
                var pt = PointAt(axis, m);
                // направления отрезков оси, на которых лежит точка (на вершине оси — двух)
                (double, double)? dirA = null, dirB = null;
                double acc = 0;
                for (int k = 1; k < axis.Count; k++)
                {
                    double seg = Dist(axis[k - 1], axis[k]);
                    if (m >= acc - 1e-6 && m <= acc + seg + 1e-6)
                    {
                        if (!dirA.HasValue) dirA = Dir(axis, k);
                        else dirB = Dir(axis, k);
                    }
                    acc += seg;
                }
                double best = double.MaxValue;
                int bestKind = 0;
                for (int k = 1; k < p.Count; k++)
                {
                    double dx = p[k].X - p[k - 1].X, dy = p[k].Y - p[k - 1].Y;
                    double seg2 = dx * dx + dy * dy;
                    if (seg2 < 1e-18) continue;
                    // The unclamped projection parameter tells whether the foot falls inside the
                    // segment or beyond one of its ends.
                    double tRaw = ((pt.X - p[k - 1].X) * dx + (pt.Y - p[k - 1].Y) * dy) / seg2;
                    double t = Math.Max(0, Math.Min(1, tRaw));
                    double cx = p[k - 1].X + dx * t, cy = p[k - 1].Y + dy * t;
                    double g = Math.Sqrt((pt.X - cx) * (pt.X - cx) + (pt.Y - cy) * (pt.Y - cy));
                    bool inside = tRaw >= -1e-6 && tRaw <= 1.000001;
                    // When the foot falls outside the segment, this picks the line vertex that the
                    // clamped foot lands on.
                    int vertex = inside ? -1 : tRaw < 0 ? k - 1 : k;
                    int kind = 0;
                    if (inside)
                    {
                        // 0.9659 is the cosine of the 15° limit. Kind 1 is set when the segment's
                        // direction matches either axis direction at the sample.
                        if (Parallel(Dir(p, k), dirA, 0.9659) || Parallel(Dir(p, k), dirB, 0.9659)) kind = 1;
                    }
                    else if (vertex > 0 && vertex < p.Count - 1)
                    {
                        var d1 = Dir(p, vertex);
                        var d2 = Dir(p, vertex + 1);
                        if (Parallel(d1, dirA, 0.9659) || Parallel(d1, dirB, 0.9659) || Parallel(d2, dirA, 0.9659) || Parallel(d2, dirB, 0.9659)) kind = 2;
                    }
                    // A strictly smaller gap always wins. Within a 1e-9 tie, a nonzero kind
                    // replaces kind 0, and kind 1 replaces kind 2.
                    if (g < best - 1e-9 || g < best + 1e-9 && kind > 0 && (bestKind == 0 || kind < bestKind)) { best = g; bestKind = kind; }
                }
                gapS[i] = best;
                // A sample whose gap is beyond tolM is marked as not along, whatever its kind.
                along[i] = best <= tolM + 1e-9 ? bestKind : 0;
            }
            // slack is the number of samples that cover 3 m; a step of 0.25 gives 12.
            int slack = (int)Math.Ceiling(3 / stepM);
            // Rejections go into a copy, so each kind-2 check still reads the unmodified along
            // array of its neighbours.
            int[] vic = (int[])along.Clone();
            for (int i = 0; i <= n; i++)
            {
                if (along[i] != 2) continue;
                double nearGap = double.MaxValue;
                // Searches outward one sample distance at a time and stops at the first distance
                // where a kind-1 sample appears on either side. If both sides match at that
                // distance, the smaller gap is used.
                for (int k = 1; k <= slack && nearGap == double.MaxValue; k++)
                {
                    if (i - k >= 0 && along[i - k] == 1) nearGap = gapS[i - k];
                    if (i + k <= n && along[i + k] == 1) nearGap = Math.Min(nearGap, gapS[i + k]);
                }
                // A kind-2 sample is dropped when no kind-1 sample lies within slack, or when its
                // gap exceeds 1.5·nearGap+0.1. Example: nearGap 0.4 allows gaps up to 0.7.
                if (nearGap == double.MaxValue || gapS[i] > 1.5 * nearGap + 0.1) vic[i] = 0;
            }
            var runs = new List<(double f, double t)>();
            int start = -1, last = -1;
            // Converts the first and last sample indices of the current run into arc lengths along
            // the axis.
            void finish() { if (start >= 0) runs.Add((total * start / n, total * last / n)); start = -1; }
            for (int i = 0; i <= n; i++)
            {
                if (vic[i] == 0) continue;
                // A kept sample continues the current run if it directly follows the last one. It
                // also continues the run if the jump covers at most 1 m and every skipped sample
                // stayed within tolM, which bridges samples rejected only for their direction.
                bool adjacent = start >= 0 && (i - last) * total / n <= 1.000000001;
                for (int j = last + 1; adjacent && j < i; j++) if (gapS[j] > tolM + 1e-9) adjacent = false;
                if (start < 0 || !(i == last + 1 || adjacent))
                {
                    finish();
                    start = i;
                }
                last = i;
            }
            finish();
            // Runs shorter than minLenM are dropped only after grouping, so bridged gaps count
            // toward the length.
            return runs.Where(r => r.t - r.f >= minLenM - 1e-9).ToList();
        }

        /// <summary>Единичное направление отрезка (i-1, i) или null для вырожденного отрезка.</summary>
        internal static (double, double)? Dir(IReadOnlyList<RoutePoint> p, int i)
        {
            double dx = p[i].X - p[i - 1].X, dy = p[i].Y - p[i - 1].Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A near-zero-length segment gives null, and Parallel then reports false.
            if (len < 1e-9) return null;
            return (dx / len, dy / len);
        }

        /// <summary>Параллельны ли направления: |cos угла| ≥ minCos.</summary>
        internal static bool Parallel((double, double)? a, (double, double)? b, double minCos)
        {
            if (!a.HasValue || !b.HasValue) return false;
            var u = a.Value; var v = b.Value;
            // Uses the absolute dot product, so opposite directions count as parallel.
            return Math.Abs(u.Item1 * v.Item1 + u.Item2 * v.Item2) >= minCos;
        }

        internal static RoutePoint Mid(RoutePoint a, RoutePoint b) => new RoutePoint((a.X + b.X) / 2, (a.Y + b.Y) / 2);

        /// <summary>
        /// Builds the result in order: the line up to LineFromM, the axis piece (reversed when
        /// needed), the line after LineToM, and finally the line's last point. push skips any point
        /// within 1e-7 of the one before it. The line must hold at least one point.
        /// </summary>
        public static List<RoutePoint> LayOnAxis(IReadOnlyList<RoutePoint> line, IReadOnlyList<RoutePoint> axis, AxisLay lay)
        {
            double lineTotal = Length(line);
            var res = new List<RoutePoint>();
            void push(RoutePoint q) { if (res.Count == 0 || Dist(res[res.Count - 1], q) > 1e-7) res.Add(q); }
            // When the lay starts at the line's start, Sub would return nothing, so only the first
            // point is pushed.
            if (lay.LineFromM > 1e-9) foreach (var q in Sub(line, 0, lay.LineFromM)) push(q);
            else push(line[0]);
            var seg = Sub(axis, lay.AxisFromM, lay.AxisToM);
            if (lay.Reversed) seg.Reverse();
            foreach (var q in seg) push(q);
            if (lay.LineToM < lineTotal - 1e-9)
            {
                var tail = Sub(line, lay.LineToM, lineTotal);
                // The tail's final point is the line's end, and that point is pushed just below,
                // so it is skipped here.
                for (int i = 0; i < tail.Count - 1; i++) push(tail[i]);
            }
            push(line[line.Count - 1]);
            return res;
        }

        /// <summary>
        /// The b of element i belongs to the segment from point i to point i+1. The method runs
        /// three phases: move vertices onto the lead, insert lead vertices into straight segments,
        /// and remove redundant vertices. It returns null when none of these changes anything.
        /// </summary>
        public static SnapResult SnapToLead(IReadOnlyList<(RoutePoint p, double b)> lead, IReadOnlyList<(RoutePoint p, double b)> line,
                                            double tolM, double mergeM)
        {
            int n = line.Count;
            if (lead.Count < 2 || n < 2) return null;
            var pts = line.Select(v => v.p).ToList();
            var bs = line.Select(v => v.b).ToList();
            var snap = new SnapResult();
            // The last element has no outgoing segment, so it never counts as straight.
            bool straightLine(int i) => i >= 0 && i < n - 1 && Math.Abs(line[i].b) < 1e-12;
            // Has no bounds check; every caller passes an index between 0 and lead.Count−2.
            bool straightLead(int j) => Math.Abs(lead[j].b) < 1e-12;
            // ближайшая точка на прямых отрезках ведущей линии: (зазор, точка, длина вдоль ведущей)
            (double gap, RoutePoint at, double s) closestStraight(RoutePoint q)
            {
                // If the lead has no straight segment, the result keeps q with a gap of
                // double.MaxValue.
                var best = (gap: double.MaxValue, at: q, s: 0.0);
                double acc = 0;
                for (int k = 1; k < lead.Count; k++)
                {
                    var a = lead[k - 1].p; var b = lead[k].p;
                    double len = Dist(a, b);
                    if (len > 1e-12 && straightLead(k - 1))
                    {
                        double t = Math.Max(0, Math.Min(1, ((q.X - a.X) * (b.X - a.X) + (q.Y - a.Y) * (b.Y - a.Y)) / (len * len)));
                        var c = new RoutePoint(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
                        double g = Dist(c, q);
                        if (g < best.gap - 1e-12) best = (g, c, acc + len * t);
                    }
                    acc += len;
                }
                return best;
            }
            // пристыковка вершин между прямыми отрезками линии, лежащих рядом с прямой ведущей линией
            for (int i = 1; i < n - 1; i++)
            {
                // Only vertices whose two adjacent segments are both straight are moved.
                if (!straightLine(i - 1) || !straightLine(i)) continue;
                var (shift, to, _) = closestStraight(pts[i]);
                // Skips vertices already on the lead (within 1e-5) and vertices farther away than
                // tolM.
                if (shift <= 1e-5 || shift > tolM + 1e-9) continue;
                // Requires at least one adjacent segment's midpoint to lie near the lead. The
                // midpoints come from the original points, so earlier moves in this loop do not
                // affect this test.
                if (closestStraight(Mid(line[i - 1].p, line[i].p)).gap > tolM + 1e-9 && closestStraight(Mid(line[i].p, line[i + 1].p)).gap > tolM + 1e-9) continue;
                double ux = pts[i].X - pts[i - 1].X, uy = pts[i].Y - pts[i - 1].Y;
                double vx = line[i + 1].p.X - pts[i].X, vy = line[i + 1].p.Y - pts[i].Y;
                double lu = Math.Sqrt(ux * ux + uy * uy), lv = Math.Sqrt(vx * vx + vy * vy);
                // на изломе больше 5° вершина ставится в ближайшую вершину ведущей линии между прямыми отрезками
                int? vertex = null;
                // The angle constant is 5° in radians. The incoming direction uses the previous
                // point possibly already moved in pts, while the outgoing one uses the original
                // next point.
                if (lu > 1e-9 && lv > 1e-9 && (ux * vx + uy * vy) / (lu * lv) < Math.Cos(0.08726646259971647))
                    vertex = Enumerable.Range(1, lead.Count - 2)
                        .Where(j => straightLead(j - 1) && straightLead(j) && Dist(lead[j].p, pts[i]) <= tolM + 1e-9)
                        .OrderBy(j => Dist(lead[j].p, pts[i]))
                        .Select(j => (int?)j)
                        .FirstOrDefault();
                if (vertex.HasValue)
                {
                    shift = Dist(lead[vertex.Value].p, pts[i]);
                    to = lead[vertex.Value].p;
                    // A vertex that already sits on the chosen lead vertex is left uncounted.
                    if (shift <= 1e-5) continue;
                }
                pts[i] = to;
                snap.Moved++;
                snap.MaxShiftM = Math.Max(snap.MaxShiftM, shift);
            }
            var leadS = new List<double>(); // длина вдоль ведущей линии до каждой её вершины
            leadS.Add(0);
            for (int i = 1; i < lead.Count; i++) leadS.Add(leadS[i - 1] + Dist(lead[i - 1].p, lead[i].p));
            // вставка вершин ведущей линии в прямой отрезок линии, оба конца которого лежат на прямой ведущей
            var outPts = new List<RoutePoint> { pts[0] };
            var outB = new List<double>();
            var move = new List<bool> { false }; // true — вершина совпадает с вершиной ведущей линии
            for (int i = 0; i < n - 1; i++)
            {
                var P = pts[i]; var Q = pts[i + 1];
                if (straightLine(i))
                {
                    var cP = closestStraight(P);
                    var cQ = closestStraight(Q);
                    // The segment qualifies when both of its ends lie on straight lead segments,
                    // map to distinct lead positions, and its midpoint stays within tolM of the
                    // lead.
                    if (cP.gap <= 1e-5 && cQ.gap <= 1e-5 && Math.Abs(cQ.s - cP.s) > 1e-9 && closestStraight(Mid(P, Q)).gap <= tolM + 1e-9)
                    {
                        var lo = Math.Min(cP.s, cQ.s); var hi = Math.Max(cP.s, cQ.s);
                        var ins = Enumerable.Range(1, lead.Count - 2).Where(j => leadS[j] > lo + 1e-9 && leadS[j] < hi - 1e-9).ToList();
                        // Every lead segment overlapping the range must be straight, and the range
                        // may exceed the chord by at most 2·tolM. Example: a 10 m chord with tolM
                        // 0.5 allows a lead range of up to 11 m.
                        var pass = Enumerable.Range(0, lead.Count - 1).Where(j => leadS[j + 1] > lo + 1e-9 && leadS[j] < hi - 1e-9).All(straightLead);
                        if (ins.Count > 0 & pass && hi - lo <= Dist(P, Q) + 2 * tolM)
                        {
                            // Lead vertices are inserted in the segment's own direction, which is
                            // reversed when the segment runs against the lead.
                            if (cQ.s < cP.s) ins.Reverse();
                            foreach (var j in ins)
                            {
                                // Each inserted vertex starts a straight piece of the original
                                // straight segment, so its b is 0.
                                outB.Add(0); outPts.Add(lead[j].p); move.Add(true); snap.Inserted++;
                            }
                        }
                    }
                }
                // Keeps outB[k] as the b of the segment leaving outPts[k].
                outB.Add(bs[i]); outPts.Add(Q); move.Add(false);
            }
            // Appends the last point's b, so outB and outPts stay the same length.
            outB.Add(bs[n - 1]);
            // Original points that coincide with an interior lead vertex are also flagged, which
            // protects them during removal.
            for (var i = 0; i < outPts.Count; i++)
                if (!move[i])
                    move[i] = Enumerable.Range(1, lead.Count - 2).Any(j => Dist(lead[j].p, outPts[i]) <= 1e-5);
            bool onLead(int i) => closestStraight(outPts[i]).gap <= 1e-5;
            bool onStraight(int i) => i > 0 && i < outPts.Count - 1 && Math.Abs(outB[i - 1]) < 1e-12 && Math.Abs(outB[i]) < 1e-12 && onLead(i);
            // удаление лишних вершин на прямой ведущей: слишком близких к соседним и лежащих на прямой между соседями
            var changed = true;
            // The scan restarts after each removal, so indices always refer to the current lists.
            while (changed)
            {
                changed = false;
                for (int i = 1; i < outPts.Count - 1 && !changed; i++)
                {
                    if (!onStraight(i)) continue;
                    foreach (var k in new[] { i - 1, i + 1 })
                    {
                        if (Dist(outPts[i], outPts[k]) >= mergeM) continue;
                        bool same = Dist(outPts[i], outPts[k]) <= 1e-5;
                        // The current vertex is dropped if it is not a lead vertex or if it
                        // coincides with the neighbour. Otherwise the neighbour is dropped if it
                        // is neither a lead vertex nor off the straight part. When both are lead
                        // vertices, nothing is dropped.
                        int drop = !move[i] | same ? i : !move[k] && onStraight(k) ? k : -1;
                        if (drop >= 0)
                        {
                            outPts.RemoveAt(drop); outB.RemoveAt(drop); move.RemoveAt(drop);
                            snap.Removed++;
                            changed = true;
                            break;
                        }
                    }
                    if (changed) break;
                    var cur = outPts[i]; var prev = outPts[i - 1]; var next = outPts[i + 1];
                    double span = Dist(prev, next);
                    if (span < 1e-9) continue;
                    // along is the projection of the vertex onto the line from prev to next, as a
                    // fraction of the span. off is its perpendicular distance, taken from the
                    // cross product. A vertex strictly between its neighbours and within 0.0001 of
                    // that line is removed even if it marks a lead vertex.
                    double along = ((cur.X - prev.X) * (next.X - prev.X) + (cur.Y - prev.Y) * (next.Y - prev.Y)) / (span * span);
                    double off = Math.Abs((next.X - prev.X) * (cur.Y - prev.Y) - (next.Y - prev.Y) * (cur.X - prev.X)) / span;
                    if (along > 0 && along < 1 && off <= 0.0001)
                    {
                        outPts.RemoveAt(i); outB.RemoveAt(i); move.RemoveAt(i); snap.Removed++; changed = true;
                    }
                }
            }
            // Returns null when no vertex was moved, inserted or removed.
            if (snap.Moved == 0 && snap.Inserted == 0 && snap.Removed == 0) return null;
            snap.Verts = outPts.Select((p, i) => (p, outB[i])).ToList();
            return snap;
        }
    }
}
