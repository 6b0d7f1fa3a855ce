using System;
using System.Collections.Generic;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// Geometry of editing a route: projecting points onto the route polyline and finding the
    /// vertex a point stands on.
    /// </summary>
    public static class RouteEditPlanner
    {
        /// <summary>
        /// Nearest point of the polyline to <paramref name="p"/>. <paramref name="hit"/> gives the
        /// segment it lies on (from vertex Segment to Segment + 1), the fraction T along that segment
        /// and the distance Along from the line's start. A one-point line projects onto its point.
        /// </summary>
        public static Pt Project(IReadOnlyList<Pt> line, Pt p, out (int Segment, double T, double Along) hit)
        {
            hit = (0, 0, 0);
            if (line.Count == 0) return p;
            if (line.Count == 1) return line[0];
            Pt best = line[0];
            double bestD = double.MaxValue, run = 0;
            for (int i = 0; i + 1 < line.Count; i++)
            {
                Pt a = line[i], b = line[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
                // A zero-length segment projects onto its start.
                double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2)) : 0;
                var q = new Pt(a.X + dx * t, a.Y + dy * t);
                double d = q.DistanceTo(p);
                // Strictly closer only, so a point at a shared vertex stays on the earlier segment.
                if (d < bestD - 1e-12)
                {
                    bestD = d;
                    best = q;
                    hit = (i, t, run + Math.Sqrt(len2) * t);
                }
                run += Math.Sqrt(len2);
            }
            return best;
        }

        /// <summary>Index of the vertex nearest to <paramref name="p"/> within <paramref name="tol"/>, or -1.</summary>
        public static int NearestVertex(IReadOnlyList<Pt> vertices, Pt p, double tol)
        {
            int best = -1;
            double bestD = double.MaxValue;
            for (int i = 0; i < vertices.Count; i++)
            {
                double d = vertices[i].DistanceTo(p);
                if (d <= tol && d < bestD)
                {
                    bestD = d;
                    best = i;
                }
            }
            return best;
        }
    }
}
