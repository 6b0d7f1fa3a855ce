/*
 * Builds proximity and clearance remarks for a drawing, and declares three ground-related
 * commands. BuildRemarks collects placement paths, routed poles, strut points, layout poles and
 * route polylines in metres. It asks GeoScan for the shapes near all of them, then checks
 * placements, points and routes against those shapes, and checks points against kerbs using road
 * norms from GeoScan.VliData. Every finding goes through one RemarkCollector that holds the
 * database, transaction, settings, half lengths and the growing remark list. One counter, n,
 * numbers the keys across all checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Geo;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Returns the collector's remark list and writes a count summary to summary; withPlacement and
    /// withDrawing each switch off one group of sources, and with both off only shapes found for an
    /// empty line set are checked.
    /// </summary>
    internal static List<Remark> BuildRemarks(Database db, Transaction tr, ProjectSettings settings, bool mark, out string summary, bool withPlacement = true, bool withDrawing = true)
    {
        var collector = new RemarkCollector();
        collector.mark = mark;
        collector.database = db;
        collector.transaction = tr;
        collector.settings = settings;
        // Drawing units become metres through this factor, which defaults to 1 when unset; with
        // 0.001 a pole at X=1500 lands at 1.5 m.
        double mpu = collector.settings.MetersPerUnit.GetValueOrDefault(1d);
        collector.remarks = new List<Remark>();
        // Marks are cleared only when mark is set, and before any remark is collected.
        if (collector.mark)
            GeoScan.ClearMarks(collector.database, collector.transaction);

        var placements = new List<(string, List<Pt>)>();
        if (withPlacement)
            placements.AddRange(BuildPlacementPoints(collector.database, collector.transaction, collector.settings));
        var points = new List<(string, Pt)>();
        var heights = new Dictionary<string, double?>();
        // Half lengths are keyed like points and filled only when ProximityFromAxis is off, so
        // axis-based runs leave them empty.
        collector.half = new Dictionary<string, double>();
        var routes = new List<(string, List<Pt>)>();

        if (withDrawing)
        {
            // Only poles attached to a route take part.
            foreach (var pole in Drawing.ReadPoles(collector.database, collector.transaction, null).Where(p => !p.RouteId.IsNull))
            {
                App.Reference.Supports.TryGetValue(pole.Mark, out var support);
                var at = new Pt(pole.Position.X * mpu, pole.Position.Y * mpu);
                string key = $"{StringTable.Text1751()}{pole.Number}{StringTable.Text710()}{pole.Mark}{StringTable.Text371()}";
                points.Add((key, at));
                // Heights share the point key so the kerb check can find them later by point id.
                heights[key] = ComputeSupportDepth(support);
                if (!collector.settings.ProximityFromAxis && GeoScan.PostHalfM(pole.Mark) is double halfM)
                    collector.half[key] = halfM;
                // A strut point is added only when the support has a strut base and a placement
                // other than the excluded one; it gets no height or half-length entry.
                if (support != null && support.StrutBaseMm is int strutMm && support.StrutPlacement != StringTable.Text1643())
                {
                    // The offset is converted from millimetres and laid along the pole rotation:
                    // 800 mm at rotation 0 moves the point 0.8 m along X.
                    points.Add(($"{StringTable.Text1751()}{pole.Number}{StringTable.Text710()}{pole.Mark}{StringTable.Text5609()}",
                        new Pt(at.X + strutMm / 1000d * Math.Cos(pole.Rotation), at.Y + strutMm / 1000d * Math.Sin(pole.Rotation))));
                }
            }
            foreach (var en in PoleLayout.AllPoles(collector.database, collector.transaction))
            {
                string key = StringTable.Text5610() + en.Number;
                points.Add((key, new Pt(en.Position.X * mpu, en.Position.Y * mpu)));
                // A non-positive layout height is stored as null, so a height-based norm cannot
                // apply to that pole.
                heights[key] = en.HeightM > 0d ? en.HeightM : null;
            }
            foreach (var routeId in Drawing.AllRoutes(collector.database, collector.transaction))
            {
                if (collector.transaction.GetObject(routeId, OpenMode.ForRead) is Polyline pl && pl.NumberOfVertices > 1)
                    routes.Add((DescribeRouteSource(collector.database, collector.transaction, routeId, collector.settings), Drawing.VerticesM(pl, mpu)));
            }
        }

        // Every source becomes a polyline for the scan, each point as a one-vertex line, so shapes
        // are gathered within GeoCorridorM of any of them.
        var lines = placements.Select(x => (IReadOnlyList<Pt>)x.Item2)
            .Concat(routes.Select(x => (IReadOnlyList<Pt>)x.Item2))
            .Concat(points.Select(x => (IReadOnlyList<Pt>)new[] { x.Item2 }))
            .ToList();
        var shapes = GeoScan.Shapes(collector.database, collector.transaction, collector.settings, lines, GeoCorridorM, out var unknown);
        // The counter is pre-incremented per remark key, so keys start at 1, stay unique across
        // all checks, and its final value goes into the summary.
        int n = 0;

        foreach (var (name, path) in placements)
        {
            // Placement hits are ordered by level, then distance, which fixes both the remark
            // order and their numbers.
            foreach (var hit in Proximity.AlongLine(path, shapes, GeoScan.KlNorm, 0.5).OrderBy(h => h.Level).ThenBy(h => h.DistanceM))
                collector.AddProximityRemark($"{name}{StringTable.Text5611()}{++n}", DescribeProximityHit(name, hit), hit);
        }

        foreach (var hit in Proximity.AtPoints(points, shapes, GeoScan.PoleNorm, collector.LookupHalfLength).OrderBy(h => h.PointId).ThenBy(h => h.DistanceM))
        {
            string key = $"{hit.PointId}{StringTable.Text5611()}{++n}";
            string text = DescribeProximityHit(hit.PointId, hit);
            double half = collector.LookupHalfLength(hit.PointId);
            // The half-length part of the text is used only for a positive half length; zero or
            // NaN takes the short tail.
            string tail = !(half > 0d)
                ? StringTable.Text5612()
                : $"{StringTable.Text5613()}{ProximityHit.F(hit.AxisM)}{StringTable.Text5614()}{ProximityHit.F(hit.DistanceM)}{StringTable.Text5615()}{ProximityHit.F(half)}{StringTable.Text5616()}";
            collector.AddProximityRemark(key, text + tail, hit);
        }

        var vli = GeoScan.VliData;
        var kerbs = withDrawing ? Kerbs.All(collector.database, collector.transaction, collector.settings) : new List<KerbRecord>();
        double? fenceNorm = vli != null ? DistanceNorm.Number(vli.RoadFence) : null;
        Pt nearest = default;
        foreach (var (pointId, at) in points)
        {
            foreach (var kerb in kerbs)
            {
                // A kerb is skipped when VLI data is absent or gives no road for its place, build
                // and curb values.
                var road = vli?.Road(kerb.Place, kerb.Build, kerb.Curb);
                if (road == null)
                    continue;
                double dist = Proximity.Distance(at, kerb.Points, false, out nearest);
                bool byHeight = road.Value.StartsWith(StringTable.Text601(), StringComparison.OrdinalIgnoreCase);
                // Height-based roads compare the raw distance; others subtract the half length,
                // clamped at 0. With dist 2.3 and half 0.4, clear is 1.9, and a norm of 2.0 gives
                // a remark.
                double clear = byHeight ? dist : Math.Max(0d, dist - collector.LookupHalfLength(pointId));
                double? norm = !byHeight
                    ? DistanceNorm.Number(road.Value)
                    : heights.TryGetValue(pointId.Replace(StringTable.Text5617(), StringTable.GetString30()), out var height) ? height : null;
                string measured = byHeight || !(collector.LookupHalfLength(pointId) > 0d)
                    ? FormatProximity(dist) + StringTable.Text5618()
                    : $"{StringTable.Text5605()}{FormatProximity(dist)}{StringTable.Text5614()}{FormatProximity(clear)}{StringTable.Text1912()}";

                // The 1e-09 margin keeps a clearance equal to the norm from counting as a breach.
                if (norm is double need && clear < need - 1e-09)
                {
                    string key = $"{pointId}{StringTable.Text5611()}{++n}";
                    string limit = byHeight
                        ? StringTable.Text5621() + FormatProximity(need) + StringTable.Text5622()
                        : FormatProximity(need) + StringTable.Text1912();
                    string text = $"{pointId}{StringTable.Text5619()}{measured}{StringTable.Text5620()}{limit}{StringTable.Text1344()}{road.Measure}{StringTable.Text710()}{road.Main}{StringTable.Text1475()}"
                        + (road.Reduced.Length > 0 ? StringTable.Text5623() + road.Reduced + StringTable.GetString203() : StringTable.GetString30())
                        + (pointId.EndsWith(StringTable.Text5624()) ? StringTable.Text5625() : StringTable.GetString30());
                    // The final argument is true only when the road has no reduced value.
                    collector.AddRemark(key, text, road.Main, nearest, at, road.Reduced.Length == 0);
                    // A norm breach skips the fence check for the same kerb, so one kerb yields at
                    // most one remark per point.
                    continue;
                }

                // The fence check needs the road's fence flag and a parsed VLI fence norm, and
                // ignores point ids with the given suffix.
                if (road.Fence && fenceNorm is double fence && clear < fence - 1e-09 && !pointId.EndsWith(StringTable.Text5624()))
                {
                    string key = $"{pointId}{StringTable.Text5611()}{++n}";
                    string text = $"{pointId}{StringTable.Text5619()}{measured}{StringTable.Text5626()}{FormatProximity(fence)}{StringTable.Text5627()}{vli.RoadFence}"
                        + (road.Value == StringTable.Text2398() ? StringTable.Text5628() + road.Measure + StringTable.Text525() + road.Note : StringTable.GetString30());
                    collector.AddRemark(key, text, road.Main, nearest, at, false);
                }
            }
        }

        foreach (var (name, path) in routes)
        {
            // Route hits use the wire norm and the same level-then-distance order as placements.
            foreach (var hit in Proximity.AlongLine(path, shapes, GeoScan.WireNorm, 0.5).OrderBy(h => h.Level).ThenBy(h => h.DistanceM))
            {
                string key = $"{name}{StringTable.Text5611()}{++n}";
                collector.AddProximityRemark(key,
                    DescribeProximityHit(name + StringTable.Text5629(), hit) + StringTable.Text5630()
                    + (hit.Shape.Kind.Point ? StringTable.Text5631() : StringTable.GetString30()) + StringTable.Text5632(),
                    hit);
            }

            // One norm record, the first VLI record with a non-empty Object, is used for every
            // route crossing; without VLI data a fixed text replaces it.
            var norm = vli != null ? vli.Records.FirstOrDefault(r => r.Object.Length > 0) : null;
            foreach (var shape in shapes.Where(s => s.Closed))
            {
                // Only closed shapes are tested, and a crossing remark is anchored at the first
                // intersection point for both positions.
                var cross = Proximity.Intersections(path, shape.Points, shape.Closed);
                if (cross != null && cross.Count > 0)
                {
                    string key = $"{name}{StringTable.Text5611()}{++n}";
                    string normText = norm == null
                        ? StringTable.Text5634()
                        : $"{norm.Object}{StringTable.Text1344()}{norm.Value}{StringTable.GetString53()}{norm.Measure}{StringTable.Text710()}{norm.Main}{StringTable.Text371()}";
                    collector.AddRemark(key,
                        name + StringTable.Text5633() + shape.Layer + StringTable.Text5604() + normText + StringTable.Text5635(),
                        norm?.Main ?? StringTable.GetString30(), cross[0], cross[0], false);
                }
            }
        }

        if (unknown.Count > 0)
        {
            // At most 20 unknown names are listed, with the rest counted: 25 unknowns show 20
            // names plus 5.
            string text = StringTable.Text5636()
                + string.Join(StringTable.GetString223(), unknown.Take(20).Select(u => $"«{u}»"))
                + (unknown.Count <= 20 ? StringTable.GetString30() : $"{StringTable.Text5637()}{unknown.Count - 20}")
                + StringTable.Text5638();
            // This remark is added straight to the list, bypassing the collector, with a key
            // derived from its text.
            collector.remarks.Add(new Remark { Where = StringTable.Text5639(), Text = text, Key = RemarkText.Key(text) });
        }

        // The summary reports source counts, the corridor, shape count and the counter n.
        summary = $"{StringTable.Text5640()}{placements.Count}{StringTable.Text5641()}{routes.Count}{StringTable.Text5642()}{points.Count}{StringTable.Text5643()}{kerbs.Count}{StringTable.Text5644()}{GeoCorridorM.ToString(StringTable.GetString342())}{StringTable.Text2160()}{shapes.Count}{StringTable.Text5645()}{n}"
            + (unknown.Count <= 0 ? StringTable.GetString203() : $"{StringTable.Text5646()}{unknown.Count}{StringTable.GetString203()}")
            + StringTable.Text5647();
        return collector.remarks;
    }

    /// <summary>
    /// Each of these commands wraps a different handler in ErrorLog.Run under its own command name.
    /// </summary>
    [CommandMethod("NZ_ZAZEMLIT", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void GroundYes() => ErrorLog.Run("NZ_ZAZEMLIT", AddStatusNoteFirst);

    [CommandMethod("NZ_NE_ZAZEMLYAT", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void GroundNo() => ErrorLog.Run("NZ_NE_ZAZEMLYAT", AddStatusNoteSecond);

    [CommandMethod("NZ_ZAZEMLENIE_PRAVILA", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void GroundByRules() => ErrorLog.Run("NZ_ZAZEMLENIE_PRAVILA", AddStatusNoteDefault);

    /// <summary>
    /// Stops early on incomplete settings; with an empty pole selection it falls back to picking
    /// one pole, and returns if that pick gives nothing.
    /// </summary>
    private void ProcessSelectedPoles(string mode)
    {
        var doc = Doc;
        var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings))
            return;
        // The label block is ensured before poles are collected and processed.
        EnsureLabelBlock(db);
        var sel = CollectPoles(doc, true);
        if (sel.Count == 0)
        {
            var one = PickPole(doc, Loc.T(Loc.EnGroundSelectChain));
            if (one == null) return;
            sel = new List<PoleRecord> { one };
        }
        var sets = sel.Select(p => p.Id).ToList();
        // Only pole ids are passed on, with mode forwarded unchanged, and the result is shown
        // through Report.
        Report(ApplyGroundToPoles(db, settings, sets, mode));
    }

    /// <summary>A distance in metres as the proximity remarks show it.</summary>
    private static string FormatProximity(double m) => App.Num(m);
}
