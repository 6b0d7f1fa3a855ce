/*
 * Static calculations for a cable line route. SlackPercent clamps the slack percentage and
 * OrderLengthM derives the length to order. Joints and Place count and position joints along the
 * route. JointsPerKmCheck, BendIssues and TurnsCheck compare the route's joints, vertex turns and
 * arc radii against a KlNorms object, and Fillet rounds sharp vertices with arcs. A route is a
 * list of RouteVertex points with bulges: Side gives a chord direction and Kink adds the
 * neighbouring bulges to get the turn at a vertex, and every check treats turns under 2 degrees as
 * straight. Nothing is kept between calls except a culture used to format numbers in messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Kl;

/// <summary>
/// Raschyoty kabel'noy linii: zapas trassy, dlina zakaza, chislo muft i mesto kazhdoy, proverki povorotov.
/// </summary>
public static class CableLinePlanner
{
    /// <summary>
    /// Culture looked up once by a name from the string table; it is used only to format numbers
    /// inside warning texts.
    /// </summary>
    static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());

    /// <summary>Zapas: zaproshennyy v predelah normativnogo diapazona, inache minimum.</summary>
    public static double SlackPercent(KlNorms n, double? wanted)
        => wanted is { } w ? Math.Max(n.SlackPercentFrom, Math.Min(n.SlackPercentTo, w)) : n.SlackPercentFrom;

    /// <summary>Dlina zakaza: trassa s zapasom + dva kontsa na kazhduyu muftu.</summary>
    public static double OrderLengthM(double routeM, double slackPercent, int joints, double endReserveM, int parallel = 1)
        => (routeM * (1 + slackPercent / 100) + 2 * joints * endReserveM) * Math.Max(1, parallel);

    /// <summary>Ravnye otrezki po stroitel'noy dline.</summary>
    public static List<JointPlan> Joints(double routeM, double slackPercent, double? constructionLengthM, out string warning)
    {
        // The warning keeps this table default and is replaced only when the construction length
        // is missing.
        warning = CoreStringTable.C();
        var result = new List<JointPlan>();
        // A null, zero or negative construction length cannot split the route, so no joints are
        // planned and the caller gets the warning instead.
        if (constructionLengthM is null or <= 0)
        {
            warning = CoreStringTable.Pe();
            return result;
        }

        // Pieces = ceiling of route-with-slack over construction length, and joints = pieces - 1.
        // The 1e-9 stops an exact multiple from rounding up into an extra piece. Example: 1000 m
        // with 5 % slack over 500 m gives 1050 / 500 = 2.1, ceiling 3, so 2 joints.
        var joints = (int)Math.Ceiling(routeM * (1 + slackPercent / 100) / constructionLengthM.Value - 1e-9) - 1;
        if (joints <= 0)
            return result;

        // Joints split the bare route, without slack, into joints + 1 equal pieces; for the
        // example above 1000 / 3 puts them at about 333.3 m and 666.7 m.
        var piece = routeM / (joints + 1);
        for (var i = 1; i <= joints; i++)
            result.Add(new JointPlan { Number = i, AtM = piece * i });
        return result;
    }

    /// <summary>
    /// Rasstanovka muft s shagom 0,25 m vokrug ravnomernoy tochki: <paramref name="ok"/> govorit, mozhno li
    /// postavit' muftu v etoy tochke trassy. Esli podkhodyashchey tochki net, mufta stavitsya v tsentr,
    /// a ee nomer zapisyvaetsya v <paramref name="misplaced"/>.
    /// </summary>
    public static List<JointPlan> Place(double lengthM, int count, double maxPieceM, Func<double, bool> ok,
                                        ref List<int> misplaced)
    {
        // The caller's list is replaced rather than appended to, so it holds only joint numbers
        // from this call.
        misplaced = new List<int>();
        var result = new List<JointPlan>();
        var previous = 0.0;
        for (var number = 1; number <= count; number++)
        {
            // After joint number, count - number + 1 pieces remain and must cover the rest of the
            // line, each no longer than maxPieceM. Example: 1000 m, 2 joints and 400 m max give
            // joint 1 a lower bound of 1000 - 2 * 400 = 200 m and an upper bound of min(400,
            // 999.75) = 400 m.
            var left = Math.Max(previous + 0.25, lengthM - (count - number + 1) * maxPieceM);
            var right = Math.Min(previous + maxPieceM, lengthM - 0.25);
            // Equal-spacing target, here 1000 * 1 / 3 ≈ 333.3 m, inside the 200..400 window.
            var ideal = lengthM * number / (count + 1);
            // Pustoe okno: berem ves' ostatok trassy posle predydushchey mufty.
            if (left > right)
            {
                // When the limits conflict, the max-piece rule is dropped and only the 0.25 m gaps
                // after the previous joint and before the end are kept; right is raised to left if
                // even those overlap.
                left = previous + 0.25;
                right = Math.Max(left, lengthM - 0.25);
            }
            var center = Math.Max(left, Math.Min(right, ideal));

            double? found = null;
            // Search outward from the clamped center in 0.25 m steps, trying center - step before
            // center + step, so at equal distance the earlier point wins. The loop stops at the
            // first accepted point or when both sides leave the window, and the 1e-9 lets the
            // window edges themselves be tried.
            for (var step = 0.0; found is null && (center - step >= left - 1e-9 || center + step <= right + 1e-9); step += 0.25)
            {
                if (center - step >= left - 1e-9 && ok(center - step)) found = center - step;
                else if (step > 0 && center + step <= right + 1e-9 && ok(center + step)) found = center + step;
            }

            // With no accepted point the joint still goes to the center and its number is
            // reported, so the result has one entry for each number from 1 to count.
            if (found is null)
            {
                found = center;
                misplaced.Add(number);
            }
            result.Add(new JointPlan { Number = number, AtM = found.Value });
            // The next joint's window is built from this position, even when it is a fallback
            // center.
            previous = found.Value;
        }
        return result;
    }

    /// <summary>Preduprezhdenie o prevyshenii chisla muft na km trassy; null, esli normy net ili ona soblyudena.</summary>
    public static string? JointsPerKmCheck(KlNorms n, int joints, double routeM, int cores, int sectionMm2)
    {
        // A non-positive route would make the per-km rate divide by zero, so no check is made.
        if (routeM <= 0) return null;
        // The norm row key depends on the cable: one key for single-core cables, and for
        // multi-core one key up to 95 mm² and another above.
        var key = cores == 1 ? CoreStringTable.PG() : sectionMm2 <= 95 ? CoreStringTable.Pf() : CoreStringTable.PF();
        // The first row whose label contains the key gives the limit; with no match,
        // FirstOrDefault yields a default tuple with a null label and the check is skipped.
        var limit = n.JointsPerKm.FirstOrDefault(r => r.Item1.Contains(key));
        if (limit.Item1 is null) return null;
        // Joints per kilometre: 3 joints on 1500 m give 3 / 1.5 = 2.
        var actual = joints / (routeM / 1000d);
        return !(actual > limit.Item2 + 1e-9)
            ? null
            : string.Format(CoreStringTable.Pg(), actual.ToString(CoreStringTable.G(), Ru),
                            limit.Item2,
                            limit.Item1,
                            n.Document);
    }

    /// <summary>
    /// Povoroty trassy: ugly v vershinakh i dugi segmentov polilinii, radius kotorykh men'she dopustimogo.
    /// </summary>
    public static List<BendIssue> BendIssues(IReadOnlyList<RouteVertex> v, double? minRadiusM, string cableText)
    {
        var result = new List<BendIssue>();
        // First pass covers interior vertices only, since a turn needs a segment on each side;
        // every turn of 2 degrees or more is reported, with the minimum radius attached when one
        // is known.
        for (var i = 1; i < v.Count - 1; i++)
        {
            var kink = Math.Abs(Kink(v, i)) * 180 / Math.PI;
            if (kink < 2) continue;
            if (minRadiusM is not { } need)
                result.Add(new BendIssue
                {
                    VertexIndex = i,
                    TurnDeg = kink,
                    Text = string.Format(CoreStringTable.PH(), kink.ToString(CoreStringTable.H(), Ru), i + 1, cableText),
                });
            else
                result.Add(new BendIssue
                {
                    VertexIndex = i,
                    TurnDeg = kink,
                    MinRadiusM = need,
                    Text = string.Format(CoreStringTable.Ph(), kink.ToString(CoreStringTable.H(), Ru), i + 1, cableText,
                                         need.ToString(CoreStringTable.eo(), Ru)),
                });
        }

        for (var i = 0; i < v.Count - 1; i++)
        {
            var b = Math.Abs(v[i].Bulge);
            if (b <= 1e-9) continue;
            // The included arc angle is 4 * atan(b) and the radius is chord * (1 + b²) / (4b).
            // Example: bulge 1 on a 10 m chord is a 180 degree half circle of radius 10 * 2 / 4 =
            // 5 m.
            var turn = 4 * Math.Atan(b) * 180 / Math.PI;
            var radius = Math.Sqrt(Math.Pow(v[i + 1].X - v[i].X, 2) + Math.Pow(v[i + 1].Y - v[i].Y, 2))
                         * (1 + b * b) / (4 * b);
            // Without a minimum radius every arc is reported; with one, only tighter arcs are.
            // Each issue is tied to the arc's end vertex, shown 1-based in the text.
            if (minRadiusM is not { } need)
                result.Add(new BendIssue
                {
                    VertexIndex = i + 1,
                    TurnDeg = turn,
                    ActualRadiusM = radius,
                    Text = string.Format(CoreStringTable.PI(), radius.ToString(CoreStringTable.eo(), Ru), i + 2, cableText),
                });
            else if (radius < need - 1e-9)
                result.Add(new BendIssue
                {
                    VertexIndex = i + 1,
                    TurnDeg = turn,
                    ActualRadiusM = radius,
                    MinRadiusM = need,
                    Text = string.Format(CoreStringTable.Pi(), radius.ToString(CoreStringTable.eo(), Ru), i + 2,
                                         need.ToString(CoreStringTable.eo(), Ru), cableText),
                });
        }
        // OrderBy is stable, so at the same vertex a corner issue stays ahead of an arc issue.
        return result.OrderBy(x => x.VertexIndex).ToList();
    }

    /// <summary>
    /// Chord direction from vertex i to i + 1 in radians. Kink takes 2 * atan(bulge) off segment
    /// i's chord for the outgoing tangent and adds it to segment i - 1's chord for the incoming
    /// one. For straight segments (0,0), (10,0), (10,10) it gives π/2.
    /// </summary>
    static double Side(IReadOnlyList<RouteVertex> b, int i)
        => Math.Atan2(b[i + 1].Y - b[i].Y, b[i + 1].X - b[i].X);

    /// <summary>Ugol povorota v vershine s uchetom dug sosednikh segmentov.</summary>
    public static double Kink(IReadOnlyList<RouteVertex> v, int i)
        => Norm(Side(v, i) - 2 * Math.Atan(v[i].Bulge) - (Side(v, i - 1) + 2 * Math.Atan(v[i - 1].Bulge)));

    /// <summary>
    /// Wraps an angle into -π..π by whole turns, so equal left and right turns differ only in sign;
    /// 3π/2 becomes -π/2.
    /// </summary>
    static double Norm(double a)
    {
        while (a > Math.PI) a -= 2 * Math.PI;
        while (a < -Math.PI) a += 2 * Math.PI;
        return a;
    }

    /// <summary>
    /// Skruglenie uglov trassy dugami radiusa <paramref name="radiusM"/> (b = tan(ugol/4)).
    /// Skruglennye vershiny - v <paramref name="done"/>, nepodkhodyashchie - v <paramref name="skipped"/>.
    /// </summary>
    public static List<RouteVertex> Fillet(IReadOnlyList<RouteVertex> v, double radiusM,
        out List<int> done, out List<int> skipped, ICollection<int>? only = null)
    {
        var n = v.Count;
        done = []; skipped = [];
        // cut is the distance trimmed from the vertex along both adjacent segments (0 keeps the
        // vertex), turn the signed turn angle, and rounding marks turns of 2 degrees or more.
        var cut = new double[n];
        var turn = new double[n];
        var rounding = new bool[n];

        // All turns are found before any cut is chosen, because each cut depends on whether its
        // neighbours are rounded too.
        for (var i = 1; i < n - 1; i++)
        {
            var kink = Kink(v, i);
            if (Math.Abs(kink) * 180 / Math.PI < 2) continue;
            rounding[i] = true;
            turn[i] = kink;
        }

        // Otrezok mezhdu dvumya skruglyaemymi vershinami delitsya mezhdu nimi popolam.
        for (var i = 1; i < n - 1; i++)
        {
            if (!rounding[i]) continue;
            var cleanBulges = Math.Abs(v[i - 1].Bulge) <= 1e-9 && Math.Abs(v[i].Bulge) <= 1e-9;
            // The tangent length for radius R across a turn θ is R * tan(θ/2); a 90 degree turn
            // with R = 2 m needs 2 m on each side.
            var need = radiusM * Math.Tan(Math.Abs(turn[i]) / 2);
            // A segment shared with another rounded vertex gives each only half its length, so the
            // two arcs cannot overlap; a 6 m segment then allows 3 m per side.
            var leftDist = Length(i - 1) * (rounding[i - 1] ? 0.5 : 1);
            var rightDist = Length(i) * (rounding[i + 1] ? 0.5 : 1);
            // A vertex is skipped when the radius is not positive, either adjacent segment is an
            // arc, the turn exceeds 175 degrees (where tan(θ/2) grows without bound), a segment is
            // too short, or the vertex is not in only; its cut stays 0.
            if (radiusM <= 0 || !cleanBulges || Math.Abs(turn[i]) * 180 / Math.PI > 175
                || need > leftDist - 1e-6 || need > rightDist - 1e-6
                || only is not null && !only.Contains(i))
                skipped.Add(i);
            else
                cut[i] = need;
        }
        double Length(int i) => Math.Sqrt(Math.Pow(v[i + 1].X - v[i].X, 2) + Math.Pow(v[i + 1].Y - v[i].Y, 2));

        var result = new List<RouteVertex>();
        for (var i = 0; i < n; i++)
        {
            var r = cut[i];
            // Uncut vertices, including the first and last, which are never rounded, are copied
            // with their bulge.
            if (r <= 0) { result.Add(new RouteVertex { X = v[i].X, Y = v[i].Y, Bulge = v[i].Bulge }); continue; }

            // A rounded vertex becomes two points, cut back along the incoming direction and
            // forward along the outgoing one; directions come from the unmodified input route.
            var from = Side(v, i - 1);
            var to = Side(v, i);
            // Duga na ugol turn: bulge = tan(turn/4).
            result.Add(new RouteVertex
            {
                X = v[i].X - r * Math.Cos(from),
                Y = v[i].Y - r * Math.Sin(from),
                Bulge = Math.Tan(turn[i] / 4),
            });
            result.Add(new RouteVertex
            {
                X = v[i].X + r * Math.Cos(to),
                Y = v[i].Y + r * Math.Sin(to),
            });
            // done and skipped hold input indexes, and each done index adds one vertex to the
            // output.
            done.Add(i);
        }
        return result;
    }

    /// <summary>
    /// Chislo povorotov (2 gradusa i bol'she, v vershinakh i dugakh) na odnu stroitel'nuyu dlinu;
    /// preduprezhdenie, esli ono bol'she normy, inache null.
    /// </summary>
    public static string? TurnsCheck(KlNorms n, IReadOnlyList<RouteVertex> v, double routeM, double? constructionLengthM)
    {
        // No check without a positive turn limit (NaN also fails > 0), a positive construction
        // length and a positive route.
        if (!(n.TurnsPerDrumLengthMax > 0) || constructionLengthM is null or <= 0 || routeM <= 0) return null;
        var turns = 0;
        for (var i = 1; i < v.Count - 1; i++)
            if (Math.Abs(Kink(v, i)) * 180 / Math.PI >= 2) turns++;
        // Arcs count when their included angle 4 * atan(|b|) reaches 2 degrees; straight segments
        // give 0 and are left out.
        for (var i = 0; i < v.Count - 1; i++)
        {
            var b = Math.Abs(v[i].Bulge);
            if (4 * Math.Atan(b) * 180 / Math.PI >= 2) turns++;
        }
        // A route shorter than one construction length counts as one drum. Example: 6 turns on
        // 1500 m with 500 m lengths give 3 drums and 2 turns per length, which passes when equal
        // to the limit.
        var drums = Math.Max(1.0, routeM / constructionLengthM.Value);
        var actual = turns / drums;
        return !(actual > n.TurnsPerDrumLengthMax + 1e-9)
            ? null
            : string.Format(CoreStringTable.PJ(), turns, routeM.ToString(CoreStringTable.H(), Ru), n.TurnsPerDrumLengthMax,
                            constructionLengthM.Value.ToString(CoreStringTable.H(), Ru), n.Document);
    }

    /// <summary>Bukva parallel'noy linii: А, Б ...</summary>
    public static string ParallelLetter(int index)
        => index < 0 ? string.Empty : ((char)('А' + index)).ToString();
}
