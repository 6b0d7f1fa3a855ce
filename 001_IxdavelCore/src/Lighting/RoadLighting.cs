using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Lighting;

/// <summary>
/// Luminous intensity of luminaires towards a point and horizontal illuminance
/// of a surface lit by them.
/// </summary>
public static class RoadLighting
{
    /// <summary>
    /// Intensity of the lamp [cd] in the direction of vector d from lamp to point.
    /// </summary>
    public static double IntensityCd(Photometry p, LampPlace l,
        double dx, double dy, double dz, double frontC)
    {
        // A lamp and a point that coincide give no direction, so zero intensity is returned
        // instead of dividing by zero.
        double d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        if (d < 1e-9) { return 0; }

        double a = l.AzimuthDeg * Math.PI / 180;   // horizontal direction of luminaire axis
        double t = l.TiltDeg * Math.PI / 180;      // tilt of the axis
        double ax = Math.Cos(a), ay = Math.Sin(a);
        // A front C-plane above 180 degrees mirrors the side vector and, below, the sign of the C
        // angle, so a table measured the other way round still faces the road.
        double side = frontC > 180 ? -1.0 : 1.0;   // which side is the front C-plane
        double gx = side * ay, gy = -side * ax;    // horizontal unit perpendicular to the axis

        // downward axis of the luminaire
        double wx = Math.Sin(t) * ax, wy = Math.Sin(t) * ay, wz = -Math.Cos(t);

        // unit perpendicular to the luminaire axis in its vertical plane
        double ux = Math.Cos(t) * ax, uy = Math.Cos(t) * ay, uz = Math.Sin(t);

        double cosG = (dx * wx + dy * wy + dz * wz) / d;
        double cosC = (dx * ux + dy * uy + dz * uz) / d;
        double horiz = (dx * gx + dy * gy) / d;

        // The cosine is clamped to [-1, 1] because rounding can push it slightly outside, which
        // would make Acos return NaN.
        double g = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosG))) * 180 / Math.PI;
        // Atan2 of the two projections gives the C angle in degrees in (-180, 180]; the side
        // vector is taken as the zero direction.
        double c = Math.Atan2(cosC, horiz) * 180 / Math.PI;
        if (side < 0) { c = -c; }

        // Table values are scaled by lamp flux over 1000, so they are read per 1000 lm; a 12000 lm
        // lamp multiplies them by 12.
        return p.I(c, g) * p.LampFluxLm / 1000.0;   // cd
    }

    /// <summary>Horizontal illuminance [lx] from our luminaires, cos/r².</summary>
    public static double Horizontal(Photometry p, IReadOnlyList<LampPlace> lamps,
        double x, double y, double z, double frontC)
    {
        double e = 0;
        foreach (LampPlace lamp in lamps)
        {
            double dx = x - lamp.X, dy = y - lamp.Y, dz = z - lamp.Z;
            // Lamps at or below the point's height give no light, which also keeps r2 above zero
            // in the division.
            if (dz >= 0) { continue; }       // light only from above

            double r2 = dx * dx + dy * dy + dz * dz;
            Photometry lp = lamp.Photo ?? p;
            // A lamp with its own photometry uses its stored front C-plane or one derived from
            // that table; the others share the common frontC.
            double lampFrontC = lamp.Photo != null ? lamp.FrontC ?? lp.FrontC() : frontC;
            double iCd = IntensityCd(lp, lamp, dx, dy, dz, lampFrontC);
            // cos of incidence is -dz/r, so E = I·cos/r²; a 1000 cd lamp 10 m straight above gives
            // 1000·1/100 = 10 lx.
            e += iCd * (-dz / Math.Sqrt(r2)) / r2;
        }
        return e;
    }

    /// <summary>
    /// Evaluate lighting over the contour: for each grid cell inside
    /// calculate Eh. Illuminance is divided by the maintenance factor when it is positive.
    /// A luminaire with its own photometric data uses it instead of the common one.
    /// </summary>
    public static RoadLightResult Evaluate(Photometry p, IReadOnlyList<LampPlace> lamps,
        IReadOnlyList<(double X, double Y)> outline, double stepM, double maintenance = 1)
    {
        var res = new RoadLightResult { StepM = stepM, AreaM2 = Area(outline) };
        // A degenerate outline or a non-positive step yields an empty result with zero statistics,
        // but the area is still filled in.
        if (outline.Count < 3 || stepM <= 0) { return res; }

        double front = p.FrontC();
        foreach (LampPlace l in lamps)
        {
            // The front C-plane is cached on the lamp here, so Evaluate changes the lamps passed
            // in and later calls reuse the value.
            if (l.Photo != null && l.FrontC == null)
            {
                l.FrontC = l.Photo.FrontC();
            }
        }
        double x0 = outline.Min(q => q.X);
        double x1 = outline.Max(q => q.X);
        double y0 = outline.Min(q => q.Y);
        double y1 = outline.Max(q => q.Y);
        // A zero or negative maintenance factor is treated as 1, so the division never fails or
        // flips sign.
        double km = maintenance > 0 ? maintenance : 1;

        // Points sit at cell centres, half a step in from the bounding box; with x0 = 0, step 2
        // and x1 = 5 the columns are at 1 and 3.
        for (double x = x0 + stepM / 2; x < x1; x += stepM)
        {
            for (double y = y0 + stepM / 2; y < y1; y += stepM)
            {
                if (!Inside(outline, x, y)) { continue; }
                res.Points.Add((x, y, Horizontal(p, lamps, x, y, 0, front) / km));
            }
        }

        if (res.Points.Count == 0) { return res; }
        res.EAvg = res.Points.Average(t => t.E);
        res.EMin = res.Points.Min(t => t.E);
        res.EMax = res.Points.Max(t => t.E);
        return res;
    }

    /// <summary>Outline area, shoelace formula.</summary>
    public static double Area(IReadOnlyList<(double X, double Y)> poly)
    {
        double s = 0;
        for (int i = 0; i < poly.Count; i++)
        {
            (double X, double Y) a = poly[i], b = poly[(i + 1) % poly.Count];
            s += a.X * b.Y - b.X * a.Y;
        }
        // The sign of the shoelace sum depends on winding order, so the absolute value makes
        // clockwise and counter-clockwise outlines give the same area.
        return Math.Abs(s) / 2;
    }

    /// <summary>Whether the point is inside the outline, ray casting.</summary>
    public static bool Inside(IReadOnlyList<(double X, double Y)> poly, double x, double y)
    {
        bool inside = false;
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
        {
            double xi = poly[i].X, yi = poly[i].Y, xj = poly[j].X, yj = poly[j].Y;
            // The strict comparison on both ends counts a vertex on the ray only once; it also
            // excludes horizontal edges, so the division below never divides by zero.
            if (yi > y != yj > y &&
                x < (xj - xi) * (y - yi) / (yj - yi) + xi) { inside = !inside; }
        }
        return inside;
    }
}
