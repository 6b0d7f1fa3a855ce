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

    static void ProcessRouteBatch(Database database, ProjectSettings settings, Action<string, string, string, string> report)
    {
        var labels = new CableLabelBuilder
        {
            database = database, settings = settings
        };
        List<ObjectId> routes;
        var feedFilter = new CableFeedFilter { labelBuilder = labels };
        // The scan only reads, so an open-close transaction is used. It is disposed before any
        // route is changed, and only the ids outlive it.
        using(feedFilter.transaction = feedFilter.labelBuilder.database.TransactionManager.StartOpenCloseTransaction())
            routes = Drawing.AllRoutes(feedFilter.labelBuilder.database, feedFilter.transaction)
                .Where(feedFilter.HasCableFeed).ToList();

        // Only the first five routes with a cable feed are exercised.
        foreach(var routeId in routes.Take(5))
        {
            string title;
            var readable = new CableFeedFilter2();
            using(readable.transaction = labels.database.TransactionManager.StartTransaction())
            {
                title = Drawing.LineTitle(labels.database, readable.transaction, routeId, labels.settings, out _) +
                        T.GetString53() + routeId.Handle.ToString();
                var (_, pole, _) =
                    CableLayout.CableFeeds(labels.database, readable.transaction, routeId).First(readable.IsFeedReadable);
                // The feed pole is erased before poles are placed again, so the label is rebuilt
                // from freshly placed poles.
                readable.transaction.GetObject(pole.Id, ForWrite).Erase();
                readable.transaction.Commit();
            }

            using(var tr = labels.database.TransactionManager.StartTransaction())
            {
                Drawing.PlacePoles(labels.database, tr, routeId, labels.settings, true, 1, out _, out _, false);
                tr.Commit();
            }

            labels.SyncLabels();
            var firstLabel = labels.BuildCableLabel(routeId, out var firstState);
            report(title, T.FirstPoleAfter(), firstState, firstLabel);
            labels.SyncLabels();
            labels.SyncLabels();
            var lastLabel = labels.BuildCableLabel(routeId, out var lastState);
            report(title, T.LastPoleAfter(), lastState, lastLabel);
        }
    }

    static void RunKerbClearanceTest(Database database, ProjectSettings settings, Action<string, string, string, string> report)
    {
        Point3d extMax = database.Extmax;
        // The test geometry starts 3000 units right of the drawing extents, or of the origin when
        // the extents lie left of it. This keeps it apart from existing content.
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
        // Each gap places a 2-unit vertical kerb that far left of the route's start, centred on
        // it.
        double[] gaps = [0.43, 0.35];
        foreach(double gap in gaps)
        {
            var offset = new KerbOffset { gap = gap };
            ObjectId kerbId;
            string found;
            using(var tr = database.TransactionManager.StartTransaction())
            {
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
                // IndexOf returns -1 when the marker is absent and Substring then throws, so a
                // matching remark must contain the marker. Only the first two ';'-separated fields
                // from the marker on are kept; Split always yields at least one part, so Aggregate
                // never sees an empty sequence.
                found = remark == null
                    ? T.NotFirstRemark()
                    : T.RemarkPrefix() + remark.Text.Substring(remark.Text.IndexOf(T.RemarkMarker(), StringComparison.Ordinal))
                        .Split(';').Take(2).Aggregate((left, right) => left + ";" + right);
                tr.Commit();
            }

            // The expected value depends on the gap. Above 0.4 no first remark is expected. For
            // 0.35 the expected figure is 0.35 - 0.1225 = 0.2275 m.
            report(T.ReachCasePrefix() + ProximityHit.F(offset.gap) + T.ReachCaseSuffix(), T.Endpoint(),
                offset.gap > 0.4
                    ? T.NotFirstRemark()
                    : T.ExpectedRemarkPrefix() + ProximityHit.F(offset.gap) + T.ExpectedRemarkMiddle() +
                      ProximityHit.F(offset.gap - 0.1225) + T.Meters(),
                found);
            // Each kerb is erased before the next case, so every gap is tested with a single kerb.
            using(var tr = database.TransactionManager.StartTransaction())
            {
                tr.GetObject(kerbId, ForWrite).Erase();
                tr.Commit();
            }
        }

        // The poles placed for the test route are erased before the route itself, while the route
        // can still be read to find them.
        using(var tr = database.TransactionManager.StartTransaction())
        {
            foreach((PoleRecord rec, double _) in Drawing.OwnPolesOnRoute(
                        database, tr, (Polyline) tr.GetObject(routeId, ForRead), settings))
            {
                ((DBObject) tr.GetObject(rec.Id, ForWrite)).Erase();
            }

            ((Polyline) tr.GetObject(routeId, ForWrite)).Erase();
            tr.Commit();
        }
    }

}
