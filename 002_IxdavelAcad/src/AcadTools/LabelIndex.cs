/*
 * Builds and looks up text labels for the vertices of pipe polylines, kept per drawing database
 * and per polyline id. BuildLabels turns a polyline into a list of (x, y, text) entries, one per
 * vertex after the first. FindNearestLabel picks the entry closest to a cursor. The Map field that
 * holds the entries between those two calls is shared static state.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcadTools
{
    static class LabelIndex
    {
        /// <summary>
        /// Outer key is the drawing database, inner key the polyline id; each list holds (x, y,
        /// label) entries as produced by BuildLabels.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<Autodesk.AutoCAD.DatabaseServices.Database, System.Collections.Generic.Dictionary<Autodesk.AutoCAD.DatabaseServices.ObjectId, System.Collections.Generic.List<(double, double, string)>>> Map =
            new System.Collections.Generic.Dictionary<Autodesk.AutoCAD.DatabaseServices.Database, System.Collections.Generic.Dictionary<Autodesk.AutoCAD.DatabaseServices.ObjectId, System.Collections.Generic.List<(double, double, string)>>>();

        internal static string FindNearestLabel(Autodesk.AutoCAD.DatabaseServices.Database db, Autodesk.AutoCAD.DatabaseServices.ObjectId poly, Autodesk.AutoCAD.Geometry.Point3d cursor)
        {
            // The lock covers only the outer lookup; the inner dictionary is read after the lock
            // is released.
            System.Collections.Generic.Dictionary<Autodesk.AutoCAD.DatabaseServices.ObjectId, System.Collections.Generic.List<(double, double, string)>> d; lock (Map) Map.TryGetValue(db, out d);
            System.Collections.Generic.List<(double, double, string)> s;
            // Returns null when the database, the polyline or any entry is missing.
            if (d == null || !d.TryGetValue(poly, out s) || s.Count == 0) return null;
            // Ranks by squared XY distance and ignores Z. OrderBy is stable, so on a tie the
            // earlier entry wins. With a cursor at (0,0), an entry at (1,1) scores 2 and beats one
            // at (3,4), which scores 25.
            var near = s.OrderBy(e => (e.Item1 - cursor.X) * (e.Item1 - cursor.X) + (e.Item2 - cursor.Y) * (e.Item2 - cursor.Y)).First();
            return near.Item3;
        }

        internal static System.Collections.Generic.List<(double, double, string)> BuildLabels(Autodesk.AutoCAD.DatabaseServices.Polyline pl, double scale)
        {
            var o = new System.Collections.Generic.List<(double, double, string)>();
            // n is the segment count; with zero or one vertex the loop never runs and the list
            // stays empty.
            int n = pl.NumberOfVertices - 1; double run = 0;
            for (int i = 1; i <= n; i++)
            {
                var p = pl.GetPoint2dAt(i);
                // run is the scaled length from vertex 0 up to vertex i.
                run += pl.GetPoint2dAt(i - 1).GetDistanceTo(p) * scale;
                var grad = new System.Collections.Generic.List<double>();
                // Segment lengths are used, scaled like run: the one before vertex i (skipped at i
                // = 1) and the one after it (skipped at the last vertex).
                if (i > 1) grad.Add(pl.GetPoint2dAt(i - 1).GetDistanceTo(p) * scale);
                if (i < n) grad.Add(pl.GetPoint2dAt(i + 1).GetDistanceTo(p) * scale);
                // Two values give in/out text, one gives a single value, none (a one-segment
                // polyline) gives "flat ground". For vertices (0,0),(3,0),(3,4) at scale 1, vertex
                // 1 gets "u 4/m" and run 3; vertex 2 gets "u 4/m" and run 7.
                string gr = grad.Count == 2 ? $"u {Ixdavel.Acad.App.Num(grad[0])}/m in, {Ixdavel.Acad.App.Num(grad[1])}/m out" : grad.Count == 1 ? "u " + Ixdavel.Acad.App.Num(grad[0]) + "/m" : "flat ground";
                o.Add((p.X, p.Y, $"pipe extent {i} of {n} — {gr} — stretched to {Ixdavel.Acad.App.Num(run)} m"));
            }
            return o;
        }
    }
}
