/*
 * Registers AutoCAD diagnostic commands, each of which hands a title and a work delegate to
 * ErrorLog.Run, and holds two test routines. BuildTestNetwork draws a small network beside the
 * existing drawing. It then edits that network in a series of separate committed transactions,
 * calling sync after each, and reports each check as a four-string row. AnalyzeRouteAtPole
 * temporarily loads a pole and its feeder, then runs the calculation, optimization and scheme
 * checks and reports them. Afterwards it clears the route consumers and writes back the saved
 * feeder settings. The order of steps matters, because each transaction reads what the previous
 * ones committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Every command passes its StringTable title and a method to ErrorLog.Run. Several pass
    /// methods of DelegateCache.Instance directly instead of methods of this class.
    /// </summary>
    [CommandMethod("NZ_DIAG_SPEED")] public void DiagSpeed() => ErrorLog.Run(StringTable.Text9519(), ExportDrawingReport);
    [CommandMethod("NZ_DIAG_SHEMA")] public void DiagScheme() => ErrorLog.Run(StringTable.Text9520(), WriteReports);

    [CommandMethod("NZ_DIAG_P103")] public void DiagP103() => ErrorLog.Run(StringTable.Text9521(), DelegateCache.Instance.RunSelfTestReport);
    [CommandMethod("NZ_DIAG_P100")] public void DiagP100() => ErrorLog.Run(StringTable.Text9522(), DelegateCache.Instance.WriteSchemeReport);
    [CommandMethod("NZ_DIAG_P118")] public void DiagP118() => ErrorLog.Run(StringTable.Text9523(), WriteReport2);
    [CommandMethod("NZ_DIAG_P119")] public void DiagP119() => ErrorLog.Run(StringTable.Text9524(), DelegateCache.Instance.ExportReport);
    [CommandMethod("NZ_DIAG_P125")] public void DiagP125() => ErrorLog.Run(StringTable.Text9525(), WriteLabelReport);
    [CommandMethod("NZ_DIAG_P127")] public void DiagP127() => ErrorLog.Run(StringTable.Text9526(), DrawSpanReport);
    [CommandMethod("NZ_SELFTEST_DC")] public void SelfTestDc() => ErrorLog.Run(StringTable.Text9527(), RunReport2);

    /// <summary>
    /// Builds the test network and then edits it step by step, reporting each check through row.
    /// sync is invoked after every committed transaction so that later steps see the committed
    /// state. Returns the id of the second route line, the one that receives the placement.
    /// </summary>
    private static ObjectId BuildTestNetwork(Database db, ProjectSettings s, Action<string, string, string, string> row, Func<bool> sync)
    {
        // The context is passed by ref to every helper, so they all read and update the same
        // fields, such as x0, y0 and series.
        BuildContext ctx = default;
        ctx.s = s;
        ctx.db = db;
        ctx.sync = sync;
        ctx.row = row;
        ObjectId tpId, firstRouteId, secondRouteId, lineId, cableId;
        Point3d extMax = ctx.db.Extmax;
        // Places the network to the right of the current drawing extents, never left of the
        // origin. With Extmax.X = 500 the origin is 500 + ToUnits(1200); with Extmax.X = -300 it
        // is just ToUnits(1200).
        ctx.x0 = Math.Max(extMax.X, 0d) + ctx.s.ToUnits(1200d);
        ctx.y0 = 0d;
        TransactionHolder5 txh = default;
        txh.tr = ctx.db.TransactionManager.StartTransaction();
        try
        {
            BlockSpaceHolder2 space = default;
            // Model space is opened for write because the TP, both route lines, the line and the
            // cable are all added to it in this one transaction.
            space.ms = (BlockTableRecord)txh.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db), OpenMode.ForWrite);
            // Only the TP id is kept, and it is re-read with FeedChecks.Read in each later
            // transaction.
            tpId = FeedChecks.Insert(ctx.db, txh.tr, space.ms, ToPoint(0d, 0d, ref ctx), StringTable.Text9465(), ctx.s, false);
            firstRouteId = CreateRouteLine(40d, ref ctx, ref txh, ref space);
            secondRouteId = CreateRouteLine(80d, ref ctx, ref txh, ref space);
            string lineName;
            // The line runs from (4,0) to (4,150) in test coordinates and is fed from the TP. The
            // cable call below reuses lineName and overwrites it.
            lineId = FeedChecks.CreateLine(ctx.db, txh.tr, FeedChecks.Read(txh.tr, tpId),
                new Point3d[] { ToPoint(4d, 0d, ref ctx), ToPoint(4d, 150d, ref ctx) }, ctx.s, out lineName,
                new (string, int)[] { (StringTable.Text9466(), 50) });
            // The cable has one feed path from (0,0) to (160,0) and then runs from (160,0) to
            // (160,150).
            cableId = DrawCableRoutes(ctx.db, txh.tr, FeedChecks.Read(txh.tr, tpId),
                new IReadOnlyList<Point3d>[] { new Point3d[] { ToPoint(0d, 0d, ref ctx), ToPoint(160d, 0d, ref ctx) } },
                new Point3d[] { ToPoint(160d, 0d, ref ctx), ToPoint(160d, 150d, ref ctx) },
                ctx.s, new List<(string, int)> { (StringTable.Text9467(), 50) }, out lineName, null);
            txh.tr.Commit();
        }
        finally
        {
            // txh starts as default, so the null-conditional dispose still works if
            // StartTransaction threw before tr was assigned.
            txh.tr?.Dispose();
        }
        // Poles are placed only after the geometry is committed and synced, one route at a time.
        ctx.sync();
        PlacePolesOnRoute(firstRouteId, ref ctx);
        PlacePolesOnRoute(secondRouteId, ref ctx);
        PlacePolesOnRoute(lineId, ref ctx);
        PlacePolesOnRoute(cableId, ref ctx);
        // A rotation read from the first route is stored in ctx.series and reported in degrees.
        ctx.series = GetNearestPoleRotation(firstRouteId, ref ctx);
        ctx.row(StringTable.Text9468(), StringTable.Text9469(), StringTable.Text9470(), StringTable.Text3953() + FormatAngleDegrees(ctx.series));
        AddAngleRow(StringTable.Text9471(), StringTable.Text9472(), cableId, ref ctx);

        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // The second route's own poles are ordered by GetPoleScore and the lowest is taken.
            // First throws if the route has no own poles, so this step depends on the pole
            // placement above.
            PoleRecord pole = Drawing.OwnPolesOnRoute(ctx.db, tr, (Polyline)tr.GetObject(secondRouteId, OpenMode.ForRead), ctx.s)
                .OrderBy(DelegateCache.Instance.GetPoleScore).First().Item1;
            PoleTarget target = FindPoleAttachment(ctx.db, tr, ctx.s, pole.Position);
            BuildPlacementReport(ctx.db, tr, ctx.s, FeedChecks.Read(tr, tpId), target,
                new List<List<Point3d>> { new List<Point3d> { ToPoint(0d, 0d, ref ctx), pole.Position } },
                new List<(string, int)> { (StringTable.Text9473(), 1) }, null, null);
            tr.Commit();
        }
        ctx.sync();
        AddAngleRow(StringTable.Text9474(), StringTable.Text9475(), secondRouteId, ref ctx);

        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            TpRecord tp = FeedChecks.Read(tr, tpId);
            // The line is disconnected from its feed first, then redrawn from its first vertex as
            // a single-line route using the same name string it was created with.
            FeedChecks.Disconnect(ctx.db, tr, lineId, ctx.s, true);
            Polyline line = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
            KlLineRecord klLine;
            DrawSingleLineRoute(ctx.db, tr, tp, (BlockTableRecord)tr.GetObject(line.OwnerId, OpenMode.ForWrite), line.GetPoint3dAt(0),
                ctx.s, StringTable.Text9466(), null, out klLine);
            tr.Commit();
        }
        ctx.sync();
        AddAngleRow(StringTable.Text9476(), StringTable.Text9477(), lineId, ref ctx);
        // Poles are placed a second time on each route, and each placement is followed by an angle
        // row so the report can be compared with the first pass.
        PlacePolesOnRoute(secondRouteId, ref ctx);
        AddAngleRow(StringTable.Text9474(), StringTable.Text9478(), secondRouteId, ref ctx);
        PlacePolesOnRoute(lineId, ref ctx);
        AddAngleRow(StringTable.Text9476(), StringTable.Text9478(), lineId, ref ctx);
        PlacePolesOnRoute(cableId, ref ctx);
        AddAngleRow(StringTable.Text9471(), StringTable.Text9478(), cableId, ref ctx);

        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            PolylineExporter exporter = new PolylineExporter();
            exporter.Polyline = (Polyline)tr.GetObject(cableId, OpenMode.ForWrite);
            // Inserts a copy of vertex 0 at index 0, with zero bulge and vertex 0's start width
            // for both widths. This gives the cable a zero-length first segment.
            exporter.Polyline.AddVertexAt(0, exporter.Polyline.GetPoint2dAt(0), 0d, exporter.Polyline.GetStartWidthAt(0), exporter.Polyline.GetStartWidthAt(0));
            // The route data is rewritten from the modified vertices through exporter.WriteVerts,
            // so the stored data matches the new geometry.
            Drawing.UpdateRouteData(tr, exporter.Polyline, new Action<Dictionary<string, string>>(exporter.WriteVerts));
            // The pole that sorts first by GetPoleMeasure has its rotation forced to 0. The angle
            // row after the next sync then reports on the route with that pole changed.
            PoleRecord firstPole = Drawing.OwnPolesOnRoute(ctx.db, tr, exporter.Polyline, ctx.s)
                .OrderBy(DelegateCache.Instance.GetPoleMeasure).First().Item1;
            ((BlockReference)tr.GetObject(firstPole.Id, OpenMode.ForWrite)).Rotation = 0d;
            tr.Commit();
        }
        ctx.sync();
        AddAngleRow(StringTable.Text9479(), StringTable.Text9288(), cableId, ref ctx);

        // This check only reads, so an OpenCloseTransaction is used and nothing is committed.
        using (OpenCloseTransaction tr = ctx.db.TransactionManager.StartOpenCloseTransaction())
        {
            Polyline cable = (Polyline)tr.GetObject(cableId, OpenMode.ForRead);
            int duplicates = 0;
            // Counts consecutive vertex pairs no more than ToUnits(0.001) apart, comparing each
            // vertex with the one before it. For example, vertices A, A, B give 1; a cable with
            // fewer than two vertices gives 0.
            for (int i = 1; i < cable.NumberOfVertices; i++)
            {
                if (cable.GetPoint2dAt(i).GetDistanceTo(cable.GetPoint2dAt(i - 1)) <= ctx.s.ToUnits(0.001))
                {
                    duplicates++;
                }
            }
            ctx.row(StringTable.Text9479(), StringTable.Text9288(), StringTable.Text9480(), StringTable.Text9481() + duplicates.ToString());
            // Reports the number of the own pole with the lowest GetPoleWeight. First throws if
            // the cable has no own poles.
            PoleRecord pole = Drawing.OwnPolesOnRoute(ctx.db, tr, cable, ctx.s)
                .OrderBy(DelegateCache.Instance.GetPoleWeight).First().Item1;
            ctx.row(StringTable.Text9479(), StringTable.Text9288(), StringTable.Text9482(), StringTable.Text9483() + pole.Number);
        }
        return secondRouteId;
    }

    /// <summary>
    /// Loads the given pole with a test consumer and runs the feeder calculation, optimization and
    /// scheme checks on the route's feeder line, reporting each as a row. Finally it clears the
    /// route consumers and writes back the feeder settings read before the changes.
    /// </summary>
    private static void AnalyzeRouteAtPole(Database db, ProjectSettings s, Action<string, string, string, string> row, ObjectId tpId, ObjectId routeId, PoleRecord pole)
    {
        ConsumerUpdateContext ctx = new ConsumerUpdateContext();
        ctx.routeId = routeId;
        ctx.TpId = tpId;
        ctx.Settings = s;
        ctx.Database = db;
        FeederData savedFeeder = null;
        List<Dictionary<string, object>> routeRows;
        using (Transaction tr = ctx.Database.TransactionManager.StartTransaction())
        {
            // The pole is re-read by id so the update starts from its stored state rather than
            // from the passed record.
            PoleRecord current = Drawing.ReadPole(tr, pole.Id);
            // Existing consumers are removed, so the pole carries only one fixed 3-phase load of
            // 20 kW at cos φ 1.
            current.Consumers.Clear();
            current.Consumers.Add(new Consumer
            {
                Kind = ConsumerKind.Fixed,
                Name = StringTable.Text5230(),
                PowerKw = 20,
                CosPhi = 1,
                Source = StringTable.Text9484(),
                Phases = 3
            });
            Drawing.UpdatePole(ctx.Database, tr, current, ctx.Settings);
            tr.Commit();
        }

        FeederAnalysisContext feed = new FeederAnalysisContext();
        feed.RouteFilter = ctx;
        // The analysis context holds ctx as its route filter. Its ReadRoute and IsUnfedRoute
        // delegates are used below within this same transaction.
        feed.Transaction = feed.RouteFilter.Database.TransactionManager.StartTransaction();
        try
        {
            Transaction tr = feed.Transaction;
            TpRecord tp = FeedChecks.Read(tr, ctx.TpId);
            FeedChecks.TpLine line = FeedChecks.AllFeederLines(ctx.Database, tr, ctx.Settings).FirstOrDefault(ctx.IsOnRoute);
            string header = line != null
                ? $"{line.Name}{StringTable.Text1707()}{line.Tp.Name}{StringTable.Text710()}{line.Exit}{StringTable.Text371()}"
                : StringTable.Text9488();
            row(StringTable.Text9485(), StringTable.Text9486(), StringTable.Text9487(), header);
            // With no feeder line on the route, the transaction is committed and the method ends
            // here, so no calculation rows are written.
            if (line == null)
            {
                tr.Commit();
                return;
            }

            FeedChecks.TpLine feederLine = FeedChecks.FeederLineOf(ctx.Database, tr, ctx.routeId, 1, ctx.Settings);
            // ReadFeeder is called twice. savedFeeder is kept for the final write-back, while the
            // second result is set to 80 A with the Text5415 curve and written to the line.
            savedFeeder = FeedChecks.ReadFeeder(tr, feederLine);
            FeederData feeder = FeedChecks.ReadFeeder(tr, feederLine);
            feeder.NominalA = 80;
            feeder.Curve = StringTable.Text5415();
            FeedChecks.WriteFeeder(tr, feederLine, feeder);

            // Inputs are built after the feeder write in the same transaction, so the reported
            // current and curve come from the values just written. A missing NominalA is shown as
            // 0.
            CalcInput input = NetCalc.BuildInputs(ctx.Database, tr, ctx.Settings).FirstOrDefault(DelegateCache.Instance.IsCalcInputOnTargetLine);
            row(StringTable.Text9485(), StringTable.Text9489(), StringTable.Text9490(),
                input == null ? StringTable.Text9491() : App.Num(input.NominalA.GetValueOrDefault(), StringTable.Text512()) + StringTable.Text7878() + input.Curve);

            CalcResult result = NetCalc.CalculateAll(ctx.Database, tr, ctx.Settings).FirstOrDefault(DelegateCache.Instance.IsCalcResultOnTargetLine);
            // Shows total kW and the current of the first segment, using 0 when there are no
            // segments. The last column marks each value as positive or not.
            string summary = result != null
                ? $"{StringTable.Text9492()}{App.Num(result.Total.Kw, StringTable.Text1718())}{StringTable.Text9493()}{App.Num(result.Segments.FirstOrDefault()?.CurrentA ?? 0d, StringTable.Text1718())}{StringTable.Text9494()}"
                : StringTable.Text9495();
            row(StringTable.Text9485(), summary, StringTable.Text9496(),
                result == null
                    ? StringTable.Text9488()
                    : StringTable.Text9497() + (result.Total.Kw > 0d ? StringTable.Text9498() : StringTable.GetString342())
                      + StringTable.Text5352() + (result.Segments.Count > 0 && result.Segments[0].CurrentA > 0d ? StringTable.Text9498() : StringTable.GetString342()));

            SubstationResult substation = NetCalc.Substations.FirstOrDefault(ctx.MatchesTp);
            row(StringTable.Text9485(), StringTable.Text9499(), StringTable.Text9500(),
                substation == null ? StringTable.Text9502() : substation.Total.Kw > 0d ? StringTable.Text9500() : StringTable.Text9501());

            OptimizeWindow.Setup setup = BuildOptimizeSetup(ctx.Database, tr, ctx.Settings, tp);
            // Looks at every route in the drawing, not only this one, for an unfed route.
            bool hasUnfed = Drawing.AllRoutes(ctx.Database, tr).Select(feed.ReadRoute).Any(feed.IsUnfedRoute);
            row(StringTable.Text9485(), StringTable.Text9503(), StringTable.Text9504(),
                (setup.Lines.Any(DelegateCache.Instance.IsInputOnMainLine) ? StringTable.Text3300() : StringTable.Text522())
                + StringTable.Text525() + (hasUnfed ? StringTable.Text520() : StringTable.Text522()));

            // The minimum section is set to the settlement minimum and spans may be changed. The
            // first variant passing IsFeasibleStandardVariant is then used.
            OptimizeOptions options = setup.Options;
            options.MinSection = setup.MinInSettlement;
            options.KeepSpans = false;
            OptimizedVariant variant = new SectionOptimizer(new NetworkCalculator(NetCalc.Reference), NetCalc.Reference)
                .Variants(setup.Lines, options).FirstOrDefault(DelegateCache.Instance.IsFeasibleStandardVariant);
            if (variant == null)
            {
                row(StringTable.Text9485(), StringTable.Text9505(), StringTable.Text9506(), StringTable.Text9507());
            }
            else
            {
                OptimizeContext2 opt = new OptimizeContext2();
                // The wanted sections are taken from the variant before ApplySections writes it.
                // Spans flagged by IsSectionChanged against them are then counted and reported
                // beside the distinct wanted sections and the total span count.
                opt.want = variant.Lines.First(DelegateCache.Instance.IsOnTargetOptimizedLine).Sections;
                NetCalc.ApplySections(ctx.Database, tr, ctx.Settings, ctx.TpId, variant);
                List<SpanRecord> spans = Drawing.Spans(ctx.Database, tr, ctx.routeId, ctx.Settings);
                int changed = spans.Count(opt.IsSectionChanged);
                row(StringTable.Text9485(),
                    $"{StringTable.Text9508()}{string.Join(StringTable.Text9509(), opt.want.Values.Distinct())}{StringTable.Text9510()}{spans.Count}{StringTable.Text371()}",
                    StringTable.Text9511(),
                    $"{StringTable.Text9512()}{changed}");
            }

            List<(CalcInput, CalcResult)> lines = BuildSchemeLines(ctx.Database, tr, ctx.Settings, tp);
            row(StringTable.Text9485(), StringTable.Text9513(), StringTable.Text3300(),
                lines.Any(DelegateCache.Instance.HasTagKindX) ? StringTable.Text3300() : StringTable.Text522());
            row(StringTable.Text9485(), StringTable.Text9514(), StringTable.Text9515(),
                FeedChecks.TakenNames(ctx.Database, tr, ctx.TpId, ctx.Settings).Contains(StringTable.Text9516()) ? StringTable.Text9515() : StringTable.Text9517());
            tr.Commit();
        }
        finally
        {
            feed.Transaction?.Dispose();
        }

        // The route description is read after the analysis transaction has been disposed.
        routeRows = Props.DescribeRoute(ctx.routeId);
        row(StringTable.Text9485(), StringTable.Text9518(), StringTable.Text3300(),
            routeRows.Any(DelegateCache.Instance.ContainsTargetValue) ? StringTable.Text3300() : StringTable.Text522());
        using (Transaction tr = ctx.Database.TransactionManager.StartTransaction())
        {
            // Consumers are cleared on every pole that passes HasRouteConsumer, not only the pole
            // loaded above.
            foreach (PoleRecord p in Drawing.ReadPoles(ctx.Database, tr, null).Where(ctx.HasRouteConsumer))
            {
                p.Consumers.Clear();
                Drawing.UpdatePole(ctx.Database, tr, p, ctx.Settings);
            }
            if (savedFeeder != null)
            {
                // The feeder line is looked up again in this new transaction. If it is not found,
                // the saved settings are not written back.
                FeedChecks.TpLine feederLine = FeedChecks.FeederLineOf(ctx.Database, tr, ctx.routeId, 1, ctx.Settings);
                if (feederLine != null)
                {
                    FeedChecks.WriteFeeder(tr, feederLine, savedFeeder);
                }
            }
            tr.Commit();
        }
    }
}
