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
    /// <summary>
    /// Extends each non-KL trench axis along its first member route so it also covers the stretch
    /// where the other members run together with it. Returns one log line per widened trench and
    /// skips trenches that are not extended.
    /// </summary>
    internal static List<string> FindOverlapReports(Database d, Transaction f, ProjectSettings h, List<TrenchRecord> cj)
    {
        var logs = new List<string>();
        double num = h.ToUnits(AxisTolM);
        double step = h.ToUnits(0.25);
        double need = h.ToUnits(6.5);
        double minGain = h.ToUnits(0.5);
        KlPlan plan = null;
        foreach (TrenchRecord t in cj.Where((TrenchRecord r) => !r.IsKl))
        {
            // Only live polylines count as members; with fewer than two there is nothing running
            // together to cover.
            List<ObjectId> members = t.Members.Where((ObjectId o) => !o.IsNull && !o.IsErased && f.GetObject(o, OpenMode.ForRead) is Polyline).ToList();
            if (members.Count < 2) continue;
            Polyline path = (Polyline)f.GetObject(members[0], OpenMode.ForRead);
            Polyline axis = (Polyline)f.GetObject(t.Id, OpenMode.ForRead);
            if (axis.NumberOfVertices < 2 || path.Length <= 0.0) continue;
            double num2 = DistAt(path, axis.GetPoint2dAt(0));
            double num3 = DistAt(path, axis.GetPoint2dAt(axis.NumberOfVertices - 1));
            // Both axis ends must lie on the first member route within the tolerance, otherwise
            // arc-distances along it would not describe the axis.
            if (path.GetClosestPointTo(axis.StartPoint, false).DistanceTo(axis.StartPoint) > num) continue;
            if (path.GetClosestPointTo(axis.EndPoint, false).DistanceTo(axis.EndPoint) > num) continue;
            // The axis covers [num4, num5] along the route whatever its drawing direction.
            double num4 = Math.Min(num2, num3);
            double num5 = Math.Max(num2, num3);
            double val = double.MinValue;
            double val2 = double.MaxValue;
            foreach (ObjectId item4 in members.Skip(1))
            {
                // Start from an empty range, then narrow it to the span that every other member
                // shares with the route around the axis.
                var tuple3 = KlStack.Widen(path, (Polyline)f.GetObject(item4, OpenMode.ForRead), num, step, num4, num5);
                double Item = tuple3.Item1;
                double Item2 = tuple3.Item2;
                val = Math.Max(val, Item);
                val2 = Math.Min(val2, Item2);
            }
            // Never extend more than 6.5 m past either end, in project units.
            val = Math.Max(val, num4 - need);
            val2 = Math.Min(val2, num5 + need);
            // Trenches sharing any member cap the extension, so this axis stops where a neighbour
            // lying along the same route begins and does not run over it.
            foreach (TrenchRecord item5 in cj.Where((TrenchRecord r) => r.Id != t.Id && r.Members.Any(members.Contains)))
            {
                // The neighbour search tolerance is 5 cm wider than the axis tolerance, so a
                // neighbour sitting right on the limit is still found.
                var enumerator3 = KlStack.Near(path, (Polyline)f.GetObject(item5.Id, OpenMode.ForRead), num + h.ToUnits(0.05), step, step, 0.0).GetEnumerator();
                while (enumerator3.MoveNext())
                {
                    var tuple4 = enumerator3.Current;
                    double Item = tuple4.Item1;
                    double Item2 = tuple4.Item2;
                    if (Item < num4 - num && Item2 > val)
                    {
                        val = Math.Min(num4, Item2);
                    }
                    if (Item2 > num5 + num && Item < val2)
                    {
                        val2 = Math.Max(num5, Item);
                    }
                }
            }
            // Extensions of 0.5 m or less are dropped as not worth the edit.
            bool flag = num4 - val > minGain;
            bool flag2 = val2 - num5 > minGain;
            if (!flag && !flag2) continue;
            // The plan is built only when some trench actually needs extending.
            if (plan == null)
            {
                plan = Plan(d, f, h);
            }
            double meters;
            if (plan.Layout.TryGetValue(members[0], out var value))
            {
                // Plan pieces are in metres; num6 turns them into drawing units. With
                // MetersPerUnit 0.001, FromM 2.0 becomes 2000 units. Without a scale, units count
                // as metres.
                double num6 = h.MetersPerUnit ?? 1.0;
                // Centre pieces of the member's planned layout limit the extension the same way
                // neighbour trenches do. The range is clamped so it never shrinks past the
                // original axis ends.
                foreach (LinePiece item6 in value.Pieces.Where((LinePiece p) => p.Centre))
                {
                    double num7 = item6.FromM / num6;
                    double num8 = item6.ToM / num6;
                    if (num8 > val && num7 < num4)
                    {
                        val = Math.Min(num4, Math.Max(val, num8));
                    }
                    if (num7 < val2 && num8 > num5)
                    {
                        val2 = Math.Max(num5, Math.Min(val2, num7));
                    }
                }
                flag = num4 - val > minGain;
                flag2 = val2 - num5 > minGain;
                // The gain is checked again because the plan may have cut it below the minimum.
                if (!flag && !flag2) continue;
            }
            // The label is read before the axis changes.
            string text = TrenchShown(plan, t);
            axis.UpgradeOpen();
            // Adding vertices can change per-segment widths, so the constant width is saved first
            // and restored afterwards.
            double constantWidth = axis.ConstantWidth;
            var overlap = new TrenchOverlapFilter { polyline = axis };
            // When the axis runs against the route direction, the low-distance extension belongs
            // at the axis end and the high one at its start. StretchVerts is then called with its
            // bounds reversed.
            if (num2 <= num3)
            {
                if (flag) overlap.PrependVertices(StretchVerts(path, val, num4));
                if (flag2) overlap.AppendVertices(StretchVerts(path, num5, val2));
            }
            else
            {
                if (flag2) overlap.PrependVertices(StretchVerts(path, val2, num5));
                if (flag) overlap.AppendVertices(StretchVerts(path, num4, val));
            }
            axis.ConstantWidth = constantWidth;
            // The log reports the gains in metres.
            meters = h.MetersPerUnit ?? 1.0;
            double m = meters;
            logs.Add(StringTable.TrenchLogPrefix() + text + StringTable.WidenedMembersLabel() + string.Join(StringTable.GetString223(), members.Select((ObjectId o) => App.HandleOf(f, o)).Where((string h2) => h2.Length > 0)) + StringTable.WidenedClose() + StringTable.WidenedByLabel() + (flag ? App.Num((num4 - val) * m, StringTable.MetersFormat()) + StringTable.MetersUnit() : StringTable.GetString30()) + ((flag && flag2) ? StringTable.SeparatorAnd() : StringTable.GetString30()) + (flag2 ? App.Num((val2 - num5) * m, StringTable.MetersFormat()) + StringTable.MetersUnit() : StringTable.GetString30()) + StringTable.WidenedEnd());
        }
        return logs;
    }

    /// <summary>
    /// Two routes match when their lengths differ by at most AxisTolM as a share of the longer one
    /// and each lies within tolerance of the other. Both directions are checked so that a route
    /// which only partly covers the other does not pass.
    /// </summary>
    private static bool AreSameRoute(Polyline d, Polyline f, ProjectSettings h)
    {
        if (d.Length <= 0.0 || f.Length <= 0.0 || Math.Abs(d.Length - f.Length) > AxisTolM * Math.Max(d.Length, f.Length))
        {
            return false;
        }
        return PolylineWithinTolerance(d, f, h) && PolylineWithinTolerance(f, d, h);
    }

    /// <summary>
    /// Erases non-KL trenches that have exactly the same member set and route as an earlier one.
    /// The trench with the lowest handle is kept, so the result does not depend on list order.
    /// </summary>
    internal static List<string> MergeDuplicateTrenches(Database d, Transaction f, ProjectSettings h, List<TrenchRecord> cj)
    {
        var list = new List<string>();
        List<TrenchRecord> source = (from t in cj
            where !t.IsKl
            orderby t.Id.Handle.Value
            select t).ToList();
        HashSet<ObjectId> gone = new HashSet<ObjectId>();
        KlPlan plan = null;
        foreach (TrenchRecord keep in source)
        {
            // A trench that has already been erased can neither keep nor absorb others.
            if (gone.Contains(keep.Id)) continue;
            HashSet<ObjectId> set = new HashSet<ObjectId>(keep.Members);
            // The matches are copied with ToList first, because gone changes inside the loop.
            foreach (TrenchRecord item in source.Where((TrenchRecord t) => t.Id != keep.Id && !gone.Contains(t.Id) && set.SetEquals(t.Members)).ToList())
            {
                Polyline path = (Polyline)f.GetObject(keep.Id, OpenMode.ForRead);
                Polyline deadAxis = (Polyline)f.GetObject(item.Id, OpenMode.ForRead);
                if (!AreSameRoute(path, deadAxis, h)) continue;
                if (plan == null)
                {
                    plan = Plan(d, f, h);
                }
                string text = TrenchShown(plan, item);
                string handle = TrenchShown(plan, keep);
                string text2 = string.Join(StringTable.GetString223(), keep.Members.Select((ObjectId o) => App.HandleOf(f, o)).Where((string h2) => h2.Length > 0));
                // If the kept trench has no type and no custom settings but the erased one has,
                // those settings move to the survivor before the erase. This applies both to the
                // stored record and to the in-memory copy, so later comparisons see them.
                if (keep.Settings.TypeName.Length == 0 && !keep.Settings.Custom && (item.Settings.TypeName.Length > 0 || item.Settings.Custom))
                {
                    TrenchRecord trenchRecord = ReadTrench(f, keep.Id);
                    trenchRecord.Settings = item.Settings;
                    WriteTrench(f, trenchRecord, false);
                    keep.Settings = item.Settings;
                }
                deadAxis.UpgradeOpen();
                deadAxis.Erase();
                gone.Add(item.Id);
                list.Add(StringTable.TrenchLogPrefix() + text + StringTable.MergedIntoLabel() + handle + StringTable.MergedMembersLabel() + text2 + StringTable.MergedKeptLabel() + handle);
            }
        }
        return list;
    }

    /// <summary>
    /// Scales vertex coordinates by f; the Z and bulges are dropped.
    /// </summary>
    internal static List<RoutePoint> ToRoutePoints(Polyline d, double f)
    {
        List<RoutePoint> list = new List<RoutePoint>();
        for (int i = 0; i < d.NumberOfVertices; i++)
        {
            Point2d point2dAt = d.GetPoint2dAt(i);
            list.Add(new RoutePoint(point2dAt.X * f, point2dAt.Y * f));
        }
        return list;
    }

    // Axis arc-distance of the point on the pl nearest p.
    public static double DistAt(Polyline pl, Point2d p)
    {
        Point3d pt = pl.GetClosestPointTo(new Point3d(p.X, p.Y, pl.Elevation), false);
        // When GetDistAtPoint throws, a nearest-segment search is used instead. It treats arcs as
        // straight chords and projects onto each segment with the parameter clamped to [0,1].
        try { return pl.GetDistAtPoint(pt); } catch { }
        double best = double.MaxValue, bestDist = 0;
        int seg = pl.Closed ? pl.NumberOfVertices : pl.NumberOfVertices - 1;
        for (int i = 0; i < seg; i++)
        {
            Point2d a = pl.GetPoint2dAt(i);
            Vector2d b = pl.GetPoint2dAt((i + 1) % pl.NumberOfVertices) - a;
            double segStart = pl.GetDistanceAtParameter(i);
            double segLen = (i + 1 < pl.NumberOfVertices ? pl.GetDistanceAtParameter(i + 1) : pl.Length) - segStart;
            // A zero-length segment uses its start point.
            double denom = b.DotProduct(b), f = denom < 1e-18 ? 0 : Math.Max(0, Math.Min(1, (p - a).DotProduct(b) / denom));
            double d = (a + b * f).GetDistanceTo(p);
            if (d < best) { best = d; bestDist = segStart + segLen * f; }
        }
        return bestDist;
    }

    // Parameter at axis arc-distance s.
    private static double ParameterAtDistance(Polyline pl, double s)
    {
        if (s <= 0) return 0;
        if (s >= pl.Length) return pl.EndParam;
        try { return pl.GetParameterAtDistance(s); }
        catch { return s < pl.Length / 2 ? 0 : pl.EndParam; }
    }

    // Point of the axis at arc-distance s.
    private static Point2d PointAtDistance(Polyline pl, double s)
    {
        if (s <= 0) return pl.GetPoint2dAt(0);
        if (s >= pl.Length) return pl.GetPoint2dAt(pl.NumberOfVertices - 1);
        Point3d p = pl.GetPointAtDist(s);
        return new Point2d(p.X, p.Y);
    }

    /// <summary>
    /// Scales the angle of tangent T by the ratio R. With T=1 (45°) and R=0.5 the result is tan
    /// 22.5°, about 0.414. R of 1 or more keeps T, and R of 0 or less gives 0.
    /// </summary>
    private static double TaperedTangent(double T, double R)
    {
        if (Math.Abs(T) < 1e-12 || R >= 1 - 1e-9) return T;
        if (R <= 1e-9) return 0;
        return Math.Tan(R * Math.Atan(T));
    }

    public static KlPlan Plan(Database db, Transaction tr, ProjectSettings s)
    {
        // The session plan is reused only for the same database; otherwise a fresh plan is built
        // each call and is not cached.
        if (SessionPlan != null && SessionDb == db) return SessionPlan;
        return BuildPlan(db, tr, s);
    }

    internal static IDisposable BeginSession(Database d, Transaction f, ProjectSettings h)
    {
        // The old plan is cleared first, so that if BuildPlan throws, a plan from a previous
        // session is never served.
        SessionPlan = null;
        SessionPlan = BuildPlan(d, f, h);
        SessionDb = d;
        return new SessionScope();
    }
}
