/*
 * Builds a small street-lighting network in the given drawing and checks, step by step, that
 * layout, load collection, feed calculation and table splitting give the expected results.
 * RunVerification inserts a distribution board, a feed-check object and a feed cable, then draws a
 * main line with poles and a branch line with more poles. It commits each stage in its own
 * transaction and calls SyncProject before the next stage reads the drawing. It then runs the
 * calculations in one final transaction. Each outcome goes to the check callback as a pass flag
 * with a message, and a one-line summary is appended to report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Builds the test network and reports each check through check(passed, message); the final
    /// summary line goes to report.
    /// </summary>
    internal static void RunVerification(Database db, StringBuilder report, Action<bool, string> check)
    {
        // Holds the feed cable and main line ids so later stages can find them again after
        // committing and reopening transactions.
        var feedMatch = new FeedMainMatcher();
        var settings = ProjectSettings.Load(db);
        // Every pole placed by this method uses this one lamp record, so all pole load totals
        // below come from these values.
        EnPoleRecord lamp = new()
        {
            Series = StringTable.aSZ(),
            HeightM = 9d,
            Bracket = StringTable.aSz(),
            Foundation = StringTable.asA(),
            Panel = StringTable.asa(),
            LampW = 40d,
            CosPhi = 0.95,
            RiseM = 1d,
        };
        Point3d vruPoint = new(0d, 6000d, 0d);

        ObjectId vruId;
        ObjectId branchId;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);

            // The board is placed first because later lines are expected to start at vruId.
            vruId = DistributionBoard.Insert(db, tr, ms, new VruRecord { Position = vruPoint, Name = StringTable.bgu(), Cable = true }, settings);
            var tpPoint = vruPoint + new Vector3d(-80d, 0d, 0d);
            // The feed-check object is read back, given a transformer key and written again before
            // the feed cable is drawn to it.
            var tpId = FeedChecks.Insert(db, tr, ms, tpPoint, StringTable.bgV(), settings, false);
            var tp = FeedChecks.Read(tr, tpId);
            tp.TransformerKey = StringTable.acx();
            FeedChecks.Write(db, tr, tp, settings);

            var feed = new Polyline { LayerId = Drawing.EnsureLayer(db, tr, StringTable.qJ(), 6) };
            feed.AddVertexAt(0, new Point2d(tpPoint.X, tpPoint.Y), 0d, 0d, 0d);
            feed.AddVertexAt(1, new Point2d(vruPoint.X, vruPoint.Y), 0d, 0d, 0d);
            feedMatch.feedId = ms.AppendEntity(feed);
            tr.AddNewlyCreatedDBObject(feed, true);
            // Ties the feed polyline to the feed-check object and the board, with 4 cores and
            // section 25.
            CableLayout.WriteLine(tr, new KlLineRecord
            {
                Id = feedMatch.feedId, Name = StringTable.awO(), Mark = StringTable.aeQ(), Cores = 4, Section = 25,
                StartId = tpId, EndId = vruId,
            });

            // The main line runs 250 units east from the board; with a 10-unit step the check
            // below expects 25 poles and a start linked to vruId.
            var mainLine = CreateLine(db, tr, new[] { vruPoint, vruPoint + new Vector3d(250d, 0d, 0d) }, settings, out _, out _);
            feedMatch.mainId = mainLine.Id;
            int mainPoles = PlacePolesOnLine(db, tr, mainLine, lamp, 10d, false, false, settings).Count;
            check(
                mainPoles == 25 && mainLine.StartId == vruId,
                string.Concat(StringTable.bgv(), mainLine.Name, StringTable.bgW(), mainPoles.ToString(), StringTable.bgw(), (mainLine.StartId == vruId).ToString()));
            tr.Commit();
        }

        SyncProject(db, settings);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Takes the pole at index 12 on the main line, the 13th, as the root of the branch.
            // This is why branchRow is expected to be 12 in the table check.
            var branchPole = PoleLayout.PolesOn(tr, CableLayout.ReadLine(tr, feedMatch.mainId), PoleLayout.AllPoles(db, tr), settings)[12].Item1;
            branchId = CreateLine(db, tr, new[] { branchPole.Position, branchPole.Position + new Vector3d(0d, -60d, 0d) }, settings, out _, out _).Id;
            tr.Commit();
        }

        SyncProject(db, settings);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Places poles along the 60-unit branch with step CoaxialDupM, and the check expects
            // exactly 3.
            int branchPoles = PlacePolesOnLine(db, tr, CableLayout.ReadLine(tr, branchId), lamp, CoaxialDupM, false, false, settings).Count;
            check(branchPoles == 3, string.Concat(StringTable.bgX(), branchPoles.ToString(), StringTable.aId()));
            tr.Commit();
        }

        SyncProject(db, settings);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Phases are assigned only after both lines carry poles and have been synced.
            PoleLayout.AssignPhases(db, tr, CableLayout.ReadLine(tr, feedMatch.mainId), settings);
            tr.Commit();
        }

        SyncProject(db, settings);
        // The remaining reads and calculations share this one transaction, which commits at the
        // very end.
        using var calcTr = db.TransactionManager.StartTransaction();
        var mainMatch = new MainLineMatcher();
        mainMatch.main = CableLayout.ReadLine(calcTr, feedMatch.mainId);
        var branch = CableLayout.ReadLine(calcTr, branchId);
        var plan = CableLayout.Plan(db, calcTr, settings);
        var input = CableLayout.BuildInputs(db, calcTr, settings, plan).FirstOrDefault(DelegateCache.Instance.IsLineNamePrefixNotPostEmergency);
        var vruNode = input?.Nodes.FirstOrDefault(feedMatch.TagMatchesFeed);
        // When no input or node matches, consumers becomes an empty list, so the counts are 0 and
        // the consumer check fails instead of throwing.
        var consumers = vruNode?.Consumers.Where(DelegateCache.Instance.IsConsumerKindThree).ToList() ?? new List<Consumer>();
        int consumerCount = consumers.Sum(DelegateCache.Instance.GetConsumerCount2);
        double consumerKw = consumers.Sum(DelegateCache.Instance.GetConsumerTotalKw);

        var allPoles = PoleLayout.AllPoles(db, calcTr);
        // Poles from both lines are concatenated, grouped and reduced to one entry per group
        // before their watts, reactive power and lamp counts are summed.
        var poles = PoleLayout.PolesOn(calcTr, mainMatch.main, allPoles, settings)
            .Concat(PoleLayout.PolesOn(calcTr, branch, allPoles, settings))
            .Select(DelegateCache.Instance.GetObjectId)
            .GroupBy(DelegateCache.Instance.GetPoleId)
            .Select(DelegateCache.Instance.GetGroupKey)
            .ToList();
        double polesKw = poles.Sum(DelegateCache.Instance.GetPoleWattsA) / 1000d;
        double polesKvar = poles.Sum(DelegateCache.Instance.GetPoleReactiveVar);

        // Load collection passes only when both sides report 56, the kW totals agree within 1e-9,
        // and a note names the main line.
        bool consumersOk = consumerCount == 56
            && poles.Sum(DelegateCache.Instance.GetLampCount) == 56
            && polesKw > 0d
            && Math.Abs(consumerKw - polesKw) < 1e-09
            && input!.Notes.Any(mainMatch.ContainsMainName);
        var notes = input?.Notes.Where(DelegateCache.Instance.ContainsKeywordC) ?? Enumerable.Empty<string>();
        check(consumersOk, string.Concat(
            StringTable.bgx(), consumerCount.ToString(), StringTable.GetString223(), consumerKw.ToString(StringTable.eY()),
            StringTable.bgY(), polesKw.ToString(StringTable.eY()), StringTable.bgy(), string.Join(StringTable.Nm(), notes)));

        EnCalc.SupplyFromKl(db, calcTr, settings);
        // Expected phase current comes from apparent power over three phases. For example, 3 kW
        // and 0 kvar with UPhaseKv 0.25 gives 3000 / (3 × 250) = 4 A.
        double expectedA = Math.Sqrt(polesKw * polesKw + polesKvar * polesKvar) * 1000d / (3d * NetCalc.Reference.UPhaseKv * 1000d);
        // Negative GrowthPercent is clamped to 0. With 20% and an expected 4 A, the feed current
        // must lie between 3.96 A and 4 × 1.2 × 1.01 = 4.848 A.
        double growth = 1d + Math.Max(0d, settings.GrowthPercent) / 100d;
        bool feedOk = NetCalc.Last.TryGetValue(vruId.Handle.ToString(), out var feedResult)
            && feedResult.Item1.CurrentA >= expectedA * 0.99
            && feedResult.Item1.CurrentA <= expectedA * growth * 1.01
            && feedResult.Item1.Ik1A > 0d;
        // Looks the result up a second time only to format the shown current, with a fallback
        // string when the board has no result.
        string feedCurrent = NetCalc.Last.TryGetValue(vruId.Handle.ToString(), out var feedShown)
            ? feedShown.Item1.CurrentA.ToString(StringTable.tl())
            : StringTable.FB();
        check(feedOk, string.Concat(
            StringTable.bgZ(), feedCurrent, StringTable.bgz(), expectedA.ToString(StringTable.tl()),
            StringTable.bHA(), feedShown.Item1?.Ik1A.ToString()));
        double feedCurrentA = feedResult.Item1?.CurrentA ?? 0d;
        double feedIk = feedResult.Item1?.Ik1A ?? 0d;

        // Uses the network whose root is the main line, calculated with the supply taken from the
        // last feed result.
        var netCalc = EnCalc.Calculate(db, calcTr, settings, EnCalc.SupplyFromLast(calcTr)).First(feedMatch.RootIsMain);
        bool supplyOk = false;
        // Supply passes only when the network was calculated, its supply Ik1 matches the feed Ik1
        // within 1e-6, and the source text contains the same string used as the feed cable name.
        if (netCalc.Calculated && netCalc.SupplyIk1A is double supplyIk && Math.Abs(supplyIk - feedIk) < 1e-06)
        {
            supplyOk = netCalc.SupplyIkSource.Contains(StringTable.awO());
        }
        check(supplyOk, string.Concat(
            StringTable.bHa(), mainMatch.main.Name, StringTable.bHB(), netCalc.SupplyIk1A.ToString(),
            StringTable.azi(), netCalc.SupplyIkSource, StringTable.acF(), string.Join(StringTable.Fc(), (IEnumerable<string>)netCalc.Problems)));

        var docTable = BuildDocTable(db, calcTr, settings).Composite.First(mainMatch.TitleStartsWithMain);
        // Parts are taken while the split at 395 is active, then the split is cleared so the same
        // table can be counted unsplit. Reversing these steps would measure the wrong layout.
        docTable.ColumnSplit = docTable.ColumnSplitByField(395d);
        var parts = docTable.Parts();
        docTable.ColumnSplit = null;
        int unsplitParts = docTable.Parts().Count;
        var rowPoles = netCalc.Lines[0].Rows.Select(DelegateCache.Instance.GetRowPoleNumber).ToList();
        // Finds the row of the branch's starting pole by its number among the rows of the first
        // calculated line.
        int branchRow = rowPoles.IndexOf(PoleLayout.ReadPole(calcTr, CableLayout.HandleToId(db, PoleLayout.Data(branch).FromPole)).Number);

        // Expects the split to give two parts of 17 and 8 segments within the width limit. The
        // second part's first strip entry must name the pole at rowPoles[16], and with branchRow
        // 12 the entry at index 26 must start with the branch label.
        bool layoutOk = parts.Count == 2
            && parts.Select(DelegateCache.Instance.GetSegmentCount).SequenceEqual(new[] { 17, 8 })
            && parts.All(DelegateCache.Instance.IsWidthWithinLimit)
            && unsplitParts == 1
            && parts[0].Strip[0] == StringTable.bgn()
            && parts[1].Strip[0] == string.Concat(StringTable.BaD(), rowPoles[16])
            && parts[1].Strip[1] == StringTable.GetString163()
            && branchRow == 12
            && parts[0].Strip[2 * branchRow + 2].StartsWith(string.Concat(StringTable.bHb(), branch.Name, StringTable.GetString150()), StringComparison.Ordinal)
            && parts[1].Strip.Last().StartsWith(StringTable.bHC(), StringComparison.Ordinal)
            && parts.All(DelegateCache.Instance.HasFourSegmentRows)
            && parts.All(DelegateCache.Instance.IsTitleAndHeadMatch);
        string partsText = string.Join(StringTable.aIn(), parts.Select(DelegateCache.Instance.FormatTableSummary));
        check(layoutOk, string.Concat(StringTable.bHc(), partsText, StringTable.bHD() + unsplitParts.ToString()));

        // The summary reuses values computed above, so it reflects the same run that the checks
        // judged.
        report.AppendLine(string.Concat(new[]
        {
            StringTable.bHd(), mainMatch.main.Name,
            StringTable.bHE(), branch.Name,
            StringTable.aRw(), rowPoles[branchRow],
            StringTable.bHe(), string.Join(StringTable.Xk(), parts.Select(DelegateCache.Instance.GetSegmentCountB)),
            StringTable.bHF(), parts[0].Widths.Sum().ToString(),
            StringTable.bHf(), parts[1].Strip[0],
            StringTable.bHG(), consumerCount.ToString(),
            StringTable.bHg(), App.Num(consumerKw, StringTable.tl()),
            StringTable.bHH(), App.Num(feedCurrentA, StringTable.tl()),
            StringTable.bHh(), App.Num(feedIk, StringTable.GetString342()),
            StringTable.bHI(),
        }));
        // Commits the calculation transaction after all checks and the report are done.
        calcTr.Commit();
    }
}
