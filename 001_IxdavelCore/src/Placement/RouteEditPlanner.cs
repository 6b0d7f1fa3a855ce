using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Reference;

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

        /// <summary>
        /// Plan of an edited route: each pole follows the route from its old shape to the current
        /// one. A pole on a vertex goes with that vertex; a pole between vertices keeps its place on
        /// its segment. A place-locked pole stays and pulls its vertex back to it. Turn angles, strut
        /// directions and stations are worked out anew; a pole whose support no longer takes its
        /// turn gets the angle support of its set unless its mark is locked. Spans longer than the
        /// maximum and a start too far from the source are warned about.
        /// </summary>
        public static EditPlan Plan(IReadOnlyList<Pt> old, IReadOnlyList<Pt> cur, IReadOnlyList<PoleState> poles,
            ReferenceData reference, double tol, double straightToleranceDeg, double? maxSpanM, RouteLinks links)
        {
            var plan = new EditPlan();
            if (cur.Count < 2)
            {
                plan.Rejection = "У трассы меньше двух вершин — план опор не строится.";
                return plan;
            }
            var verts = cur.ToList();
            bool sameShape = old.Count == cur.Count;
            var placed = new List<(PoleState State, Pt Point, int Vertex)>();
            foreach (var p in poles)
            {
                int v = sameShape ? NearestVertex(old, p.Old, tol) : NearestVertex(cur, p.Cur, tol);
                Pt at;
                if (p.PlaceLocked)
                {
                    at = p.Cur;
                    int cv = NearestVertex(verts, p.Cur, double.MaxValue);
                    // A locked pole on a vertex that moved pulls the vertex back to it.
                    if (v >= 0 && sameShape && verts[v].DistanceTo(p.Cur) > 1e-6)
                    {
                        verts[v] = p.Cur;
                        plan.VerticesChanged = true;
                    }
                    else if (v < 0 && cv >= 0 && verts[cv].DistanceTo(p.Cur) <= tol) v = cv;
                }
                else if (v >= 0)
                    at = cur[v];
                else if (sameShape && old.Count >= 2)
                {
                    // Same segment, same fraction of it, on the current shape.
                    Project(old, p.Old, out var hit);
                    at = Pt.Lerp(cur[hit.Segment], cur[hit.Segment + 1], hit.T);
                }
                else
                    at = Project(cur, p.Cur, out _);
                placed.Add((p, at, v));
            }

            foreach (var (p, at, v) in placed)
            {
                Project(verts, at, out var hit);
                var change = new PoleChange
                {
                    Id = p.Id,
                    Number = p.Number,
                    Mark = p.Mark,
                    Point = at,
                    Station = hit.Along,
                    Vertex = v,
                    Moved = at.DistanceTo(p.Cur) > 1e-6,
                };
                bool interior = v > 0 && v < verts.Count - 1;
                if (interior)
                    change.TurnAngleDeg = TurnDeg(verts[v - 1], verts[v], verts[v + 1]);
                var support = reference != null && reference.Supports.TryGetValue(p.Mark, out var si) ? si : null;
                if (p.StrutManualRad.HasValue)
                    change.StrutDirectionRad = p.StrutManualRad;
                else if (support != null)
                {
                    // The neighbour the strut refers to: the vertex before, the second vertex for the
                    // first pole, the start of its segment for a pole between vertices.
                    Pt prev = v > 0 ? verts[v - 1] : v == 0 ? verts[1] : verts[hit.Segment];
                    Pt? next = interior ? verts[v + 1] : null;
                    change.StrutDirectionRad = RoutePlacer.StrutDirection(support.StrutPlacement, at, prev, next);
                }
                if (support != null && !p.MarkLocked && interior && change.TurnAngleDeg > straightToleranceDeg
                    && (support.MaxLineAngleDeg ?? 0) + 0.05 < change.TurnAngleDeg)
                {
                    var angle = reference.FindSupport(Codes.Angle, support.Circuits, support.PostCode);
                    if (angle != null && angle.Mark != p.Mark && (angle.MaxLineAngleDeg ?? 0) + 0.05 >= change.TurnAngleDeg)
                    {
                        change.Mark = angle.Mark;
                        change.MarkChanged = true;
                        plan.TypeChanges.Add($"Опора {p.Number}: {p.Mark} → {angle.Mark} (поворот {Deg(change.TurnAngleDeg)}°, {angle.Source})");
                    }
                    else
                        plan.Warnings.Add($"Опора {p.Number}: поворот {Deg(change.TurnAngleDeg)}° больше допустимого для {p.Mark} ({support.MaxLineAngleDeg ?? 0}°)");
                }
                plan.Poles.Add(change);
            }

            plan.Vertices.AddRange(verts);
            var byStation = plan.Poles.OrderBy(c => c.Station).ToList();
            for (int i = 0; i + 1 < byStation.Count; i++)
            {
                double span = byStation[i + 1].Station - byStation[i].Station;
                int? section = links?.Section;
                double? limit = section.HasValue && links.MaxSpanForSection != null ? links.MaxSpanForSection(section.Value) ?? maxSpanM : maxSpanM;
                if (limit is double max && span > max + 0.05)
                    plan.Warnings.Add($"Пролёт {byStation[i].Number}–{byStation[i + 1].Number}: {Deg(span)} м больше допустимого {Deg(max)} м");
            }
            if (links?.Start is Pt start && links.StartIsSource && links.MaxSourceDistanceM is double far
                && start.DistanceTo(verts[0]) > far + 0.05)
                plan.Warnings.Add($"Начало трассы в {Deg(start.DistanceTo(verts[0]))} м от опоры {links.StartNumber} — больше {Deg(far)} м ({links.SourceRule})");
            return plan;
        }

        private static double TurnDeg(Pt before, Pt vertex, Pt after)
        {
            double inX = vertex.X - before.X, inY = vertex.Y - before.Y;
            double outX = after.X - vertex.X, outY = after.Y - vertex.Y;
            return Math.Abs(Math.Atan2(inX * outY - inY * outX, inX * outX + inY * outY)) * 180.0 / Math.PI;
        }

        private static string Deg(double v) => v.ToString("0.#", CultureInfo.GetCultureInfo("ru-RU"));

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
