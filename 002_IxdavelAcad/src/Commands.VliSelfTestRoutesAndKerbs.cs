/*
 * Self-test routines that edit the drawing and pass their results to a `report` callback as four
 * strings. They draw a short route between existing poles and compare wire totals, and they remove
 * and re-place poles on up to five fed routes while rebuilding cable labels. They also measure
 * label rectangles near route poles to count overlaps, and probe kerb clearance at two offsets.
 * Each routine commits its edits in separate transactions, so later read-only checks see them. Two
 * small helpers look up rows in a list of dictionaries by label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Geo;
using Ixdavel.Core.Reference;
using static Autodesk.AutoCAD.DatabaseServices.OpenMode;
using T = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Sums the wire lengths, then adds a two-vertex route between the first two of the route's own
    /// poles and commits it. It then re-sums in a fresh read-only transaction and reports the
    /// totals before and after. It also reports whether `routeId` appears among the duplicate-route
    /// values.
    /// </summary>
    static void DrawRouteAndReport(Database database, ProjectSettings settings, ObjectId routeId,
        Action<string, string, string, string> report, Action<string> step)
    {
        // Declared outside the transaction so the total is still available after the transaction
        // is disposed.
        double before;
        using(var tr = database.TransactionManager.StartTransaction())
        {
            before = Documents.WireLengths(database, tr, settings).Item1.Sum(wire => wire.Value.Item1);
            // The poles are sorted by the tuple's second value. `poles[0]` and `poles[1]` throw if
            // the route has fewer than two own poles.
            var poles = Drawing.OwnPolesOnRoute(database, tr, (Polyline) tr.GetObject(routeId, ForRead), settings)
                .OrderBy(pole => pole.Item2).ToList();
            var modelSpace = (BlockTableRecord) tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), ForWrite);
            var route = new Polyline { LayerId = Drawing.EnsureLayer(database, tr, T.RouteLayer(), 5) };
            // Only X and Y of the pole positions are used, so the new route lies in the plane
            // whatever the poles' Z values are.
            route.AddVertexAt(0, new(poles[0].Item1.Position.X, poles[0].Item1.Position.Y), 0.0, 0.0, 0.0);
            route.AddVertexAt(1, new(poles[1].Item1.Position.X, poles[1].Item1.Position.Y), 0.0, 0.0, 0.0);
            modelSpace.AppendEntity(route);
            tr.AddNewlyCreatedDBObject(route, true);
            Drawing.MarkRoute(tr, route, 50, false);
            Drawing.UpdateRouteData(tr, route, data => data[T.RouteMinKey()] = T.RouteMinValue());
            // The commit must happen before the check transaction opens, or the new route would
            // not be counted in `after`.
            tr.Commit();
        }

        step(T.RouteReadyAfter());
        // A using declaration, so this read-only transaction stays open through both reports and
        // is disposed only at the method's end.
        using var check = database.TransactionManager.StartOpenCloseTransaction();
        var after = Documents.WireLengths(database, check, settings).Item1.Sum(wire => wire.Value.Item1);
        report(T.RouteReadyAfter(), T.ToFeederMeasured(), App.Num(before, T.NumberFormat()) + T.Meters(),
            App.Num(after, T.NumberFormat()) + T.Meters());
        // The third column always holds the duplicate text. The fourth holds the same text only
        // when `routeId` is a value in the duplicates map.
        report(T.RouteReadyAfter(), T.WireAfterUnmeasured(), T.Dupl(),
            Drawing.DuplicateRoutes(database, check, settings).ContainsValue(routeId) ? T.Dupl() : T.None());
    }

    /// <summary>
    /// For up to five routes that have a cable feed, erases the pole of the first readable feed and
    /// re-places poles. It then syncs and builds the cable label twice, reporting the state and
    /// label after one sync and again after two more.
    /// </summary>
    static void ProcessRouteBatch(Database database, ProjectSettings settings, Action<string, string, string, string> report)
    {
        var labels = new CableLabelBuilder
        {
            database = database, settings = settings
        };
        List<ObjectId> routes;
        var feedFilter = new CableFeedFilter { labelBuilder = labels };
        // The query is materialized with `ToList` inside the using block, so the filter's stored
        // transaction is still open while `HasCableFeed` is evaluated.
        using(feedFilter.transaction = feedFilter.labelBuilder.database.TransactionManager.StartOpenCloseTransaction())
            routes = Drawing.AllRoutes(feedFilter.labelBuilder.database, feedFilter.transaction)
                .Where(feedFilter.HasCableFeed).ToList();

        // `Take(5)` caps the batch; fewer routes are processed when fewer have a feed.
        foreach(var routeId in routes.Take(5))
        {
            string title;
            var readable = new CableFeedFilter2();
            using(readable.transaction = labels.database.TransactionManager.StartTransaction())
            {
                title = Drawing.LineTitle(labels.database, readable.transaction, routeId, labels.settings, out _) +
                        T.GetString53() + routeId.Handle.ToString();
                // `First` throws if none of the route's feeds passes `IsFeedReadable`.
                var (_, pole, _) =
                    CableLayout.CableFeeds(labels.database, readable.transaction, routeId).First(readable.IsFeedReadable);
                // The erase is committed before `PlacePoles` runs in its own transaction.
                readable.transaction.GetObject(pole.Id, ForWrite).Erase();
                readable.transaction.Commit();
            }

            using(var tr = labels.database.TransactionManager.StartTransaction())
            {
                Drawing.PlacePoles(labels.database, tr, routeId, labels.settings, true, 1, out _, out _, false);
                tr.Commit();
            }

            labels.SyncLabels();
            // Each `BuildCableLabel` call follows at least one `SyncLabels`, so the report
            // reflects the latest pole layout.
            var firstLabel = labels.BuildCableLabel(routeId, out var firstState);
            report(title, T.FirstPoleAfter(), firstState, firstLabel);
            labels.SyncLabels();
            labels.SyncLabels();
            var lastLabel = labels.BuildCableLabel(routeId, out var lastState);
            report(title, T.LastPoleAfter(), lastState, lastLabel);
        }
    }

    /// <summary>
    /// Collects text rectangles of labels, remarks and pole texts lying near poles of the given
    /// routes, then reports the label count and any overlapping pairs. It only reads, and nothing
    /// is committed.
    /// </summary>
    static void ReportLabels(Database database, ProjectSettings settings, IEnumerable<ObjectId> routeIds,
        Action<string, string, string, string> report)
    {
        var collector = new LabelCollector2
        {
            database = database, settings = settings
        };
        using(collector.transaction = collector.database.TransactionManager.StartOpenCloseTransaction())
        {
            collector.rects = [];
            collector.poles = [.. routeIds.SelectMany(collector.PolesOnRoute)];
            // For example, if the text height converts to 2.5 units, the reach is 2.5 × 25 = 62.5
            // units.
            collector.reach = collector.settings.ToUnits(collector.settings.TextHeightM) * 25.0;
            foreach(ObjectId id in (BlockTableRecord) collector.transaction.GetObject(
                        SymbolUtilityServices.GetBlockModelSpaceId(collector.database), ForRead))
            {
                if(id.IsErased)
                {
                    continue;
                }

                DBObject obj = collector.transaction.GetObject(id, ForRead);
                string kind = NzStore.Kind(collector.transaction, obj);
                // Cases are tried in order, and a failed `when` guard falls through to the next
                // case. That is how the three `BlockReference` cases are told apart by `kind`.
                switch(obj)
                {
                    // Unlike the other block cases, visible attributes are added here even when
                    // their text is empty.
                    case BlockReference symbol when kind == T.GetString67() && collector.IsNearPole(symbol.Position):
                        foreach(ObjectId attrId in symbol.AttributeCollection)
                        {
                            if(collector.transaction.GetObject(attrId, ForRead) is AttributeReference attr && !attr.Invisible)
                            {
                                collector.AddTextRect(T.AttributeLabel(), attr);
                            }
                        }

                        break;
                    // Non-default alignment uses the alignment point rather than `Position` for
                    // the nearness test.
                    case DBText text when kind == T.Text() && collector.IsNearPole(text.IsDefaultAlignment ? text.Position : text.AlignmentPoint):
                        collector.AddTextRect(T.TextLabel(), text);
                        break;
                    case BlockReference textBlock when kind == T.Text() && collector.IsNearPole(textBlock.Position):
                        foreach(ObjectId attrId in textBlock.AttributeCollection)
                        {
                            if(collector.transaction.GetObject(attrId, ForRead) is AttributeReference attr &&
                               !attr.Invisible && attr.TextString.Length > 0)
                            {
                                // The block's handle is appended to the label, so attributes of
                                // different text blocks get different names.
                                collector.AddTextRect(T.TextBlockLabelPrefix() + textBlock.Handle.ToString(), attr);
                            }
                        }

                        break;
                    case MText remark when kind == T.Remark() && collector.IsNearPole(remark.Location):
                        collector.AddMTextRect(T.RemarkLabel(), remark);
                        break;
                    case BlockReference poleSymbol when kind == T.PoleSym() && collector.IsNearPole(poleSymbol.Position):
                    {
                        foreach(ObjectId attrId in poleSymbol.AttributeCollection)
                        {
                            if(collector.transaction.GetObject(attrId, ForRead) is AttributeReference attr &&
                               !attr.Invisible && attr.TextString.Length > 0)
                            {
                                collector.AddTextRect(T.PoleLabel(), attr);
                            }
                        }

                        break;
                    }
                    // The leader case has no guard, so `kind` and the content type are checked
                    // inside it. The `MText` obtained from the leader is disposed whether or not
                    // it was near a pole.
                    case MLeader leader:
                        if(kind == T.PoleSym() && leader.ContentType == ContentType.MTextContent)
                        {
                            var leaderText = leader.MText;
                            if(collector.IsNearPole(leaderText.Location))
                            {
                                collector.AddMTextRect(T.PoleLabel(), leaderText);
                            }

                            leaderText.Dispose();
                        }

                        break;
                }
            }

            var overlaps = new List<string>();
            // Each unordered pair is compared once; for example, 4 rectangles give 6 comparisons.
            for(int first = 0; first < collector.rects.Count; first++)
            {
                for(int second = first + 1; second < collector.rects.Count; second++)
                {
                    // A pair is skipped if both labels are the attribute label, if both carry the
                    // same label with the shared prefix, or if the rectangles are apart. `&&`
                    // binds tighter than `||`.
                    if(T.AttributeLabel() == collector.rects[first].Item1 && T.AttributeLabel() == collector.rects[second].Item1 ||
                       collector.rects[first].Item1.StartsWith(T.SharedLabelPrefix(), StringComparison.Ordinal) &&
                       collector.rects[first].Item1 == collector.rects[second].Item1 ||
                       RectanglesApart(collector.rects[first].Item2, collector.rects[second].Item2))
                    {
                        continue;
                    }

                    overlaps.Add(collector.rects[first].Item1 + T.PairSeparator() + collector.rects[second].Item1);
                }
            }

            // The overlap count includes repeated name pairs, while the listed names are
            // de-duplicated and cut to four.
            report(T.LabelCountPrefix() + collector.rects.Count + T.Pcs(), T.Remarks(), T.WithinReach(),
                overlaps.Count != 0
                    ? T.OverlapCountPrefix() + overlaps.Count +
                      T.ListIntro() + string.Join(T.ListSeparator(), overlaps.Distinct().Take(4))
                    : T.WithinReach());
        }
    }

    /// <summary>
    /// Builds a vertical test route to the right of the drawing extents and places poles on it. For
    /// each gap it adds a short kerb beside the route start, builds remarks, reports the first
    /// matching remark and erases the kerb. It finally erases the route's poles and the route
    /// itself.
    /// </summary>
    static void RunKerbClearanceTest(Database database, ProjectSettings settings, Action<string, string, string, string> report)
    {
        Point3d extMax = database.Extmax;
        // A negative `Extmax.X` is treated as zero before the offset is added.
        var baseX = Math.Max(extMax.X, 0.0) + settings.ToUnits(3000.0);
        var baseY = 0.0;
        ObjectId routeId;
        Polyline route;
        SpanLookup spans;
        string note;
        using(var tr = database.TransactionManager.StartTransaction())
        {
            var modelSpace = (BlockTableRecord) tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), ForWrite);
            route = new Polyline
            {
                LayerId = Drawing.EnsureLayer(database, tr, T.RouteLayer(), 5)
            };
            route.AddVertexAt(0, new(baseX, baseY), 0.0, 0.0, 0.0);
            route.AddVertexAt(1, new(baseX, baseY + settings.ToUnits(100.0)), 0.0, 0.0, 0.0);
            routeId = modelSpace.AppendEntity(route);
            tr.AddNewlyCreatedDBObject(route, true);
            Drawing.MarkRoute(tr, route, 50, false);
            Drawing.PlacePoles(database, tr, routeId, settings, true, 1, out spans, out note, false);
            tr.Commit();
        }
        // The gaps are tried in this order, and each kerb is removed before the next is added.
        double[] gaps = [0.43, 0.35];
        foreach(double gap in gaps)
        {
            var offset = new KerbOffset { gap = gap };
            ObjectId kerbId;
            string found;
            using(var tr = database.TransactionManager.StartTransaction())
            {
                // The kerb is a segment at x = baseX − gap, spanning one converted unit below and
                // above the route's first vertex.
                kerbId = Kerbs.Add(database, tr,
                [
                    new(
                        baseX - settings.ToUnits(offset.gap),
                        baseY - settings.ToUnits(1.0)),
                    new(
                        baseX - settings.ToUnits(offset.gap),
                        baseY + settings.ToUnits(1.0))
                ], ObjectId.Null, T.TestKerbName(), T.TestKerbKind(), T.TestKerbNote());
                tr.Commit();
            }

            using(var tr = database.TransactionManager.StartTransaction())
            {
                var remark = BuildRemarks(database, tr, settings, false, out note, false, true)
                    .FirstOrDefault(offset.IsMatchingRemark);
                // This assumes the marker occurs in the matched remark text; an `IndexOf` of −1
                // would make `Substring` throw. Only the first two `;`-separated parts are kept,
                // so "a;b;c" becomes "a;b".
                found = remark == null
                    ? T.NotFirstRemark()
                    : T.RemarkPrefix() + remark.Text.Substring(remark.Text.IndexOf(T.RemarkMarker(), StringComparison.Ordinal))
                        .Split(';').Take(2).Aggregate((left, right) => left + ";" + right);
                tr.Commit();
            }

            // For a gap of 0.43 the expected text says no first remark. For 0.35 the expected text
            // carries 0.35 and 0.35 − 0.1225 = 0.2275.
            report(T.ReachCasePrefix() + ProximityHit.F(offset.gap) + T.ReachCaseSuffix(), T.Endpoint(),
                offset.gap > 0.4
                    ? T.NotFirstRemark()
                    : T.ExpectedRemarkPrefix() + ProximityHit.F(offset.gap) + T.ExpectedRemarkMiddle() +
                      ProximityHit.F(offset.gap - 0.1225) + T.Meters(),
                found);
            using(var tr = database.TransactionManager.StartTransaction())
            {
                tr.GetObject(kerbId, ForWrite).Erase();
                tr.Commit();
            }
        }

        using(var tr = database.TransactionManager.StartTransaction())
        {
            // Only the route's own poles are erased, then the route itself.
            foreach((PoleRecord rec, double _) in Drawing.OwnPolesOnRoute(
                        database, tr, (Polyline) tr.GetObject(routeId, ForRead), settings))
            {
                tr.GetObject(rec.Id, ForWrite).Erase();
            }

            ((Polyline) tr.GetObject(routeId, ForWrite)).Erase();
            tr.Commit();
        }
    }

    /// <summary>
    /// Returns the value under the row's fixed key for the first row matching `label`. It returns
    /// the NA text when no row matches, and the no-value text when the key is missing or its value
    /// is null.
    /// </summary>
    static string FindRowByPart(List<Dictionary<string, object>> rows, string label)
    {
        var filter = new LabelMatchFilter2 { label = label };
        Dictionary<string, object>? row = rows.FirstOrDefault(filter.HasMatchingLabel);
        return row == null
            ? T.NA()
            : row.GetValueOrDefault(T.GetString68())?.ToString() ?? T.NoValue();
    }

    /// <summary>
    /// `First` throws when no row matches. The cast throws if the row's formatter entry is not a
    /// `Func&lt;ObjectId, object, string&gt;`.
    /// </summary>
    static string InvokeRowFormatter(List<Dictionary<string, object>> rows, ObjectId id, string label, object value) =>
        ((Func<ObjectId, object, string>) rows.First(new PendingLabelFilter { label = label }.HasPendingLabel)[T.FormatterKey()])
            .Invoke(id, value);
}
