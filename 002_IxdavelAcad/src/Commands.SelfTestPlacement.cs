/*
 * Builds a small network inside the current drawing and reports a long run of checks through the
 * step callback, each check formatted as four strings. A RouteCommandHelper (ctx) holds the state
 * that the stages share: an origin to the right of the existing extents, the id of the first
 * TpRecord and its route, branch ids and collected crossing warnings. Each stage opens its own
 * transaction, reads or edits the drawing, builds an observed string and calls step. Stages whose
 * edits later stages need are committed. Pure probes are aborted so their edits vanish. The order
 * matters because each stage relies on the network built before it: route and poles, circuit,
 * branches, renumbering, load, calculation, schemes, labels and finally a second TpRecord.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Runs the whole scenario against db, using the settings s for every unit conversion and
    /// helper call. step takes four strings per check; the first argument is Text9532 in every
    /// direct call except the final check. In many calls the third argument holds the value the
    /// fourth is built to equal when the check holds. redraw is invoked after stages that commit
    /// new geometry, and its bool result is ignored. Only some probes catch
    /// InvalidOperationException, so any other exception ends the scenario partway, leaving
    /// whatever earlier stages committed.
    /// </summary>
    private static void RunPlacementScenario(Database db, ProjectSettings s,
        Action<string, string, string, string> step, Func<bool> redraw)
    {
        // The shared DelegateCache instance supplies the named predicates and projections used by
        // the LINQ queries below, in place of inline lambdas.
        var fn = DelegateCache.Instance;
        var ctx = new RouteCommandHelper { s = s, db = db };
        // Starts the scenario to the right of everything already drawn. Math.Max keeps the base at
        // zero or above when the extents lie left of the origin. Example: Extmax.X = 1500 gives
        // originX = 1500 + ToUnits(3000). When Extmax.X = -800, the base is 0 and originX =
        // ToUnits(3000).
        ctx.originX = Math.Max(db.Extmax.X, 0) + s.ToUnits(3000);
        ctx.originY = -2000;

        // First stage: inserts the TpRecord, draws its route and places poles. It commits so that
        // every later transaction can find these objects by id.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // Only the id is kept on ctx. Each later stage rereads the TpRecord from it inside its
            // own transaction instead of holding records across transaction boundaries.
            ctx.trenchPointId = FeedChecks.Insert(db, tr, ms, ctx.ToPoint(0, 0), StringTable.Text9528(), s, false);
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            // One feed path runs from the TpRecord position through (10, -10) to (CoaxialDupM,
            // -10). The second point list starts at that same point and continues to (320, -10),
            // so the two pieces meet there. The single (name, 70) pair is the cable list. The
            // returned route id is stored on ctx because most later stages walk this route.
            ctx.route = DrawCableRoutes(db, tr, tp,
                new IReadOnlyList<Point3d>[] { new[] { tp.Position, ctx.ToPoint(10, -10), ctx.ToPoint(CoaxialDupM, -10) } },
                new[] { ctx.ToPoint(CoaxialDupM, -10), ctx.ToPoint(320, -10) }, s,
                new List<(string, int)> { (StringTable.Text3020(), 70) }, out _, null);
            Drawing.PlacePoles(db, tr, ctx.route, s, true, 1, out _, out _, false, null, null, null, null, null);
            tr.Commit();
        }
        // The redraw and layer sync run only after the commit, so they see the new route and
        // poles.
        redraw();
        SyncDrawingLayers(db, s);

        ObjectId cutPoleId;
        // Second stage: adds a circuit, then probes BuildPlacementReport against the end pole of
        // the second exit cable. A connection from the TpRecord to that pole is drawn afterwards.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            AddCircuit(db, tr, ctx.route, StringTable.Text3807(), 50, CircuitPoleAction.Keep, s);
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            // Index [1] needs at least two exit cables after AddCircuit. With fewer, the indexer
            // throws, and nothing here catches it.
            PoleRecord cutPole = CableLayout.PoleEnd(tr,
                FeedChecks.ExitCables(db, tr, Drawing.ReadRoute(tr, ctx.route, s))[1].EndId);
            string placed;
            try
            {
                // The exit cables are read again so that the id passed to the report is taken from
                // the same list position as cutPole.
                var outgo = FeedChecks.ExitCables(db, tr, Drawing.ReadRoute(tr, ctx.route, s))[1];
                // An empty point path and the single outgoing cable id go in. Success yields
                // Text9529. An InvalidOperationException whose message contains Text9530 is mapped
                // to Text9531, and any other such message is reported verbatim. Other exception
                // types propagate.
                BuildPlacementReport(db, tr, s, tp,
                    new PoleTarget { Pole = cutPole, RouteId = ctx.route, At = cutPole.Position },
                    new List<List<Point3d>> { new List<Point3d>() },
                    new List<(string, int)> { (StringTable.Text3807(), 2) },
                    new List<ObjectId> { outgo.Id }, null);
                placed = StringTable.Text9529();
            }
            catch (InvalidOperationException ex)
            {
                placed = ex.Message.Contains(StringTable.Text9530()) ? StringTable.Text9531() : ex.Message;
            }
            // Takes the first route warning accepted by the DelegateCache predicate. A null result
            // chooses Text9535 in the step text.
            string warning = CollectRouteWarnings(db, tr, s).FirstOrDefault(fn.ContainsMarker4);
            step(StringTable.Text9532(), StringTable.Text9533(), StringTable.Text9534(),
                placed + StringTable.Text525() + (warning != null ? StringTable.Text9536() : StringTable.Text9535()));
            // Draws the connection through (10, -14) to the cut pole. ObjectId.Null stands in the
            // slot for an existing cable.
            BuildRouteConnection(db, tr, s, ctx.route, tp, cutPole.Id,
                new List<List<Point3d>> { new List<Point3d> { tp.Position, ctx.ToPoint(10, -14), cutPole.Position } },
                new List<ObjectId> { ObjectId.Null },
                new List<(string, int)> { (StringTable.Text3807(), 2) });
            // The id is copied out because PlanJointing runs after this transaction has ended.
            cutPoleId = cutPole.Id;
            tr.Commit();
        }
        redraw();
        SyncDrawingLayers(db, s);
        // PlanJointing gets its own layer sync before and after. Its string only matters by
        // length: a non-empty result selects Text9542 in the next check.
        string jointing = PlanJointing(db, s, ctx.trenchPointId, cutPoleId);
        SyncDrawingLayers(db, s);

        // Third stage covers trench, width and cross-section checks for the exit cables of the
        // TpRecord. It also inserts a section drawing and writes a bounds file, and commits both.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // exits is filled before the trench search, and the search passes this context's own
            // AllExitsInTrench member as its predicate.
            var trenchContext = new TrenchContext();
            trenchContext.exits = CableLayout.AllLines(db, tr).Where(ctx.StartsAtTpCable).ToList();
            trenchContext.trench = CableLayout.AllTrenches(db, tr, s).FirstOrDefault(trenchContext.AllExitsInTrench);
            // With no matching trench, the state reports how many exits were found. Otherwise it
            // is the fixed Text9540.
            string exitState = trenchContext.trench == null
                ? $"{StringTable.Text9539()}{trenchContext.exits.Count}{StringTable.Text371()}"
                : StringTable.Text9540();
            step(StringTable.Text9532(), StringTable.Text9537(), StringTable.Text9538(),
                exitState + StringTable.Text525() + (jointing.Length > 0 ? StringTable.Text9542() : StringTable.Text9541()));

            var segments = CableLayout.AllSegments(db, tr, s).Where(trenchContext.IsInTrench).ToList();
            int width = 0;
            // A planned width is computed only when both a trench and at least one segment exist;
            // otherwise width stays 0. The input has a fixed length of 10, takes the trench's own
            // settings, and gets the first cable of the first segment. That cable access throws if
            // the segment has no cables. The first planner result's WidthMm is used, or 0 when the
            // planner returns none.
            if (trenchContext.trench != null && segments.Count > 0)
            {
                var input = new TrenchInput { TrenchId = StringTable.Text1579(), Name = StringTable.Text1579(), LengthM = 10 };
                trenchContext.trench.Settings.Apply(input);
                input.Cables.Add(segments[0].Cables[0]);
                width = TrenchPlanner.Segments(input, CableLayout.Reference.Norms).FirstOrDefault()?.WidthMm ?? 0;
            }
            // Pairs the widest segment width, as read by the DelegateCache selector, with the
            // planned width. An empty segment list gives Text9546 instead.
            string widthState = segments.Count != 0
                ? $"{StringTable.Text9544()}{segments.Max(g => fn.GetWidthMm(g))}{StringTable.Text9545()}{width}{StringTable.Text2066()}"
                : StringTable.Text9546();
            // The middle flag is Text520 only when the widest trench exceeds the planned width and
            // that width is positive. Example: planned 400 and widest 500 gives Text520. A planned
            // width of 0 always gives Text522, whatever the segments hold.
            string cableState = segments.Count != 0
                ? $"{segments.Max(g => fn.GetCableCount2(g))}{StringTable.Text525()}{(segments.Max(g => fn.GetTrenchWidth(g)) > width && width > 0 ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text710()}{segments.Max(g => fn.GetDuctWidth(g))}{StringTable.Text9545()}{width}{StringTable.Text2066()}"
                : StringTable.Text9547();
            step(StringTable.Text9532(), StringTable.Text9543(), widthState, cableState);

            // The section is sampled at the midpoint of the first exit accepted by
            // fn.IsKlLineNamed. The polyline length is converted by MetersPerUnit, or by 1 when
            // that is null. Example: length 200 with MetersPerUnit 0.5 gives 200 × 0.5 / 2 = 50.
            KlPlan plan = CableLayout.Plan(db, tr, s);
            KlLineRecord firstExit = trenchContext.exits.FirstOrDefault(fn.IsKlLineNamed);
            var crossSettings = new TrenchSettings();
            TrenchSegment segment = null;
            if (firstExit != null)
            {
                double length = ((Polyline)tr.GetObject(firstExit.Id, OpenMode.ForRead)).Length;
                segment = KlSection.SegmentAt(plan, firstExit.Id, length * (s.MetersPerUnit ?? 1) / 2, out crossSettings, out _);
            }
            // The section is built only when SegmentAt found a segment. crossSettings then carries
            // the settings SegmentAt returned, or the fresh TrenchSettings when no exit qualified.
            TrenchSection section = segment != null
                ? KlSection.Build(tr, plan, segment, crossSettings, null, s, default(ObjectId))
                : null;
            // Reports the cable count, followed by GetString30 when there are exactly two cables,
            // or by the section title wrapped in Text710 and Text371 otherwise.
            step(StringTable.Text9532(), StringTable.Text9548(), StringTable.Text672(),
                section != null
                    ? section.Cables.Count.ToString(CultureInfo.InvariantCulture)
                      + (section.Cables.Count == 2 ? StringTable.GetString30() : StringTable.Text710() + section.Title + StringTable.Text371())
                    : StringTable.Text9549());
            // Collects every character from the section's notes, legend and warnings, keeps those
            // the predicate flags, removes duplicates and formats each one as a code. When none
            // are flagged, the observed value equals the expected GetString342.
            var marks = section == null
                ? new List<string>()
                : section.Notes.Concat(section.Legend).Concat(section.Warnings)
                    .SelectMany(fn.ToCharacters)
                    .Where(fn.IsUnsafeChar)
                    .Distinct()
                    .Select(fn.FormatCharCode2)
                    .ToList();
            step(StringTable.Text9532(), StringTable.Text9550(), StringTable.GetString342(),
                marks.Count == 0 ? StringTable.GetString342() : string.Join(StringTable.GetString53(), marks));
            // Inserts the section drawing offset from the origin by ToUnits(200) left and up, then
            // writes a text file. The file goes to the folder named by environment variable
            // Text2088, or to the temp path when that variable is unset.
            if (section != null && segment != null)
            {
                // The scale multiplies ToUnits(0.001) by KlSection.PlanScale and divides by
                // CoaxialDupM.
                double scale = s.ToUnits(0.001) * KlSection.PlanScale(s) / CoaxialDupM;
                KlSection.Insert(db, tr, section, new Point3d(ctx.originX - s.ToUnits(200), ctx.originY + s.ToUnits(200), 0), scale, 20, s,
                    segment.TrenchId, true, null, null, default(ObjectId), null);
                // Same insertion point as the Insert call above; the file's rectangle is measured
                // from it.
                var at = new Point3d(ctx.originX - s.ToUnits(200), ctx.originY + s.ToUnits(200), 0);
                // FormattableString.Invariant formats the four rectangle numbers with the
                // invariant culture, so the decimal separator does not depend on the machine's
                // locale. The section notes follow, joined by GetString63.
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.Text2088()) ?? Path.GetTempPath(), StringTable.Text9551()),
                    FormattableString.Invariant(FormattableStringFactory.Create(StringTable.Text9552(),
                        at.X - s.ToUnits(GeoCorridorM), at.Y - s.ToUnits(45), at.X + s.ToUnits(60), at.Y + s.ToUnits(8)))
                    + StringTable.GetString63() + string.Join(StringTable.GetString63(), section.Notes));
            }
            tr.Commit();
        }

        // Read after the commit, so the first pole's mark reflects the route as the third stage
        // left it.
        PoleRecord firstPole = ctx.PoleAt(ctx.route, 0);
        step(StringTable.Text9532(), StringTable.Text9553(), StringTable.Text4096(), firstPole.Mark);

        ObjectId branch;
        // Branches from the fourth pole (index 3) of the main route, straight down by
        // ToUnits(160). Poles are placed on the branch in the same transaction, so the next stage
        // can take its third pole.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord fourth = ctx.PoleAt(ctx.route, 3);
            branch = Network.CreateBranch(db, tr, Drawing.ReadPole(tr, fourth.Id),
                new[] { new Point3d(fourth.Position.X, fourth.Position.Y - s.ToUnits(160), 0) }, s, out _, 50, 4, false, false);
            Drawing.PlacePoles(db, tr, branch, s, true, 1, out _, out _, false, null, null, null, null, null);
            tr.Commit();
        }
        redraw();

        // branchPole is read outside any transaction and used only for its id and position. The
        // left branch runs ToUnits(60) to its left; its poles are placed later, together with the
        // right branch.
        PoleRecord branchPole = ctx.PoleAt(branch, 2);
        ObjectId leftBranch;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            leftBranch = Network.CreateBranch(db, tr, Drawing.ReadPole(tr, branchPole.Id),
                new[] { new Point3d(branchPole.Position.X - s.ToUnits(60), branchPole.Position.Y, 0) }, s, out _, 35, 4, false, false);
            tr.Commit();
        }
        redraw();
        // The mark is looked up again through PoleAt after the commit rather than taken from
        // branchPole, so it shows the pole as it stands after the left branch was added.
        step(StringTable.Text9532(), StringTable.Text9554(), StringTable.Text9555(), ctx.PoleAt(branch, 2).Mark);

        // Adds a mirror branch ToUnits(60) to the right, then places poles on both side branches
        // in one transaction. This way both exist before Topology.SyncAll runs.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, ctx.PoleAt(branch, 2).Id);
            ctx.downB = Network.CreateBranch(db, tr, pole,
                new[] { new Point3d(pole.Position.X + s.ToUnits(60), pole.Position.Y, 0) }, s, out _, 35, 4, false, false);
            Drawing.PlacePoles(db, tr, leftBranch, s, true, 1, out _, out _, false, null, null, null, null, null);
            Drawing.PlacePoles(db, tr, ctx.downB, s, true, 1, out _, out _, false, null, null, null, null, null);
            tr.Commit();
        }

        // crossWarn is reset just before SyncAll because ctx.AddCrossWarning, passed as its last
        // callback, is the only code here that adds to it. crossNow is read after the sync so it
        // reflects any change the sync made to that pole.
        ctx.crossWarn = new List<string>();
        Topology.SyncAll(db, s, fn.AcceptAnyMark, fn.DiscardLabel, ctx.AddCrossWarning);
        ctx.crossNow = ctx.PoleAt(branch, 2);
        step(StringTable.Text9532(), StringTable.Text9556(), StringTable.Text9557(),
            ctx.crossNow.Mark + StringTable.Text525()
            + (ctx.crossWarn.Any(fn.HasTagKeyword) ? StringTable.Text9559() : StringTable.Text9558()));

        // An open-close transaction is used because this stage only reads the remarks. The step
        // shows the text of the first crossing remark, or Text522, followed by the count of
        // remarks that fn.HasNoBasis2 accepts.
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            var remarks = Protocol.Collect(db, tr, s, out _);
            var crossingRemarks = remarks.Where(ctx.IsCrossRemark).ToList();
            step(StringTable.Text9532(), StringTable.Text9560(), StringTable.Text9561(),
                $"{(crossingRemarks.Count == 0 ? StringTable.Text522() : crossingRemarks[0].Text)}{StringTable.Text525()}{remarks.Count(fn.HasNoBasis2)}");
        }

        // The crossing pole's number is captured before renumbering. Both summaries are also taken
        // now, so the checks after RenumberAllPoles can compare the old numbering against the new.
        var crossing = new CrossingState { RemarkNumber = ctx.crossNow.Number };
        string leftSummary = ctx.PoleNumbers(leftBranch);
        string downSummary = ctx.PoleNumbers(ctx.downB);
        // The expected text is built around the captured number. The observed text prefixes the
        // first field of each branch summary with that number via PrefixFirstField.
        step(StringTable.Text9532(), StringTable.Text9562(),
            crossing.RemarkNumber + StringTable.Text9563() + crossing.RemarkNumber + StringTable.Text9564(),
            PrefixFirstField(leftSummary, crossing.RemarkNumber + StringTable.Text775()) + StringTable.Text525()
            + PrefixFirstField(downSummary, crossing.RemarkNumber + StringTable.Text9565()));

        // Renumbering is committed on its own. The next step passes the summary from before
        // renumbering as the expected value and the current summary as the observed value.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            RenumberAllPoles(db, tr, s);
            tr.Commit();
        }
        step(StringTable.Text9532(), StringTable.Text9566(), downSummary, ctx.PoleNumbers(ctx.downB));
        // MarkDoneCircuit is set to Text9567 while renumbered is built, then to GetString30 for
        // the remark collection, and is cleared with null only after that collection has run.
        ctx.MarkDoneCircuit(StringTable.Text9567());
        string renumbered = PrefixFirstField(ctx.PoleNumbers(ctx.downB), crossing.RemarkNumber + StringTable.Text9568());
        ctx.MarkDoneCircuit(StringTable.GetString30());
        string remarkState;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // Checks whether any collected remark still refers to the pole number captured before
            // renumbering.
            remarkState = Protocol.Collect(db, tr, s, out _).Any(crossing.IsRemarkForNumber)
                ? StringTable.Text9569()
                : StringTable.Text7907();
        }
        ctx.MarkDoneCircuit(null);
        step(StringTable.Text9532(), StringTable.Text9570(), crossing.RemarkNumber + StringTable.Text9571() + downSummary,
            $"{renumbered}{StringTable.Text525()}{remarkState}{StringTable.Text525()}{ctx.PoleNumbers(ctx.downB)}");

        // A side branch ToUnits(60) to the left of the branch's fourth pole. It is committed and
        // redrawn before the slanted branch is added at the same pole.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, ctx.PoleAt(branch, 3).Id);
            ObjectId side = Network.CreateBranch(db, tr, pole,
                new[] { new Point3d(pole.Position.X - s.ToUnits(60), pole.Position.Y, 0) }, s, out _, 35, 4, false, false);
            Drawing.PlacePoles(db, tr, side, s, true, 1, out _, out _, false, null, null, null, null, null);
            tr.Commit();
        }
        redraw();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            PoleRecord pole = Drawing.ReadPole(tr, ctx.PoleAt(branch, 3).Id);
            // The end point lies ToUnits(60) to the right and 60 × tan(angle) lower, so the branch
            // leaves the horizontal at that constant radian angle. tan(0.2094) is about 0.2126, so
            // the drop is about ToUnits(12.76).
            ObjectId slanted = Network.CreateBranch(db, tr, pole,
                new[] { new Point3d(pole.Position.X + s.ToUnits(60), pole.Position.Y - s.ToUnits(60 * Math.Tan(0.20943951023931953)), 0) },
                s, out _, 35, 4, false, false);
            Drawing.PlacePoles(db, tr, slanted, s, true, 1, out _, out _, false, null, null, null, null, null);
            tr.Commit();
        }
        redraw();

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Takes the first crossing warning whose entry matches the pole at index 3. A null
            // Item1 is replaced by GetString30, so the Contains test below always has a string.
            var check = new CrossingCheck2 { Pole10 = ctx.PoleAt(branch, 3) };
            string crossWarning = Network.CrossingWarnings(db, tr, s).FirstOrDefault(check.IsPoleEntry).Item1
                ?? StringTable.GetString30();
            step(StringTable.Text9532(), StringTable.Text9572(), StringTable.Text9573(),
                check.Pole10.Mark + StringTable.Text525()
                + (crossWarning.Contains(StringTable.Text9574()) ? StringTable.Text9576() : StringTable.Text9575() + crossWarning));
            tr.Commit();
        }

        // Attaches a one-phase VruRecord with a single fixed 10 kW consumer at cos phi 1 to the
        // last own pole of the branch. Last throws if the branch has no own poles. The board is
        // inserted and its lines synced in the same transaction, then committed, so the
        // calculation stage sees the load.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // Poles are ordered by the offset the DelegateCache selector returns, and the last one
            // is taken.
            PoleRecord lastPole = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(branch, OpenMode.ForRead), s)
                .OrderBy(fn.GetPoleOffset).Last().Item1;
            var vru = new VruRecord
            {
                Position = new Point3d(lastPole.Position.X + s.ToUnits(15), lastPole.Position.Y - s.ToUnits(10), 0),
                Name = StringTable.Text9577(),
                PoleId = lastPole.Id,
                End = StringTable.Text2315(),
                Phases = 1,
                Section = 16,
            };
            vru.Consumers.Add(new Consumer
            {
                Kind = ConsumerKind.Fixed,
                Name = StringTable.Text9577(),
                PowerKw = 10,
                CosPhi = 1,
                Source = StringTable.Text9484(),
                Phases = 1,
            });
            DistributionBoard.Insert(db, tr, ms, vru, s);
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }
        redraw();

        // Calculation stage. It sets the feeder apparatus, runs the network calculation, the
        // section optimizer, the cost summary and the report-block checks, then commits.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var feeders = FeedChecks.FeederLines(db, tr, ctx.trenchPointId, s);
            step(StringTable.Text9532(), StringTable.Text9578(), StringTable.Text9579(),
                string.Join(StringTable.GetString223(), feeders.Select(fn.FormatLineLabel)));
            // Circuit 1 gets a nominal of 100 and every other circuit 63, with the same apparatus
            // type and curve. The writes come before NetCalc.CalculateAll in this same transaction
            // so the calculation reads them.
            foreach (FeedChecks.TpLine line in feeders)
            {
                FeederData feeder = FeedChecks.ReadFeeder(tr, line);
                feeder.ApparatusType = StringTable.Text3021();
                feeder.NominalA = line.Circuit == 1 ? 100 : 63;
                feeder.Curve = StringTable.Text5415();
                FeedChecks.WriteFeeder(tr, line, feeder);
            }

            var results = NetCalc.CalculateAll(db, tr, s).Where(ctx.IsFromTp).ToList();
            CalcResult primary = results.FirstOrDefault(fn.IsPrimaryResult);
            CalcResult secondary = results.FirstOrDefault(fn.IsSecondaryResult);
            // When a result is missing, the message shows two booleans formatted by interpolation,
            // telling which of primary and secondary was found.
            step(StringTable.Text9532(), StringTable.Text9580(), StringTable.Text9581(),
                primary == null || secondary == null
                    ? $"{StringTable.Text9582()}{primary != null}{StringTable.Text9583()}{secondary != null}"
                    : StringTable.Text9581());

            var inputs = NetCalc.BuildInputs(db, tr, s).Where(ctx.IsInputFromTp).ToList();
            step(StringTable.Text9532(), StringTable.Text9584(), StringTable.Text9585(),
                string.Join(StringTable.GetString223(), inputs.OrderBy(fn.GetLineName).Select(fn.FormatLineSpec)));

            // check is null when there is no primary result or no matching check. check?.Value
            // then adds nothing to the Text9575 text. The pass text needs both Text1977 and
            // Text9589 in the value.
            CheckLine check = primary != null ? primary.Checks.FirstOrDefault(fn.HasCheckPrefix) : null;
            bool overloaded = primary != null && primary.Segments.Any(fn.IsOverloadedSegment);
            step(StringTable.Text9532(), StringTable.Text9586(), StringTable.Text9587(),
                (overloaded ? StringTable.Text2546() : StringTable.Text9588()) + StringTable.Text525()
                + (check != null && check.Value.Contains(StringTable.Text1977()) && check.Value.Contains(StringTable.Text9589())
                    ? StringTable.Text9590()
                    : StringTable.Text9575() + check?.Value));

            OptimizeWindow.Setup setup = BuildOptimizeSetup(db, tr, s, FeedChecks.Read(tr, ctx.trenchPointId));
            OptimizeOptions options = setup.Options;
            // The minimum section is overridden with the settlement minimum. options is the
            // instance handed to Variants, so the override takes effect even if Options returns a
            // copy.
            options.MinSection = setup.MinInSettlement;
            var variants = new SectionOptimizer(new NetworkCalculator(NetCalc.Reference), NetCalc.Reference)
                .Variants(setup.Lines, options);
            // Reports the number of lines, then Text9595 when the optimizer offers more than one
            // variant.
            step(StringTable.Text9532(), StringTable.Text9591(), StringTable.Text9592(),
                $"{setup.Lines.Count}{StringTable.Text9593()}" + (variants.Count > 1 ? StringTable.Text9595() : StringTable.Text9594()));

            // The cost check runs on the head pole of the main route only. Root-level rows are
            // dropped before two labelled sums are taken through the same BomContext, which is
            // passed by ref.
            PoleRecord headPole = Drawing.ReadPole(tr, ctx.PoleAt(ctx.route, 0).Id);
            var bomContext = new BomContext
            {
                bom = SpecBuilder.Bom(Documents.Entries(db, tr, new[] { headPole }, s, null), App.Reference, out _, false)
                    .Where(fn.IsNotRootLevel).ToList()
            };
            double firstCost = SumBomCost(StringTable.Text4000(), ref bomContext);
            double secondCost = SumBomCost(StringTable.Text4119(), ref bomContext);
            // The expected text depends on whether Documents.CableEnds has an entry for the head
            // pole.
            step(StringTable.Text9532(), StringTable.Text9596(),
                Documents.CableEnds(db, tr).ContainsKey(headPole.Id) ? StringTable.Text9598() : StringTable.Text9597(),
                StringTable.Text9599() + App.Num(firstCost, StringTable.Text512()) + StringTable.Text4124()
                + App.Num(secondCost, StringTable.Text512()));

            // The report checks run only when both results exist, since CalcReport receives
            // exactly these two.
            if (primary != null && secondary != null)
            {
                var collector = new ReportBlockCollector
                {
                    blocks = CalcReport(new List<CalcResult> { primary, secondary }, s, false, false)
                };
                // Segment must be assigned before the next query, because
                // collector.ReadSegmentCell is passed as a selector on the same collector.
                collector.Segment = collector.CollectBlocksUnder(StringTable.Text9600()).FirstOrDefault(fn.IsSummaryBlock2);
                var sectionNames = collector.Segment == null
                    ? new List<string>()
                    : collector.Segment.Sections.OrderBy(fn.PassIndex).Select(collector.ReadSegmentCell).ToList();
                step(StringTable.Text9532(), StringTable.Text9601(), StringTable.Text9602(),
                    string.Join(StringTable.Text525(), sectionNames.Select(ctx.ReplaceThirdPoleTag)));
                // Combines the first head cell with the first space-separated word of the second
                // row's first cell. With fewer than two rows, GetString30 is used.
                step(StringTable.Text9532(), StringTable.Text9603(), StringTable.Text9604(),
                    collector.Segment?.Head?[0] + StringTable.Text525()
                    + (collector.Segment != null && collector.Segment.Rows.Count > 1
                        ? collector.Segment.Rows[1][0].Split(' ')[0]
                        : StringTable.GetString30()));

                var titleBlock = collector.CollectBlocksUnder(StringTable.Text9600()).FirstOrDefault(fn.IsTitleBlock);
                string title = titleBlock?.Rows.Select(fn.FirstElement).FirstOrDefault() ?? StringTable.Text522();
                step(StringTable.Text9532(), StringTable.Text9605(), StringTable.Text9577(), title);

                // Counts to at most 2: one for a notes block under Text9600 and one for a remark
                // block under Text9608. Example: both present gives 2, only the notes block gives
                // 1.
                int summaries = (collector.CollectBlocksUnder(StringTable.Text9600()).Any(fn.IsNotesBlock) ? 1 : 0)
                    + (collector.CollectBlocksUnder(StringTable.Text9608()).Any(fn.IsRemarkBlock) ? 1 : 0);
                var captionBlock = collector.CollectBlocksUnder(StringTable.Text9600()).FirstOrDefault(fn.IsCaptionBlock);
                bool ordinal = captionBlock != null && captionBlock.Lines.Any(fn.HasOrdinalPrefix);
                step(StringTable.Text9532(), StringTable.Text9606(), StringTable.Text9607(),
                    $"{summaries}{StringTable.Text525()}" + (ordinal ? StringTable.Text3300() : StringTable.Text522()));
            }

            // The crossing pole is read again in this transaction. The check passes when any
            // document entry carries the tag; otherwise every entry's mark is listed.
            PoleRecord crossPole = Drawing.ReadPole(tr, ctx.crossNow.Id);
            var entries = Documents.Entries(db, tr, new[] { crossPole }, s, null);
            step(StringTable.Text9532(), StringTable.Text9609(), StringTable.Text9610(),
                entries.Any(fn.IsMarkTagged)
                    ? StringTable.Text9610()
                    : StringTable.Text9611() + string.Join(StringTable.GetString149(), entries.Select(fn.GetMark)));
            tr.Commit();
        }

        // First() throws when the TpRecord has no feeder lines. Only the route id leaves the
        // transaction; Props.DescribeRoute is then called outside any transaction.
        ObjectId feederRoute;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            feederRoute = FeedChecks.FeederLines(db, tr, ctx.trenchPointId, s).First().RouteId;
        }
        var rows = new RowsHolder { rows = Props.DescribeRoute(feederRoute) };
        // Each lookup passes the same RowsHolder by ref and reads one named row out of the
        // description.
        string routeName = FindRowValue(StringTable.Text9614(), ref rows);
        string firstFlag = FindRowValue(StringTable.Text9615(), ref rows);
        string secondFlag = FindRowValue(StringTable.Text9617(), ref rows);
        string routeSection = FindRowValue(StringTable.Text9618(), ref rows);
        string routeLength = FindRowValue(StringTable.Text9619(), ref rows);
        // Each flag equal to Text9616 reports Text522, and any other value reports Text3300.
        step(StringTable.Text9532(), StringTable.Text9612(), StringTable.Text9613(),
            $"{routeName}{StringTable.Text525()}{(firstFlag == StringTable.Text9616() ? StringTable.Text522() : StringTable.Text3300())}{StringTable.Text525()}{(secondFlag == StringTable.Text9616() ? StringTable.Text522() : StringTable.Text3300())}{StringTable.Text525()}{routeSection}{StringTable.Text525()}{routeLength}");

        // anchor goes by ref into ctx.DrawScheme, so later drawings are placed from its Location
        // after that call. They go ToUnits(2000), 4000, 6000 and 9000 further down so the copies
        // stay apart.
        var anchor = new LabelAnchor { Location = new Point3d(ctx.originX, ctx.originY - s.ToUnits(600), 0) };
        // The tag joins the TpRecord handle with Text9620. The tagged-text checks later look up
        // scheme texts by this tag.
        string schemeTag = ctx.trenchPointId.Handle.ToString() + StringTable.Text9620();
        ctx.DrawScheme(new[] { StringTable.Text9600(), StringTable.Text9608() }, ref anchor);
        step(StringTable.Text9532(), StringTable.Text9621(), StringTable.GetString342(),
            Scheme.LastCrossings.ToString(CultureInfo.InvariantCulture));
        // Scheme's Last* values are overwritten by every draw. These two are saved before
        // DrawSchemeAt so the values from both draws can be reported side by side.
        int tablesBefore = Scheme.LastTables;
        int overlapsBefore = Scheme.LastTableOverlaps;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            DrawSchemeAt(db, tr, s, tp, BuildSchemeLines(db, tr, s, tp),
                new List<string> { StringTable.Text9600(), StringTable.Text9608() }, 2,
                new Point3d(anchor.Location.X, anchor.Location.Y - s.ToUnits(2000), anchor.Location.Z), false);
            tr.Commit();
        }
        // Passes (Text3300) only when both draws placed at least one table; otherwise both counts
        // are shown.
        string tableState = tablesBefore <= 0 || Scheme.LastTables <= 0
            ? $"{StringTable.Text9624()}{tablesBefore}{StringTable.Text1939()}{Scheme.LastTables}"
            : StringTable.Text3300();
        step(StringTable.Text9532(), StringTable.Text9622(), StringTable.Text9623(),
            $"{tableState}{StringTable.Text525()}{overlapsBefore}{StringTable.Text525()}{Scheme.LastTableOverlaps}{StringTable.Text525()}{Scheme.LastCrossings}");

        // The transaction and tag live on the scope object so that its GetTable and HasTag members
        // can be passed to LINQ. ctag is assigned before the table query that uses HasTag.
        var calcScope = new CalcTransactionScope();
        calcScope.Tx = db.TransactionManager.StartTransaction();
        using (calcScope.Tx)
        {
            TpRecord tp = FeedChecks.Read(calcScope.Tx, ctx.trenchPointId);
            var lines = BuildSchemeLines(db, calcScope.Tx, s, tp);
            // The expected node count is summed from the scheme lines before drawing; for each
            // line the DelegateCache counter supplies its child nodes.
            int expected = lines.Sum(p => fn.CountChildNodes(p));
            DrawSchemeAt(db, calcScope.Tx, s, tp, lines,
                new List<string> { StringTable.Text9600(), StringTable.Text9608() }, 1,
                new Point3d(anchor.Location.X, anchor.Location.Y - s.ToUnits(4000), anchor.Location.Z), false);
            List<string> nodes = Scheme.LastNodes;
            bool allPlain = nodes.All(fn.DoesNotEndWithSuffix);
            bool anyMarked = nodes.Any(fn.ContainsWithoutSuffix);
            calcScope.ctag = ctx.trenchPointId.Handle.ToString() + StringTable.Text9625();
            var tables = ((BlockTableRecord)calcScope.Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(fn.IsValidEntityOfKind)
                .Select(calcScope.GetTable)
                .Where(calcScope.HasTag)
                .ToList();
            bool loadTables = tables.Count > 0 && tables.All(fn.IsLoadTable);
            // A node count at or above expected is reported with both numbers; fewer nodes yields
            // Text520. Example: expected 12 and 12 drawn gives the detailed text.
            string nodeState = nodes.Count >= expected
                ? $"{StringTable.Text9628()}{nodes.Count}{StringTable.Text559()}{expected}{StringTable.Text371()}"
                : StringTable.Text520();
            // Tables pass only if at least one was found and all are load tables; otherwise the
            // found count is shown.
            string loadState = !loadTables
                ? $"{StringTable.Text9629()}{tables.Count}{StringTable.Text371()}"
                : StringTable.Text520();
            step(StringTable.Text9532(), StringTable.Text9626(), StringTable.Text9627(),
                $"{nodeState}{StringTable.Text525()}{(allPlain ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(anyMarked ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{loadState}");
            calcScope.Tx.Commit();
        }

        // Lamp probe. It switches on lamps at fed poles that have none, redraws, compares counts
        // and losses, and then aborts so neither the lamps nor the drawings persist.
        var lampScope = new LampScope();
        lampScope.Tx = db.TransactionManager.StartTransaction();
        using (lampScope.Tx)
        {
            TpRecord tp = FeedChecks.Read(lampScope.Tx, ctx.trenchPointId);
            var parts = new List<string> { StringTable.Text9600(), StringTable.Text9608() };
            var lines = BuildSchemeLines(db, lampScope.Tx, s, tp);
            var below = new Point3d(anchor.Location.X, anchor.Location.Y - s.ToUnits(4000), anchor.Location.Z);
            DrawSchemeAt(db, lampScope.Tx, s, tp, lines, parts, 1, below, false);
            int nodesBefore = Scheme.LastNodes.Count;
            // The largest voltage drop before lamps are added. DefaultIfEmpty makes it 0 when the
            // lines have no segments, so Max does not throw.
            double lossBefore = lines.SelectMany(fn.GetObjectId).Select(fn.GetDeltaUPercent2).DefaultIfEmpty(0d).Max();
            // Fed poles are the non-null object ids of non-service child nodes. The set is filled
            // before the pole loop because IsFedUnlitPole and IsFedPole on the scope read it.
            lampScope.FedPoles = new HashSet<ObjectId>(lines
                .SelectMany(fn.FirstOfPair)
                .Where(fn.IsNonServiceChildNode)
                .Select(ctx.NodeObjectId)
                .Where(fn.IsNotNullId));
            foreach (PoleRecord pole in Drawing.ReadPoles(db, lampScope.Tx, null).Where(lampScope.IsFedUnlitPole))
            {
                pole.Lamp = true;
                Drawing.UpdatePole(db, lampScope.Tx, pole, s);
            }
            // The lines are rebuilt after UpdatePole so the calculation pairs include the new lamp
            // loads. The expected count and the lamp check use these rebuilt pairs.
            lampScope.CalcPairs = BuildSchemeLines(db, lampScope.Tx, s, tp);
            int expected = lampScope.CalcPairs.Sum(p => fn.CountNonServiceChildren(p));
            bool lampsOk = Drawing.ReadPoles(db, lampScope.Tx, null).Where(lampScope.IsFedPole).All(fn.IsLamp)
                && lampScope.CalcPairs.Sum(p => fn.CountConsumerNodes(p)) > 0;
            var space = (BlockTableRecord)lampScope.Tx.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
            // Snapshots every id in the current space before the next draw. IsUnvisitedEntity can
            // then pick out only entities added afterwards.
            lampScope.ExcludedIds = new HashSet<ObjectId>(space.Cast<ObjectId>());
            DrawSchemeAt(db, lampScope.Tx, s, tp, lampScope.CalcPairs, parts, 1, below, false);
            int nodesWithLamps = Scheme.LastNodes.Count;
            bool namedNode = Scheme.LastNodes.Any(lampScope.MatchesNodeName);
            bool lampText = ((BlockTableRecord)lampScope.Tx.GetObject(db.CurrentSpaceId, OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(lampScope.IsUnvisitedEntity)
                .Any(lampScope.MatchesMTextPattern);
            // Drawing again with mode 0 gives the full node count that is compared with the
            // expected number of non-service children.
            DrawSchemeAt(db, lampScope.Tx, s, tp, lampScope.CalcPairs, parts, 0, below, false);
            int fullNodes = Scheme.LastNodes.Count;
            double lossAfter = lampScope.CalcPairs.SelectMany(fn.GetSegmentsFromTuple).Select(fn.GetDeltaU).DefaultIfEmpty(0d).Max();

            string nodeCount = nodesWithLamps != nodesBefore
                ? $"{StringTable.Text9628()}{nodesWithLamps}{StringTable.Text1939()}{nodesBefore}{StringTable.Text371()}"
                : StringTable.Text520();
            string fullCount = fullNodes != expected
                ? $"{StringTable.Text9628()}{fullNodes}{StringTable.Text559()}{expected}{StringTable.Text371()}"
                : StringTable.Text520();
            // Passes when the loss after lamps is at least the loss before. Example: 3.1 before
            // and 3.4 after gives Text520. The negated test also reports the numbers if either
            // value is NaN.
            string lossState = !(lossAfter >= lossBefore)
                ? $"{StringTable.Text9628()}{App.Num(lossAfter, StringTable.Text2051())}{StringTable.Text9632()}{App.Num(lossBefore, StringTable.Text2051())}{StringTable.Text371()}"
                : StringTable.Text520();
            step(StringTable.Text9532(), StringTable.Text9630(), StringTable.Text9631(),
                $"{(lampsOk ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{nodeCount}{StringTable.Text525()}{(namedNode ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(lampText ? StringTable.Text3300() : StringTable.Text522())}{StringTable.Text525()}{fullCount}{StringTable.Text525()}{lossState}");
            lampScope.Tx.Abort();
        }

        // Width probe. The same lines are drawn twice with different tags and final flags, the
        // horizontal extent of each tag is compared, and the transaction is aborted.
        var extents = new ExtentsCalculator { Source3 = ctx };
        extents.Tx = db.TransactionManager.StartTransaction();
        using (extents.Tx)
        {
            TpRecord tp = FeedChecks.Read(extents.Tx, ctx.trenchPointId);
            var lines = BuildSchemeLines(db, extents.Tx, s, tp);
            var parts = new List<string> { StringTable.Text9600(), StringTable.Text9608() };
            Scheme.Draw(db, extents.Tx, s, tp, lines, false,
                new Point3d(anchor.Location.X, anchor.Location.Y - s.ToUnits(6000), anchor.Location.Z), true,
                null, null, parts, null, false, StringTable.Text9633(), false);
            int fullTables = Scheme.LastTables;
            // The extents are looked up by TpRecord handle plus tag. A missing box gives width 0,
            // which fails the narrow check below.
            Extents3d? wideBox = extents.GetExtents(ctx.trenchPointId.Handle.ToString() + StringTable.Text9634());
            double wideWidth = wideBox.HasValue ? wideBox.Value.MaxPoint.X - wideBox.Value.MinPoint.X : 0;
            Scheme.Draw(db, extents.Tx, s, tp, lines, false,
                new Point3d(anchor.Location.X, anchor.Location.Y - s.ToUnits(9000), anchor.Location.Z), true,
                null, null, parts, null, false, StringTable.Text9635(), true);
            // Tables, overlaps and crossings are read straight after the second draw, before
            // anything else can overwrite them.
            int tables = Scheme.LastTables;
            int overlaps = Scheme.LastTableOverlaps;
            int crossings = Scheme.LastCrossings;
            Extents3d? narrowBox = extents.GetExtents(ctx.trenchPointId.Handle.ToString() + StringTable.Text9636());
            double narrowWidth = narrowBox.HasValue ? narrowBox.Value.MaxPoint.X - narrowBox.Value.MinPoint.X : 0;
            var placed = ((BlockTableRecord)extents.Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(fn.IsValidTextEntity)
                .Select(extents.GetTable)
                .Where(extents.IsTableMatch)
                .ToList();
            // Requires at least one tagged table, all of them fully filled. Otherwise the row
            // texts of the first table are shown.
            bool filled = placed.Count > 0 && placed.All(fn.IsFullyFilledTable);
            // Passes only when the narrow width is positive and smaller than the wide one.
            // Example: wide 800 and narrow 600 gives Text520; narrow 0 gives the message.
            string widthState = !(narrowWidth > 0) || !(narrowWidth < wideWidth)
                ? $"{StringTable.Text9628()}{App.Num(narrowWidth, StringTable.GetString342())}{StringTable.Text1939()}{App.Num(wideWidth, StringTable.GetString342())}{StringTable.Text371()}"
                : StringTable.Text520();
            string fillState = filled
                ? StringTable.Text520()
                : StringTable.Text9611() + string.Join(StringTable.Text2726(), placed.Take(1).SelectMany(fn.GetRowTexts));
            step(StringTable.Text9532(), StringTable.Text9637(), $"{fullTables}{StringTable.Text9638()}",
                $"{tables}{StringTable.Text525()}{fillState}{StringTable.Text525()}{overlaps}{StringTable.Text525()}{crossings}{StringTable.Text525()}{widthState}");
            extents.Tx.Abort();
        }

        // Round-trips the SchemeCompact setting through the database. It saves false, reloads to
        // confirm it stuck, then saves the original value back using the same settings object, so
        // the other fields are unchanged.
        ProjectSettings saved = ProjectSettings.Load(db);
        bool compact = saved.SchemeCompact;
        saved.SchemeCompact = false;
        saved.Save(db);
        bool compactOffKept = !ProjectSettings.Load(db).SchemeCompact;
        saved.SchemeCompact = compact;
        saved.Save(db);

        // Defaults for states filled by later probes. If a probe finds nothing to test, these
        // texts reach the summary checks unchanged.
        string uniqueNumbers = StringTable.Text9639();
        string swapState = StringTable.Text2398();
        string headState = StringTable.Text9640();
        string slackState, bomGroups, spanLabels;

        // Pole swap probe on the first route that has a readable start pole, is not a service
        // branch and has at least two own poles. It erases and re-adds the first pole, then checks
        // numbering and remarks. The loop breaks after that route, and the abort discards every
        // change.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId routeId in Drawing.AllRoutes(db, tr))
            {
                var swap = new PoleSwapState();
                var route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                RouteInfo info = Drawing.ReadRoute(tr, routeId, s);
                if (info == null || info.StartPoleId.IsNull || info.ServiceBranch
                    || Drawing.ReadPole(tr, info.StartPoleId) == null)
                    continue;
                var poles = Drawing.OwnPolesOnRoute(db, tr, route, s);
                if (poles.Count < 2)
                    continue;
                PoleRecord first = poles[0].Item1;
                Point3d position = first.Position;
                tr.GetObject(first.Id, OpenMode.ForWrite).Erase();
                // The pole is re-added with the erased pole's mark and position at index 0, so
                // only the object id changes.
                ObjectId added = AddPole(db, tr, s, first.Mark, position, routeId, 0);
                var labels = Drawing.OwnPolesOnRoute(db, tr, route, s).Select(fn.GetPoleLabel).ToList();
                // Numbering passes when all pole labels on the route are distinct; otherwise the
                // pole ids and labels are listed.
                uniqueNumbers = labels.Distinct().Count() == labels.Count
                    ? StringTable.Text9642()
                    : StringTable.Text9641() + string.Join(StringTable.GetString223(), poles.Select(fn.GetPoleId))
                      + StringTable.Text1935() + string.Join(StringTable.GetString223(), labels);
                swap.second = Drawing.ReadPole(tr, poles[1].Item1.Id);
                PoleRecord moved = Drawing.ReadPole(tr, added);
                // Gives the re-added pole the second pole's number, creating a duplicate, then
                // looks for a remark on the second pole.
                moved.Number = swap.second.Number;
                Drawing.UpdatePole(db, tr, moved, s);
                swapState = Protocol.Collect(db, tr, s, out _).Any(swap.IsSecondPoleRemark)
                    ? StringTable.Text3300()
                    : StringTable.Text522();
                break;
            }
            tr.Abort();
        }

        // Head-pole probe on a fresh 60-unit polyline placed ToUnits(20000) right of the extents,
        // away from the scenario. It adds a service branch and a house on the second pole,
        // compares label prefixes, and is aborted.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            try
            {
                var head = new HeadPoleNameMatcher();
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                double x = Math.Max(db.Extmax.X, 0) + s.ToUnits(20000);
                var line = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.Text1713(), 5) };
                line.AddVertexAt(0, new Point2d(x, 0), 0, 0, 0);
                line.AddVertexAt(1, new Point2d(x + s.ToUnits(60), 0), 0, 0, 0);
                ObjectId lineId = ms.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                Drawing.MarkRoute(tr, line, 50, false, default(ObjectId), 4);
                Drawing.PlacePoles(db, tr, lineId, s, true, 1, out _, out _, false, null, null, null, null, null);
                // Index [1] takes the second own pole; the route needs at least two poles placed.
                head.head = Drawing.OwnPolesOnRoute(db, tr, line, s)[1].Item1;
                // The section argument is null for this service branch, unlike the 35 and 50
                // passed elsewhere.
                ObjectId service = Network.CreateBranch(db, tr, head.head,
                    new[] { new Point3d(head.head.Position.X, head.head.Position.Y + s.ToUnits(30), 0) }, s, out _, null, 4, false, false);
                Drawing.PlacePoles(db, tr, service, s, true, 1, out _, out _, false, null, null, null, null, null);
                var house = new VruRecord
                {
                    Position = new Point3d(head.head.Position.X, head.head.Position.Y - s.ToUnits(45), 0),
                    Name = StringTable.Text9643(),
                    PoleId = head.head.Id,
                    End = StringTable.Text2315(),
                };
                house.Consumers.Add(App.Tables.HouseDefaults(new Consumer
                {
                    Kind = ConsumerKind.House,
                    Count = 1,
                    Phases = 1,
                    HeatingKw = 10,
                    Source = StringTable.Text2316(),
                }, null, null));
                ObjectId houseId = DistributionBoard.Insert(db, tr, ms, house, s);
                DistributionBoard.SyncLines(db, tr, s);
                Network.ServiceToBranch(db, tr, DistributionBoard.Read(tr, houseId), s);
                // The head pole is read again after ServiceToBranch, so the prefix checks use its
                // current code and label.
                head.head = Drawing.ReadPole(tr, head.head.Id);
                var serviceLabels = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(service, OpenMode.ForRead), s)
                    .Select(fn.GetPoleCode).ToList();
                PoleRecord housePole = Drawing.ReadPole(tr, DistributionBoard.Read(tr, houseId).PoleId);
                // When the house pole is missing or is the head itself, there are no labels and
                // the state becomes Text9646.
                var houseLabels = housePole == null || housePole.Id == head.head.Id
                    ? new List<string>()
                    : Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(housePole.RouteId, OpenMode.ForRead), s)
                        .Select(fn.GetPoleTag).ToList();
                headState = houseLabels.Count == 0
                    ? StringTable.Text9646()
                    : serviceLabels.Count > 0 && serviceLabels.All(head.StartsWithHeadCode) && houseLabels.All(head.StartsWithHeadLabel)
                        ? StringTable.Text9645()
                        : StringTable.Text4662() + string.Join(StringTable.GetString223(), serviceLabels)
                          + StringTable.Text9644() + string.Join(StringTable.GetString223(), houseLabels);
            }
            catch (InvalidOperationException ex)
            {
                // Only the first line of the exception message is kept so the state stays on one
                // line.
                headState = StringTable.Text9647() + ex.Message.Split('\n')[0];
            }
            tr.Abort();
        }

        // Slack probe on another fresh polyline, ToUnits(24000) right of the extents. The branch
        // is created with the flag set to true, described and checked, and then its poles are
        // counted with and without slack. The transaction is aborted.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            try
            {
                var headRemark = new HeadRemarkMatcher();
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                double x = Math.Max(db.Extmax.X, 0) + s.ToUnits(24000);
                var line = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.Text1713(), 5) };
                line.AddVertexAt(0, new Point2d(x, 0), 0, 0, 0);
                line.AddVertexAt(1, new Point2d(x + s.ToUnits(60), 0), 0, 0, 0);
                ObjectId lineId = ms.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                Drawing.MarkRoute(tr, line, 50, false, default(ObjectId), 4);
                Drawing.PlacePoles(db, tr, lineId, s, true, 1, out _, out _, false, null, null, null, null, null);
                headRemark.headS = Drawing.OwnPolesOnRoute(db, tr, line, s)[1].Item1;
                ObjectId slackBranch = Network.CreateBranch(db, tr, headRemark.headS,
                    new[] { new Point3d(headRemark.headS.Position.X, headRemark.headS.Position.Y + s.ToUnits(50), 0) },
                    s, out _, null, 4, true, false);
                // The slack is described and checked before any poles are placed on the branch.
                string slack = DescribeSlack(tr, slackBranch, s, out bool slackFound);
                bool flagged = Slack.Check(db, tr, s).Any(headRemark.IsHeadRemark);
                Drawing.PlacePoles(db, tr, slackBranch, s, true, 1, out _, out _, false, null, null, null, null, null);
                var slackLine = (Polyline)tr.GetObject(slackBranch, OpenMode.ForRead);
                int withSlack = Drawing.OwnPolesOnRoute(db, tr, slackLine, s).Count;
                // After Slack.Remove the poles are placed again on the same branch. remainState
                // passes only when at least two poles remain.
                Slack.Remove(db, tr, slackBranch, s);
                Drawing.PlacePoles(db, tr, slackBranch, s, true, 1, out _, out _, false, null, null, null, null, null);
                int withoutSlack = Drawing.OwnPolesOnRoute(db, tr, slackLine, s).Count;
                string slackText = slack.Contains(StringTable.Text9648()) & slackFound
                    ? StringTable.Text9649()
                    : StringTable.Text9628() + slack + StringTable.Text371();
                string remainState = withoutSlack < 2
                    ? $"{StringTable.Text9628()}{withoutSlack}{StringTable.Text371()}"
                    : StringTable.Text3300();
                slackState = $"{slackText}{StringTable.Text525()}{(flagged ? StringTable.Text3300() : StringTable.Text522())}{StringTable.Text525()}{withSlack}{StringTable.Text525()}{remainState}";
            }
            catch (InvalidOperationException ex)
            {
                slackState = StringTable.Text9647() + ex.Message.Split('\n')[0];
            }
            tr.Abort();
        }

        // Bill comparison: line-level rows and whole-drawing rows are grouped by BomRowLabel and
        // summed separately, and then keys whose totals differ are listed. The transaction is
        // aborted.
        bomGroups = StringTable.GetString30();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var summary = new BomSummary();
            var poles = Drawing.ReadPoles(db, tr, null);
            // A null result from BuildBomRowsWithNotes becomes an empty list, so the grouping
            // below still runs.
            var lineRows = BuildBomRowsWithNotes(db, tr, poles, s, false, out _, null) ?? new List<BomRow>();
            var entries = Documents.Entries(db, tr, poles, s, null);
            PoleEntry cableEntry = CableLayout.SpecEntry(db, tr, s, null, null, true);
            if (cableEntry != null)
                entries.Add(cableEntry);
            PoleEntry poleEntry = GetPoleSpec(db, tr, s);
            if (poleEntry != null)
                entries.Add(poleEntry);
            var wholeRows = SpecBuilder.Bom(entries, App.Reference, out _, false);
            summary.sumLines = lineRows.Where(fn.IsTopLevel).GroupBy(BomRowLabel)
                .ToDictionary(fn.GetGroupKey2, fn.GetGroupKey3);
            summary.sumWhole = wholeRows.Where(fn.IsLevelZeroRow).GroupBy(BomRowLabel)
                .ToDictionary(fn.GetFirstId, fn.SumGroupQty);
            // The union of both key sets catches groups that appear on only one side as well as
            // groups with different totals.
            var mismatches = summary.sumWhole.Keys.Union(summary.sumLines.Keys).Where(summary.HasSumMismatch).ToList();
            var groupNames = lineRows.Where(fn.IsTopLevelItem).Select(fn.BomRowName2).ToList();
            summary.tpGroups = groupNames.Where(fn.MatchesPrefixAndInfix).ToList();
            bool hasMain = summary.tpGroups.Any(fn.MatchesPrefixAndSuffix);
            // Unique means no repeated group name and no name accepted by summary.IsInTpGroup.
            bool unique = summary.tpGroups.Count == summary.tpGroups.Distinct().Count()
                && !summary.tpGroups.Any(summary.IsInTpGroup);
            bool numbered = lineRows.Where(fn.IsRootRow).All(fn.HasDotInNumber);
            // Shows the mismatch count and at most the first three keys. Example: 5 mismatches
            // lists three of them.
            string mismatchText = mismatches.Count != 0
                ? mismatches.Count.ToString() + StringTable.Text1342() + string.Join(StringTable.GetString223(), mismatches.Take(3))
                : StringTable.GetString342();
            step(StringTable.Text9532(), StringTable.Text9650(), $"{summary.tpGroups.Count}{StringTable.Text9651()}",
                $"{summary.tpGroups.Count}{StringTable.Text525()}{(hasMain ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(unique ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(numbered ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{mismatchText}");
            bomGroups = string.Join(StringTable.Text1377(), groupNames);
            tr.Abort();
        }
        // The same string goes in both positions, so this step records the group names rather than
        // comparing them.
        step(StringTable.Text9532(), StringTable.Text9652(), bomGroups, bomGroups);

        // Span-label probe using a separately loaded settings copy with Section 95, so s stays
        // untouched. It draws a line and a tap, dimensions their spans, then inspects the tagged
        // labels, and is aborted.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            try
            {
                TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
                ProjectSettings local = ProjectSettings.Load(db);
                local.Section = 95;
                ObjectId line = FeedChecks.CreateLine(db, tr, tp,
                    new[] { tp.Position + new Vector3d(0, -s.ToUnits(5), 0), tp.Position + new Vector3d(0, -s.ToUnits(205), 0) },
                    local, out _, null);
                Drawing.PlacePoles(db, tr, line, local, true, 1, out _, out _, false, null, null, null, null, null);
                var linePoly = (Polyline)tr.GetObject(line, OpenMode.ForRead);
                var poles = Drawing.OwnPolesOnRoute(db, tr, linePoly, local);
                // The range bounds are computed from the pole count. Example: 8 poles gives 3 and
                // 6.
                Network.AssignSection(db, tr, line, 3, poles.Count - 2, 70, local, true);
                PoleRecord third = Drawing.ReadPole(tr, poles[2].Item1.Id);
                ObjectId tap = Network.CreateBranch(db, tr, third,
                    new[] { third.Position + new Vector3d(s.ToUnits(8), 0, 0) }, local, out _, 35, 4, false, false);
                Drawing.PlacePoles(db, tr, tap, local, true, 1, out _, out _, false, null, null, null, null, null);
                Drawing.DrawSpanDimensions(db, tr, line, local, s.ToUnits(3));
                Drawing.DrawSpanDimensions(db, tr, tap, local, s.ToUnits(3));
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                var texts = new List<string>();
                int leaders = 0;
                string leaderText = StringTable.GetString30();
                // Keeps only entities whose stored data has the Text9653 flag equal to GetString13
                // and whose owner handle is the new line or the tap. Erased ids are skipped before
                // GetObject.
                foreach (ObjectId id in ms)
                {
                    if (id.IsErased)
                        continue;
                    if (!(tr.GetObject(id, OpenMode.ForRead) is Entity entity))
                        continue;
                    Dictionary<string, string> data = NzStore.Read(tr, entity);
                    if (data == null || data.GetValueOrDefault(StringTable.Text9653()) != StringTable.GetString13())
                        continue;
                    string owner = data.GetValueOrDefault(StringTable.Text1033()) ?? StringTable.GetString30();
                    if (owner != line.Handle.ToString() && owner != tap.Handle.ToString())
                        continue;
                    if (entity is MText text)
                    {
                        texts.Add(text.Text);
                    }
                    else if (entity is MLeader leader)
                    {
                        leaders++;
                        leaderText = leader.MText?.Text ?? StringTable.GetString30();
                    }
                }
                var labels = texts.Where(fn.ContainsDbvMarker).ToList();
                // Passes only with exactly one leader whose text contains Text9654. Otherwise the
                // leader count, the last leader's text and the labels are shown.
                string leaderState = leaders != 1 || !leaderText.Contains(StringTable.Text9654())
                    ? $"{StringTable.Text9628()}{leaders}{StringTable.Text1342()}{leaderText}{StringTable.Text4922()}{string.Join(StringTable.Text1377(), labels)}{StringTable.Text371()}"
                    : StringTable.Text9655();
                spanLabels = $"{labels.Count + leaders}{StringTable.Text525()}{(labels.Any(fn.ContainsAisMarker) ? StringTable.Text3300() : StringTable.Text522())}{StringTable.Text525()}{(labels.Any(fn.ContainsNtMarker) ? StringTable.Text3300() : StringTable.Text522())}{StringTable.Text525()}{leaderState}";
            }
            catch (InvalidOperationException ex)
            {
                spanLabels = StringTable.Text9647() + ex.Message.Split('\n')[0];
            }
            tr.Abort();
        }
        step(StringTable.Text9532(), StringTable.Text9656(), StringTable.Text9657(), spanLabels);

        // These report builders receive the same step callback and the first TpRecord id, and run
        // against the drawing as committed so far.
        BuildPaperLayout(db, s, step, ctx.trenchPointId, StringTable.Text9532());
        BuildBlockReport(db, s, step, ctx.trenchPointId, StringTable.Text9532());
        BuildLoadReport(db, s, step, ctx.trenchPointId, StringTable.Text9532());

        // Report-part checks on a full recalculation, aborted afterwards. Apart from counted, each
        // flag uses All and is therefore true on an empty list; counted also needs at least one
        // part.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var results = NetCalc.CalculateAll(db, tr, s);
            var parts = Documents.CalcParts(results, s, false).Where(fn.FirstItemMatches).ToList();
            var blocks = CalcReport(results, s, false, true).Where(fn.HeadingIsYn).ToList();
            bool counted = parts.Count > 0 && parts.All(fn.DescribeCountedItem);
            bool first = parts.All(fn.FirstItemIsBql);
            bool named = parts.All(fn.GetInstallationName) && blocks.All(fn.HeadContainsYk);
            bool headColumns = parts.All(fn.HeadColumnsAllMatch);
            bool tagged = parts.All(fn.HasTagKindX);
            bool weighted = parts.All(fn.GetTupleWeight);
            string countState = counted
                ? StringTable.Text520()
                : string.Join(StringTable.GetString223(), parts.Select(fn.FormatPoleTuple));
            step(StringTable.Text9532(), StringTable.Text9658(), StringTable.Text9659(),
                $"{countState}{StringTable.Text525()}{(first ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(named ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(headColumns ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(tagged ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(weighted ? StringTable.Text520() : StringTable.Text522())}");
            tr.Abort();
        }

        // The slack, settings and address results were computed earlier and are only reported
        // here.
        step(StringTable.Text9532(), StringTable.Text9660(), StringTable.Text9661(), slackState);
        step(StringTable.Text9532(), StringTable.Text9662(), StringTable.Text9663(),
            $"{(new ProjectSettings().SchemeCompact ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{(compactOffKept ? StringTable.Text520() : StringTable.Text522())}{StringTable.Text525()}{uniqueNumbers}{StringTable.Text525()}{swapState}{StringTable.Text525()}{headState}");
        // Calls the address and caption helpers on fixed strings, with no drawing involved.
        step(StringTable.Text9532(), StringTable.Text9664(), StringTable.Text9665(),
            $"{DistributionBoard.CleanAddress(StringTable.Text9666())}{StringTable.Text1377()}{DistributionBoard.HouseCaption(StringTable.Text9666(), StringTable.Text1697())}{StringTable.Text1377()}{DistributionBoard.HouseCaption(StringTable.Text9666(), StringTable.Text9667())}{StringTable.Text525()}{DistributionBoard.CleanAddress(StringTable.Text9668())}{StringTable.Text525()}{DistributionBoard.CleanAddress(StringTable.Text9669())}{StringTable.Text525()}{DistributionBoard.CleanAddress(StringTable.Text9670())}");

        // The scope carries the transaction and ctx so its ReadLineText and IsSectionAfterRoute
        // members can be used as selectors. The lines are ordered by name with NaturalComparer.
        var lineScope = new KlLineScope { Source4 = ctx };
        List<KlLineRecord> outgoing;
        string lineTexts, sectionsOk;
        lineScope.Tx = db.TransactionManager.StartTransaction();
        using (lineScope.Tx)
        {
            outgoing = CableLayout.AllLines(db, lineScope.Tx)
                .Where(ctx.StartsAtTp)
                .OrderBy(fn.KlLineName3, NaturalComparer.Instance)
                .ToList();
            lineTexts = string.Join(StringTable.Text525(), outgoing.Select(lineScope.ReadLineText));
            // Passes only when there is at least one outgoing line and every line passes the
            // section test.
            sectionsOk = outgoing.All(lineScope.IsSectionAfterRoute) && outgoing.Count > 0
                ? StringTable.Text520()
                : StringTable.Text522();
            lineScope.Tx.Commit();
        }
        bool warned;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            warned = ctx.FindBasis(tr, out _);
            tr.Commit();
        }
        // The first outgoing line's section is set to 25 to see whether FindBasis warns. The
        // original value is written back in the same transaction before the commit, so the drawing
        // keeps its section.
        int originalSection = outgoing.Count > 0 ? outgoing[0].Section : 0;
        bool thinWarned = false;
        string thinWarning = StringTable.GetString30();
        if (outgoing.Count > 0)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                KlLineRecord first = CableLayout.ReadLine(tr, outgoing[0].Id);
                first.Section = 25;
                CableLayout.WriteLine(tr, first);
                thinWarned = ctx.FindBasis(tr, out thinWarning);
                first.Section = originalSection;
                CableLayout.WriteLine(tr, first);
                tr.Commit();
            }
        }
        // Compares the third item of ExitCableSpec at 95 with ExitCableStepUp off against the
        // default settings.
        int fixedCircuits = ExitCableSpec(new ProjectSettings { ExitCableStepUp = false }, 95, null).Item3;
        int defaultCircuits = ExitCableSpec(new ProjectSettings(), 95, null).Item3;
        step(StringTable.Text9532(), StringTable.Text9671() + lineTexts + StringTable.Text9672(), StringTable.Text9673(),
            $"{sectionsOk}{StringTable.Text525()}{(warned ? StringTable.Text3300() : StringTable.Text522())}{StringTable.Text525()}{(thinWarned ? StringTable.Text9674() + thinWarning : StringTable.Text522())}{StringTable.Text525()}{fixedCircuits}{StringTable.Text2726()}{defaultCircuits}");

        int schemeTexts;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var texts = ctx.TaggedTexts(tr, schemeTag);
            // The count of tagged texts is kept so that the redraw with only the Text9600 part can
            // be compared against it.
            schemeTexts = ctx.CountTagged(tr, schemeTag);
            int notes = texts.Count(fn.StartsWithNoteTag);
            int codes = texts.Count(fn.StartsWithAdcTag);
            string paired = !texts.Any(fn.StartsWithOqTag) || !texts.Any(fn.StartsWithOuTag)
                ? StringTable.Text522()
                : StringTable.Text9677();
            step(StringTable.Text9532(), StringTable.Text9675(), StringTable.Text9676(),
                $"{notes}{StringTable.Text525()}{codes}{StringTable.Text525()}{paired}{StringTable.Text525()}{(texts.Any(fn.ContainsDnuTag) ? StringTable.Text3300() : StringTable.Text522())}");
            tr.Commit();
        }
        ctx.DrawScheme(new[] { StringTable.Text9600() }, ref anchor);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var texts = ctx.TaggedTexts(tr, schemeTag);
            int count = ctx.CountTagged(tr, schemeTag);
            step(StringTable.Text9532(), StringTable.Text9678(), StringTable.Text9679(),
                $"{texts.Count(fn.StartsWithAdcMarker)}{StringTable.Text525()}{(count < schemeTexts ? StringTable.Text522() : StringTable.Text3300())}");
            tr.Commit();
        }

        // Sets the second transformer key to the first reference transformer the predicate
        // accepts, then redraws with mode 0 at the anchor. First throws if none match. The next
        // transaction checks the texts and writes GetString30 back into the key.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            tp.Transformer2Key = App.Reference.Transformers.First(fn.IsTransformer250Kva).Key;
            FeedChecks.Write(db, tr, tp, s);
            DrawSchemeAt(db, tr, s, tp, BuildSchemeLines(db, tr, s, tp),
                new List<string> { StringTable.Text9600(), StringTable.Text9608() }, 0, anchor.Location, false);
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var texts = ctx.TaggedTexts(tr, schemeTag);
            step(StringTable.Text9532(), StringTable.Text9680(), StringTable.Text9681(),
                $"{(texts.Any(fn.ContainsDnvTag) ? StringTable.Text6484() : StringTable.Text522())}{StringTable.Text525()}{(texts.Any(fn.ContainsDnvMarker) ? StringTable.Text6485() : StringTable.Text522())}{StringTable.Text525()}{(texts.Any(fn.StartsWithBeqTag) ? StringTable.Text3300() : StringTable.Text522())}");
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            tp.Transformer2Key = StringTable.GetString30();
            FeedChecks.Write(db, tr, tp, s);
            tr.Commit();
        }
        // Draws only the Text9600 part with mode 2, ToUnits(400) below the anchor. The texts are
        // then found by the Text9682 tag suffix.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            DrawSchemeAt(db, tr, s, tp, BuildSchemeLines(db, tr, s, tp),
                new List<string> { StringTable.Text9600() }, 2, anchor.Location + new Vector3d(0, -s.ToUnits(400), 0), false);
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var texts = ctx.TaggedTexts(tr, ctx.trenchPointId.Handle.ToString() + StringTable.Text9682());
            step(StringTable.Text9532(), StringTable.Text9683(), StringTable.Text9684(),
                $"{texts.Count(fn.StartsWithNoteTagAlt)}{StringTable.Text525()}{texts.Count(fn.StartsWithAdcCode)}");
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            TpRecord tp = FeedChecks.Read(tr, ctx.trenchPointId);
            DrawSchemeAt(db, tr, s, tp, BuildSchemeLines(db, tr, s, tp),
                new List<string> { StringTable.Text9600(), StringTable.Text9608() }, 0, anchor.Location, false);
            // Scheme.LastWidth is read right after this draw to size the exported rectangle.
            File.WriteAllText(
                Path.Combine(Environment.GetEnvironmentVariable(StringTable.Text2088()) ?? Path.GetTempPath(), StringTable.Text9685()),
                FormattableString.Invariant(FormattableStringFactory.Create(StringTable.Text9552(),
                    anchor.Location.X - CoaxialDupM, anchor.Location.Y - 120,
                    anchor.Location.X + Scheme.LastWidth + CoaxialDupM, anchor.Location.Y + CoaxialDupM)));
            tr.Commit();
        }
        // The lines are synced and committed in their own transaction before the leader check
        // reads model space.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            DistributionBoard.SyncLines(db, tr, s);
            tr.Commit();
        }

        var leaderLoader = new MLeaderLoader();
        leaderLoader.Tx = db.TransactionManager.StartTransaction();
        using (leaderLoader.Tx)
        {
            // Looks for the first live leader linked to the first pole of the main route.
            var filter = new MLeaderFilter { Owner = leaderLoader, FirstPointId = ctx.PoleAt(ctx.route, 0).Id };
            MLeader leader = ((BlockTableRecord)leaderLoader.Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(fn.IsLiveWpEntity)
                .Select(leaderLoader.GetMLeader)
                .FirstOrDefault(filter.IsLinkedToPoint);
            string leaderState = StringTable.Text9686();
            if (leader != null)
            {
                // The MText is disposed once its contents are split. Only the lines array and
                // leader.TextLocation are used afterwards.
                MText text = leader.MText;
                string[] lines = text.Contents.Split(new[] { StringTable.Text555() }, StringSplitOptions.None);
                text.Dispose();
                // The occupancy test uses the text box size for the configured height, placed at
                // the leader's text location.
                var (width, height) = InstallLabels.TextSize(lines, s.ToUnits(s.TextHeightM), 0);
                leaderState = (InstallLabels.IsAreaOccupied(db, leaderLoader.Tx, leader.TextLocation, width, height)
                        ? StringTable.Text9688()
                        : StringTable.Text9687())
                    + (lines.Any(fn.ContainsDnwTag)
                        ? StringTable.Text9689()
                        : StringTable.GetString223() + string.Join(StringTable.GetString53(), lines));
            }
            step(StringTable.Text9532(), StringTable.Text9690(), StringTable.Text9691(), leaderState);
            leaderLoader.Tx.Commit();
        }

        // Dimensions both the main route and the branch, then collects their labels through a
        // collector that holds the transaction and ctx.
        var labelCollector = new LabelCollector { Source5 = ctx };
        labelCollector.Tx = db.TransactionManager.StartTransaction();
        using (labelCollector.Tx)
        {
            Drawing.DrawSpanDimensions(db, labelCollector.Tx, ctx.route, s, s.ToUnits(3));
            Drawing.DrawSpanDimensions(db, labelCollector.Tx, branch, s, s.ToUnits(3));
            List<string> mainLabels = labelCollector.CollectLabels(ctx.route);
            List<string> branchLabels = labelCollector.CollectLabels(branch);
            int spanCount = Drawing.Spans(db, labelCollector.Tx, ctx.route, s).Count;
            string branchLabel = branchLabels.FirstOrDefault() ?? StringTable.GetString30();
            step(StringTable.Text9532(), StringTable.Text9692(), StringTable.Text9693(),
                (mainLabels.Any(fn.StartsWithBplAndContains) ? StringTable.Text520() : string.Join(StringTable.Text1377(), mainLabels))
                + StringTable.Text525()
                + (branchLabel.StartsWith(StringTable.Text9694(), StringComparison.Ordinal) ? StringTable.Text520() : branchLabel));
            // Passes when the label count is at least max(2, spanCount / 5) and below spanCount.
            // Example: 23 spans gives a minimum of 4 by integer division, so 4 to 22 labels pass.
            step(StringTable.Text9532(), StringTable.Text9695(), StringTable.Text9696(),
                mainLabels.Count < Math.Max(2, spanCount / 5) || mainLabels.Count >= spanCount
                    ? $"{StringTable.Text9697()}{mainLabels.Count}{StringTable.Text559()}{spanCount}{StringTable.Text9698()}"
                    : StringTable.Text9696());
            string folder = Environment.GetEnvironmentVariable(StringTable.Text2088()) ?? Path.GetTempPath();
            Point3d tpAt = FeedChecks.Read(labelCollector.Tx, ctx.trenchPointId).Position;
            File.WriteAllText(Path.Combine(folder, StringTable.Text9699()),
                FormattableString.Invariant(FormattableStringFactory.Create(StringTable.Text9552(),
                    tpAt.X - s.ToUnits(10), tpAt.Y - s.ToUnits(120), tpAt.X + s.ToUnits(170), tpAt.Y + s.ToUnits(10))));
            labelCollector.Tx.Commit();
        }

        // Adds a second TpRecord ToPoint(0, -400) with its own route. It then opens the route for
        // write, prepends a vertex at (5, -410) and stores the vertex text via WriteVertsText. The
        // result is committed for the final calculation.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var writer = new PolylineTextWriter();
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            ctx.secondTrenchPointId = FeedChecks.Insert(db, tr, ms, ctx.ToPoint(0, -400), StringTable.Text9700(), s, false);
            TpRecord second = FeedChecks.Read(tr, ctx.secondTrenchPointId);
            ObjectId secondRoute = DrawCableRoutes(db, tr, second,
                new IReadOnlyList<Point3d>[] { new[] { second.Position, ctx.ToPoint(CoaxialDupM, -410) } },
                new[] { ctx.ToPoint(CoaxialDupM, -410), ctx.ToPoint(220, -410) }, s,
                new List<(string, int)> { (StringTable.Text3020(), 50) }, out _, null);
            Drawing.PlacePoles(db, tr, secondRoute, s, true, 1, out _, out _, false, null, null, null, null, null);
            writer.Boundary = (Polyline)tr.GetObject(secondRoute, OpenMode.ForWrite);
            writer.Boundary.AddVertexAt(0, new Point2d(ctx.ToPoint(5, -410).X, ctx.ToPoint(5, -410).Y), 0, 0, 0);
            Drawing.UpdateRouteData(tr, writer.Boundary, writer.WriteVertsText);
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Calculates the whole network and takes the result for the second TpRecord. No result
            // gives Text9491. Otherwise the check passes only when every segment's place is zero,
            // and it reports how many are not.
            CalcResult result = NetCalc.CalculateAll(db, tr, s).FirstOrDefault(ctx.IsFromSecondTp);
            string state;
            if (result != null)
            {
                state = !result.Segments.All(fn.PlaceIsZero)
                    ? $"{StringTable.Text9703()}{result.Segments.Count(fn.PlaceIsNonZero)}{StringTable.Text559()}{result.Segments.Count}"
                    : StringTable.Text520();
            }
            else
            {
                state = StringTable.Text9491();
            }
            // This last check is grouped under Text9701 rather than Text9532.
            step(StringTable.Text9701(), StringTable.Text9702(), StringTable.Text520(), state);
            tr.Commit();
        }
    }
}
