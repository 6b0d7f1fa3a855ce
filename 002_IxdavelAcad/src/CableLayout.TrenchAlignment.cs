/*
 * Reconciles multi-member trench axes with edits made to their member lines, and finds other lines
 * that run close to a given line. AlignTrenchRoutes compares each member's current vertices with a
 * vertex stamp stored on the trench polyline. It works out which stretch of the trench axis the
 * edit falls in and splices the member's current route into that stretch of the trench polyline.
 * Member ids it acts on go into the caller's changed set, and user-facing messages are returned.
 * FindNearbyLines separately reports, in meters, how much of each other line lies near one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using RoutePoint = Ixdavel.Core.Kl.RoutePoint;
using AcadDb = Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Returns messages for the user, deduplicated where they report a refused edit; the changed
    /// set receives the member ids whose edits were applied.
    /// </summary>
    internal static List<string> AlignTrenchRoutes(AcadDb.Database db, Transaction tr, ProjectSettings settings, List<TrenchRecord> trenches, ISet<ObjectId> changed)
    {
        var parser = new ScaledPointParser();
        var messages = new List<string>();
        // MetersPerUnit falls back to 1 when unset; the parsed stamps, the axis and the spliced
        // route below are all worked in meters.
        parser.MetersPerUnit = settings.MetersPerUnit ?? 1;
        FollowLog?.Add($"{StringTable.Text12468()}{trenches.Count}{StringTable.Text1342()}{string.Join(StringTable.GetString223(), trenches.Select(DelegateCache.Instance.DescribeTrench))}");

        foreach (var trench in trenches.Where(DelegateCache.Instance.IsMultiTrench))
        {
            PolylineState state;
            state.polyline = (Polyline)tr.GetObject(trench.Id, OpenMode.ForRead);
            var stored = NzStore.Read(tr, state.polyline);
            // Member stamps are only compared against an axis whose vertices still equal its own
            // stored stamp; a missing store or a redrawn axis skips the whole trench.
            if (stored is null || stored.GetValueOrDefault(StringTable.Text12464()) != SerializeVertices(state.polyline))
            {
                FollowLog?.Add(trench.Name + StringTable.Text12469());
                continue;
            }

            foreach (var member in trench.Members.Where(DelegateCache.Instance.IsNotErased))
            {
                var edit = new RouteEditContext();
                edit.Parser = parser;
                string stamp;
                edit.Polyline = tr.GetObject(member, OpenMode.ForRead) as Polyline;
                // Members that are not polylines or have fewer than two vertices have no route to
                // compare.
                if (edit.Polyline is null || edit.Polyline.NumberOfVertices < 2) continue;
                stamp = stored.GetValueOrDefault(StringTable.Text12470() + HandleOf(member));
                // No stamp, or a stamp equal to the current vertices, leaves nothing to transfer
                // for this member.
                if (string.IsNullOrEmpty(stamp) || stamp == SerializeVertices(edit.Polyline))
                {
                    FollowLog?.Add($"{trench.Name}{StringTable.Text775()}{HandleOf(member)}{StringTable.Text12471()}{(string.IsNullOrEmpty(stamp) ? StringTable.Text522() : StringTable.Text8368())}");
                    // A user edit on a member that was never stamped is not transferred, so a
                    // message naming the line is reported instead, once.
                    if (string.IsNullOrEmpty(stamp) && EditState.UserEdited?.Contains(member) == true
                        && ReadLine(tr, member)?.Name is { } editedName)
                    {
                        var message = $"{StringTable.Text2024()}{WrapTrenchReference(trench, ResolveObjectNames(tr, trench.Members))}{StringTable.Text12472()}{editedName}{StringTable.Text12473()}";
                        if (!messages.Contains(message)) messages.Add(message);
                    }
                    continue;
                }
                // The stamp holds ';'-separated vertices; each is split as CSV text, and only
                // entries passing IsPairArray are parsed into points with the parser's scale.
                edit.old = stamp.Split(';').Select(DelegateCache.Instance.SplitCsvText).Where(DelegateCache.Instance.IsPairArray).Select(edit.Parser.ParsePoint).ToList();
                edit.cur = Enumerable.Range(0, edit.Polyline.NumberOfVertices).Select(edit.PointAt).ToList();
                // Fewer than two parseable old vertices give no old route to measure.
                if (edit.old.Count < 2) continue;
                edit.axis = ToRoutePoints(state.polyline, edit.Parser.MetersPerUnit).ToList();
                // Without any run where the old member route lies along the axis within AxisTolM,
                // the edit cannot be tied to the axis and is only logged.
                var runs = Ixdavel.Core.Kl.RouteGeometry.RunsNear(edit.axis, edit.old, AxisTolM, 0.5, 0.25);
                if (runs.Count == 0)
                {
                    FollowLog?.Add($"{trench.Name}{StringTable.Text775()}{HandleOf(member)}{StringTable.Text12474()}{edit.old.Count}{StringTable.Text1342()}{string.Join(StringTable.GetString53(), edit.old.Select(DelegateCache.Instance.DescribePoint))}{StringTable.Text12475()}{string.Join(StringTable.GetString53(), edit.axis.Take(8).Select(DelegateCache.Instance.DescribePointText))}{StringTable.Text371()}");
                    continue;
                }
                // Offsets holds the distance along the old route at each old vertex, Cumulative
                // the same along the current route; pairs links old and current vertices matched
                // with a 0.001 tolerance.
                edit.Offsets = CumulativeRouteLengths(edit.old);
                edit.Cumulative = CumulativeRouteLengths(edit.cur);
                var pairs = MatchRoutePoints(edit.old, edit.cur, 0.001);
                edit.fixedPairs = pairs.Where(edit.IsEditInsideRun).ToList();
                edit.lineRuns = runs.Select(edit.MeasureRun).Where(DelegateCache.Instance.CrossingOf).ToList();
                edit.edits = new List<(double NewM, bool OnLine)>();
                var first = new FirstIndexFilter();
                // Every old vertex without a kept pair becomes an edit at its old distance,
                // flagged by IsNearAxis.
                for (first.Index = 0; first.Index < edit.old.Count; first.Index++)
                {
                    if (edit.fixedPairs.Any(first.MatchesFirstIndex)) continue;
                    edit.edits.Add((edit.Offsets[first.Index], edit.IsNearAxis(first.Index)));
                }
                var ordinal = new OrdinalFilter();
                // Every current vertex with no pair is new; it is placed on the old route halfway
                // between the nearest kept pairs on either side, bounded by 0 and the old route's
                // total length when none exist. Example: kept pairs at old distances 10 and 30
                // around it give 20; a pair at 10 with none after it and an old length of 50 gives
                // 30.
                for (ordinal.Ordinal = 0; ordinal.Ordinal < edit.cur.Count; ordinal.Ordinal++)
                {
                    if (pairs.Any(ordinal.MatchesOrdinal)) continue;
                    var low = edit.fixedPairs.Where(ordinal.IsBeforeOrdinal).Select(edit.PairOldCoordinate).DefaultIfEmpty(0).Max();
                    var high = edit.fixedPairs.Where(ordinal.IsAfterOrdinal).Select(edit.PairOldCoordinateLookup).DefaultIfEmpty(edit.Offsets[^1]).Min();
                    edit.edits.Add(((low + high) / 2, false));
                }
                // The splice only proceeds when there is at least one edit and every edit passes
                // IsEditInsideRun; otherwise the case is logged and possibly reported.
                if (edit.edits.Count == 0 || !edit.edits.All(edit.IsEditInsideRun))
                {
                    FollowLog?.Add($"{trench.Name}{StringTable.Text775()}{HandleOf(member)}{StringTable.Text12476()}{string.Join(StringTable.GetString149(), edit.edits.Select(DelegateCache.Instance.CrossingOf))}{StringTable.Text12477()}{string.Join(StringTable.GetString149(), edit.lineRuns.Select(DelegateCache.Instance.DescribeGap))}");
                    var movable = Enumerable.Range(0, edit.old.Count).Any(edit.IsMovableOnAxis);
                    if (EditState.UserEdited?.Contains(member) == true && movable
                        && ReadLine(tr, member)?.Name is { } blockedName)
                    {
                        var message = $"{StringTable.Text12478()}{blockedName}{StringTable.Text12479()}"
                                    + $"{WrapTrenchReference(trench, ResolveObjectNames(tr, trench.Members))}{StringTable.Text12480()}"
                                    + StringTable.Text12481();
                        if (!messages.Contains(message)) messages.Add(message);
                        // Only one pending edge-edit prompt is held, and none for a key the user
                        // already declined; its text is the message with its first letter
                        // upper-cased in the App.Ru culture and a closing period.
                        if (EditState.EdgeEditInfo is null && !EditState.LoneDeclined.Contains(StringTable.Text12482() + HandleOf(member)))
                            EditState.EdgeEditInfo = (StringTable.Text12482() + HandleOf(member),
                                $"{char.ToUpper(message[0], App.Ru)}{message.Substring(1)}.");
                    }
                    continue;
                }
                edit.hit = edit.lineRuns.First(edit.HasBlockingEdit);
                // Old and new coordinates of every matched pair are stored on the context before
                // the MapOldToNew calls below.
                edit.Distances = pairs.Select(edit.PairOldCoordinateSource).ToArray();
                edit.Positions = pairs.Select(edit.PairNewCoordinate).ToArray();
                // The span starts as the chosen run's Item2–Item3 range on the old route and
                // widens to cover every edit IsHitEdit selects; a span of 12–40 with such an edit
                // at 45 becomes 12–45.
                var start = edit.hit.Item2;
                var end = edit.hit.Item3;
                foreach (var item in edit.edits.Where(edit.IsHitEdit))
                {
                    start = Math.Min(start, item.Item1);
                    end = Math.Max(end, item.Item1);
                }
                // Both ends are mapped onto the current route, and the new piece is interpolated
                // end points plus every current vertex strictly between them, with 1e-6 slack so
                // vertices at the ends are not doubled.
                var startOnCur = edit.MapOldToNew(start);
                var endOnCur = edit.MapOldToNew(end);
                var route = new List<RoutePoint> { Ixdavel.Core.Kl.RouteGeometry.PointAt(edit.cur, startOnCur) };
                for (var k = 0; k < edit.cur.Count; k++)
                {
                    if (edit.Cumulative[k] > startOnCur + 1e-6 && edit.Cumulative[k] < endOnCur - 1e-6) route.Add(edit.cur[k]);
                }
                route.Add(Ixdavel.Core.Kl.RouteGeometry.PointAt(edit.cur, endOnCur));
                // When the run's Item4 flag is set, the piece is reversed.
                if (edit.hit.Item4) route.Reverse();
                // scale compares the axis length with the trench polyline length in meters; the
                // 1e-9 floor prevents division by zero for a zero-length polyline.
                edit.scale = Ixdavel.Core.Kl.RouteGeometry.Length(edit.axis) / Math.Max(1e-9, state.polyline.Length * edit.Parser.MetersPerUnit);
                // min and max bound the run's FromM–ToM span whichever end is larger.
                var min = Math.Min(edit.hit.Item1.FromM, edit.hit.Item1.ToM);
                var max = Math.Max(edit.hit.Item1.FromM, edit.hit.Item1.ToM);
                edit.oldNodes = Enumerable.Range(0, edit.old.Count).Where(edit.CanMoveVertex).Select(edit.OldPointAt).ToList();
                // Trench vertices ending before min minus SnapMergeM are kept unless
                // TouchesOldNode reports them; a kept vertex keeps its bulge only if the next
                // vertex is also before that limit, so no arc leads into the spliced piece.
                var vertices = new List<(Point2d, double)>();
                for (var k = 0; k < state.polyline.NumberOfVertices; k++)
                {
                    if (edit.DistanceAlongCurve(k, ref state) < min - SnapMergeM && !edit.TouchesOldNode(k, ref state))
                        vertices.Add((state.polyline.GetPoint2dAt(k), edit.DistanceAlongCurve(k + 1 < state.polyline.NumberOfVertices ? k + 1 : k, ref state) < min - SnapMergeM ? state.polyline.GetBulgeAt(k) : 0));
                }
                // The spliced piece follows, converted from meters back to drawing units and drawn
                // straight.
                foreach (var point in route) vertices.Add((new Point2d(point.X / edit.Parser.MetersPerUnit, point.Y / edit.Parser.MetersPerUnit), 0.0));
                // Trench vertices beyond max plus SnapMergeM come last, with their bulges, under
                // the same old-node test.
                for (var k = 0; k < state.polyline.NumberOfVertices; k++)
                {
                    if (edit.DistanceAlongCurve(k, ref state) > max + SnapMergeM && !edit.TouchesOldNode(k, ref state))
                        vertices.Add((state.polyline.GetPoint2dAt(k), state.polyline.GetBulgeAt(k)));
                }
                // Consecutive vertices within 1e-6 are merged, keeping the first, so the seams
                // leave no zero-length segments.
                var distinct = new List<(Point2d, double)>();
                foreach (var vertex in vertices)
                {
                    if (distinct.Count is not 0 && distinct[^1].Item1.GetDistanceTo(vertex.Item1) <= 1e-6) continue;
                    distinct.Add(vertex);
                }
                if (distinct.Count < 2) continue;
                // The trench polyline is rewritten in place. Every vertex takes the start width of
                // vertex 0, or 0 when it cannot be read. Surplus vertices are removed from the
                // end, but never below two. Existing vertices are overwritten and extra ones
                // appended, and the last vertex gets no bulge.
                state.polyline.UpgradeOpen();
                var width = 0.0;
                try { width = state.polyline.GetStartWidthAt(0); } catch { }
                while (state.polyline.NumberOfVertices > Math.Max(distinct.Count, 2)) state.polyline.RemoveVertexAt(state.polyline.NumberOfVertices - 1);
                for (var k = 0; k < distinct.Count; k++)
                {
                    var bulge = k < distinct.Count - 1 ? distinct[k].Item2 : 0.0;
                    if (k < state.polyline.NumberOfVertices)
                    {
                        state.polyline.SetPointAt(k, distinct[k].Item1);
                        state.polyline.SetBulgeAt(k, bulge);
                        state.polyline.SetStartWidthAt(k, width);
                        state.polyline.SetEndWidthAt(k, width);
                    }
                    else state.polyline.AddVertexAt(k, distinct[k].Item1, bulge, width, width);
                }
                changed.Add(member);
                // A member without a readable line record is named with a fixed fallback text.
                var movedName = ReadLine(tr, member)?.Name ?? StringTable.GetString30();
                messages.Add($"{StringTable.Text12483()}{movedName}{StringTable.Text12484()}{WrapTrenchReference(trench, ResolveObjectNames(tr, trench.Members))}{StringTable.Text12485()}");
                // At most one member edit is applied per trench; the member loop stops after
                // reporting it.
                break;
            }
        }
        return messages;
    }


    /// <summary>Ключ из дескрипторов объекта и его членов, упорядоченных по строке.</summary>
    internal static string BuildMemberKey(ObjectId id, IEnumerable<ObjectId> members) => string.Join(StringTable.GetString149(), new[] { id }.Concat(members).Select(HandleOf).OrderBy(m => m, StringComparer.Ordinal));

    /// <summary>
    /// Returns an empty list when the given line is erased, not a polyline, or has zero length.
    /// </summary>
    internal static List<(KlLineRecord Run, double Len)> FindNearbyLines(Transaction tr, ProjectSettings settings, KlLineRecord line, IEnumerable<KlLineRecord> lines, IEnumerable<TrenchRecord> trenches)
    {
        var filter = new LineTrenchFilter();
        filter.Line4 = line;
        var result = new List<(KlLineRecord Run, double Len)>();
        if (filter.Line4.Id.IsErased || tr.GetObject(filter.Line4.Id, OpenMode.ForRead) is not Polyline polyline || polyline.Length <= 0) return result;
        var metersPerUnit = settings.MetersPerUnit ?? 1;
        // Lines sharing a trench that ContainsLine matches are excluded, as are lines linked to
        // this one through Beside in either direction.
        var shared = new HashSet<ObjectId>(trenches.Where(filter.ContainsLine).SelectMany(m => m.Members));
        foreach (var other in lines)
        {
            if (other.Id == filter.Line4.Id || other.Id.IsErased || shared.Contains(other.Id)) continue;
            if (filter.Line4.Beside.Contains(other.Id) || other.Beside.Contains(filter.Line4.Id)) continue;
            if (tr.GetObject(other.Id, OpenMode.ForRead) is not Polyline otherPolyline || otherPolyline.Length <= 0) continue;
            // Tolerances are given in meters and converted to drawing units; the matched pieces
            // are summed through LabelTextAlt and scaled back to meters.
            var near = KlStack.Near(polyline, otherPolyline, settings.ToUnits(1), settings.ToUnits(0.25), settings.ToUnits(5), settings.ToUnits(5));
            if (near.Count > 0) result.Add((other, near.Sum(DelegateCache.Instance.LabelTextAlt) * metersPerUnit));
        }
        return result;
    }
}
