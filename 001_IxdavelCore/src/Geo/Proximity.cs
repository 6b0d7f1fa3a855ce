/*
 * Turns reference-matrix and classifier entries into distance norms, and measures how close a
 * route or its numbered points come to background shapes, reporting every place where the norm is
 * not met. The caller passes shapes together with a function that gives each shape kind its norm.
 * AlongLine samples each shape at a fixed step, measures each sample's distance to the route and
 * merges consecutive samples that break the norm into one hit at the closest sample. AtPoints
 * instead checks only the given points and can subtract a per-point surface width. Both use Level
 * to grade a hit against the optional reduced distance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Geo
{
    /// <summary>Норма расстояния до объекта — в матрице.</summary>
    public sealed class DistanceNorm
    {
        public double NormM { get; set; }
        public double? ReducedM { get; set; }
        public string ReducedCondition { get; set; } = "";
        public string Source { get; set; } = "";
        public string Object { get; set; } = "";

        public static DistanceNorm FromKl(Kl.KlDistance d)
        {
            // Yields null when the entry is missing or has no ValueM, so callers can treat "no
            // numeric norm" as "no check".
            if (d?.ValueM is not double v) return null;
            return new DistanceNorm
            {
                NormM = v,
                ReducedM = d.ReducedM,
                ReducedCondition = d.ReducedCondition,
                Source = d.Source,
                Object = d.Object
            };
        }

        /// <summary>
        /// Matches the first integer or decimal, with either a dot or a comma as the separator.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex Num =
            new System.Text.RegularExpressions.Regex(@"\d+(?:[.,]\d+)?",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>Первое число из записи матрицы: «950-1400» → 950,
        /// «по проекту» → нет.</summary>
        public static double? Number(string value)
        {
            // The comma is replaced before the invariant parse, so "12,5" gives 12.5, and
            // "950-1400" gives 950 because only the first match is used.
            var m = Num.Match(value);
            return m.Success
                ? double.Parse(m.Value.Replace(',', '.'),
                    CultureInfo.InvariantCulture)
                : null;
        }

        /// <summary>Запись матрицы → норма с полосой редуцирования.</summary>
        public static DistanceNorm FromVli(Reference.VliNorm v,
            Kl.KlDistance reducedFrom = null)
        {
            // Returns null when there is no entry or its value contains no digits, for example "по
            // проекту".
            if (v is null || Number(v.Value) is not double n) return null;

            var norm = new DistanceNorm { NormM = n, Source = v.Main,
                Object = v.Object };
            // The reduced band comes from the classifier distance only if it has a ReducedM; that
            // distance's source is appended with a space.
            if (reducedFrom?.ReducedM is double r)
            {
                norm.ReducedM = r;
                norm.ReducedCondition = reducedFrom.ReducedCondition;
                norm.Source += " " + reducedFrom.Source;
            }
            return norm;
        }

        /// <summary>Норма с сокращённым расстоянием из второй записи матрицы;
        /// документ второй записи дописывается к источнику, если он другой.</summary>
        public static DistanceNorm FromVli(Reference.VliNorm main,
            Reference.VliNorm reduced, string reducedCondition)
        {
            // Reuses the single-entry overload. If the second entry is absent or has no number,
            // the main norm is returned without a reduced distance.
            var norm = FromVli(main);
            if (norm is null || reduced is null ||
                Number(reduced.Value) is not double r) return norm;

            norm.ReducedM = r;
            norm.ReducedCondition = reducedCondition;
            // The second entry's document is appended only when it differs, so the same document
            // is not named twice.
            if (reduced.Main != main.Main)
                norm.Source += " " + reduced.Main;
            return norm;
        }
    }

    /// <summary>Примитив для расчётов — из DXF подложки или эскиза трассы.</summary>
    public sealed class GeoShape
    {
        public GeoKind Kind { get; set; }
        public string Id { get; set; } = "";
        public string Layer { get; set; } = "";
        public List<Placement.Pt> Points { get; } = new List<Placement.Pt>();
        public bool Closed { get; set; }
    }

    /// <summary>Нарушение СПП/ПУЭ.</summary>
    public sealed class ProximityHit
    {
        public GeoShape Shape { get; set; }
        public DistanceNorm Norm { get; set; }
        /// <summary>Дистанция, м. При расчёте по точкам это дистанция до оси,
        /// уменьшенная на ширину поверхности.</summary>
        public double DistanceM { get; set; }
        /// <summary>Дистанция от оси DXF, м.</summary>
        public double AxisM { get; set; }
        /// <summary>Растяжка по ходу трассы: столько погонных метров пересекает
        /// полоса, в которой норма не выдержана, а не отдельная точка.</summary>
        public double StretchM { get; set; }
        public Placement.Pt At { get; set; }
        public Placement.Pt Near { get; set; }
        public ProximityLevel Level { get; set; }

        /// <summary>Номер точки, у которой найдено сближение.</summary>
        public string PointId { get; set; } = "";

        /// <summary>
        /// Norm must be set. With NormM 10 and ReducedM 5, a Reduced hit reads "Сближение 10 м
        /// («при соблюдении расстояний» — 5 м) …".
        /// </summary>
        public string LevelText => Level == ProximityLevel.Reduced
            ? $"Сближение {F(Norm.NormM)} м " +
              $"(«при соблюдении расстояний» — {F(Norm.ReducedM ?? 0)} м) " +
              Norm.ReducedCondition
            : $"Сближение {F(Norm.NormM)} м" +
              (Norm.ReducedM is double r ? $" из {F(r)} м" : "") +
              " возможных (узкая стеснённость, прочерк разрешает)";

        /// <summary>
        /// Uses Russian formatting with at most two decimals, so 2.5 prints as "2,5" and 3.0 prints
        /// as "3".
        /// </summary>
        public static string F(double v) => v.ToString("0.##",
            System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
    }

    /// <summary>Расчёт сближений линейной части с объектами подложки.</summary>
    public static class Proximity
    {
        /// <summary>Расстояние от точки до ломаной (закрытой или открытой).</summary>
        public static double Distance(Placement.Pt p, IReadOnlyList<Placement.Pt> line,
            bool closed, out Placement.Pt nearest)
        {
            // An empty line returns double.MaxValue, so it never counts as closer than a norm;
            // nearest then falls back to p itself.
            nearest = line.Count > 0 ? line[0] : p;
            if (line.Count == 0) return double.MaxValue;
            if (line.Count == 1) return p.DistanceTo(line[0]);

            double best = double.MaxValue;
            // A closed line gets one extra segment, from the last vertex back to the first, via
            // the modulo on the next line.
            int segs = closed ? line.Count : line.Count - 1;
            for (int i = 0; i < segs; i++)
            {
                var a = line[i];
                var b = line[(i + 1) % line.Count];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double len2 = dx * dx + dy * dy;
                // t is the projection of p onto the segment, clamped to [0,1]; a zero-length
                // segment uses its start point. Example: a=(0,0), b=(10,0), p=(4,3) gives t=0.4,
                // q=(4,0), d=3. For p=(12,1), t=1.2 is clamped to 1, so q=(10,0) and d=√5.
                double t = len2 < 1e-18
                    ? 0
                    : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
                var q = Placement.Pt.Lerp(a, b, t);
                double d = q.DistanceTo(p);
                if (d < best) { best = d; nearest = q; }
            }
            return best;
        }

        /// <summary>Пересечения двух ломаных (для отчёта о столкновениях).</summary>
        public static List<Placement.Pt> Intersections(
            IReadOnlyList<Placement.Pt> a, IReadOnlyList<Placement.Pt> b,
            bool bClosed)
        {
            var res = new List<Placement.Pt>();
            // The first polyline is always treated as open; only the second can be closed.
            int bn = bClosed ? b.Count : b.Count - 1;
            for (int i = 0; i < a.Count - 1; i++)
                for (int j = 0; j < bn; j++)
                {
                    var p1 = a[i]; var p2 = a[i + 1];
                    var p3 = b[j]; var p4 = b[(j + 1) % b.Count];
                    double d1 = p2.X - p1.X, d2 = p2.Y - p1.Y;
                    double d3 = p4.X - p3.X, d4 = p4.Y - p3.Y;
                    // den is the 2D cross product of the two directions. Near zero means the
                    // segments are parallel or collinear, and no point is reported for them.
                    double den = d1 * d4 - d2 * d3;
                    if (Math.Abs(den) < 1e-12) continue;
                    // t is the position along a's segment and u the position along b's segment.
                    // The 1e-9 slack keeps touches exactly at segment ends, and the point is
                    // placed on a at t.
                    double t = ((p3.X - p1.X) * d4 - (p3.Y - p1.Y) * d3) / den;
                    double u = ((p3.X - p1.X) * d2 - (p3.Y - p1.Y) * d1) / den;
                    if (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9) continue;
                    res.Add(Placement.Pt.Lerp(p1, p2, t));
                }
            return res;
        }

        /// <summary>Точки примитива с заданным шагом вдоль него.</summary>
        static IEnumerable<Placement.Pt> Sample(GeoShape s, double step)
        {
            // A single-point shape yields itself. Callers skip shapes with no points, because an
            // empty open shape would index pts[-1] below.
            var pts = s.Points;
            if (pts.Count == 1) { yield return pts[0]; yield break; }

            int segs = s.Closed ? pts.Count : pts.Count - 1;
            for (int i = 0; i < segs; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % pts.Count];
                // Each segment is split into ceil(length/step) parts, at least one, and only the
                // start of each part is yielded, so shared vertices appear once. Example: length
                // 1.2 with step 0.5 gives n=3 and t = 0, 1/3, 2/3.
                var n = Math.Max(1, (int)Math.Ceiling(a.DistanceTo(b) / step));
                for (int k = 0; k < n; k++) yield return Placement.Pt.Lerp(a, b, (double)k / n);
            }
            // An open shape's final vertex is never a segment start, so it is added separately.
            if (!s.Closed) yield return pts[pts.Count - 1];
        }

        /// <summary>
        /// With NormM 10 and ReducedM 5, d=7 is Reduced and d=3 is a Violation. Without a ReducedM
        /// every hit is a Violation.
        /// </summary>
        static ProximityLevel Level(double d, DistanceNorm norm) =>
            norm.ReducedM is double r && d >= r - 1e-9
                ? ProximityLevel.Reduced
                : ProximityLevel.Violation;

        /// <summary>По ходу трассы: примитив шагается мелко, а идущие подряд
        /// попадания сливаются в один участок; дистанция — по самой близкой
        /// точке, она и нормируется.</summary>
        public static List<ProximityHit> AlongLine(
            IReadOnlyList<Placement.Pt> line, IEnumerable<GeoShape> shapes,
            Func<GeoKind, DistanceNorm> norm, double stepM = 0.5)
        {
            var hits = new List<ProximityHit>();
            // A route needs at least one segment to measure against.
            if (line.Count < 2) return hits;

            foreach (var s in shapes)
            {
                if (s.Kind.IsNone) continue;
                var n = norm(s.Kind);
                if (n is null || s.Points.Count == 0) continue;

                // Точки пересечения трассы с примитивом — по ним нельзя мерить
                // расстояние, как нельзя мерить расстояние трубы от своей оси.
                var crossings = s.Points.Count > 1
                    ? Intersections(line, s.Points, s.Closed)
                    : new List<Placement.Pt>();

                ProximityHit run = null;
                int count = 0;
                // Samples within NormM+1 of any crossing are dropped. For example, NormM 10
                // ignores everything within 11 m of the point where the route crosses the shape.
                double skip = n.NormM + 1;

                // Closes the current run. The stretch is count × step with a minimum of one step,
                // and a point shape gets 0.
                void Close()
                {
                    if (run == null) return;
                    run.StretchM = s.Points.Count > 1
                        ? Math.Max(stepM, count * stepM)
                        : 0;
                    hits.Add(run);
                    run = null; count = 0;
                }

                foreach (var p in Sample(s, stepM))
                {
                    double d = Distance(p, line, false, out var near);
                    bool crossing = crossings.Any(c => c.DistanceTo(p) <= skip);
                    // A sample at or beyond the norm, or near a crossing, ends the current run.
                    if (crossing || d >= n.NormM - 1e-9) { Close(); continue; }

                    count++;
                    // The run's hit is replaced whenever a closer sample appears, so it ends up at
                    // the closest sample. count keeps growing across these replacements.
                    if (run == null || d < run.DistanceM)
                        run = new ProximityHit
                        {
                            Shape = s,
                            Norm = n,
                            DistanceM = d,
                            At = p,
                            Near = near,
                            Level = Level(d, n)
                        };
                }
                // Flushes a run that lasts to the last sample of the shape.
                Close();
            }
            return hits;
        }

        /// <summary>Нумерованные точки: проверяются только они, с их номерами.</summary>
        public static List<ProximityHit> AtPoints(
            IReadOnlyList<(string, Placement.Pt)> points,
            IEnumerable<GeoShape> shapes, Func<GeoKind, DistanceNorm> norm,
            Func<string, double> surface = null)
        {
            var hits = new List<ProximityHit>();
            // The shapes are materialised once because they are enumerated again for every point.
            var list = shapes.ToList();
            foreach (var (id, raw) in points)
            {
                foreach (var s in list)
                {
                    if (s.Kind.IsNone) continue;
                    var n = norm(s.Kind);
                    if (n is null || s.Points.Count == 0) continue;

                    // The surface width for the point's id is subtracted from the axis distance
                    // and clamped at zero. Example: axis 3.2 and surface 0.5 give 2.7. At is the
                    // nearest spot on the shape; Near is the route point.
                    double axis = Distance(raw, s.Points, s.Closed, out var near);
                    double d = Math.Max(0,
                        axis - (surface != null ? surface(id) : 0));
                    // A point at or beyond the norm produces no hit for that shape.
                    if (d >= n.NormM - 1e-9) continue;
                    hits.Add(new ProximityHit
                    {
                        Shape = s,
                        Norm = n,
                        DistanceM = d,
                        AxisM = axis,
                        At = near,
                        Near = raw,
                        PointId = id,
                        Level = Level(d, n)
                    });
                }
            }
            return hits;
        }
    }
}
