/*
 * Lays out a horizontal bore profile as a list of (station, elevation) points plus described
 * segments, then checks the result against the ground and against crossings. Build first checks
 * its input and either draws one straight chord or a curved shape: entry chord, entry arc,
 * horizontal run at the bottom level, exit arc and exit chord. It then samples cover along the
 * axis and measures each obstacle's clearance. GroundAt and AxisAt interpolate linearly over the
 * ground and the built axis, and Dist gives distances in the profile plane. SuggestBottomElev uses
 * the same obstacle geometry to propose a bottom level. Any error ends Build early and returns the
 * partly filled result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Kl;

#region Profile

/// <summary>Default numbers for a profile: bend radius, cover depth and soil.</summary>
public sealed class ProfileDefaultNumbers
{
    public double RadiusM { get; set; }
    public string RadiusText { get; set; } = "";
    public double CoverM { get; set; }
    public string CoverSource { get; set; } = "";
    public string Soil { get; set; } = "";
}

/// <summary>What a profile obstacle kind means: above/below the pipe and its standard clearance.</summary>
public sealed class ObstacleKind
{
    public bool Surface { get; set; }
    public string ReducedCondition { get; set; } = "";
    public double? ReducedM { get; set; }
    public double? ClearanceM { get; set; }
    public string Kind { get; set; } = "";
    public string Source { get; set; } = "";
}

public static class BoreProfile
{
    /// <summary>
    /// One degree in radians, the spacing between sampled points on each arc.
    /// </summary>
    const double Step = Math.PI / 180.0;

    /// <summary>
    /// The culture used by F for every number written into messages and segment texts.
    /// </summary>
    static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());

    static string F(double v, string fmt = "0.0#") => v.ToString(fmt, Ru);

    /// <summary>
    /// Multiplies the outer diameter by the known ratio of the smallest circle that holds n equal
    /// circles. For example, 3 pipes of 100 mm give 1 + 2/√3 ≈ 2.155, so 215.5 mm. For 6 and 7
    /// pipes the ratio is 3. Counts above 7 get ratio 0 and return null.
    /// </summary>
    public static double? BundleSizeMm(int pipes, double outerMm)
    {
        if (pipes <= 0 || outerMm <= 0) return null;
        double covering = pipes switch
        {
            1 => 1.0,
            2 => 2.0,
            3 => 1 + 2 / Math.Sqrt(3),
            4 => 1 + Math.Sqrt(2),
            5 => 1 + 1 / Math.Sin(Math.PI / 5),
            6 => 3.0,
            7 => 3.0,
            _ => 0.0,
        };
        return covering > 0 ? covering * outerMm : null;
    }

    /// <summary>
    /// Sorts a copy of the ground points on every call, so they may be given in any order. Stations
    /// before the first point or after the last take that end's elevation. For example, with points
    /// (0, 10) and (10, 12), s = 5 gives 11. With two points at the same station, the later one
    /// wins. Empty ground gives 0.
    /// </summary>
    public static double GroundAt(IReadOnlyList<GroundPoint> ground, double s)
    {
        if (ground.Count == 0) return 0;
        var g = ground.OrderBy(p => p.StationM).ToList();
        if (s <= g[0].StationM) return g[0].ElevM;
        for (int i = 1; i < g.Count; i++)
        {
            if (s <= g[i].StationM)
            {
                double d = g[i].StationM - g[i - 1].StationM;
                return d < 1e-9 ? g[i].ElevM
                    : g[i - 1].ElevM + (g[i].ElevM - g[i - 1].ElevM) * (s - g[i - 1].StationM) / d;
            }
        }
        return g[g.Count - 1].ElevM;
    }

    /// <summary>
    /// Same interpolation as GroundAt but without sorting, so the axis must already be in ascending
    /// station order, as Build adds it.
    /// </summary>
    public static double AxisAt(IReadOnlyList<(double S, double Z)> axis, double s)
    {
        if (axis.Count == 0) return 0;
        if (s <= axis[0].S) return axis[0].Z;
        for (int i = 1; i < axis.Count; i++)
        {
            if (s <= axis[i].S)
            {
                double d = axis[i].S - axis[i - 1].S;
                return d < 1e-12 ? axis[i].Z
                    : axis[i - 1].Z + (axis[i].Z - axis[i - 1].Z) * (s - axis[i - 1].S) / d;
            }
        }
        return axis[axis.Count - 1].Z;
    }

    /// <summary>
    /// Shortest distance from a point to the polyline. Each segment is projected onto with t
    /// clamped to [0, 1], and near-zero segments are treated as their start point. With fewer than
    /// two points no segment is tested and the result is 0. Build passes (station, elevation)
    /// pairs, so this is a distance in the profile plane.
    /// </summary>
    static double Dist(IReadOnlyList<(double X, double Y)> axis, double px, double py)
    {
        double best = double.MaxValue;
        for (int i = 1; i < axis.Count; i++)
        {
            double ax = axis[i - 1].X, ay = axis[i - 1].Y, bx = axis[i].X, by = axis[i].Y;
            double dx = bx - ax, dy = by - ay;
            double l2 = dx * dx + dy * dy;
            double t = l2 < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((px - ax) * dx + (py - ay) * dy) / l2));
            double qx = ax + t * dx - px, qy = ay + t * dy - py;
            best = Math.Min(best, Math.Sqrt(qx * qx + qy * qy));
        }
        return best == double.MaxValue ? 0 : best;
    }

    public static BoreResult Build(BoreInput input)
    {
        var R = new BoreResult();
        double L = input.LengthM;
        if (L <= 0) { R.Errors.Add(CoreStringTable.oK()); return R; }
        if (input.EntryDepthM < 0 || input.ExitDepthM < 0) { R.Errors.Add(CoreStringTable.ok()); return R; }

        // Elevations of the entry and exit points: ground at each end minus the given depth.
        double zen = GroundAt(input.Ground, 0) - input.EntryDepthM;
        double zex = GroundAt(input.Ground, L) - input.ExitDepthM;
        // When the normalized shape matches the oJ table entry, the axis is one straight chord
        // between the ends, and no radius or bottom level is used.
        if (BoreShapes.Normalize(input.Shape) == CoreStringTable.oJ())
        {
            // A straight bore needs both depths strictly positive, while the general check above
            // allows zero.
            if (input.EntryDepthM <= 0 || input.ExitDepthM <= 0) { R.Errors.Add(CoreStringTable.oL()); return R; }

            R.Axis.Add((0, zen));
            R.Axis.Add((L, zex));
            // DL is the true chord length and ph its slope in degrees, whatever the direction. For
            // L = 40 and a 3 m drop, DL ≈ 40.11 and ph ≈ 4.29°.
            double DL = Math.Sqrt(L * L + (zex - zen) * (zex - zen));
            double ph = Math.Atan2(Math.Abs(zex - zen), L) * 180.0 / Math.PI;
            // Slopes under 0.05° use the level wording without an angle.
            R.Segments.Add(new()
            {
                Kind = CoreStringTable.EA(), FromM = 0, ToM = L, LengthM = DL, AngleDeg = ph,
                Text = ph < 0.05
                    ? CoreStringTable.om() + F(DL, CoreStringTable.Nd()) + CoreStringTable.gV()
                    : CoreStringTable.ol() + F(DL, CoreStringTable.Nd()) + CoreStringTable.oM() + F(ph, CoreStringTable.G()) + CoreStringTable.lp(),
            });
            R.LengthM = DL;
            R.MinPlanLengthM = 0;
        }
        else
        {
            // Curved shape: each side goes down from its end to the bottom level, either by a
            // straight chord at the given angle followed by an arc that turns horizontal, or by an
            // arc alone.
            double R_ = input.RadiusM;
            if (R_ <= 0) { R.Errors.Add(CoreStringTable.oN()); return R; }
            if (input.EntryAngleDeg < 0 || input.EntryAngleDeg >= 90 || input.ExitAngleDeg < 0 || input.ExitAngleDeg >= 90)
            { R.Errors.Add(CoreStringTable.on()); return R; }
            double bot = input.BottomElevM;
            // Vertical drops from entry and exit to the bottom. A bottom above either end, beyond
            // 1e-9, is an error.
            double d0 = zen - bot, d1 = zex - bot;
            if (d0 < -1e-9 || d1 < -1e-9)
            {
                R.Errors.Add(CoreStringTable.oO() + F(bot, CoreStringTable.eo()) + CoreStringTable.oo() + (d0 < 0 ? CoreStringTable.op() : CoreStringTable.oP()) + CoreStringTable.oQ() + F(d0 < 0 ? zen : zex, CoreStringTable.eo()) + CoreStringTable.oq());
                return R;
            }

            bool fail = false;
            (double along, double chord, double angle) Side(double dfe, double angleDeg, string which)
            {
                double f = angleDeg * Math.PI / 180.0;
                if (dfe < 1e-9) return (0, 0, 0);
                if (angleDeg <= 0)
                {
                    if (dfe >= R_)
                    {
                        R.Errors.Add(CoreStringTable.adg() + F(R_, CoreStringTable.G()) + CoreStringTable.adH() + F(dfe, CoreStringTable.Nd()) + CoreStringTable.adh() + which + CoreStringTable.adI());
                        // fail is checked only after both sides run, so errors from both sides are
                        // reported.
                        fail = true;
                        return (0, 0, 0);
                    }
                    double fEntry = Math.Acos(1 - dfe / R_);
                    return (R_ * Math.Sin(fEntry), 0, fEntry);
                }
                double fanchor = R_ * (1 - Math.Cos(f));
                if (fanchor > dfe + 1e-9)
                {
                    double fmax = Math.Acos(1 - dfe / R_);
                    R.Warnings.Add(CoreStringTable.adi() + which + CoreStringTable.adJ() + F(fmax * 180.0 / Math.PI, CoreStringTable.G()) + CoreStringTable.adj() + F(angleDeg, CoreStringTable.G()) + CoreStringTable.adK() + F(R_, CoreStringTable.G()) + CoreStringTable.adk() + F(angleDeg, CoreStringTable.G()) + CoreStringTable.adL() + F(fanchor, CoreStringTable.Nd()) + CoreStringTable.adl() + F(dfe, CoreStringTable.Nd()) + CoreStringTable.gV());
                    return (R_ * Math.Sin(fmax), 0, fmax);
                }
                double k = (dfe - fanchor) / Math.Sin(f);
                return (k * Math.Cos(f) + R_ * Math.Sin(f), k, f);
            }
            var (entryAlong, entryChord, entryAngle) = Side(d0, input.EntryAngleDeg, CoreStringTable.op());
            var (exitAlong, exitChord, exitAngle) = Side(d1, input.ExitAngleDeg, CoreStringTable.oP());
            if (fail) return R;
            R.EntryAngleDeg = entryAngle * 180.0 / Math.PI;
            R.ExitAngleDeg = exitAngle * 180.0 / Math.PI;
            // The plan length both sides need with no horizontal run.
            R.MinPlanLengthM = entryAlong + exitAlong;
            double Lhol = L - entryAlong - exitAlong;
            // The sides do not fit in L. Lmax is the deepest drop two arcs can reach when they
            // meet in the middle: R(1 − cos(asin(L / 2R))). For L = 100 and R = 300 that is about
            // 4.20 m, and it is R once L/2 ≥ R.
            if (Lhol < -1e-6)
            {
                bool ext = input.EntryAngleDeg > 0 || input.ExitAngleDeg > 0;
                double Lmax = L / 2 < R_
                    ? R_ * (1 - Math.Cos(Math.Asin(L / (2 * R_))))
                    : R_;
                R.Errors.Add(CoreStringTable.oR() + F(L, CoreStringTable.Nd()) + CoreStringTable.@or() + F(R_, CoreStringTable.G()) + CoreStringTable.gV()
                    + (ext ? CoreStringTable.oS() + F(R.EntryAngleDeg, CoreStringTable.G()) + CoreStringTable.os() + F(R.ExitAngleDeg, CoreStringTable.G()) + CoreStringTable.lp() : CoreStringTable.C())
                    + CoreStringTable.oT() + F(entryAlong + exitAlong, CoreStringTable.Nd()) + CoreStringTable.ot() + F(Lmax, CoreStringTable.Nd()) + CoreStringTable.oU()
                    + (ext ? CoreStringTable.ou() : CoreStringTable.C()) + CoreStringTable.oV());
                return R;
            }
            // Small negative rounding is clamped so that no run is drawn.
            Lhol = Math.Max(0, Lhol);
            // u is the station reached so far while the axis is laid out from entry to exit.
            double u = 0;
            R.Axis.Add((0, zen));
            if (entryChord > 1e-9)
            {
                u = entryChord * Math.Cos(entryAngle);
                R.Axis.Add((u, zen - entryChord * Math.Sin(entryAngle)));
                R.Segments.Add(new()
                {
                    Kind = CoreStringTable.EA(), FromM = 0,
                    ToM = u, LengthM = entryChord, AngleDeg = R.EntryAngleDeg,
                    Text = CoreStringTable.ov() + F(R.EntryAngleDeg, CoreStringTable.G()) + CoreStringTable.oW() + F(entryChord, CoreStringTable.Nd()) + CoreStringTable.gV(),
                });
            }

            if (entryAngle > 1e-9)
            {
                // plumb is the station of the arc's lowest point; the circle's centre is at
                // (plumb, bot + R). The loop samples every degree down to just above 0, and the
                // exact lowest point is added after it.
                double plumb = u + R_ * Math.Sin(entryAngle);
                for (double fi = entryAngle - Step; fi > 1e-9; fi -= Step)
                    R.Axis.Add((plumb - R_ * Math.Sin(fi), bot + R_ * (1 - Math.Cos(fi))));
                R.Axis.Add((plumb, bot));
                R.Segments.Add(new()
                {
                    Kind = CoreStringTable.ow(),
                    FromM = u, ToM = plumb, LengthM = R_ * entryAngle, AngleDeg = R.EntryAngleDeg, RadiusM = R_,
                    Text = CoreStringTable.oX() + F(R_, CoreStringTable.G()) + CoreStringTable.ox() + F(R.EntryAngleDeg, CoreStringTable.G()) + CoreStringTable.oW() + F(R_ * entryAngle, CoreStringTable.Nd()) + CoreStringTable.gV(),
                });
                u = plumb;
            }

            if (Lhol > 1e-9)
            {
                R.Axis.Add((u + Lhol, bot));
                R.Segments.Add(new()
                {
                    Kind = CoreStringTable.EA(), FromM = u,
                    ToM = u + Lhol, LengthM = Lhol,
                    Text = CoreStringTable.om() + F(Lhol, CoreStringTable.Nd()) + CoreStringTable.gV(),
                });
                u += Lhol;
            }

            if (exitAngle > 1e-9)
            {
                double end0 = u;
                // Mirrors the entry arc, rising from the bottom at end0. The exact end at
                // exitAngle is added after the loop.
                for (double fi = Step; fi < exitAngle - 1e-9; fi += Step)
                    R.Axis.Add((end0 + R_ * Math.Sin(fi), bot + R_ * (1 - Math.Cos(fi))));
                double plumb = end0 + R_ * Math.Sin(exitAngle);
                R.Axis.Add((plumb, bot + R_ * (1 - Math.Cos(exitAngle))));
                R.Segments.Add(new()
                {
                    Kind = CoreStringTable.ow(),
                    FromM = u, ToM = plumb, LengthM = R_ * exitAngle, AngleDeg = R.ExitAngleDeg, RadiusM = R_,
                    Text = CoreStringTable.oX() + F(R_, CoreStringTable.G()) + CoreStringTable.ox() + F(R.ExitAngleDeg, CoreStringTable.G()) + CoreStringTable.oW() + F(R_ * exitAngle, CoreStringTable.Nd()) + CoreStringTable.gV(),
                });
                u = plumb;
            }

            if (exitChord > 1e-9)
            {
                // Because Lhol = L − entryAlong − exitAlong, the exit chord ends at station L, and
                // its end is placed exactly at (L, zex).
                R.Axis.Add((L, zex));
                R.Segments.Add(new()
                {
                    Kind = CoreStringTable.EA(),
                    FromM = u, ToM = L, LengthM = exitChord, AngleDeg = R.ExitAngleDeg,
                    Text = CoreStringTable.oY() + F(R.ExitAngleDeg, CoreStringTable.G()) + CoreStringTable.oW() + F(exitChord, CoreStringTable.Nd()) + CoreStringTable.gV(),
                });
            }

            // Length along the pipe: both chords, both arc lengths R·angle and the bottom run.
            R.LengthM = entryChord + R_ * entryAngle + Lhol + R_ * exitAngle + exitChord;
        }

        // Checks cover at every axis station and every ground station inside [0, L], without
        // duplicates and in order, so breaks in the ground between axis points are not missed.
        foreach (var s in R.Axis.Select(p => p.Item1)
                     .Concat(input.Ground.Select(p => p.StationM).Where(x => x >= 0 && x <= L))
                     .Distinct().OrderBy(x => x).ToList())
        {
            double depth = GroundAt(input.Ground, s) - AxisAt(R.Axis, s);
            if (depth > R.MaxDepthM) { R.MaxDepthM = depth; R.MaxDepthAtM = s; }
            // Reports the axis lying more than 5 mm above ground. Points within 1 cm of either end
            // are skipped, and so is the whole check while a warning starting with the adG text
            // exists.
            if (depth < -5e-3 && s > 1e-2 && s < L - 1e-2
                && !R.Warnings.Any(w => w.StartsWith(CoreStringTable.adG(), StringComparison.Ordinal)))
                R.Warnings.Add(CoreStringTable.oy() + F(s, CoreStringTable.Nd()) + CoreStringTable.oZ());
        }

        // Half the bundle size, converted from millimetres to metres. A negative size counts as 0.
        double half = Math.Max(0, input.BundleMm) / 2000.0;
        // Every obstacle gets a check in station order, even if it is off the route or unknown;
        // those get only a text.
        foreach (var o in input.Obstacles.OrderBy(o => o.StationM))
        {
            var chk = new ObstacleCheck { Obstacle = o, PipeElevM = AxisAt(R.Axis, o.StationM) };
            R.Checks.Add(chk);
            string label = o.Name.Length > 0 ? o.Name : o.Kind.Length > 0 ? o.Kind : CoreStringTable.oz();
            // 1 cm of tolerance past either end still counts as on the route.
            if (o.StationM < -0.01 || o.StationM > L + 0.01)
            {
                chk.Text = label + CoreStringTable.PA() + F(o.StationM, CoreStringTable.Nd()) + CoreStringTable.Pa() + F(L, CoreStringTable.Nd()) + CoreStringTable.PB();
                continue;
            }

            if (!o.Known) { chk.Text = label + CoreStringTable.Pb(); continue; }

            // With ByDepth, Value is a depth below the ground at the obstacle's station; otherwise
            // it is an absolute elevation.
            double top = o.ByDepth ? GroundAt(input.Ground, o.StationM) - o.Value : o.Value;
            double size = Math.Max(0, o.SizeMm) / 1000.0;
            double a;
            // A surface obstacle is always above the pipe, and its clearance is the vertical gap
            // down to the top of the bundle.
            if (o.Surface)
            {
                chk.ElevM = top;
                chk.Under = true;
                chk.ClearM = top - (chk.PipeElevM + half);
            }
            else
            {
                // The obstacle's centre lies half its size below the given level when Ref matches
                // oH, half its size above when it matches og, and at the level otherwise.
                // Clearance is the distance from that centre to the axis polyline, minus the
                // obstacle's radius and the bundle's radius.
                string refPos = ObstacleRefs.Normalize(o.Ref);
                double elev = refPos == CoreStringTable.oH() ? top - size / 2
                    : refPos == CoreStringTable.og() ? top + size / 2 : top;
                chk.ElevM = elev;
                chk.Under = chk.PipeElevM < elev;
                chk.ClearM = Dist(R.Axis, o.StationM, elev) - size / 2 - half;
            }

            // Ok is set only when a clearance is required, with 1e-6 of tolerance. Otherwise it is
            // left unset and only the measured clearance is reported.
            if (o.ClearanceM is { } needM)
            {
                a = needM;
                chk.Ok = chk.ClearM.Value >= a - 1e-6;
                chk.Text = label + CoreStringTable.PC() + F(chk.ClearM.Value, CoreStringTable.eo()) + CoreStringTable.Pc() + F(a, CoreStringTable.eo()) + CoreStringTable.gV()
                    + (o.ClearanceSource.Length > 0
                        ? CoreStringTable.Bv() + o.ClearanceSource + CoreStringTable.Bk()
                        : CoreStringTable.C())
                    + (chk.Ok!.Value
                        ? CoreStringTable.C()
                        : CoreStringTable.PD());
            }
            else
            {
                chk.Text = label + CoreStringTable.PC() + F(chk.ClearM.Value, CoreStringTable.eo()) + CoreStringTable.Pd();
            }

            // A negative clearance, meaning overlap, gets an extra note after the text.
            if (chk.ClearM < 0)
                chk.Text += CoreStringTable.PE();
        }

        return R;
    }

    /// <summary>Bottom level that keeps the required clearance under every known
    /// crossing on the route. Null when no crossing has a required clearance.
    /// <paramref name="basis"/> is the crossing that sets the level, empty when
    /// there is none.</summary>
    public static double? SuggestBottomElev(BoreInput input, out string basis)
    {
        basis = CoreStringTable.C();
        double L = input.LengthM;
        double half = Math.Max(0.0, input.BundleMm) / 2000.0;
        // Starts from the lower end elevation, so the suggestion is never above either end.
        double ground = Math.Min(GroundAt(input.Ground, 0) - input.EntryDepthM,
            GroundAt(input.Ground, L) - input.ExitDepthM);
        double elev = ground;
        bool any = false;
        // Only obstacles that are known, have a required clearance and lie on the route within 1
        // cm are used.
        foreach (var o in input.Obstacles.Where(o => o.Known && o.ClearanceM is { } && o.StationM >= -0.01 && o.StationM <= L + 0.01))
        {
            double top = o.ByDepth ? GroundAt(input.Ground, o.StationM) - o.Value : o.Value;
            double size = Math.Max(0, o.SizeMm) / 1000.0;
            string reference = ObstacleRefs.Normalize(o.Ref);
            // Finds the level the bundle's centre must stay under. Surface obstacles use their
            // given level. Other obstacles are converted to their lower edge: top − size for oH,
            // top − size/2 for oG, otherwise the level itself. Clearance and half the bundle are
            // then subtracted. Example: top −2, size 0.5 under oH, clearance 1, bundle 300 mm
            // gives −3.65.
            double needElev = (o.Surface ? top
                : reference == CoreStringTable.oH() ? top - size
                    : reference == CoreStringTable.oG()
                        ? top - size / 2
                        : top) - o.ClearanceM.Value - half;
            any = true;
            // The lowest requirement wins and names the basis, falling back to Kind, which may
            // itself be empty.
            if (needElev < elev) { elev = needElev; basis = o.Name.Length > 0 ? o.Name : o.Kind; }
        }

        // Null when no obstacle qualified, even though elev holds the end-based level.
        return any ? elev : null;
    }
}
#endregion

#region Drilling rig
/// <summary>
/// A plan-view route point with X, Y and a Bulge value.
/// </summary>
public sealed class RouteVertex
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Bulge { get; set; }
}

/// <summary>Result of checking the planned bend against the machine's minimum bend radius.</summary>
public sealed class BendIssue
{
    public int VertexIndex { get; set; }
    public double TurnDeg { get; set; }
    public double? ActualRadiusM { get; set; }
    public double? MinRadiusM { get; set; }
    public string Text { get; set; } = "";
}

/// <summary>
/// A numbered joint and its position in metres.
/// </summary>
public sealed class JointPlan
{
    public int Number { get; set; }
    public double AtM { get; set; }
}
#endregion
