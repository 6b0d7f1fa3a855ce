/*
 * Runs scripted self-tests and a timing diagnostic against the open drawing, and assigns
 * installation rows to cable lines. Each command writes a report into a StringBuilder. Any
 * exception goes to the catch, which appends a failure line with the exception. The self-tests
 * collect issue strings and throw when any exist, so issues reach the report the same way. The
 * report is then written as UTF-8 to a folder taken from an environment variable, falling back to
 * the temp path, and a summary goes to the command line. The self-tests change the drawing itself,
 * and call SyncDrawingLayers between edits so later reads see regenerated layers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Spec;
using Ixdavel.Core.Kl;
using Exception = System.Exception;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Picks fixture lines at fixed negative offsets, writes laying marks as (from, to) pairs,
    /// regenerates, then rebuilds the cable plan and checks that each line's sections and pieces
    /// fall where the marks put them.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_P179")]
    public void SelfTestP179()
    {
        var doc = Doc;
        var ctx = new DatabaseHolderIs { db = doc.Database };
        var r = new System.Text.StringBuilder();
        try
        {
            var planner = new LayingPlanner();
            planner.Settings = ProjectSettings.Load(ctx.db);
            // TrenchSections is switched on and saved into the drawing before any marks are
            // written, so the planner and the later CableLayout.Plan both run with it; the setting
            // stays in the drawing afterwards.
            planner.Settings.TrenchSections = true;
            planner.Settings.Save(ctx.db);

            var issues = new List<string>();
            // Indexing [0] throws when no line is found at that offset, which ends the test
            // through the catch with the exception in the report.
            var aOverlap = planner.SelectLinesAtOffset(-180, ref ctx)[0];
            // The main line is stored on the planner rather than a local, and the same id is used
            // for the section-count check below.
            planner.LineId = planner.SelectLinesAtOffset(-190, ref ctx)[0];
            var cClear = planner.SelectLinesAtOffset(-200, ref ctx)[0];
            var leaderSplit = planner.SelectLinesAtOffset(-210, ref ctx);
            var micro = planner.SelectLinesAtOffset(-220, ref ctx)[0];
            var noBury = planner.SelectLinesAtOffset(-230, ref ctx);
            planner.WriteLayingMarks(aOverlap, new[] { (0.4, 8.0) }, ref ctx);
            planner.WriteLayingMarks(micro, new[] { (0.03, 8.0) }, ref ctx);
            planner.WriteLayingMarks(planner.LineId, new[] { (CoaxialDupM, 30.0) }, ref ctx);
            planner.WriteLayingMarks(cClear, new[] { (55.0, 59.5) }, ref ctx);
            // The lead run is described and layers synced before the second leader line gets
            // marks, so its marks are written against the regenerated trench.
            DescribeLeadRun(ctx.db, planner.Settings, leaderSplit.ToList(), leaderSplit[0]);
            SyncDrawingLayers(ctx.db, planner.Settings);
            planner.WriteLayingMarks(leaderSplit[1], new[] { (CoaxialDupM, 30.0) }, ref ctx);
            SyncDrawingLayers(ctx.db, planner.Settings);
            DescribeLeadRun(ctx.db, planner.Settings, noBury.ToList(), noBury[0]);
            SyncDrawingLayers(ctx.db, planner.Settings);
            // Both lines with no bury depth get the same 0–3 range so they can share one trench;
            // the sync after them is needed before the plan is read.
            planner.WriteLayingMarks(noBury[0], new[] { (0.0, 3.0) }, ref ctx);
            planner.WriteLayingMarks(noBury[1], new[] { (0.0, 3.0) }, ref ctx);
            SyncDrawingLayers(ctx.db, planner.Settings);

            // One transaction covers building the plan and every check, so all checks read the
            // same plan snapshot.
            using (var tr = ctx.db.TransactionManager.StartTransaction())
            {
                var checker = new PlanChecker2();
                checker.plan = CableLayout.Plan(ctx.db, tr, planner.Settings);
                r.AppendLine(
                    $"{DiagTestLine.Status}{checker.JoinPieceLabels(aOverlap)}{DiagTestLine.PieceSeparator}{checker.JoinSectionNames(aOverlap)}");
                // The overlap line was marked 0.4–8.0 but is accepted anywhere in 0–8, and its
                // first piece must be of the mechanical kind.
                if (!checker.AllSectionsInRange(aOverlap, 0.0, 8.0) ||
                    checker.plan.Layout[aOverlap].Pieces[0].Laying.Kind != DiagTestLine.MechanicalKind)
                    issues.Add(DiagTestLine.OverlapIssue);
                r.AppendLine(
                    $"{DiagTestLine.StatusTwo}{checker.JoinPieceLabels(micro)}{DiagTestLine.PieceSeparator}{checker.JoinSectionNames(micro)}");
                // A 0.03 start must come out as a piece starting at 0 (within 1e-9) and ending at
                // 8 (within 1e-6), so the tiny gap is absorbed rather than left as its own piece.
                if (checker.plan.Layout[micro].Pieces[0].FromM > 1e-9 ||
                    checker.plan.Layout[micro].Pieces[0].ToM < 7.999999 ||
                    checker.plan.Layout[micro].Pieces[0].Laying.Kind != DiagTestLine.MechanicalKind)
                    issues.Add(DiagTestLine.MicroIssue);
                r.AppendLine(
                    $"{DiagTestLine.StatusThree}{checker.JoinPieceLabels(planner.LineId)}{DiagTestLine.PieceSeparator}{checker.JoinSectionNames(planner.LineId)}");
                // Besides the range check, exactly two plan sections must belong to this line.
                if (!checker.AllSectionsInRange(planner.LineId, CoaxialDupM, 30.0) ||
                    checker.plan.Sections.Count(planner.IsSectionOfLine) != 2)
                    issues.Add(DiagTestLine.BottomIssue);
                r.AppendLine(
                    $"{DiagTestLine.StatusFour}{checker.JoinPieceLabels(cClear)}{DiagTestLine.PieceSeparator}{checker.JoinSectionNames(cClear)}");
                // Marks were 55–59.5 but the accepted range is 55–60, leaving half a metre of
                // slack at the end.
                if (!checker.AllSectionsInRange(cClear, 55.0, 60.0))
                    issues.Add(DiagTestLine.ClearIssue);
                var aSplit = leaderSplit[1];
                // The trench is taken from the lead line's first shared entry; null when the lead
                // shares nothing, which is reported as a split issue below.
                var split = checker.plan.Layout[leaderSplit[0]].Shared.FirstOrDefault()?.Trench;
                // The trench handle, or "none", is set on the checker before its IsTrenchInRange
                // predicate filters the segments.
                checker.TrenchId = split != null ? CableLayout.HandleOf(split.Id) : "none";
                var bSegs = checker.plan.Segments.Where(checker.IsTrenchInRange).ToList();
                r.AppendLine(
                    $"{DiagTestLine.StatusFive}{checker.JoinPieceLabels(aSplit)}{DiagTestLine.PieceSeparator}{checker.JoinSectionNames(aSplit)}{DiagTestLine.SegmentsLabel}{string.Join(DiagTestLine.ListSeparator, bSegs.Select(DelegateCache.Instance.FormatSegment))}");
                checker.bName = checker.plan.Line(aSplit)?.Name ?? "<null>";
                // The split passes only when a trench exists, it has segments, none of those
                // segments carries cable, and the second line's sections stay within 0–60.
                if (split == null || bSegs.Count == 0 || bSegs.Any(checker.SegmentHasCable) ||
                    !checker.AllSectionsInRange(aSplit, 0.0, 60.0))
                    issues.Add(DiagTestLine.SplitIssue);
                checker.Trench10 = checker.plan.Layout[noBury[0]].Shared.FirstOrDefault()?.Trench;
                // With no trench the list is empty and the count zero so the report line still
                // prints; the null trench is flagged as a gap issue just after.
                var closuresByThread = checker.Trench10 == null
                    ? new List<TkSection>()
                    : checker.plan.Sections.Where(checker.IsSectionInTrench).ToList();
                var erpWithGap = checker.Trench10 == null
                    ? 0
                    : checker.plan.Segments.Count(checker.IsEmptyTrenchSegment);
                r.AppendLine(
                    $"{DiagTestLine.StatusSix}{string.Join(";", closuresByThread.Select(DelegateCache.Instance.FormatSectionSpan))}{DiagTestLine.ErpLabel}{erpWithGap}");
                if (checker.Trench10 == null || erpWithGap > 0 ||
                    closuresByThread.Any(DelegateCache.Instance.IsShallowSection))
                    issues.Add(DiagTestLine.GapIssue);
                tr.Commit();
            }

            // Throwing here routes all collected issues, joined with the list separator, into the
            // catch's failure line.
            if (issues.Count > 0)
                throw new InvalidOperationException(string.Join(DiagTestLine.ListSeparator, issues));
            r.AppendLine(DiagTestLine.Status);
        }
        catch (Exception ex)
        {
            r.AppendLine(DiagTestLine.StatusSeven + ex);
        }

        // The file is overwritten each run; UTF8Encoding(true) writes a byte-order mark.
        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(DiagTestLine.TmpKey) ?? Path.GetTempPath(),
                DiagTestLine.FileName),
            r.ToString(), new System.Text.UTF8Encoding(true));
        // The message chosen depends only on whether the report text contains DiagTestLine.Status.
        doc.Editor.WriteMessage(DiagTestLine.StatusEight + (r.ToString().Contains(DiagTestLine.Status)
            ? DiagTestLine.StatusNine
            : DiagTestLine.StatusTen) + DiagTestLine.StatusEleven);
    }

    /// <summary>
    /// Builds a report, then times two consecutive SyncDrawingLayers calls, the first as cold and
    /// the second as warm, builds a second report, and writes both timings in seconds to three
    /// decimals.
    /// </summary>
    [CommandMethod("NZ_DIAG_P180")]
    public void DiagP180()
    {
        var doc = Doc;
        var ctx = new DatabaseContext3 { db = doc.Database };
        var r = new System.Text.StringBuilder();
        try
        {
            var runner = new DiagRunner();
            runner.Settings = ProjectSettings.Load(ctx.db);
            // The report name comes from an environment variable, defaulting to a fixed stem.
            runner.tkName = Environment.GetEnvironmentVariable(DiagTestLine.ReportFileEnv) ?? DiagTestLine.FileStem;
            r.AppendLine(runner.BuildReport(DiagTestLine.ScenarioName, ref ctx));
            var sw = Stopwatch.StartNew();
            SyncDrawingLayers(ctx.db, runner.Settings);
            var cold = sw.Elapsed.TotalSeconds;
            // Restart zeroes the stopwatch so the warm figure covers only the second sync.
            sw.Restart();
            SyncDrawingLayers(ctx.db, runner.Settings);
            var warm = sw.Elapsed.TotalSeconds;
            r.AppendLine(runner.BuildReport(DiagTestLine.ScenarioTwoName, ref ctx));
            r.AppendLine(
                $"{DiagTestLine.ReportColdSeconds}{cold:F3}{DiagTestLine.ReportWarmSeconds}{warm:F3}{DiagTestLine.Ln}");
            r.AppendLine(DiagTestLine.Status);
        }
        catch (Exception ex)
        {
            r.AppendLine(DiagTestLine.StatusSeven + ex);
        }

        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(DiagTestLine.TmpKey) ?? Path.GetTempPath(),
                DiagTestLine.ReportFile),
            r.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(DiagTestLine.ReportDone);
    }

    /// <summary>
    /// Forces a wrong draw order, then checks that syncing layers repairs it, that a newly created
    /// line is handled, and that a trench joining two lines ends up between the baseline and those
    /// lines.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_P180")]
    public void SelfTestP180()
    {
        var doc = Doc;
        var ctx = new DatabaseHolderIx { db = doc.Database };
        var r = new System.Text.StringBuilder();
        try
        {
            var rig = new OrderTestRig();
            var issues = new List<string>();
            rig.Settings = ProjectSettings.Load(ctx.db);
            rig.Settings.TrenchSections = true;
            rig.Settings.Save(ctx.db);
            SyncDrawingLayers(ctx.db, rig.Settings);
            // Two wide polylines at offsets -990 and -1000 serve as the bottom and top reference
            // lines for counting.
            var baseLine = CreateWidePolyline(-990, ref ctx);
            var topLine = CreateWidePolyline(-1000, ref ctx);

            using (var tr = ctx.db.TransactionManager.StartTransaction())
            {
                // Any stored entry under the order key is removed first, so the run starts without
                // it.
                var named = (DBDictionary)tr.GetObject(ctx.db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (named.Contains(DiagTestLine.OrderDictKey))
                    named.Remove(DiagTestLine.OrderDictKey);
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db),
                    OpenMode.ForRead);
                var drawOrder = (DrawOrderTable)tr.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
                var trenchIds = CableLayout.AllTrenches(ctx.db, tr, rig.Settings)
                    .Where(DelegateCache.Instance.HasMembers2)
                    .Select(DelegateCache.Instance.GetTrenchId)
                    .ToArray();
                // Order matters: the baseline goes to the bottom first, then trenches are pushed
                // below it, leaving them under the baseline; finally the top line goes above
                // everything.
                drawOrder.MoveToBottom(new ObjectIdCollection { baseLine });
                // An empty id collection is skipped rather than passed to MoveToBottom.
                if (trenchIds.Length != 0)
                    drawOrder.MoveToBottom(new ObjectIdCollection(trenchIds));
                drawOrder.MoveToTop(new ObjectIdCollection { topLine });
                tr.Commit();
            }

            // Before the sync the misordered counts in Item2 and Item4 must be nonzero, and after
            // it Item2, Item3 and Item4 must all be zero.
            var before = rig.CountBetween(topLine, baseLine, ref ctx);
            SyncDrawingLayers(ctx.db, rig.Settings);
            var after = rig.CountBetween(topLine, baseLine, ref ctx);
            r.AppendLine(
                $"{DiagTestLine.OrderStatus}{before.Item1}{DiagTestLine.OrderField}{before.Item2}{DiagTestLine.OrderArrow}{after.Item2}{DiagTestLine.OrderFieldTwo}{before.Item3}{DiagTestLine.OrderArrow}{after.Item3}{DiagTestLine.OrderField}{before.Item4}{DiagTestLine.OrderArrow}{after.Item4}");
            if (before.Item2 == 0 || before.Item4 == 0 || after.Item2 != 0 || after.Item3 != 0 || after.Item4 != 0)
                issues.Add(DiagTestLine.OrderIssue);

            // A line created after the first sync must, after another sync, have all of its Item1
            // count reported in Item2.
            var newLine = CreateWidePolyline(-1010, ref ctx);
            SyncDrawingLayers(ctx.db, rig.Settings);
            var fresh = rig.CountBetween(newLine, baseLine, ref ctx);
            r.AppendLine(
                $"{DiagTestLine.NewLineStatus}{fresh.Item2}{DiagTestLine.NewLineOf}{fresh.Item1}{DiagTestLine.NewLineTail}");
            if (fresh.Item2 != fresh.Item1)
                issues.Add(DiagTestLine.NewLineIssue);

            // The transaction is stored on the filter and disposed by the using block, even when
            // the count check below throws.
            var filter = new BaselineLineFilter { CounterOwner = rig };
            filter.Transaction = ctx.db.TransactionManager.StartTransaction();
            using (filter.Transaction)
            {
                // Lines near the baseline are ordered by handle value, so the first two by handle
                // become the pair to connect.
                var lineIds = CableLayout.AllLines(ctx.db, filter.Transaction)
                    .Where(filter.IsNearBaseline)
                    .OrderBy(DelegateCache.Instance.GetHandleValue2)
                    .Select(DelegateCache.Instance.GetObjectId)
                    .ToList();
                filter.Transaction.Commit();
                if (lineIds.Count < 2)
                    throw new InvalidOperationException(DiagTestLine.TooFewLines);
                filter.CounterOwner.FirstId = lineIds[0];
                filter.CounterOwner.SecondId = lineIds[1];
            }

            // The connection call is made with false and 1.0 as its last two arguments, and layers
            // are synced before draw order is read back.
            var connection = DescribeLineConnection(ctx.db, rig.Settings, rig.FirstId, rig.SecondId, false, 1.0);
            SyncDrawingLayers(ctx.db, rig.Settings);
            using (var tr = ctx.db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db),
                    OpenMode.ForRead);
                // GetFullDrawOrder lists objects from first drawn to last, so a lower index is
                // further down; IndexOf gives -1 for anything not found.
                var order = ((DrawOrderTable)tr.GetObject(ms.DrawOrderTableId, OpenMode.ForRead))
                    .GetFullDrawOrder(0).Cast<ObjectId>().ToList();
                var trench = CableLayout.AllTrenches(ctx.db, tr, rig.Settings).FirstOrDefault(rig.SpansBoth);
                var trenchIndex = trench == null ? -1 : order.IndexOf(trench.Id);
                var firstIndex = order.IndexOf(rig.FirstId);
                var secondIndex = order.IndexOf(rig.SecondId);
                var baseIndex = order.IndexOf(baseLine);
                r.AppendLine(
                    $"{DiagTestLine.DrawOrderStatus}{trenchIndex}{DiagTestLine.DrawOrderFirst}{firstIndex}{DiagTestLine.DrawOrderSecond}{secondIndex}{DiagTestLine.DrawOrderBase}{baseIndex}{DiagTestLine.DrawOrderConnection}{connection}{DiagTestLine.DrawOrderTail}");
                if (trench == null || trenchIndex > Math.Min(firstIndex, secondIndex) || trenchIndex < baseIndex)
                    issues.Add(DiagTestLine.DrawOrderIssue);
                tr.Commit();
            }

            if (issues.Count > 0)
                throw new InvalidOperationException(string.Join(DiagTestLine.ListSeparator, issues));
            r.AppendLine(DiagTestLine.Status);
        }
        catch (Exception ex)
        {
            r.AppendLine(DiagTestLine.StatusSeven + ex);
        }

        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(DiagTestLine.TmpKey) ?? Path.GetTempPath(),
                DiagTestLine.OrderFile),
            r.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(DiagTestLine.OrderDone + (r.ToString().Contains(DiagTestLine.Status)
            ? DiagTestLine.StatusNine
            : DiagTestLine.StatusTen) + DiagTestLine.StatusEleven);
    }

    /// <summary>
    /// Every record starts at row 1, and ToDictionary throws on duplicate records. For a record
    /// with a reserve id whose partner is found in the list, the one whose name sorts later under
    /// NaturalComparer gets row 2; if the comparer puts K10 after K2, then in a K2/K10 pair K10 is
    /// row 2.
    /// </summary>
    internal static Dictionary<KlLineRecord, int> BuildInstallationRows(IReadOnlyList<KlLineRecord> kls)
    {
        var result = kls.ToDictionary(x => x, DelegateCache.Instance.GetConstantOne);
        var cmp = NaturalComparer.Instance;
        // Set once any reserve pair is found; the prefix rule below applies only when the list
        // holds no pairs at all.
        var winnerOwned = false;
        foreach (var kl in kls)
        {
            var reserve = new LineRef { Line27 = kl };
            KlLineRecord bckRecord = null;
            if (!kl.ReserveId.IsNull)
            {
                bckRecord = kls.FirstOrDefault(reserve.IsOtherReserve);
                if (bckRecord != null)
                {
                    winnerOwned = true;
                    if (cmp.Compare(kl.Name, bckRecord.Name) > 0)
                        result[kl] = 2;
                }
            }
        }

        // Without pairs, names starting with the shallow prefix (ordinal match) go to row 2 and
        // all others stay at 1.
        if (!winnerOwned)
            foreach (var kl in kls)
                if (kl.Name.StartsWith(SelfTestWriters.ShallowPrefix, StringComparison.Ordinal))
                    result[kl] = 2;
        return result;
    }
}
