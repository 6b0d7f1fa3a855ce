/*
 * Runs three scripted scenarios against an AutoCAD drawing and passes each observed result to the
 * four-string `report` callback. The fourth argument is usually text read back from the drawing.
 * `BuildRouteSheet` places test route polylines beside the current drawing extents. It then
 * connects, reconnects, renumbers and disconnects them, calling `sync` after most committed edits
 * and before reading state back. `RenderSpanLabelVariants` toggles span-label settings on the live
 * drawing and restores them in a `finally`. It then repeats label checks inside a scratch
 * in-memory database. `DrawPoleSketch` draws polylines on several layers, adds and erases a kerb,
 * and reports per-layer line descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Obvovio.Core.Sheets;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Every edit runs in its own transaction that is committed before the following read. This
    /// means the `Describe*` helpers and later steps see only committed state. `tpId` and
    /// `secondTpId` are read again by later transactions, so they must stay valid for the whole
    /// run.
    /// </summary>
    private static void BuildRouteSheet(Database database, ProjectSettings settings, Action<string, string, string, string> report, Func<bool> sync)
    {
        PoleDrawingContext ctx = new PoleDrawingContext();
        ctx.Settings = settings;
        ctx.db = database;
        ctx.sync = sync;
        ObjectId tpId, secondTpId, firstRoute, secondRoute, axisRoute, fourthRoute, fifthRoute;
        string outletNote;
        PoleRecord lastPole, fourthPole, fifthPole;
        ObjectId cableLineId;
        // The origin X is the larger of `Extmax.X` and 0, plus 3000 converted by `ToUnits`. For
        // example, an `Extmax.X` of -50 gives an origin of `ToUnits(3000)`, and an `Extmax.X` of
        // 400 gives `400 + ToUnits(3000)`.
        Point3d extMax = ctx.db.Extmax;
        ctx.OriginX = Math.Max(extMax.X, 0d) + ctx.Settings.ToUnits(3000d);
        ctx.OriginY = 0d;
        TransactionFrame frame;
        // `frame` and `space` are structs passed by `ref` to `AddRoutePolyline`, so every route is
        // appended through this one open transaction and one write-opened model space.
        frame.tr = ctx.db.TransactionManager.StartTransaction();
        ModelSpaceHolder2 space;
        try
        {
            space.ms = (BlockTableRecord)frame.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db), OpenMode.ForWrite);
            // The two records sit at context points (0,0) and (-100,0). `ConnectWithSpec` later
            // reads the second one to connect the first route to a different source.
            tpId = FeedChecks.Insert(ctx.db, frame.tr, space.ms, ctx.MakePoint(0d, 0d), StringTable.Text10064(), ctx.Settings, false);
            secondTpId = FeedChecks.Insert(ctx.db, frame.tr, space.ms, ctx.MakePoint(-100d, 0d), StringTable.Text10065(), ctx.Settings, false);
            firstRoute = ctx.AddRoutePolyline(new[] { ctx.MakePoint(3d, 0d), ctx.MakePoint(3d, 150d) }, ref frame, ref space);
            secondRoute = ctx.AddRoutePolyline(new[] { ctx.MakePoint(60d, 0d), ctx.MakePoint(60d, 150d) }, ref frame, ref space);
            // Unlike the other four routes, which run upward at x = 3, 60, 200 and 300, this one
            // lies on `SameAxisM`. It starts just below the origin at y = -0.2 and runs downward.
            axisRoute = ctx.AddRoutePolyline(new[] { ctx.MakePoint(SameAxisM, -0.2), ctx.MakePoint(SameAxisM, -20d), ctx.MakePoint(SameAxisM, -150d) }, ref frame, ref space);
            fourthRoute = ctx.AddRoutePolyline(new[] { ctx.MakePoint(200d, 0d), ctx.MakePoint(200d, 150d) }, ref frame, ref space);
            fifthRoute = ctx.AddRoutePolyline(new[] { ctx.MakePoint(300d, 0d), ctx.MakePoint(300d, 150d) }, ref frame, ref space);
            ConnectKtpOutlet(ctx.db, frame.tr, firstRoute, ctx.Settings);
            // Only the second route's result is kept. A non-null value switches the suffix
            // appended in the report for that route.
            outletNote = ConnectKtpOutlet(ctx.db, frame.tr, secondRoute, ctx.Settings);
            ConnectKtpOutlet(ctx.db, frame.tr, axisRoute, ctx.Settings);
            // If anything above throws, `Commit` is skipped and disposing the uncommitted
            // transaction in `finally` aborts it, so none of the routes are kept.
            frame.tr.Commit();
        }
        finally
        {
            if (frame.tr != null)
            {
                frame.tr.Dispose();
            }
        }
        // The `bool` returned by `sync` is ignored; the call is made after the commit and before
        // any describe call reads the routes.
        ctx.sync();
        report(StringTable.Text10066(), StringTable.Text10067(), StringTable.Text10068(), ctx.DescribeConnection(firstRoute));
        report(StringTable.Text10066(), StringTable.Text10067(), StringTable.Text10069(), ctx.DescribeLine(firstRoute));
        report(StringTable.Text10070(), StringTable.Text10067(), StringTable.Text10071(), ctx.DescribeConnection(secondRoute) + (outletNote != null ? StringTable.Text10072() : StringTable.GetString30()));
        report(StringTable.Text10073(), StringTable.Text10067(), StringTable.Text10068(), ctx.DescribeConnection(axisRoute));
        report(StringTable.Text10073(), StringTable.Text10067(), StringTable.Text10074(), ctx.DescribeLine(axisRoute));
        // `PlacePoles3` opens its own transactions, so it runs between the committed blocks rather
        // than inside one.
        ctx.PlacePoles3(firstRoute);
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // The feeder is written with a nominal value of 63 and a trailing argument of 1, and
            // is committed before `ctx.first` is looked up.
            FeedChecks.WriteFeeder(tr, firstRoute, new FeederData { Name = StringTable.Text9516(), ApparatusType = StringTable.Text10075(), NominalA = 63 }, 1);
            tr.Commit();
        }
        // `ctx.first` is pole index 0 on the first route. It is cached on the context and read
        // later by the node matcher and by `GetSupportLabel`.
        ctx.first = ctx.GetPoleOnRoute(firstRoute, 0);
        TpRecord tp;
        List<(string, int)> lineNames;
        ObjectId joinedId;
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            tp = FeedChecks.Read(tr, tpId);
            lineNames = ReadLineNames(ctx.db, tr, ctx.Settings, firstRoute, tp);
            // Exactly one segment is supplied: a path from the record's position through context
            // point (-5,-10) to the first pole. It is paired with `ObjectId.Null` in the parallel
            // id list. The `joinedId` output is overwritten later.
            ConnectRouteSegments(ctx.db, tr, ctx.Settings, firstRoute, ctx.GetConnection(firstRoute), tp, ctx.first.Id, ctx.first.Position, 2d,
                new List<List<Point3d>> { new List<Point3d> { tp.Position, ctx.MakePoint(-5d, -10d), ctx.first.Position } },
                new List<ObjectId> { ObjectId.Null }, lineNames, out joinedId);
            tr.Commit();
        }
        ctx.sync();
        report(StringTable.Text10076(), StringTable.Text10077(), StringTable.Text10078() + ctx.first.Number, ctx.DescribeConnection(firstRoute));
        report(StringTable.Text10076(), StringTable.Text10079(), StringTable.Text10080(), ctx.DescribeCables(firstRoute));
        int count;
        CalcNodeMatcher nodeMatcher = new CalcNodeMatcher();
        nodeMatcher.PoleContext = ctx;
        // The open-close transaction is stored on `nodeMatcher` so that its `HasMatchingNode`
        // predicate can read through it. It is never committed, only disposed, so this block only
        // reads.
        nodeMatcher.ActiveTransaction = nodeMatcher.PoleContext.db.TransactionManager.StartOpenCloseTransaction();
        try
        {
            CaptionBox captionBox = new CaptionBox();
            // The caption is kept on `captionBox` because `IsCaptionRemark` is later used as the
            // predicate over the collected protocol entries.
            captionBox.caption = DescribeRouteSource(nodeMatcher.PoleContext.db, nodeMatcher.ActiveTransaction, firstRoute, nodeMatcher.PoleContext.Settings);
            report(StringTable.Text10081(), StringTable.Text10082(), StringTable.Text10083() + nodeMatcher.PoleContext.first.Number + StringTable.Text371(), captionBox.caption);
            // `Any` stops at the first input accepted by `HasMatchingNode`.
            bool hasNode = NetCalc.BuildInputs(nodeMatcher.PoleContext.db, nodeMatcher.ActiveTransaction, nodeMatcher.PoleContext.Settings).Any(nodeMatcher.HasMatchingNode);
            report(StringTable.Text10081(), StringTable.Text10084(), StringTable.Text10085(),
                (hasNode ? StringTable.Text10087() : StringTable.Text10086()) + StringTable.Text525() +
                (Protocol.Collect(nodeMatcher.PoleContext.db, nodeMatcher.ActiveTransaction, nodeMatcher.PoleContext.Settings, out count).Any(captionBox.IsCaptionRemark) ? StringTable.Text7908() : StringTable.Text10088()));
        }
        finally
        {
            if (nodeMatcher.ActiveTransaction != null)
            {
                nodeMatcher.ActiveTransaction.Dispose();
            }
        }
        ctx.PlacePoles3(secondRoute);
        // Index -1 is passed to `GetPoleOnRoute` and the result is stored as `lastPole`, on the
        // second route rather than the first.
        lastPole = ctx.GetPoleOnRoute(secondRoute, -1);
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // Two keys are removed from the first route's stored data, and the data is written
            // back with the second route's `lastPole.Id`. The following `RenumberAllPoles` runs in
            // the same transaction on the changed data.
            Polyline polyline = (Polyline)tr.GetObject(firstRoute, OpenMode.ForWrite);
            Dictionary<string, string> data = NzStore.Read(tr, polyline);
            data.Remove(StringTable.Text2322());
            data.Remove(StringTable.Text1397());
            NzStore.Write(tr, polyline, StringTable.Text1033(), data, lastPole.Id);
            RenumberAllPoles(ctx.db, tr, ctx.Settings);
            tr.Commit();
        }
        // The expected text is `lastPole`'s number plus one. For example, "7" gives "8", compared
        // with the first route's pole 0 after renumbering. `int.Parse` throws if `Number` is not
        // integer text.
        report(StringTable.Text10089(), StringTable.Text10090(), $"{int.Parse(lastPole.Number) + 1}", ctx.GetPoleOnRoute(firstRoute, 0).Number);
        // The list is reset just before `SyncAll`, so the later `ContainsTokenA` check sees only
        // warnings added by `AddStaleWarning` during this sync.
        ctx.staleWarn = new List<string>();
        Topology.SyncAll(ctx.db, ctx.Settings, DelegateCache.Instance.AcceptAllText, DelegateCache.Instance.IgnoreTextA, ctx.AddStaleWarning);
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // The start pole is read after the sync. A null id selects the first of the two texts
            // in the report below.
            joinedId = Drawing.ReadRoute(tr, firstRoute, ctx.Settings).StartPoleId;
            bool noStartPole = joinedId.IsNull;
            RenumberAllPoles(ctx.db, tr, ctx.Settings);
            tr.Commit();
            report(StringTable.Text10091(), StringTable.Text10092(), StringTable.Text10093(),
                (noStartPole ? StringTable.Text3976() : StringTable.Text3975()) + StringTable.Text525() +
                (ctx.staleWarn.Any(DelegateCache.Instance.ContainsTokenA) ? StringTable.Text10094() : StringTable.Text3354()));
        }
        // This open-close transaction is only read through and never committed.
        using (OpenCloseTransaction tr = ctx.db.TransactionManager.StartOpenCloseTransaction())
        {
            report(StringTable.Text10095(), StringTable.Text10096(), StringTable.Text10097(),
                ctx.GetPoleOnRoute(firstRoute, 0).Number + StringTable.Text525() +
                (NetCalc.BuildInputs(ctx.db, tr, ctx.Settings).Any(DelegateCache.Instance.LineNameStartsWith) ? StringTable.Text10087() : StringTable.Text10086()));
        }
        report(StringTable.Text10076(), StringTable.Text10098(), StringTable.Text10099(), ctx.GetSupportLabel(ctx.first.Id));
        // Pole index 1 on the first route is passed here, unlike the pole-0 lookups used
        // elsewhere.
        AnalyzeRouteAtPole(ctx.db, ctx.Settings, report, tpId, firstRoute, ctx.GetPoleOnRoute(firstRoute, 1));
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // The connection is made to the second record read from `secondTpId`, not to `tpId`.
            ConnectWithSpec(ctx.db, tr, ctx.Settings, firstRoute, ctx.GetConnection(firstRoute), FeedChecks.Read(tr, secondTpId));
            tr.Commit();
        }
        ctx.sync();
        report(StringTable.Text10081(), StringTable.Text10100(), StringTable.Text10101(), ctx.DescribeConnection(firstRoute));
        report(StringTable.Text10081(), StringTable.Text10102(), StringTable.Text10103(), ctx.DescribeFeeder(firstRoute));
        // The line count for `tpId` is appended after a fixed prefix.
        report(StringTable.Text10081(), StringTable.Text10104(), StringTable.Text10105(), StringTable.Text5899() + ctx.CountLines(tpId));
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // The `true` flag is passed to `DisconnectCables`. The reports after `sync` show the
            // connection and note text left behind.
            DisconnectCables(ctx.db, tr, ctx.Settings, firstRoute, ctx.GetConnection(firstRoute), true);
            tr.Commit();
        }
        ctx.sync();
        report(StringTable.Text10076(), StringTable.Text10106(), StringTable.Text10071(), ctx.DescribeConnection(firstRoute));
        report(StringTable.Text10076(), StringTable.Text10107(), StringTable.Text10108(), ctx.GetNoteText(firstRoute));
        ctx.PlacePoles3(fourthRoute);
        // Pole index 2 on the fourth route is the target, reached by a path that bends through
        // context point (200,-20).
        fourthPole = ctx.GetPoleOnRoute(fourthRoute, 2);
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            TpRecord tpRecord = FeedChecks.Read(tr, tpId);
            ConnectRouteSegments(ctx.db, tr, ctx.Settings, fourthRoute, ctx.GetConnection(fourthRoute), tpRecord, fourthPole.Id, fourthPole.Position, 2d,
                new List<List<Point3d>> { new List<Point3d> { tpRecord.Position, ctx.MakePoint(200d, -20d), fourthPole.Position } },
                new List<ObjectId> { ObjectId.Null }, ReadLineNames(ctx.db, tr, ctx.Settings, fourthRoute, tpRecord), out joinedId);
            tr.Commit();
        }
        ctx.sync();
        report(StringTable.Text10109(), StringTable.Text10110(), StringTable.Text10111(), ctx.DescribeRoute(fourthRoute));
        ctx.PlacePoles3(fifthRoute);
        fifthPole = ctx.GetPoleOnRoute(fifthRoute, 0);
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            TpRecord tpRecord = FeedChecks.Read(tr, tpId);
            BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db), OpenMode.ForWrite);
            KlLineRecord cableLine;
            // The cable line runs from the record through (150,-30) to (297,-3). That end is 3
            // units left of and 3 units below the fifth route's start at (300,0), so it ends near
            // the route but not on it.
            cableLineId = DrawLineRouteCore(ctx.db, tr, tpRecord, modelSpace,
                new List<Point3d> { tpRecord.Position, ctx.MakePoint(150d, -30d), ctx.MakePoint(297d, -3d) },
                ctx.Settings, StringTable.Text10112(), null, out cableLine, 1, null);
            tr.Commit();
        }
        ctx.sync();
        // This report is taken after the line is drawn but before any connect call on the fifth
        // route.
        report(StringTable.Text10113(), StringTable.Text10114(), StringTable.Text10071(), ctx.DescribeConnection(fifthRoute));
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            TpRecord tpRecord = FeedChecks.Read(tr, tpId);
            // Instead of a point path, the single segment entry is an empty point list paired with
            // the existing `cableLineId`.
            ConnectRouteSegments(ctx.db, tr, ctx.Settings, fifthRoute, ctx.GetConnection(fifthRoute), tpRecord, fifthPole.Id, fifthPole.Position, 2d,
                new List<List<Point3d>> { new List<Point3d>() },
                new List<ObjectId> { cableLineId }, ReadLineNames(ctx.db, tr, ctx.Settings, fifthRoute, tpRecord), out joinedId);
            tr.Commit();
        }
        ctx.sync();
        report(StringTable.Text10113(), StringTable.Text10115(), StringTable.Text10078() + fifthPole.Number, ctx.DescribeConnection(fifthRoute));
        // The distance between the cable line and the fifth route's pole 0 is reported after the
        // connect.
        report(StringTable.Text10113(), StringTable.Text10115(), StringTable.Text10116(), ctx.DescribeDistance(cableLineId, fifthPole.Id));
        using (Transaction tr = ctx.db.TransactionManager.StartTransaction())
        {
            // The same disconnect as on the first route is repeated here. The line count for
            // `tpId` reported afterwards can be compared with the earlier count.
            DisconnectCables(ctx.db, tr, ctx.Settings, fifthRoute, ctx.GetConnection(fifthRoute), true);
            tr.Commit();
        }
        ctx.sync();
        report(StringTable.Text10081(), StringTable.Text10106(), StringTable.Text10071(), ctx.DescribeConnection(fifthRoute));
        report(StringTable.Text10081(), StringTable.Text10117(), StringTable.Text10118(), StringTable.Text5899() + ctx.CountLines(tpId));
    }

    /// <summary>
    /// If `NoteCatalog.For` returns null, the method reports once and returns before any setting is
    /// changed. Otherwise the live settings are forced, checked and restored in `finally`. Only
    /// after that does the method build a scratch database for the last checks.
    /// </summary>
    private static void RenderSpanLabelVariants(Database database, Action<string, string, string, string> report)
    {
        NoteContext ctx = new NoteContext();
        ctx.Database = database;
        App.ConfigureSheetHost();
        ctx.NoteCatalog = NoteCatalog.For(StringTable.GetString110());
        if (ctx.NoteCatalog == null)
        {
            report(StringTable.Text10119(), StringTable.Text10120(), StringTable.Text3300(), StringTable.Text522());
            return;
        }
        // Three state flags are set on the context before any `PhraseText` or `ReferenceText` call
        // reads it.
        ctx.stateFlags = new string[] { StringTable.Text10121(), StringTable.Text3051(), StringTable.Text3665() };
        ctx.Settings = ProjectSettings.Load(ctx.Database);
        // The two original flags are kept so that `finally` can write them back even when a check
        // below throws.
        bool oldSpanLabels = ctx.Settings.SpanLabels;
        bool oldSpanLabelMeters = ctx.Settings.SpanLabelMeters;
        ctx.Settings.SpanLabels = true;
        ctx.Settings.SpanLabelMeters = false;
        // The settings are saved into the database rather than only changed in memory. This
        // suggests `PhraseText` reads them from the drawing.
        ctx.Settings.Save(ctx.Database);
        ObjectId firstRoute, secondRoute;
        try
        {
        RouteLookup lookup = new RouteLookup();
        lookup.Context = ctx;
        lookup.Transaction = lookup.Context.Database.TransactionManager.StartTransaction();
        try
        {
            // `First` throws `InvalidOperationException` when no route passes `HasSharedPoles`.
            // The outer `finally` still restores the saved settings.
            ObjectId routeId = Drawing.AllRoutes(lookup.Context.Database, lookup.Transaction).First(lookup.HasSharedPoles);
            // Span dimensions are drawn on the chosen route with an offset of `ToUnits(3)` and
            // committed before the phrase text is read.
            Drawing.DrawSpanDimensions(lookup.Context.Database, lookup.Transaction, routeId, lookup.Context.Settings, lookup.Context.Settings.ToUnits(3d));
            lookup.Transaction.Commit();
        }
        finally
        {
            if (lookup.Transaction != null)
            {
                lookup.Transaction.Dispose();
            }
        }
        // When the phrase contains the token, the expected text is reported. Otherwise the actual
        // phrase is wrapped in a prefix and suffix. `PhraseText` is called once for the test and
        // again for the message.
        report(StringTable.Text10122(), StringTable.Text10123(), StringTable.Text10124(),
            ctx.PhraseText(ctx.Database).Contains(StringTable.Text10125()) ? StringTable.Text10124() : StringTable.Text10126() + ctx.PhraseText(ctx.Database) + StringTable.Text644());
        report(StringTable.Text10127(), StringTable.Text10128(), StringTable.Text10129(), ctx.ReferenceText(ctx.Database));
        // Each flag change is saved before the next `PhraseText` call, so every report reflects
        // exactly one settings state.
        ctx.Settings.SpanLabelMeters = true;
        ctx.Settings.Save(ctx.Database);
        report(StringTable.Text10122(), StringTable.Text10130(), StringTable.Text10131(),
            ctx.PhraseText(ctx.Database).Contains(StringTable.Text10125()) ? StringTable.Text10132() : StringTable.Text10131());
        // With `SpanLabels` off, the token is expected to be absent, and `Text522` is reported
        // when it is missing.
        ctx.Settings.SpanLabels = false;
        ctx.Settings.Save(ctx.Database);
        report(StringTable.Text10122(), StringTable.Text10133(), StringTable.Text10124(),
            ctx.PhraseText(ctx.Database).Contains(StringTable.Text10125()) ? StringTable.Text10124() : StringTable.Text522());
        }
        finally
        {
            ctx.Settings.SpanLabels = oldSpanLabels;
            ctx.Settings.SpanLabelMeters = oldSpanLabelMeters;
            ctx.Settings.Save(ctx.Database);
        }
        // The scratch database is built with default contents and no document, and the `using`
        // block disposes it. It receives copies of `MetersPerUnit` and `Section` from the live
        // settings, which by now hold the restored values.
        using (Database scratch = new Database(true, true))
        {
            ctx.OutputSettings = ProjectSettings.Load(scratch);
            ctx.OutputSettings.MetersPerUnit = ctx.Settings.MetersPerUnit;
            ctx.OutputSettings.Section = ctx.Settings.Section;
            ctx.OutputSettings.Save(scratch);
            RouteContext routeContext;
            routeContext.tr = scratch.TransactionManager.StartTransaction();
            try
            {
                BlockSpaceHolder space;
                space.ms = (BlockTableRecord)routeContext.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(scratch), OpenMode.ForWrite);
                // The two route lines are drawn at offsets 0 and `ToUnits(50)` through one
                // transaction, with `routeContext` and `space` passed by `ref`.
                firstRoute = ctx.DrawRouteLine(0d, ref routeContext, ref space);
                secondRoute = ctx.DrawRouteLine(ctx.OutputSettings.ToUnits(50d), ref routeContext, ref space);
                routeContext.tr.Commit();
            }
            finally
            {
                if (routeContext.tr != null)
                {
                    routeContext.tr.Dispose();
                }
            }
            report(StringTable.Text10134(), StringTable.Text10122(), StringTable.Text10135(), ctx.PhraseText(scratch));
            report(StringTable.Text10136(), StringTable.Text10127(), StringTable.Text10129(), ctx.ReferenceText(scratch));
            using (Transaction tr = scratch.TransactionManager.StartTransaction())
            {
                // Each route's data is updated with a different predicate. The phrase is read
                // after each committed update, so the two reports show the effect of the first
                // update and then of both.
                Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(firstRoute, OpenMode.ForWrite), DelegateCache.Instance.IsThirdMarker);
                tr.Commit();
            }
            report(StringTable.Text10137(), StringTable.Text10122(), StringTable.Text10138(), ctx.PhraseText(scratch));
            using (Transaction tr = scratch.TransactionManager.StartTransaction())
            {
                Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(secondRoute, OpenMode.ForWrite), DelegateCache.Instance.ContainsTargetValue);
                tr.Commit();
            }
            report(StringTable.Text10139(), StringTable.Text10122(), StringTable.Text10140(), ctx.PhraseText(scratch));
            // An empty reference text is reported as `Text522` rather than as an empty string.
            report(StringTable.Text10141(), StringTable.Text10127(), StringTable.Text522(),
                ctx.ReferenceText(scratch).Length == 0 ? StringTable.Text522() : ctx.ReferenceText(scratch));
        }
    }

    /// <summary>
    /// Draws a sketch at an origin `ToUnits(7000)` to the right of the drawing extents and reports
    /// descriptions per layer. It then adds a kerb from the first line and erases it, reporting the
    /// line count before and after.
    /// </summary>
    private static void DrawPoleSketch(Database database, Action<string, string, string, string> report)
    {
        RouteGeometryBuilder ctx = new RouteGeometryBuilder();
        ctx.Database = database;
        ctx.Settings = ProjectSettings.Load(ctx.Database);
        ObjectId kerbLineId, kerbId;
        int linesBefore;
        Point3d extMax = ctx.Database.Extmax;
        ctx.OriginX = Math.Max(extMax.X, 0d) + ctx.Settings.ToUnits(7000d);
        SketchTransactionHolder holder;
        holder.tr = ctx.Database.TransactionManager.StartTransaction();
        try
        {
            ModelSpaceHolderMf space;
            space.ModelSpace = (BlockTableRecord)holder.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.Database), OpenMode.ForWrite);
            // Only the first line's id is kept, because that line is the one the kerb is built
            // from later.
            kerbLineId = ctx.AppendPolyline(StringTable.Text10142(), false, new[] { ctx.ToPoint(0d, 0d), ctx.ToPoint(50d, 0d) }, ref holder, ref space);
            ctx.AppendPolyline(StringTable.Text10142(), false, new[] { ctx.ToPoint(0d, 8d), ctx.ToPoint(50d, 8d) }, ref holder, ref space);
            ctx.AppendPolyline(StringTable.Text10142(), false, new[] { ctx.ToPoint(60d, 0d), ctx.ToPoint(90d, 0d) }, ref holder, ref space);
            ctx.AppendPolyline(StringTable.GetString342(), false, new[] { ctx.ToPoint(0d, CoaxialDupM), ctx.ToPoint(50d, CoaxialDupM) }, ref holder, ref space);
            ctx.AppendPolyline(StringTable.Text10143(), false, new[] { ctx.ToPoint(0d, 30d), ctx.ToPoint(50d, 30d) }, ref holder, ref space);
            ctx.AppendPolyline(StringTable.Text10143(), false, new[] { ctx.ToPoint(0d, 38d), ctx.ToPoint(50d, 38d) }, ref holder, ref space);
            // This is the only closed polyline, a 10 by 10 square from (0,40) to (10,50). The
            // label below is placed at (`CoaxialDupM`,45) on the same layer.
            ctx.AppendPolyline(StringTable.Text10143(), true, new[] { ctx.ToPoint(0d, 40d), ctx.ToPoint(10d, 40d), ctx.ToPoint(10d, 50d), ctx.ToPoint(0d, 50d) }, ref holder, ref space);
            // `ToPoint` is called twice for one position, and Z is forced to 0. The height of
            // `ToUnits(1)` scales with the project units.
            DBText label = new DBText
            {
                TextString = StringTable.Text10144(),
                Position = new Point3d(ctx.ToPoint(CoaxialDupM, 45d).X, ctx.ToPoint(CoaxialDupM, 45d).Y, 0d),
                Height = ctx.Settings.ToUnits(1d),
                LayerId = ctx.EnsureLayerId(StringTable.Text10143(), ref holder)
            };
            // The text is appended and registered with the transaction before `Commit`, so it is
            // saved with the polylines.
            space.ModelSpace.AppendEntity(label);
            holder.tr.AddNewlyCreatedDBObject(label, true);
            // The four-point polyline is kept on the context in `poly`, and `DescribePart` can
            // reach it there.
            ctx.poly = ctx.AppendPolyline(StringTable.Text10145(), false, new[] { ctx.ToPoint(0d, 60d), ctx.ToPoint(10d, 60d), ctx.ToPoint(CoaxialDupM, 60d), ctx.ToPoint(30d, 60d) }, ref holder, ref space);
            holder.tr.Commit();
        }
        finally
        {
            if (holder.tr != null)
            {
                holder.tr.Dispose();
            }
        }
        report(StringTable.Text10146(), StringTable.Text10147(), StringTable.Text10148(), ctx.DescribeLayerLines(StringTable.GetString342()));
        report(StringTable.Text10149(), StringTable.Text10147(), StringTable.Text10150(), ctx.DescribeLayerLines(StringTable.Text10142()));
        report(StringTable.Text10151(), StringTable.Text10147(), StringTable.Text10152(), ctx.DescribeLayerLines(StringTable.Text10143()));
        using (Transaction tr = ctx.Database.TransactionManager.StartTransaction())
        {
            // The kerb is built from the points of the first line, with that line's id passed
            // along.
            kerbId = Kerbs.Add(ctx.Database, tr, Kerbs.PointsOf((Entity)tr.GetObject(kerbLineId, OpenMode.ForRead)), kerbLineId, StringTable.Text4131(), StringTable.Text4132(), StringTable.Text4133());
            tr.Commit();
        }
        // This report is taken on the same layer as before the kerb was added, so the two results
        // can be compared.
        report(StringTable.Text10153(), StringTable.Text10147(), StringTable.Text10154(), ctx.DescribeLayerLines(StringTable.Text10142()));
        report(StringTable.Text10155(), StringTable.Text10156(), StringTable.Text10157(), ctx.DescribePart(1d, 2d));
        report(StringTable.Text10155(), StringTable.Text10158(), StringTable.Text10159(), ctx.DescribePart(0.5, CorridorGapM));
        // The count is taken before the erase. The expected text uses `linesBefore - 1`: for
        // example, 9 lines before gives 8 expected, compared with `CountLines()` after the erase.
        linesBefore = ctx.CountLines();
        using (Transaction tr = ctx.Database.TransactionManager.StartTransaction())
        {
            // Only the kerb object is erased. `kerbLineId.IsErased` in the report then shows
            // whether its source line was erased along with it.
            tr.GetObject(kerbId, OpenMode.ForWrite).Erase();
            tr.Commit();
        }
        report(StringTable.Text10160(), StringTable.Text10161(),
            $"{StringTable.Text10162()}{linesBefore - 1}{StringTable.Text10163()}",
            $"{StringTable.Text10162()}{ctx.CountLines()}{StringTable.Text10164()}{(kerbLineId.IsErased ? StringTable.Text4017() : StringTable.Text5039())}");
        report(StringTable.Text10165(), StringTable.Text10147(), StringTable.Text10150(), ctx.DescribeLayerLines(StringTable.Text10142()));
    }
}
