/*
 * Extends and merges trench axes in a cable layout drawing, working inside the caller's
 * transaction. FindOverlapReports stretches a trench axis along its first member's route as far as
 * all members run together, within limits set by neighbouring trenches and the plan's centre
 * pieces. MergeDuplicateTrenches erases any trench axis whose member set and route repeat
 * another's. Both return log lines and build the plan only when needed, through Plan, which reuses
 * the plan cached by BeginSession for the same database.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Kl;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    internal static List<string> FindOverlapReports(Database db, Transaction tr, ProjectSettings s, List<TrenchRecord> trenches)
    {
        var logs = new List<string>();
        // Distances are in drawing units: tol is the match tolerance, step the sampling step, need
        // the farthest reach past each axis end, and minGain the smallest stretch worth making.
        double tol = s.ToUnits(AxisTolM);
        double step = s.ToUnits(0.25);
        double need = s.ToUnits(6.5);
        double minGain = s.ToUnits(0.5);
        KlPlan plan = null;
        foreach (TrenchRecord t in trenches.Where((TrenchRecord r) => !r.IsKl))
        {
            // Only live polyline members count, and the first of them becomes the reference route
            // that every distance is measured along.
            List<ObjectId> members = t.Members.Where((ObjectId o) => !o.IsNull && !o.IsErased && tr.GetObject(o, OpenMode.ForRead) is Polyline).ToList();
            if (members.Count < 2) continue;
            Polyline path = (Polyline)tr.GetObject(members[0], OpenMode.ForRead);
            Polyline axis = (Polyline)tr.GetObject(t.Id, OpenMode.ForRead);
            if (axis.NumberOfVertices < 2 || path.Length <= 0.0) continue;
            double startDist = DistAt(path, axis.GetPoint2dAt(0));
            double endDist = DistAt(path, axis.GetPoint2dAt(axis.NumberOfVertices - 1));
            // Both axis ends must lie on the route within tol, or the arc distances above would
            // not describe the axis.
            if (path.GetClosestPointTo(axis.StartPoint, false).DistanceTo(axis.StartPoint) > tol) continue;
            if (path.GetClosestPointTo(axis.EndPoint, false).DistanceTo(axis.EndPoint) > tol) continue;
            // The axis covers [axisLow, axisHigh] along the route whatever its drawing direction.
            double axisLow = Math.Min(startDist, endDist);
            double axisHigh = Math.Max(startDist, endDist);
            double low = double.MinValue;
            double high = double.MaxValue;
            // The usable range is the intersection of every member's shared stretch with the
            // route, so the axis only grows where all members run together.
            foreach (ObjectId member in members.Skip(1))
            {
                var shared = KlStack.Widen(path, (Polyline)tr.GetObject(member, OpenMode.ForRead), tol, step, axisLow, axisHigh);
                double sharedLow = shared.Item1;
                double sharedHigh = shared.Item2;
                low = Math.Max(low, sharedLow);
                high = Math.Min(high, sharedHigh);
            }
            // Example in metres: axis at [10, 30] with shared range [0, 40] is clipped to [3.5,
            // 36.5].
            low = Math.Max(low, axisLow - need);
            high = Math.Min(high, axisHigh + need);
            // Neighbours are other trenches sharing at least one member; their near stretches
            // outside the axis stop the extension short of them.
            foreach (TrenchRecord neighbour in trenches.Where((TrenchRecord r) => r.Id != t.Id && r.Members.Any(members.Contains)))
            {
                var enumerator = KlStack.Near(path, (Polyline)tr.GetObject(neighbour.Id, OpenMode.ForRead), tol + s.ToUnits(0.05), step, step, 0.0).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var near = enumerator.Current;
                    double nearLow = near.Item1;
                    double nearHigh = near.Item2;
                    // A near stretch starting before the axis pulls low up to its end, never past
                    // axisLow. With low 3.5 and a neighbour at [0, 6], low becomes 6, a gain of 4.
                    if (nearLow < axisLow - tol && nearHigh > low)
                    {
                        low = Math.Min(axisLow, nearHigh);
                    }
                    if (nearHigh > axisHigh + tol && nearLow < high)
                    {
                        high = Math.Max(axisHigh, nearLow);
                    }
                }
            }
            // A side is extended only if it gains more than minGain; otherwise the trench is
            // skipped before any plan is built or any object is opened for write.
            bool extendLow = axisLow - low > minGain;
            bool extendHigh = high - axisHigh > minGain;
            if (!extendLow && !extendHigh) continue;
            if (plan == null)
            {
                plan = Plan(db, tr, s);
            }
            double meters;
            if (plan.Layout.TryGetValue(members[0], out var layout))
            {
                // Plan pieces are in metres; mpu turns them into drawing units. With
                // MetersPerUnit 0.001, FromM 2.0 becomes 2000 units. Without a scale, units count
                // as metres.
                double mpu = s.MetersPerUnit ?? 1.0;
                foreach (LinePiece piece in layout.Pieces.Where((LinePiece p) => p.Centre))
                {
                    double pieceFrom = piece.FromM / mpu;
                    double pieceTo = piece.ToM / mpu;
                    // A centre piece reaching before the axis start limits low to the piece's end,
                    // and one reaching past the axis end limits high to its start; neither limit
                    // may cross into the axis.
                    if (pieceTo > low && pieceFrom < axisLow)
                    {
                        low = Math.Min(axisLow, Math.Max(low, pieceTo));
                    }
                    if (pieceFrom < high && pieceTo > axisHigh)
                    {
                        high = Math.Max(axisHigh, Math.Min(high, pieceFrom));
                    }
                }
                extendLow = axisLow - low > minGain;
                extendHigh = high - axisHigh > minGain;
                if (!extendLow && !extendHigh) continue;
            }
            string label = TrenchShown(plan, t);
            axis.UpgradeOpen();
            // The width is read before the vertex edits and set again afterwards, so every
            // segment, added ones included, carries the axis's one constant width.
            double constantWidth = axis.ConstantWidth;
            var overlap = new TrenchOverlapFilter { polyline = axis };
            // When the axis runs the same way as the route, the low side goes before its first
            // vertex; when it runs the other way, the high side does, and the distances are passed
            // in the axis's own drawing order.
            if (startDist <= endDist)
            {
                if (extendLow) overlap.PrependVertices(StretchVerts(path, low, axisLow));
                if (extendHigh) overlap.AppendVertices(StretchVerts(path, axisHigh, high));
            }
            else
            {
                if (extendHigh) overlap.PrependVertices(StretchVerts(path, high, axisHigh));
                if (extendLow) overlap.AppendVertices(StretchVerts(path, axisLow, low));
            }
            axis.ConstantWidth = constantWidth;
            meters = s.MetersPerUnit ?? 1.0;
            double m = meters;
            // Gains are reported in metres by multiplying unit distances by metres per unit; a
            // side that was not extended adds no text.
            logs.Add(StringTable.TrenchLogPrefix() + label + StringTable.WidenedMembersLabel() + string.Join(StringTable.GetString223(), members.Select((ObjectId o) => App.HandleOf(tr, o)).Where((string h) => h.Length > 0)) + StringTable.WidenedClose() + StringTable.WidenedByLabel() + (extendLow ? App.Num((axisLow - low) * m, StringTable.MetersFormat()) + StringTable.MetersUnit() : StringTable.GetString30()) + ((extendLow && extendHigh) ? StringTable.SeparatorAnd() : StringTable.GetString30()) + (extendHigh ? App.Num((high - axisHigh) * m, StringTable.MetersFormat()) + StringTable.MetersUnit() : StringTable.GetString30()) + StringTable.WidenedEnd());
        }
        return logs;
    }

    private static bool AreSameRoute(Polyline first, Polyline second, ProjectSettings s)
    {
        // A length difference larger than the fraction AxisTolM of the longer polyline rules the
        // pair out before any point test.
        if (first.Length <= 0.0 || second.Length <= 0.0 || Math.Abs(first.Length - second.Length) > AxisTolM * Math.Max(first.Length, second.Length))
        {
            return false;
        }
        // The tolerance test takes its polylines in order, so it is run both ways.
        return PolylineWithinTolerance(first, second, s) && PolylineWithinTolerance(second, first, s);
    }

    internal static List<string> MergeDuplicateTrenches(Database db, Transaction tr, ProjectSettings s, List<TrenchRecord> trenches)
    {
        var logs = new List<string>();
        // Ordering by handle value makes the lowest-handle trench of each duplicate group the one
        // that is kept, whatever the input order.
        List<TrenchRecord> source = (from t in trenches
            where !t.IsKl
            orderby t.Id.Handle.Value
            select t).ToList();
        HashSet<ObjectId> gone = new HashSet<ObjectId>();
        KlPlan plan = null;
        foreach (TrenchRecord keep in source)
        {
            if (gone.Contains(keep.Id)) continue;
            HashSet<ObjectId> set = new HashSet<ObjectId>(keep.Members);
            // SetEquals ignores member order and repeats. The list is fixed before the loop, and
            // gone keeps erased trenches from being picked again, either as keepers or as
            // duplicates.
            foreach (TrenchRecord duplicate in source.Where((TrenchRecord t) => t.Id != keep.Id && !gone.Contains(t.Id) && set.SetEquals(t.Members)).ToList())
            {
                Polyline path = (Polyline)tr.GetObject(keep.Id, OpenMode.ForRead);
                Polyline deadAxis = (Polyline)tr.GetObject(duplicate.Id, OpenMode.ForRead);
                if (!AreSameRoute(path, deadAxis, s)) continue;
                if (plan == null)
                {
                    plan = Plan(db, tr, s);
                }
                string deadLabel = TrenchShown(plan, duplicate);
                string handle = TrenchShown(plan, keep);
                string memberHandles = string.Join(StringTable.GetString223(), keep.Members.Select((ObjectId o) => App.HandleOf(tr, o)).Where((string h) => h.Length > 0));
                // A kept trench with no type name and no custom flag takes the duplicate's
                // settings. The stored record and the in-memory record are both updated so later
                // comparisons see the new settings.
                if (keep.Settings.TypeName.Length == 0 && !keep.Settings.Custom && (duplicate.Settings.TypeName.Length > 0 || duplicate.Settings.Custom))
                {
                    TrenchRecord trenchRecord = ReadTrench(tr, keep.Id);
                    trenchRecord.Settings = duplicate.Settings;
                    WriteTrench(tr, trenchRecord, false);
                    keep.Settings = duplicate.Settings;
                }
                deadAxis.UpgradeOpen();
                deadAxis.Erase();
                gone.Add(duplicate.Id);
                logs.Add(StringTable.TrenchLogPrefix() + deadLabel + StringTable.MergedIntoLabel() + handle + StringTable.MergedMembersLabel() + memberHandles + StringTable.MergedKeptLabel() + handle);
            }
        }
        return logs;
    }

    /// <summary>
    /// Scales vertex coordinates by scale; the Z and bulges are dropped.
    /// </summary>
    internal static List<RoutePoint> ToRoutePoints(Polyline pl, double scale)
    {
        List<RoutePoint> points = new List<RoutePoint>();
        for (int i = 0; i < pl.NumberOfVertices; i++)
        {
            Point2d point = pl.GetPoint2dAt(i);
            points.Add(new RoutePoint(point.X * scale, point.Y * scale));
        }
        return points;
    }

    // Axis arc-distance of the point on the pl nearest p.
    public static double DistAt(Polyline pl, Point2d p)
    {
        // The closest point is found without extending the polyline, at its own elevation.
        Point3d pt = pl.GetClosestPointTo(new Point3d(p.X, p.Y, pl.Elevation), false);
        // If the library lookup throws, each segment is scanned by hand instead.
        try { return pl.GetDistAtPoint(pt); } catch { }
        double best = double.MaxValue, bestDist = 0;
        int seg = pl.Closed ? pl.NumberOfVertices : pl.NumberOfVertices - 1;
        for (int i = 0; i < seg; i++)
        {
            Point2d a = pl.GetPoint2dAt(i);
            Vector2d b = pl.GetPoint2dAt((i + 1) % pl.NumberOfVertices) - a;
            double segStart = pl.GetDistanceAtParameter(i);
            double segLen = (i + 1 < pl.NumberOfVertices ? pl.GetDistanceAtParameter(i + 1) : pl.Length) - segStart;
            // The point is projected onto the segment's chord, and f is clamped to [0, 1]; a
            // zero-length segment uses f 0. Example: chord (0,0)-(10,0) and p (4,3) give f 0.4, d
            // 3 and segStart + 4. On an arc segment the chord fraction is applied to the arc
            // length.
            double denom = b.DotProduct(b), f = denom < 1e-18 ? 0 : Math.Max(0, Math.Min(1, (p - a).DotProduct(b) / denom));
            double d = (a + b * f).GetDistanceTo(p);
            if (d < best) { best = d; bestDist = segStart + segLen * f; }
        }
        return bestDist;
    }

    // Parameter at axis arc-distance s.
    private static double ParameterAtDistance(Polyline pl, double s)
    {
        // Distances outside the polyline are clamped to its ends; if the lookup throws, the nearer
        // end's parameter is returned.
        if (s <= 0) return 0;
        if (s >= pl.Length) return pl.EndParam;
        try { return pl.GetParameterAtDistance(s); }
        catch { return s < pl.Length / 2 ? 0 : pl.EndParam; }
    }

    // Point of the axis at arc-distance s.
    private static Point2d PointAtDistance(Polyline pl, double s)
    {
        // Out-of-range distances give the first or last vertex rather than a point off the
        // polyline.
        if (s <= 0) return pl.GetPoint2dAt(0);
        if (s >= pl.Length) return pl.GetPoint2dAt(pl.NumberOfVertices - 1);
        Point3d p = pl.GetPointAtDist(s);
        return new Point2d(p.X, p.Y);
    }

    private static double TaperedTangent(double T, double R)
    {
        // The result is the tangent of the angle of T scaled by R. T 1 (45°) with R 0.5 gives tan
        // 22.5° ≈ 0.414. R at or above 1 leaves T unchanged, and R near 0 gives 0.
        if (Math.Abs(T) < 1e-12 || R >= 1 - 1e-9) return T;
        if (R <= 1e-9) return 0;
        return Math.Tan(R * Math.Atan(T));
    }

    public static KlPlan Plan(Database db, Transaction tr, ProjectSettings s)
    {
        // The cached plan is used only for the database it was built from; for any other database
        // a fresh plan is built and not cached.
        if (SessionPlan != null && SessionDb == db) return SessionPlan;
        return BuildPlan(db, tr, s);
    }

    internal static IDisposable BeginSession(Database db, Transaction tr, ProjectSettings s)
    {
        // The old plan is cleared first, so if BuildPlan throws, Plan finds no cached plan and
        // builds a fresh one instead of returning an earlier one.
        SessionPlan = null;
        SessionPlan = BuildPlan(db, tr, s);
        SessionDb = db;
        return new SessionScope();
    }
}
