using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement;

/// <summary>A 2D point in whatever planar units the caller uses, so distance and span spacing
/// come out in the same units.</summary>
public readonly struct Pt
{
    public Pt(double x, double y) { X = x; Y = y; }
    public double X { get; }
    public double Y { get; }

    public double DistanceTo(Pt o) => Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y));

    /// <summary>A point the given fraction of the way from <paramref name="a"/> to
    /// <paramref name="b"/> — used to drop equally spaced poles along a straight stretch.</summary>
    public static Pt Lerp(Pt a, Pt b, double t) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
}

/// <summary>One pole of the planned route.</summary>
public sealed class PlacedPole
{
    public Pt Point { get; set; }
    public PoleRole Role { get; set; }
    public bool IsVertex { get; set; }
    /// <summary>|turn| at this vertex in degrees; 0 for a generated (mid-stretch or end) pole.</summary>
    public double TurnAngleDeg { get; set; }
    /// <summary>Angle of the transverse strut, radians counter-clockwise from the positive X axis —
    /// see <see cref="RoutePlacer.StrutDirection"/>. null where no strut direction applies.</summary>
    public double? StrutDirectionRad { get; set; }
    /// <summary>Distance to the next pole in the result; 0 on the last one.</summary>
    public double SpanToNextM { get; set; }

    /// <summary>Chosen support mark, "" if no support is loaded for this position.</summary>
    public string Mark { get; set; } = "";
    public string Number { get; set; } = "";
    /// <summary>Why the support was picked — shown under the headline so the choice is auditable.</summary>
    public string Reason { get; set; } = "";
    public List<string> Warnings { get; } = new();
}

/// <summary>One stretch between two consecutive route vertices.</summary>
public sealed class PlacementStretch
{
    public int FromPole { get; set; }
    public int ToPole { get; set; }
    public double LengthM { get; set; }
    /// <summary>How many equal spans the straight stretch was split into.</summary>
    public int Spans { get; set; }
    /// <summary>Maximum span of the section carrying this stretch (m).</summary>
    public double MaxSpanM { get; set; }
}

public sealed class PlacementSettings
{
    public int Circuits { get; set; } = 1;
    public string PostCode { get; set; } = "";
    /// <summary>Default maximum span (m) — used where SegmentMaxSpanM has no entry for a segment.</summary>
    public double MaxSpanM { get; set; }
    /// <summary>Per-route-segment maximum span (m), parallel positionally to the route vertex pairs
    /// (vertex i -> i+1). A null or shorter list falls back to MaxSpanM.</summary>
    public IReadOnlyList<double> SegmentMaxSpanM { get; set; }
    /// <summary>A vertex deflecting no more than this still gets a tangent support.</summary>
    public double StraightToleranceDeg { get; set; } = 1.0;
    public bool PlaceStartPole { get; set; } = true;
    public bool PlaceEndPole { get; set; } = true;
    /// <summary>The route's first vertex is an existing pole: no pole is placed there, the second
    /// vertex gets the end pole, and the first stretch is neither split nor listed.</summary>
    public bool SourceStart { get; set; }
    /// <summary>With <see cref="SourceStart"/>, the end pole at the second vertex takes the slack
    /// anchor support where one is available.</summary>
    public bool SlackStart { get; set; }
    public int FirstNumber { get; set; } = 1;
    public string NumberPrefix { get; set; } = "";
    public string NumberSuffix { get; set; } = "";
}

public sealed class PlacementResult
{
    public List<PlacedPole> Poles { get; } = new();
    public List<string> Warnings { get; } = new();
    /// <summary>One entry per route stretch, with its length and span count.</summary>
    public List<PlacementStretch> Stretches { get; } = new();
}

/// <summary>
/// Walks a digitised route and drops a support at every point where the drawing needs one: end
/// poles at the route's ends, a pole at every interior vertex whose turn angle decides the support
/// (tangent, angle-intermediate or anchor), and wherever the distance between two supports would
/// exceed the maximal span of their segment, as many poles as it takes at equal distances.
///
/// Knows nothing about the file store, the desktop surface, or export: the route arrives as
/// coordinates and the poles it produces are ordinary values.
/// </summary>
public static class RoutePlacer
{
    /// <summary>Two draughted vertices this close together are the same joint split in two.</summary>
    private const double CoincidentM = 0.01;

    /// <summary>Lay the route's poles. At least two distinct points are needed.</summary>
    public static PlacementResult Place(IReadOnlyList<Pt> routeVertices, PlacementSettings s, ReferenceData reference)
    {
        // The span limit must be positive because spans are counted by dividing a stretch length
        // by it; zero would divide to infinity and a negative value would give a negative count.
        if (s.MaxSpanM <= 0)
            throw new ArgumentException("Maximální rozpětí je povinný příkaz Sloupkovaní a musí být kladný.");

        // Segment i runs from input vertex i to i+1; de-duplicated segments are mapped back to
        // the input segment ending at their end vertex.
        double SegmentSpan(int segment) =>
            s.SegmentMaxSpanM is not null && segment < s.SegmentMaxSpanM.Count
                ? s.SegmentMaxSpanM[segment]
                : s.MaxSpanM;

        var result = new PlacementResult();

        var points = new List<Pt>();
        var sourceIndex = new List<int>();
        int inputIndex = -1;
        foreach (var p in routeVertices)
        {
            inputIndex++;
            // Only consecutive points are compared, so a route that returns to an earlier vertex
            // is kept; the later of two coincident points is the one skipped.
            if (points.Count > 0 && points[points.Count - 1].DistanceTo(p) < CoincidentM)
            {
                result.Warnings.Add("Dva po sobě jdoucí body trasy se překrývají — první z nich se neuvažuje.");
                continue;
            }
            points.Add(p);
            sourceIndex.Add(inputIndex);
        }
        // Checked after de-duplication, so two input points closer than CoincidentM also fail
        // here.
        if (points.Count < 2)
            throw new ArgumentException("Pro navržení podpěr je třeba mít nejméně dva různé body.");

        var segSpan = Enumerable.Range(0, points.Count - 1).Select(i => SegmentSpan(sourceIndex[i + 1] - 1)).ToList();
        // -1 marks a vertex that got no pole, such as a source-start first vertex or an end where
        // PlaceStartPole or PlaceEndPole is off; stretches then carry -1 as their pole index.
        var vertexPole = Enumerable.Repeat(-1, points.Count).ToArray();
        var spansOnSegment = new int[points.Count];   // the count the stretch FROM point i was laid in

        var admExcav = reference.FindSupport(SupportAssortment.MechanicalDeadEndForExcavation, s.Circuits, s.PostCode);
        var tangent = reference.FindSupport(SupportAssortment.Tangent, s.Circuits, s.PostCode);
        var angleInter = reference.FindSupport(SupportAssortment.AngleIntermediate, s.Circuits, s.PostCode);
        var anchor = reference.FindSupport(SupportAssortment.Anchor, s.Circuits, s.PostCode);
        // With no angle-intermediate or anchor support loaded the limit is 0, so every turn above
        // the straight tolerance falls through to the later branches.
        double angleInterMax = angleInter?.MaxLineAngleDeg ?? 0;
        double anchorMax = anchor?.MaxLineAngleDeg ?? 0;

        for (int i = 0; i < points.Count; i++)
        {
            bool first = i == 0;
            bool last = i == points.Count - 1;
            bool sourceStart = s.SourceStart && i == 1;
            // With SourceStart, vertex 0 gets no pole at all, even as an interior fallback.
            if (!first || !s.SourceStart)   // a source-start route places no pole on its first vertex
            {
                if ((first && s.PlaceStartPole) || (last && s.PlaceEndPole) || sourceStart)
                {
                    // A slack anchor is never used when the second vertex is also the last, so a
                    // two-point source-start route always takes the ordinary end support.
                    bool slack = sourceStart && !last && s.SlackStart
                        && reference.FindSupport(SupportAssortment.SlackAnchor, s.Circuits, s.PostCode) is not null;
                    var pole = new PlacedPole { Point = points[i], Role = PoleRole.End, IsVertex = true,
                        Reason = slack
                            ? "Koncová podpěra volnosti — zakončení VN vedení"
                            : sourceStart && !last ? "Koncová podpěra zřizovaného vedení"
                            : first ? "Prvotní koncová podpěra" : "Koncová podpěra zřizovaného vedení" };
                    if (slack)
                        AssignStrut(pole, reference.FindSupport(SupportAssortment.SlackAnchor, s.Circuits, s.PostCode),
                                    "není sestavená tabulka s údaji o podpěře volnosti",
                                    s, points[i + 1], null);
                    else
                        AssignStrut(pole, admExcav, "není sestavená tabulky z technických podmínek (příloha 19 nebo 1)",
                                    s, first || sourceStart && !last ? points[i + 1] : points[i - 1], null);
                    // Recorded before Add, so the value equals the pole's index in result.Poles.
                    vertexPole[i] = result.Poles.Count;
                    result.Poles.Add(pole);
                }
                else if (!first && !last)
                {
                    // An interior vertex.
                    double turn = TurnAngleDeg(points[i - 1], points[i], points[i + 1]);
                    var pole = new PlacedPole { Point = points[i], IsVertex = true, TurnAngleDeg = turn };
                    pole.Reason = turn > s.StraightToleranceDeg
                        ? "Lomový bod trasy s odklonem " + Deg(turn) + " — musí tam stát podpěra"
                        : "Lomový bod trasy téměř v přímce";

                    // Turns at or below the tolerance are treated as straight even when an angle
                    // support exists.
                    if (turn <= s.StraightToleranceDeg)
                    {
                        pole.Role = PoleRole.Intermediate;
                        pole.TurnAngleDeg = turn;
                        AssignStrut(pole, tangent, "žádný podklad nemá sestaven pro tuto třídu vodičů a počet obvodů", s, points[i - 1], points[i + 1]);
                    }
                    else if (angleInter != null && turn <= angleInterMax)
                    {
                        pole.Role = PoleRole.AngleIntermediate;
                        AssignStrut(pole, angleInter, "žádný podklad nemá sestaven pro tuto třídu vodičů a počet obvodů", s, points[i - 1], points[i + 1]);
                    }
                    else if (anchor == null && angleInter != null)
                    {
                        pole.Role = PoleRole.AngleIntermediate;
                        AssignStrut(pole, angleInter, "žádný podklad nemá sestaven pro tuto třídu vodičů a počet obvodů", s, points[i - 1], points[i + 1]);
                        pole.Warnings.Add($"Úhel {Deg(turn)} by vyžadoval použít podpěru úhlovou — ta se na stejném druhu lesní cesty " +
                                          $"podle Tab. 6 přikazuje až od {Deg(angleInterMax)}; proto se poloha uvažuje jako tangenciální. " +
                                          $"Prosím, ověřte, zda podpěra unese zatížení ({angleInter.Mark}, {angleInter.Source}, {s.Circuits} obvod).");
                    }
                    else
                    {
                        pole.Role = PoleRole.AngleAnchor;
                        AssignStrut(pole, anchor, "žádný podklad nemá sestaven pro tuto třídu vodičů a počet obvodů", s, points[i - 1], points[i + 1]);
                        // No over-limit warning is added when the anchor is missing; AssignStrut
                        // already warns about that.
                        if (anchor != null && turn > anchorMax)
                            pole.Warnings.Add($"Úhel {Deg(turn)} je větší než největší úhel, který se ve Sborníku typizovaných staveb " +
                                              $"u tohoto typu vodičů a únosnosti podpěry ({Deg(anchorMax)}) připouští. Prosím, ověřte, " +
                                              $"zda podpěra ({anchor.Mark}, {anchor.Source}) unese zatížení.");
                    }
                    vertexPole[i] = result.Poles.Count;
                    result.Poles.Add(pole);
                }
            }
            // The last vertex has no outgoing stretch, so no intermediate poles are laid after it.
            if (last) break;

            double L = points[i].DistanceTo(points[i + 1]);
            double maxSpan = segSpan[i];
            // The source stretch is never split. The 1e-9 guards against rounding: 100 m with a 50
            // m limit gives 2 spans, not 3, even if L/maxSpan comes out as 2.0000000001.
            int sourceSpans = s.SourceStart && i == 0
                ? 1
                : Math.Max(1, (int)Math.Ceiling(L / maxSpan - 1e-9));
            spansOnSegment[i] = sourceSpans;

            // k runs 1..n-1, so n spans add n-1 poles. For 130 m at 50 m, n = 3 and poles fall at
            // 43.3 m and 86.7 m from the start.
            for (int k = 1; k < sourceSpans; k++)
            {
                // Intermediate poles are added right after the stretch's start vertex pole, so
                // result.Poles stays in route order.
                var pole = new PlacedPole { Point = Pt.Lerp(points[i], points[i + 1], k / (double)sourceSpans) };
                pole.Role = PoleRole.Intermediate;
                pole.Reason = $"Po trase {Num(L)} m jsou podpěry nejvýše {Num(maxSpan)} m od sebe (S. 9) — " +
                              $"rozpětí {sourceSpans} × {Num(L / sourceSpans)} m; podpěry jsou rozmístěny na vodorovné rovině.";
                AssignStrut(pole, tangent, "žádný podklad nemá sestaven pro tuto třídu vodičů a počet obvodů", s, points[i], points[i + 1]);
                result.Poles.Add(pole);
            }
        }

        for (int i = 0; i < points.Count - 1; i++)
        {
            if (s.SourceStart && i == 0) continue;
            result.Stretches.Add(new PlacementStretch {
                FromPole = vertexPole[i], ToPole = vertexPole[i + 1],
                LengthM = points[i].DistanceTo(points[i + 1]), Spans = spansOnSegment[i],
                MaxSpanM = segSpan[i] });
        }

        for (int i = 0; i < result.Poles.Count; i++)
        {
            // Numbers follow list order, which is route order, starting at FirstNumber with no
            // gaps.
            result.Poles[i].Number = s.NumberPrefix + (s.FirstNumber + i).ToString(CultureInfo.InvariantCulture) + s.NumberSuffix;
            result.Poles[i].SpanToNextM = i < result.Poles.Count - 1
                ? result.Poles[i].Point.DistanceTo(result.Poles[i + 1].Point) : 0;
        }
        return result;
    }

    /// <summary>How far the route turns at <paramref name="vertex"/>, in degrees (0 = straight
    /// on, 90 = right angle), without sign.</summary>
    public static double TurnAngleDeg(Pt before, Pt vertex, Pt after)
    {
        // Incoming and outgoing direction vectors. atan2(cross, dot) gives the signed angle
        // between them in (-180, 180], and Abs drops the side of the turn.
        double inX = vertex.X - before.X, inY = vertex.Y - before.Y;
        double outX = after.X - vertex.X, outY = after.Y - vertex.Y;
        double dot = inX * outX + inY * outY;
        double cross = inX * outY - inY * outX;
        double deg = Math.Abs(Math.Atan2(cross, dot)) * 180.0 / Math.PI;
        return deg;
    }

    private static void AssignStrut(PlacedPole p, SupportInfo? support, string missing, PlacementSettings s, Pt prev, Pt? next)
    {
        // With no support the pole keeps Mark "" and a null StrutDirectionRad.
        if (support == null)
            p.Warnings.Add($"Sbírka Příkazů nemá v úkolu sestavenu tabulku podpěry pro „{missing}“ " +
                           $"({s.Circuits} × {s.PostCode}) — zakrslý stožár je zakreslen bez označení a vlastního " +
                           $"směru příčky. Uveďte prosím značku a umístění podpěry, ať se průvodka dá dokončit.");
        else
        {
            p.Mark = support.Mark;
            p.StrutDirectionRad = StrutDirection(support.StrutPlacement, p.Point, prev, next);
        }
    }

    /// <summary>Which way a transverse strut on this pole points, radians counter-clockwise from
    /// the positive X axis.
    ///   Start placements: toward <paramref name="prevOrLine"/>.
    ///   End placements: along the sum of the unit directions to both neighbours (the
    ///   perpendicular of the course where they cancel), one placement taking it as is and the
    ///   other reversed; with no <paramref name="next"/>, toward <paramref name="prevOrLine"/>.
    /// Null for any other placement.
    /// </summary>
    public static double? StrutDirection(string placement, Pt at, Pt prevOrLine, Pt? next)
    {
        // prevOrLine is the neighbour the strut refers to; if it coincides with the pole the
        // vector stays zero and atan2(0, 0) returns 0.
        double dx = prevOrLine.X - at.X, dy = prevOrLine.Y - at.Y;
        Normalize(ref dx, ref dy);

        switch (placement)
        {
            case SupportPlacement.RouteStart:
            case SupportPlacement.TangentialRouteStart:
                return Math.Atan2(dy, dx);

            case SupportPlacement.RouteEnd:
            case SupportPlacement.TangentialRouteEnd:
                if (next is null) return Math.Atan2(dy, dx);
                double ex = next.Value.X - at.X, ey = next.Value.Y - at.Y;
                Normalize(ref ex, ref ey);
                // This is the bisector of the two unit directions, pointing into the inside of the
                // turn. For a 90° corner with neighbours along +X and +Y it is 45°.
                double lx = dx + ex, ly = dy + ey;
                if (Math.Abs(lx) < 1e-9 && Math.Abs(ly) < 1e-9)
                {
                    // A straight line with a pole either side: take the perpendicular of the course.
                    lx = -dy; ly = dx;
                }
                // RouteEnd takes the bisector and TangentialRouteEnd the opposite direction.
                return placement == SupportPlacement.RouteEnd
                    ? Math.Atan2(ly, lx) : Math.Atan2(-ly, -lx);

            default:
                return null;
        }
    }

    private static void Normalize(ref double x, ref double y)
    {
        double L = Math.Sqrt(x * x + y * y);
        // A zero vector is left as zero instead of being divided by zero.
        if (L > 0) { x /= L; y /= L; }
    }

    /// <summary>
    /// The ru-RU culture prints a decimal comma, for example 12,5°.
    /// </summary>
    private static string Deg(double deg) => deg.ToString("0.#°", CultureInfo.GetCultureInfo("ru-RU"));
    private static string Num(double m) => m.ToString("0.#", CultureInfo.GetCultureInfo("ru-RU"));
}
