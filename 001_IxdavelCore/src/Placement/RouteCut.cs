/*
 * Cuts an old polyline into two kept pieces around the gap between two new parts, using plain 2D
 * geometry. Analyze places each new part on the old line through Along, which projects its points
 * with RouteEditPlanner.Project. It then requires that no pole lies inside the gap and takes the
 * nearest pole on each side as a cut point. Slice and Length build the pieces from the line start
 * to the pole before the gap and from the pole after it to the line end. Any failed check returns
 * early with its reason in OnlyRevert.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// Нарезка линии на две части по уже перепроектированным участкам.
    /// Чистая геометрия без ArcGIS.
    /// </summary>
    public static class RouteCut
    {
        /// <summary>Длина линии как сумма длин её отрезков.</summary>
        public static double Length(IReadOnlyList<Pt> line)
        {
            double length = 0;
            // With an empty or single-point line the loop body never runs and the length is 0.
            for (int i = 0; i < line.Count - 1; i++)
                length += line[i].DistanceTo(line[i + 1]);
            return length;
        }

        /// <summary>Часть линии между двумя расстояниями вдоль неё.</summary>
        public static List<Pt> Slice(IReadOnlyList<Pt> line, double from, double to)
        {
            var result = new List<Pt>();

            // Accumulates segment lengths until v falls inside the current segment, with 1e-9
            // slack, then interpolates. For (0,0),(10,0),(10,10) and v=15, the first segment ends
            // at 10 and the second covers 10..20, so t=0.5 gives (10,5). A zero-length segment
            // uses t=0, and a v past the end gives the last point.
            Pt? At(double v)
            {
                double acc = 0;
                for (int i = 0; i < line.Count - 1; i++)
                {
                    double seg = line[i].DistanceTo(line[i+1]);
                    if (v <= acc + seg + 1e-9)
                    {
                        double t = seg < 1e-12 ? 0 : Math.Max(0, Math.Min(1, (v - acc) / seg));
                        return Pt.Lerp(line[i], line[i+1], t);
                    }
                    acc += seg;
                }
                return line[line.Count - 1];
            }

            result.Add(At(from).Value);
            double accRes = 0;
            // Only interior vertices that lie strictly between the cut ends by more than 1e-6 are
            // kept, so a vertex on a cut end is not added twice. For the same line, from=5 and
            // to=15 yield (5,0),(10,0),(10,5).
            for (int i = 1; i < line.Count - 1; i++)
            {
                accRes += line[i-1].DistanceTo(line[i]);
                if (accRes > from + 1e-6 && accRes < to - 1e-6) result.Add(line[i]);
            }
            result.Add(At(to).Value);
            return result;
        }

        /// <summary>
        /// Интервал [from, to] вдоль линии, по которому идёт часть.
        /// null — если часть не лежит на линии в пределах допуска.
        /// </summary>
        public static (double From, double To)? Along(IReadOnlyList<Pt> line, IReadOnlyList<Pt> part, double tol)
        {
            if (line.Count < 2 || part.Count < 2) return null;
            // Starting at the extremes lets the first projected point set both bounds.
            double from = double.MaxValue, to = double.MinValue;
            foreach (var p in part)
            {
                var s = RouteEditPlanner.Project(line, p, out var param);
                // A single point farther than tol from the line rejects the whole part.
                if (s.DistanceTo(p) > tol) return null;
                from = Math.Min(from, param.Along);
                to   = Math.Max(to,   param.Along);
            }
            // A span no longer than tol counts as not lying along the line.
            return to - from > tol ? (from, to) : ((double, double)?)null;
        }

        /// <summary>
        /// Разбор нарезки старой линии old по двум новым частям a и b.
        /// Если нарезка невозможна, причина записывается в OnlyRevert.
        /// </summary>
        public static RouteCutPlan Analyze(IReadOnlyList<Pt> old, IReadOnlyList<Pt> a, IReadOnlyList<Pt> b, IReadOnlyList<Pt> poles, double tol)
        {
            var plan = new RouteCutPlan();
            var r1 = Along(old, a, tol);
            var r2 = Along(old, b, tol);
            if (r1 == null || r2 == null) { plan.OnlyRevert = "Первая линия уже не совпадает по нарезке (часть отредактирована вручную) — с ней нарезка нарочно недоступна."; return plan; }

            // Ordering by start position makes first the earlier part along old, whichever of a or
            // b it is.
            var first  = r1.Value.From <= r2.Value.From ? r1.Value : r2.Value;
            var second = r1.Value.From <= r2.Value.From ? r2.Value : r1.Value;
            // If the later part starts before the earlier one ends by more than tol, the parts
            // overlap and there is no gap to cut.
            if (second.From < first.To - tol) { plan.OnlyRevert = "Новая линия «снаружи» или рядом с протяжкой не пересекает её — нарезка не нужна, потянул до смежной вершины."; return plan; }

            plan.HoleFrom = first.To;
            plan.HoleTo   = second.From;

            // Distance along old for every pole. The list index is the pole's index in poles.
            var strandedAll = poles.Select(p => { RouteEditPlanner.Project(old, p, out var par); return par.Along; }).ToList();
            // Poles strictly inside the gap, with a tol margin on both sides.
            var stranded = strandedAll.Select((v, i) => (v, i)).Where(x => x.v > plan.HoleFrom + tol && x.v < plan.HoleTo - tol).ToList();
            if (stranded.Count > 0)
            {
                plan.OnlyRevert = $"В разрыве между двумя полуками корпа оҁtałо {stranded.Count} опор(-ы) — крайние вершины проектирования это не отразили, muff at owóe mog bыть Lokaliovany в буфер авто. Только вернуть к смежным.";
                return plan;
            }

            // ends holds poles at or before the gap, nearest first. starts holds poles at or after
            // it, nearest first.
            var ends = strandedAll.Select((v, i) => (v, i)).Where(x => x.v <= plan.HoleFrom + tol).OrderByDescending(x => x.v).ToList();
            var starts = strandedAll.Select((v, i) => (v, i)).Where(x => x.v >= plan.HoleTo - tol).OrderBy(x => x.v).ToList();
            if (ends.Count == 0 || starts.Count == 0) { plan.OnlyRevert = "У одной из полоž прицеплен хвост опор, а у укройния — чẗз посредине http://. Muffяs negde не проставитдичɯ — разбитие недостоверно."; return plan; }
            if (ends[0].v < tol || starts[0].v > Length(old) - tol) { plan.OnlyRevert = "Новое linia signętdzish to kraj oryginalnej krawęzi — okonce not vertexáxym, witȝtodzić widzialnie. Tylko vernóvat кочесн од вершин гвоз."; return plan; }
            // One pole can appear in both lists when the gap is narrower than 2*tol.
            if (ends[0].i == starts[0].i) { plan.OnlyRevert = "Стойки bőday оказались on the one. Это uy не oswãtommø koleiny — proveripipe projectionование и топологю."; return plan; }

            // These are indices into poles, not vertex indices. Example: a line of length 100 with
            // poles at 0, 30, 60 and 100 and a gap from 40 to 50 gives EdgeBefore=1 and
            // EdgeAfter=2. First is then the slice 0..30 and Second the slice 60..100.
            plan.EdgeBefore = ends[0].i; plan.EdgeAfter = starts[0].i;
            plan.First.AddRange(Slice(old, 0, ends[0].v));
            plan.Second.AddRange(Slice(old, starts[0].v, Length(old)));
            return plan;
        }
    }
}
