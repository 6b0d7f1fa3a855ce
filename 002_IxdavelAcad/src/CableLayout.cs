/*
 * Works out, for each trench of a cable plan, which stretches are occupied and which are still
 * free. It also re-fits member polylines onto trenches whose route changed after it was saved.
 * PlanTrenchGaps first reduces each twin entry to one interval on one of its two trenches. It then
 * merges the layout pieces in each active trench, widens the occupied range over those intervals
 * and over reserved segments, and returns the gaps that remain. MatchTrenchAxes compares the
 * stored route string with SerializeVertices of the current polyline, so the two must share one
 * format. Where they differ, it maps distances on the old route onto the new axis and moves each
 * member's nearby runs.
 */
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using RoutePoint = Ixdavel.Core.Kl.RoutePoint;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>По траншеям плана — занятые интервалы и промежутки между ними (в метрах от начала траншеи).</summary>
    internal static List<(TrenchRecord t, List<(double, double)> pipe, List<(double, double)> cable)> PlanTrenchGaps(KlPlan d)
    {
        // The counter carries the plan, and every helper context below reaches the plan through
        // it.
        var counter = new LayoutOverlapCounter();
        counter.plan = d;
        var f = new List<(TrenchRecord, List<(double, double)>, List<(double, double)>)>();
        // Trench lookup keyed by the TrenchId9 selector; ToDictionary throws if two trenches give
        // the same key.
        var fb = counter.plan.Trenches.ToDictionary(DelegateCache.Instance.TrenchId9);
        // Collects (trench id, start, end) intervals, at most one per twin entry; they are later
        // read back as the pipe intervals of each trench.
        var h = new List<(ObjectId, double, double)>();
        foreach (var j in counter.plan.Twins)
        {
            var cm = new OverlapCountFunc();
            cm.Counter = counter;
            cm.Tuple = j;
            // A twin entry is dropped when either of its two trench ids is missing from the
            // lookup.
            if (!fb.TryGetValue(cm.Tuple.Item2, out var t1) || !fb.TryGetValue(cm.Tuple.Item5, out var t2))
                continue;
            // Of the two candidate triples, those passing CrossingOf are ordered by the counter's
            // count and then by DescribeGap, and the first wins. If none passes, FirstOrDefault
            // yields a null trench and nothing is added.
            var fo = new[] { (t1, cm.Tuple.Item3, cm.Tuple.Item4), (t2, cm.Tuple.Item6, cm.Tuple.Item7) }
                .Where(DelegateCache.Instance.CrossingOf).OrderBy(cm.CountForTuple).ThenBy(DelegateCache.Instance.DescribeGap).FirstOrDefault();
            if (fo.Item1 != null) h.Add((fo.Item1.Id, fo.Item2, fo.Item3));
        }
        foreach (var t in counter.plan.Trenches.Where(DelegateCache.Instance.IsActiveTrench))
        {
            var tc = new TrenchContext();
            tc.Counter = counter;
            tc.Trench = t;
            var gc = new GapContext();
            gc.Selector = tc;
            var pc = tc.Counter.plan.Layout.Values.SelectMany(tc.PiecesInTrench).Select(DelegateCache.Instance.TrenchSpan).ToList();
            if (pc.Count == 0)
            {
                // With no pieces, a trench is returned only when it is undrawn and
                // DescribeTrenchLayout reports on it. It then has no occupied intervals and its
                // whole length as one gap.
                if (!t.Drawn && DescribeTrenchLayout(counter.plan, t).Length > 0)
                    f.Add((t, new List<(double, double)>(), new List<(double, double)> { (0, t.LengthM) }));
                continue;
            }
            var e = new List<(double, double)>();
            // Sorted pieces merge when the next one starts no more than 1 m past the current end:
            // (0,10) then (10.5,20) become (0,20), while (22,30) would open a new interval.
            foreach (var q in pc.OrderBy(DelegateCache.Instance.CrossingOf))
            {
                if (e.Count > 0 && q.Item1 <= e[^1].Item2 + 1)
                    e[^1] = (e[^1].Item1, Math.Max(e[^1].Item2, q.Item2));
                else
                    e.Add((Math.Max(0, q.Item1), Math.Min(t.LengthM, q.Item2)));
            }
            // Intervals from the twin pass that belong to this trench.
            var pipe = h.Where(tc.IsTrenchSpan).Select(DelegateCache.Instance.CrossingOf).ToList();
            // область: от начала первого до конца последнего интервала
            gc.Low = e[0].Item1;
            gc.High = e[^1].Item2;
            // Each pipe interval that starts within OverhangM of Low and ends past it moves Low to
            // its end, so a chain of touching intervals pushes Low forward step by step.
            foreach (var (s1, s2) in pipe.OrderBy(DelegateCache.Instance.DescribeGap))
                if (s1 <= gc.Low + OverhangM && s2 > gc.Low) gc.Low = s2;
            // Mirror of the loop above: intervals that reach within OverhangM of High and start
            // below it pull High back to their start.
            foreach (var (s1, s2) in pipe.OrderByDescending(DelegateCache.Instance.FeederFailCount))
                if (s2 >= gc.High - OverhangM && s1 < gc.High) gc.High = s1;
            // A leading remainder longer than OverhangM is still taken in whole when it holds a
            // reserved segment; the next line does the same for the tail.
            if (gc.Low > OverhangM && tc.HasReservedSegment(0, gc.Low)) gc.Low = 0;
            if (t.LengthM - gc.High > OverhangM && tc.HasReservedSegment(gc.High, t.LengthM)) gc.High = t.LengthM;
            // Remainders of OverhangM or less are absorbed into the range rather than left as
            // gaps.
            if (gc.Low <= OverhangM) gc.Low = 0;
            if (t.LengthM - gc.High <= OverhangM) gc.High = t.LengthM;
            e = e.Select(gc.Clamp).Where(DelegateCache.Instance.FeederCountProduct).Select(DelegateCache.Instance.CopyRange).ToList();
            // If clamping and filtering leave nothing, one interval from Low to High keeps the
            // edge updates below valid.
            if (e.Count == 0) e.Add((gc.Low, Math.Max(gc.Low, gc.High)));
            e[0] = (Math.Min(e[0].Item1, gc.Low), e[0].Item2);
            e[^1] = (e[^1].Item1, Math.Max(e[^1].Item2, gc.High));
            // Neighbours whose space between them holds a reserved segment are joined. Walking
            // from the end keeps RemoveAt from shifting indices still to be visited.
            for (int k = e.Count - 1; k > 0; k--)
                if (tc.HasReservedSegment(e[k - 1].Item2, e[k].Item1))
                {
                    e[k - 1] = (e[k - 1].Item1, e[k].Item2);
                    e.RemoveAt(k);
                }
            // Example with length 100, OverhangM taken as 1, and intervals (0,20),(35,100): the
            // first start gives 0−0, which is not more than 1; then (20,35) is added; the tail is
            // 0, so the result is the single gap (20,35).
            var cd = new List<(double, double)>();
            double ce = 0;
            foreach (var q in e)
            {
                if (q.Item1 - ce > OverhangM) cd.Add((ce, q.Item1));
                ce = q.Item2;
            }
            if (t.LengthM - ce > OverhangM) cd.Add((ce, t.LengthM));
            // A trench is returned only when it has at least one gap.
            if (cd.Count > 0) f.Add((t, e, cd));
        }
        return f;
    }

    /// <summary>Вершины полилинии одной строкой — в том же виде, в каком хранится трасса траншеи.</summary>
    internal static string SerializeVertices(Polyline d)
    {
        var f = new PolylineVertexFormatter();
        f.Polyline = d;
        return string.Join(StringTable.eu(), Enumerable.Range(0, f.Polyline.NumberOfVertices).Select(f.FormatVertex));
    }

    /// <summary>Для траншей, чья трасса изменилась после сохранения, протягивает полилинии-члены вдоль новой
    /// оси на тех участках, где они шли рядом со старой. Возвращает строки отчёта по изменённым линиям.</summary>
    internal static List<string> MatchTrenchAxes(Database d, Transaction f, ProjectSettings h, List<TrenchRecord> j, ISet<ObjectId> skip = null)
    {
        var ctx = new AxisMatchContext();
        ctx.skip = skip;
        var fb = new List<string>();
        // Without a configured scale, drawing units count as metres.
        ctx.MetersPerUnit = h.MetersPerUnit ?? 1;
        foreach (TrenchRecord t in j.Where(DelegateCache.Instance.IsEligibleTrench))
        {
            var pm = new PolylineMatchContext();
            pm.Parser = ctx;
            pm.Polyline = (Polyline)f.GetObject(t.Id, OpenMode.ForRead);
            // Null when the polyline has no stored data or lacks this key.
            string fe = NzStore.Read(f, pm.Polyline)?.GetValueOrDefault(StringTable.CpS());
            // нет сохранённой трассы или геометрия траншеи не менялась — пропускаем
            if (string.IsNullOrEmpty(fe) || fe == SerializeVertices(pm.Polyline)) continue;
            // Entries failing IsPair are silently dropped rather than rejected.
            var fg = fe.Split(';', StringSplitOptions.None).Select(DelegateCache.Instance.SplitCsv)
                .Where(DelegateCache.Instance.IsPair)
                .Select(ctx.ParsePoint).ToList();
            pm.axisList = ToRoutePoints(pm.Polyline, ctx.MetersPerUnit).ToList();
            var ax = Enumerable.Range(0, pm.Polyline.NumberOfVertices).Select(pm.PointAt).ToList();
            if (fg.Count < 2 || ax.Count < 2) continue;
            // Old route points are paired with new axis vertices within 0.001; at least two pairs
            // are needed to map distances between the routes.
            var fh = MatchRoutePoints(fg, ax, 0.001);
            if (fh.Count < 2) continue;
            // Offsets are cumulative lengths along the old route; the two arrays built per matched
            // pair feed InterpolatePosition below.
            pm.Offsets = CumulativeLengths(fg);
            pm.Distances = fh.Select(pm.OffsetOf).ToArray();
            pm.Positions = fh.Select(pm.DistanceOfPair).ToArray();
            var fl = new List<string>();
            foreach (ObjectId fm in t.Members.Where(ctx.IsLiveAndNotSkipped))
            {
                if (f.GetObject(fm, OpenMode.ForRead) is not Polyline fn || fn.NumberOfVertices < 2) continue;
                List<RoutePoint> bp = ToRoutePoints(fn, ctx.MetersPerUnit);
                // Stretches of the old route along which this member runs within AxisTolM.
                var nearRuns = Ixdavel.Core.Kl.RouteGeometry.RunsNear(fg, bp, AxisTolM, 0.5, 0.25);
                if (nearRuns.Count == 0) continue;
                var lays = new List<Ixdavel.Core.Kl.AxisLay>();
                foreach (var nr in nearRuns)
                {
                    var p1 = Ixdavel.Core.Kl.RouteGeometry.PointAt(fg, nr.FromM);
                    var p2 = Ixdavel.Core.Kl.RouteGeometry.PointAt(fg, nr.ToM);
                    // Both ends of a run are projected onto the member; ta1 > ta2 means the member
                    // runs against the old route there.
                    double ta1 = Ixdavel.Core.Kl.RouteGeometry.Closest(bp, p1.X, p1.Y).Item2;
                    double ta2 = Ixdavel.Core.Kl.RouteGeometry.Closest(bp, p2.X, p2.Y).Item2;
                    if (Math.Abs(ta2 - ta1) < 0.05) continue;                    // почти точка
                    lays.Add(new Ixdavel.Core.Kl.AxisLay
                    {
                        LineFromM = Math.Min(ta1, ta2),
                        LineToM = Math.Max(ta1, ta2),
                        AxisFromM = pm.InterpolatePosition(nr.FromM),
                        AxisToM = pm.InterpolatePosition(nr.ToM),
                        Reversed = ta1 > ta2
                    });
                }
                if (lays.Count == 0) continue;
                // Opened for write only once a lay exists, so untouched members stay read-only.
                fn.UpgradeOpen();
                foreach (var lay in lays.OrderByDescending(DelegateCache.Instance.LineStartM))
                    ApplyAxisLay(fn, pm.Polyline, pm.axisList, lay, ctx.MetersPerUnit);
                KlLineRecord lnB = ReadLine(f, fm);
                if (lnB != null) fl.Add(lnB.Name);
            }
            // Report lines are produced only for trenches with at least one changed member, so an
            // empty result means no line moved.
            if (fl.Count > 0)
                fb.Add(StringTable.Cps() + WrapTrenchReference(t, ResolveObjectNames(f, t.Members)) + StringTable.CpT()
                    + string.Join(StringTable.GetString223(), fl) + StringTable.Cpt());
        }
        return fb;
    }
}
