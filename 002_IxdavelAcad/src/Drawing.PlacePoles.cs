/*
 * Places poles along a route polyline in an AutoCAD drawing, working inside the caller's
 * transaction, and lists which existing poles on a route stay. PlacePoles reads the route and
 * settings and works out the span step, per segment when poles mark section changes. It then
 * decides which existing poles are kept, erased or reused, runs the placer on a vertex list in
 * meters, and writes poles back before renumbering and refreshing route data. A RouteEditState
 * object carries the kept set, the lookups and the pole assignments between the helper calls.
 * StayCandidates reports a reason for each pole on a route that stays, based on locks, other
 * routes' start poles, distribution boards, consumers and section marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Placement;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// <summary>
    /// Coordinates are multiplied by MetersPerUnit for placement and divided back on insertion. The
    /// route must contain no arcs, or an InvalidOperationException is thrown. The optional note
    /// lists are filled only when they are non-null.
    /// </summary>
    public static PlacementResult PlacePoles(Database db, Transaction tr, ObjectId routeId,
                                             ProjectSettings s, bool replaceExisting,
                                             int firstNumber, out SpanLookup span, out string stepText,
                                             bool keepLamps = false, HashSet<ObjectId>? keepAlso = null,
                                             List<string>? lockedNotes = null, List<string>? avoidNotes = null,
                                             List<string>? placeNotes = null, HashSet<ObjectId>? moveAlso = null)
    {
        var route = ReadRoute(tr, routeId, s) ?? throw new InvalidOperationException("לא נמצא מסלול ביסוס.");
        // More than one circuit switches both the route-wide step and the per-segment steps to the
        // multi-circuit span lookups.
        var multi = route.Circuits.Count > 1;
        var state = new RouteEditState { multi = multi, Settings = s, route = route, routeId = routeId, Transaction = tr, moveAlso = moveAlso };
        // A route-specific max span takes precedence, and the state's lookup built from the route
        // section is the fallback.
        span = MaxSpanFor(route, s) ?? state.BuildSpanLookup(route.Section);
        // This runs before the polyline is opened below, so the vertex read sees the result.
        DropZeroSegments(tr, routeId, s);

        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        if (pl.HasBulges)
        {
            throw new InvalidOperationException("מסלול המתארים כולל קשת — מבצעים אותו בקו ישר לפני המימוש.");
        }

        var step = PlacementStep(route.Section, s, span, out stepText, multi ? state.MaxSpanLookup : null);

        // A null MetersPerUnit means that drawing units are treated as meters.
        var mpu = s.MetersPerUnit ?? 1.0;
        state.MetersPerUnit = mpu;

        // Start poles of every other route are stored on the state, and null ids from routes
        // without a start pole are filtered out.
        var heads = state.heads = new HashSet<ObjectId>(
            AllRoutes(db, tr).Where(p => p != routeId)
                .Select(state.StartPoleOfRoute)
                .Where(id => !id.IsNull));

        var existing = OwnPolesOnRoute(db, tr, pl, s);
        var vru = DistributionBoard.All(db, tr);
        var withVru = state.withVru = new HashSet<ObjectId>(vru.Select(v => v.PoleId));
        var withMeter = state.withMeter = new HashSet<ObjectId>(vru.Select(v => v.MeterPoleId)
                                                 .Where(id => !id.IsNull));
        // atCable collects cable-bound poles: a SlackAfter pole plus the next pole in list order,
        // a feed-point pole, and any own pole at either end of a Kl line. For example, SlackAfter
        // at index 3 of 5 adds indices 3 and 4, while at the last index only that pole is added.
        var atCable = new HashSet<ObjectId>();
        for (var i = 0; i < existing.Count; i++)
        {
            if (existing[i].Po.SlackAfter)
            {
                atCable.Add(existing[i].Po.Id);
                if (i + 1 < existing.Count)
                {
                    atCable.Add(existing[i + 1].Po.Id);
                }
            }
            else if (existing[i].Po.FeedPoint)
            {
                atCable.Add(existing[i].Po.Id);
            }
        }
        foreach (var line in Kl.AllLines(db, tr))
        {
            foreach (var end in new[] { line.StartId, line.EndId })
            {
                if (existing.Any(x => x.Po.Id == end))
                {
                    atCable.Add(end);
                }
            }
        }
        // The caller's set is not modified: a new merged set is built when one is passed in.
        keepAlso = keepAlso == null ? atCable : new HashSet<ObjectId>(keepAlso.Concat(atCable));
        state.keepAlso = keepAlso;
        // A keeper is a pole the route state keeps in place, or a lamp pole when lamps are kept.
        bool IsKeeper(PoleRecord po, bool lamps, List<string> notes, double m, HashSet<ObjectId> also) => state.ShouldKeep(po) || lamps && po.Lamp;
        var kept = existing.Where(x => IsKeeper(x.Po, keepLamps, lockedNotes, mpu, keepAlso))
                           .Select(x => x.Po).ToList();
        // When existing poles are being replaced, each place-locked keeper gets a note and the
        // LockPlace lock and is written back.
        if (replaceExisting)
        {
            foreach (var po in kept.Where(p => p.PlaceLocked))
            {
                lockedNotes?.Add($"תול {po.Number} ({Location(pl, po.Position, mpu)}): נעול מחיזור, לא הוזז.");
                po.Locks.Add(PoleRecord.LockPlace);
                WritePole(tr, (BlockReference)tr.GetObject(po.Id, OpenMode.ForWrite), po);
            }
        }
        // kept2 holds the records of poles about to be erased, which stay in memory so that a
        // nearby new pole can take over their data. When nothing is replaced, the list is empty.
        var kept2 = replaceExisting ? existing.Where(x => !IsKeeper(x.Po, keepLamps, lockedNotes, mpu, keepAlso)).ToList()
                                    : new List<(PoleRecord Po, double Dist)>();
        if (replaceExisting)
        {
            foreach (var (po, _) in existing.Where(x => !IsKeeper(x.Po, keepLamps, lockedNotes, mpu, keepAlso)))
            {
                tr.GetObject(po.Id, OpenMode.ForWrite).Erase();
            }
        }

        // Any kept pole farther than OnRouteToleranceM from every vertex is projected onto the
        // route and inserted as a vertex after its segment's start, so the placer treats it as a
        // fixed point. verts is changed in place, so later projections see the earlier insertions.
        var verts = VerticesM(pl, mpu);
        foreach (var po in kept)
        {
            var at = new Pt(po.Position.X * mpu, po.Position.Y * mpu);
            if (RouteEditPlanner.NearestVertex(verts, at, OnRouteToleranceM) < 0)
            {
                RouteEditPlanner.Project(verts, at, out var hit);
                verts.Insert(hit.Segment + 1, at);
            }
        }

        var sc = SupportClass(route);
        var pts = new PlacementSettings
        {
            MaxSpanM = step,
            Circuits = sc.circuits,
            PostCode = sc.post,
            FirstNumber = firstNumber,
            SourceStart = !route.SourceId.IsNull || route.SlackStart,
            SlackStart = route.SlackStart,
        };

        // Section poles sorted by distance give each segment its own step. The last section pole
        // at or before the segment start (within tolerance) wins, and the route section applies
        // before the first one. For example, with sections at 0 and 120 m and segments of 50, 80
        // and 60 m, the starts 0, 50 and 130 pick the first, first and second section.
        var sections = existing.Where(x => x.Po.SectionAfter != null).OrderBy(x => x.Dist).ToList();
        if (sections.Count > 0)
        {
            var segY = new List<double>();
            double at = 0;
            var legends = new List<string> { stepText };

            for (var i = 0; i < verts.Count - 1; i++)
            {
                var sec = route.Section;
                foreach (var x in sections)
                {
                    if (x.Dist <= at + OnRouteToleranceM)
                    {
                        sec = x.Po.SectionAfter!.Value;
                    }
                }
                var spanSeg = multi ? MaxSpanForRoute(route, sec, s) ?? state.BuildSpanLookup(sec)
                                    : MaxSpanForSection(sec, s) ?? state.BuildSpanLookup(sec);
                segY.Add(PlacementStep(sec, s, spanSeg, out var legend, multi ? state.MaxSpanAlt : null));
                // Only sections that differ from the route's add a legend. Legends are
                // deduplicated and joined after the route-wide text.
                if (sec != route.Section)
                {
                    var one = $"מקטע {sec}: {legend}";

                    if (!legends.Contains(one))
                    {
                        legends.Add(one);
                    }
                }
                at += verts[i].DistanceTo(verts[i + 1]);
            }

            pts.SegmentMaxSpanM = segY;
            stepText = string.Join(" · ", legends);
        }

        // An existing start pole means no start pole is placed. If it ends a route and its number
        // is plain digits (NumberStyles.None rejects signs, spaces and letters), numbering
        // continues, so "12" gives 13. Otherwise the route is numbered as a branch, with a prefix
        // and starting from 1.
        if (route.StartPoleId is { IsNull: false } startId)
        {
            var start = ReadPole(tr, route.StartPoleId);
            if (start != null)
            {
                pts.PlaceStartPole = false;
                if (IsRouteEnd(tr, start, s)
                    && int.TryParse(start.Number, System.Globalization.NumberStyles.None,
                        System.Globalization.CultureInfo.InvariantCulture, out var endNumber))
                {
                    pts.FirstNumber = endNumber + 1;
                }
                else
                {
                    pts.NumberPrefix = BranchPrefix(db, tr, routeId, start);
                    pts.FirstNumber = 1;
                }
            }
        }
        var result = RoutePlacer.Place(verts, pts, App.Reference);

        // Obstacle sliding runs only when the caller collects avoid notes.
        if (avoidNotes != null)
        {
            SlidePolesOffObstacles(db, tr, s, verts, result, kept, pts.MaxSpanM, avoidNotes);
        }

        var del = new List<PoleRecord>();
        // New poles are inserted into the block table record that owns the polyline.
        var layer = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
        state.KeptPoles = kept;
        var free = state.FreePlacedPoles = result.Poles.Where(state.IsFarFromKept).ToList();
        var assign = state.assign = new Dictionary<PlacedPole, PoleRecord>();

        // This is a greedy one-to-one match. All pairs of erased pole and placed pole closer than
        // twice the tolerance are sorted by distance, and a pair is taken only if neither side is
        // already used, so the closest pairs win.
        foreach (var (victim, p, _) in kept2
                                                .SelectMany(v => state.FreeCandidates(v)
                                                                     .Where(c => c.Item3 < 2 * OnRouteToleranceM))
                                                .OrderBy(c => c.Item3))
        {
            if (!assign.ContainsKey(p) && !assign.ContainsValue(victim))
            {
                assign[p] = victim;
            }
        }

        var parked = new List<string>();

        // Each placed pole either reuses a nearby kept pole, takes over an erased pole's record,
        // or becomes a new block.
        foreach (var p in result.Poles)
        {
            var reused = kept.FirstOrDefault(new PlacedNearMatcher { Owner = state, Target = p }.IsNearPlaced);
            if (reused != null)
            {
                p.Mark = reused.Mark;
                p.Warnings.Clear();
                // A reused pole whose number changed goes into del, so that RenumberFrom runs from
                // it later.
                if (reused.Number != p.Number)
                {
                    reused.Number = p.Number;
                    UpdatePole(db, tr, reused, s);
                    del.Add(reused);
                }
                continue;
            }
            // The point is converted back to drawing units at the polyline's elevation.
            var pos = new Point3d(p.Point.X / mpu, p.Point.Y / mpu, pl.Elevation);
            if (assign.TryGetValue(p, out var po))
            {
                PlaceRoutePole(db, tr, s, pl, routeId, po, p, pos, parked, mpu);
                del.Add(po);
            }
            else
            {
                var payload = new PoleRecord
                {
                    Number = p.Number,
                    Mark = p.Mark,
                    Lighting = route.Lighting,
                    RouteId = routeId,
                    Synced = pos,
                    Shift = p.Warnings.FirstOrDefault(w => w.StartsWith(StringTable.brW(), StringComparison.Ordinal)) ?? "",
                };
                InsertPole(db, tr, layer, pos, p.StrutDirectionRad ?? 0, payload, s);
            }
        }
        // Erased poles that no placed pole took over are reported as parked.
        foreach (var (po, _) in kept2.Where(x => !assign.ContainsValue(x.Po)))
        {
            parked.Add($"{StringTable.VRq()}{po.Number}{StringTable.BrU()}");
        }

        placeNotes?.AddRange(parked);

        // The polyline was opened read-only, so UpgradeOpen is needed before UpdateRouteData
        // writes the vertex text.
        pl.UpgradeOpen();
        if (placeNotes != null)
        {
            DescribePlacement(result, placeNotes);
        }
        UpdateRouteData(tr, pl, d =>
        {
            d[StringTable.CKq()] = VertsText(pl);
        });

        // Renumbering runs after every pole is written, so it sees the final set of poles.
        foreach (var po in del)
        {
            RenumberFrom(db, tr, po, s);
        }
        if (route.SlackStart)
        {
            Slack.EnsureKit(db, tr, routeId, s);
        }
        // Poles are re-read after placement, and any feed-point pole forces a full route renumber
        // from FirstNumber.
        if (OwnPolesOnRoute(db, tr, pl, s).Any(x => x.Po.FeedPoint))
        {
            RenumberRoute(db, tr, routeId, s, pts.FirstNumber);
        }
        SeriesStrutsAtEnds(db, tr, routeId, s);
        ApplyWidths(db, tr, routeId, s);
        return result;
    }

    /// <summary>
    /// Reasons are checked in precedence order, and a pole gets only the first one that applies. A
    /// pole with no reason is still listed when PlaceFreed, with the user-confirmed reason and
    /// Freed set to true. Other poles are left out, and the results follow distance along the
    /// route.
    /// </summary>
    public static List<(PoleRecord Po, string Reason, bool Freed)> StayCandidates(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var starts = new RouteStartFilter { routeId = routeId, Transaction = tr };
        var heads = new HashSet<ObjectId>(
            AllRoutes(db, tr).Where(p => p != routeId)
                .Select(starts.StartPoleOfRouteE)
                .Where(id => !id.IsNull));
        var vru = DistributionBoard.All(db, tr);
        var withVru = new HashSet<ObjectId>(vru.Select(v => v.PoleId));
        var withMeter = new HashSet<ObjectId>(vru.Select(v => v.MeterPoleId).Where(id => !id.IsNull));
        var result = new List<(PoleRecord, string, bool)>();
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        foreach (var (po, _) in OwnPolesOnRoute(db, tr, pl, s).OrderBy(x => x.Dist))
        {
            var reason = po.PlaceLocked ? "לא מחומר מחדש — הוגדר ידנית"
                       : heads.Contains(po.Id) ? "ראש חיבור מסלול"
                       : withVru.Contains(po.Id) ? "קשור לאות ואין להורידו"
                       : withMeter.Contains(po.Id) ? "כבל דרושה — Uנ-33 97.ד: להשאירו"
                       : po.Consumers.Count > 0 ? "ליד צרכן טירה"
                       : po.SectionAfter != null ? "חתך מקום"
                       : null;
            if (reason != null || po.PlaceFreed)
            {
                result.Add((po, reason ?? "נשמר באישור המשתמש", po.PlaceFreed));
            }
        }
        return result;
    }
}
