/*
 * Builds a text report on the cable trench layout of the active drawing when running in console
 * mode, and otherwise opens the tidy window. RunTrenchReport first needs a meters-per-unit setting
 * and at least one line or trench. In console mode it builds and applies tidy rows, then runs
 * label and section syncs inside outer transactions that are aborted, appending each stage's
 * findings to one list of strings. The shared collectors TidySkipLog and CableLayout.TkLog are set
 * to a fresh list just before the calls that fill them and reset to null afterwards. A second
 * apply-and-verify pass runs only when a system variable holds one of two values, and the
 * collected lines go to SaveReportFile at the end.
 */
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using FontStyle = System.Drawing.FontStyle;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private void RunTrenchReport()
    {
        Database db = Doc.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        // The builder carries the database, the settings and later the candidate rows, so its
        // instance methods can serve as LINQ predicates and text builders further down.
        RowVisibilityBuilder builder = new RowVisibilityBuilder { DrawingDb = db, Settings = s };
        // When EnsureMetersPerUnit returns false the command stops before any transaction is
        // started.
        if (!EnsureMetersPerUnit(s))
        {
            return;
        }

        bool hasChains;
        // This read-only transaction only checks whether any cable line or trench exists; it is
        // committed because nothing was changed.
        using (Transaction tA = db.TransactionManager.StartTransaction())
        {
            hasChains = CableLayout.AllLines(db, tA).Count > 0 || CableLayout.AllTrenches(db, tA, s).Count > 0;
            tA.Commit();
        }

        if (!hasChains)
        {
            Report(StringTable.Text6114());
            return;
        }

        if (App.IsConsole)
        {
            var sw = Stopwatch.StartNew();
            // TidySkipLog gets a new list just for this call to BuildTidyItems; the reference is
            // kept in skipLog and the field is set back to null, so later writers start from null
            // until it is reset.
            TidySkipLog = [];
            builder.cand = BuildTidyItems(db, s);
            // This is the time spent building the tidy items; the second figure in the header is
            // the elapsed total minus this, which covers TotalTrenchLength and ApplyRows.
            var tTidyOptimize = sw.ElapsedMilliseconds;
            var skipLog = TidySkipLog;
            TidySkipLog = null;
            var totalLength = TotalTrenchLength(db, s);
            // Only rows accepted by IsSectionWithinLimit are applied, but the report below still
            // lists every candidate row.
            ApplyRows(db, s, builder.cand.Where(DelegateCache.Instance.IsSectionWithinLimit), totalLength);
            List<string> report = [$"{StringTable.Text7076()}{App.Num(totalLength, StringTable.Text1718())}{StringTable.Text7077()}{tTidyOptimize}{StringTable.Text7078()}{sw.ElapsedMilliseconds - tTidyOptimize}{StringTable.Text3918()}"];
            report.AddRange(builder.cand.Select(DelegateCache.Instance.DescribeRow));
            report.AddRange(skipLog.Select(DelegateCache.Instance.PrependFirstLabel));
            using (Transaction tD = db.TransactionManager.StartTransaction())
            {
                // The holder keeps the plan so that HasUnlinkedMembers can read it when Where
                // calls it for each trench.
                PlanHolder3 holder = new PlanHolder3();
                holder.plan = CableLayout.Plan(db, tD, s);
                report.Add(StringTable.Text7079() + string.Join(StringTable.Text525(), ReadTrenchNames(db, s)));
                foreach (TrenchRecord t in holder.plan.Trenches.Where(holder.HasUnlinkedMembers))
                {
                    TrenchScope scope = new TrenchScope();
                    scope.Trench6 = t;
                    foreach (ObjectId m in scope.Trench6.Members)
                    {
                        // A member missing from plan.Layout gives null here, and the next line
                        // swaps that for an empty sequence, so the member still gets a report line
                        // with an empty span list.
                        IEnumerable<string> bp = holder.plan.Layout.TryGetValue(m, out LineLayout x) ? x.Shared.Where(scope.MatchesTrench).Select(DelegateCache.Instance.DescribeSpan) : null;
                        bp ??= [];
                        // Unused and Doubled are keyed by the pair (member id, trench id), so one
                        // line can be flagged for one trench and not for another.
                        report.Add($"{StringTable.Text1341()}{CableLayout.HandleOf(scope.Trench6.Id)}{StringTable.GetString53()}{holder.plan.Line(m)?.Name}{StringTable.Text7080()}{string.Join(StringTable.GetString53(), bp)}{StringTable.Text7081()}{holder.plan.Unused.Contains((m, scope.Trench6.Id))}{StringTable.Text7082()}{holder.plan.Doubled.Contains((m, scope.Trench6.Id))}");
                    }
                    foreach (var sg in holder.plan.Segments.Where(scope.MatchesTrenchId))
                    {
                        report.Add($"{StringTable.Text1341()}{CableLayout.HandleOf(scope.Trench6.Id)}{StringTable.Text7083()}{sg.Title}{StringTable.Text5751()}{App.Num(sg.FromM, StringTable.Text1718())}{StringTable.Text2035()}{App.Num(sg.ToM, StringTable.Text1718())}{StringTable.Text7084()}{sg.Cables.Count}");
                    }
                }

                // Duplicate warnings are removed before filtering, so each matching text appears
                // once.
                foreach (string p in holder.plan.Warnings.Distinct().Where(DelegateCache.Instance.ContainsAnyMarker3))
                {
                    report.Add(StringTable.Text7085() + p);
                }

                report.AddRange(DescribeTrenches(holder.plan, StringTable.Text1341(), false));
                tD.Commit();
            }

            // Dry run: tTk is nested in tTkDry, so aborting tTkDry rolls back the labels that
            // SyncTkLabels committed, and only the count and log remain in the report.
            using (Transaction tTkDry = db.TransactionManager.StartTransaction())
            {
                CableLayout.TkLog = [];
                using (Transaction tTk = db.TransactionManager.StartTransaction())
                {
                    int tkInsDry = CableLayout.SyncTkLabels(db, tTk, s, CableLayout.Plan(db, tTk, s));
                    report.Add($"{StringTable.Text7086()}{tkInsDry}{StringTable.Text2250()}");
                    tTk.Commit();
                }

                report.AddRange(CableLayout.TkLog.Select(DelegateCache.Instance.PrependSecondLabel));
                CableLayout.TkLog = null;
                tTkDry.Abort();
            }

            using (Transaction tTkDry = db.TransactionManager.StartTransaction())
            {
                using (Transaction tD = db.TransactionManager.StartTransaction())
                {
                    // Section descriptions are taken before and after Sync inside the same
                    // transaction, and tD is aborted afterwards, so Sync changes nothing in the
                    // drawing.
                    List<string> before = CableLayout.Plan(db, tD, s).Sections.Select(DelegateCache.Instance.DescribeSection2).ToList();
                    CableLayout.TkLog = [];
                    List<string> syncNotes = CableLayout.Sync(db, tD, s);
                    report.Add($"{StringTable.Text7087()}{CableLayout.TkLog.Count}");
                    CableLayout.TkLog = null;
                    List<string> after = CableLayout.Plan(db, tD, s).Sections.Select(DelegateCache.Instance.SectionLabel).ToList();
                    report.Add(StringTable.Text7088() + string.Join(StringTable.Text1377(), syncNotes));
                    // Except compares the strings, so this line lists entries present only before
                    // Sync, and the next line lists entries present only after it.
                    report.Add(StringTable.Text7089() + string.Join(StringTable.GetString53(), before.Except(after)));
                    report.Add(StringTable.Text7090() + string.Join(StringTable.GetString53(), after.Except(before)));
                    tD.Abort();
                }
                NumberedPrefixer prefixer = new NumberedPrefixer();
                // The label sync runs twice in a row inside tTkDry, so the second pass counts
                // insertions against a drawing that already holds the first pass's labels; the
                // prefixer tags each log line with its pass number.
                for (prefixer.Index = 1; prefixer.Index <= 2; prefixer.Index++)
                {
                    SyncDrawingLayers(db, s);
                    CableLayout.TkLog = [];
                    using (Transaction tTk = db.TransactionManager.StartTransaction())
                    {
                        int tkIns = CableLayout.SyncTkLabels(db, tTk, s, CableLayout.Plan(db, tTk, s));
                        report.Add($"{StringTable.Text7091()}{prefixer.Index}{StringTable.Text7092()}{tkIns}");
                        tTk.Commit();
                    }

                    report.AddRange(CableLayout.TkLog.Select(prefixer.Prefix));
                    CableLayout.TkLog = null;
                }

                // Aborting the outer transaction undoes what both passes committed through their
                // nested tTk transactions.
                tTkDry.Abort();
            }

            using (Transaction tD = db.TransactionManager.StartTransaction())
            {
                report.AddRange(CableLayout.Checks(db, tD, s).Rows.Where(DelegateCache.Instance.IsMarkedSection).Select(DelegateCache.Instance.JoinFieldsOneThree));
                tD.Commit();
            }
            using (Transaction tD = db.TransactionManager.StartTransaction())
            {
                var wd = db.Ucsname;
                // An unset UCS id gives a fixed text instead of opening a UcsTableRecord.
                string ucs = wd.IsNull ? StringTable.Text7093() : ((UcsTableRecord)tD.GetObject(db.Ucsname, OpenMode.ForRead)).Name;
                report.Add($"{StringTable.Text7094()}{ToDegrees(DrawingMath.GetViewAngle(db))}{StringTable.Text7095()}{db.Ucsxdir}{StringTable.Text7096()}{ucs}{StringTable.Text7097()}{db.TileMode}");
                int nShow = 0;
                foreach (ObjectId id in (BlockTableRecord)tD.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    // Entities are filtered by DXF class name before being opened, so only objects
                    // of that class are opened as MText.
                    if (id.ObjectClass.DxfName != StringTable.Text5047())
                    {
                        continue;
                    }

                    var mt = (MText)tD.GetObject(id, OpenMode.ForRead);
                    Dictionary<string, string> m = NzStore.Read(tD, mt);
                    // Labels with no stored data return null here, the comparison fails, and they
                    // are skipped.
                    if (m?.GetValueOrDefault(StringTable.Text1397()) != StringTable.Text4283())
                    {
                        continue;
                    }

                    // The stored angle is read with the invariant culture; a missing or unparsable
                    // value gives a fixed placeholder text instead of a number.
                    string meta = m.GetValueOrDefault(StringTable.Text4284()) is { } topAng && double.TryParse(topAng, NumberStyles.Float, CultureInfo.InvariantCulture, out double ta) ? ToDegrees(ta).ToString(CultureInfo.InvariantCulture) : StringTable.Text522();
                    nShow++;
                    // When labels are not meant to run along the line, a label is reported if it
                    // is not parallel to the view angle. For example, text at 90° in a 0° view has
                    // a sine of 1 and is reported, while text at 180° has a sine of about 0 and
                    // passes.
                    if (!s.TkAlong && Math.Abs(Math.Sin(DrawingMath.GetTextAngle(mt) - DrawingMath.GetViewAngle(db))) > 1e-6)
                    {
                        report.Add($"{StringTable.Text7098()}{mt.Text}{StringTable.GetString53()}{CableLayout.HandleOf(id)}{StringTable.Text7099()}{ToDegrees(DrawingMath.GetTextAngle(mt))}{StringTable.Text7100()}{ToDegrees(mt.Rotation)}{StringTable.Text7101()}{meta}");
                    }
                }

                report.Add(s.TkAlong ? $"{StringTable.Text7102()}{nShow}{StringTable.Text7104()}" : $"{StringTable.Text7102()}{nShow}{StringTable.Text7103()}");
                tD.Commit();
            }
            // A missing or non-string system variable falls back to a fixed string, which then
            // decides whether the apply-and-verify pass below runs.
            builder.users1 = AcadApp.GetSystemVariable(StringTable.Text7105()) as string ?? StringTable.GetString30();
            if (builder.users1 == StringTable.Text7106() || builder.users1 == StringTable.Text7107())
            {
                // Each visible candidate row is marked as checked before the layout names are
                // collected and the sheets are classified.
                foreach (RowEntry c in builder.cand.Where(builder.IsVisibleRow))
                {
                    c.Row.Checked = true;
                }

                List<string> before = CollectLayoutNames(db, s, builder.BuildText).Item1;
                report.Add($"{StringTable.Text2099()}{before.Count}{StringTable.Text2243()}" + string.Join(StringTable.Text1377(), before));
                // Snapshots taken before and after ClassifySheets are compared, so the next report
                // line lists only what that call changed.
                var snapshot = CaptureSnapshot(db, s, true);
                report.Add(StringTable.Text7108() + ClassifySheets(db, s, builder.cand));
                List<string> mid = DescribeChanges(snapshot, CaptureSnapshot(db, s, true));
                report.Add(StringTable.Text2103() + (mid.Count == 0 ? StringTable.Text520() : StringTable.Text7109() + string.Join(StringTable.Text1377(), mid)));
                // The expected total is the length measured before any change plus the summed
                // deltas of the checked rows; it is printed next to the freshly measured total so
                // the two can be compared.
                report.Add($"{StringTable.Text7110()}{ListUnusedItems(db, s)}{StringTable.Text7111()}{App.Num(TotalTrenchLength(db, s), StringTable.Text1718())}{StringTable.Text7112()}{App.Num(totalLength + builder.cand.Where(DelegateCache.Instance.HasCheckedDelta).Sum(c => DelegateCache.Instance.GetDeltaM3(c)), StringTable.Text1718())}{StringTable.Text7113()}");
                TidySkipLog = [];
                // The rows are rebuilt because ClassifySheets may have changed the drawing since
                // builder.cand was built.
                List<RowEntry> rows = BuildTidyItems(db, s);
                double rowsLength = TotalTrenchLength(db, s);
                ApplyRows(db, s, rows.Where(DelegateCache.Instance.HasKeyPrefix), rowsLength);
                report.AddRange(rows.Where(DelegateCache.Instance.IsSectionInRange).Select(DelegateCache.Instance.FormatRowLine));
                foreach (RowEntry entry in rows.Where(DelegateCache.Instance.HasKeyPrefixMatch))
                {
                    CandidateScope candidate = new CandidateScope();
                    candidate.Candidate = entry;
                    using Transaction tSnap = db.TransactionManager.StartTransaction();
                    string snap;
                    using (Transaction tPl = db.TransactionManager.StartTransaction())
                    {
                        LinePieceLabeler labeler = new LinePieceLabeler();
                        labeler.Plan = CableLayout.Plan(db, tPl, s);
                        report.Add(StringTable.Text7114() + string.Join(StringTable.Text525(), labeler.Plan.Trenches.Where(candidate.HasShownMember).Select(labeler.DescribeTrench)));
                        foreach (ObjectId id in candidate.Candidate.Show)
                        {
                            if (labeler.Plan.Layout.TryGetValue(id, out LineLayout layout))
                            {
                                report.Add($"{StringTable.Text1341()}{labeler.Plan.Line(id)?.Name}{StringTable.GetString53()}{App.Num(layout.LengthM, StringTable.Text1718())}{StringTable.Text2108()}" + string.Join(StringTable.GetString53(), layout.Pieces.Select(labeler.Describe)));
                            }
                        }

                        tPl.Commit();
                    }

                    // The trench report for the candidate's shown objects is built between two
                    // plan reads, and the layers are synced before the second read.
                    snap = BuildTrenchReport(db, s, candidate.Candidate.Show, false);
                    SyncDrawingLayers(db, s);
                    using (Transaction tPl = db.TransactionManager.StartTransaction())
                    {
                        CheckPlanScope check = new CheckPlanScope();
                        check.Plan = CableLayout.Plan(db, tPl, s);
                        report.Add($"{StringTable.Text7115()}{candidate.Candidate.Row.What}{StringTable.Text7116()}{snap}{StringTable.Text7117()}" + string.Join(StringTable.Text525(), check.Plan.Trenches.Where(candidate.HasShownMemberCheck).Select(check.Describe)));
                        tPl.Commit();
                    }

                    tSnap.Abort();
                }

                report.AddRange(TidySkipLog.Select(DelegateCache.Instance.PrependThirdLabel));
                TidySkipLog = null;
                using (Transaction tDisk = db.TransactionManager.StartTransaction())
                {
                    report.AddRange(CableLayout.Checks(db, tDisk, s).Rows.Where(DelegateCache.Instance.IsOtherKind).Select(DelegateCache.Instance.JoinRowFields2));
                    tDisk.Commit();
                }

                report.Add(StringTable.Text7118() + string.Join(StringTable.Text525(), ReadTrenchNames(db, s)));
                using (Transaction tD = db.TransactionManager.StartTransaction())
                {
                    FreeSegmentFilter free = new FreeSegmentFilter();
                    // The check rows are read before the plan is built, and both come from the
                    // same transaction.
                    List<string[]> checkRows = CableLayout.Checks(db, tD, s).Rows;
                    free.Plan = CableLayout.Plan(db, tD, s);
                    {
                        List<string> segs = free.Plan.Segments.Where(free.IsFreeSegment).Select(DelegateCache.Instance.DescribeSegment).ToList();
                        report.Add($"{StringTable.Text7119()}{checkRows.Count(DelegateCache.Instance.IsMatchingPair)}{StringTable.Text7120()}{segs.Count}{StringTable.Text1342()}{string.Join(StringTable.Text525(), segs)}{StringTable.Text7121()}{CableLayout.PlanTrenchGaps(free.Plan).Count(DelegateCache.Instance.HasSpans)}");
                        report.AddRange(DescribeTrenches(free.Plan, StringTable.Text7122(), true));
                    }
                    double grid = DrawingMath.GetViewAngle(db);
                    int nBlk = 0, nOff = 0, nTpOff = 0;
                    foreach (ObjectId id in (BlockTableRecord)tD.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (id.ObjectClass.DxfName != StringTable.Text5047() || tD.GetObject(id, OpenMode.ForRead) is not MText label)
                        {
                            continue;
                        }

                        Dictionary<string, string> m = NzStore.Read(tD, label);
                        if (m?.GetValueOrDefault(StringTable.Text1397()) != StringTable.Text4283())
                        {
                            continue;
                        }

                        nBlk++;
                        // The difference between the text angle and the grid angle is brought into
                        // the range (-π, π]. For example, text at 350° on a 0° grid gives about
                        // 6.11 rad, and subtracting 2π leaves -10°.
                        double d = DrawingMath.GetTextAngle(label) - grid;
                        while (d > Math.PI)
                        {
                            d -= 2 * Math.PI;
                        }

                        while (d <= -Math.PI)
                        {
                            d += 2 * Math.PI;
                        }

                        // Labels whose normalized offset falls outside this fixed window are
                        // counted as off-grid. A label turned 180° from the grid has d = π, which
                        // is above the upper bound, so it is counted.
                        if (d is > 1.5882506193148398 or < -1.5533440342749532)
                        {
                            nOff++;
                            report.Add($"{StringTable.Text7123()}{label.Text}{StringTable.GetString53()}{CableLayout.HandleOf(id)}{StringTable.Text1344()}{(DrawingMath.GetTextAngle(label) * 180 / Math.PI).ToString(StringTable.Text514())}{StringTable.Text7124()}{(grid * 180 / Math.PI).ToString(StringTable.Text514())}{StringTable.Text3504()}");
                        }
                        ObjectId lid = NzStore.ReadLink(tD, label);
                        if (!lid.IsNull && !lid.IsErased && tD.GetObject(lid, OpenMode.ForRead) is Polyline lin)
                        {
                            // The stored position is split on ';' and is used only when it has
                            // exactly three parts; fields 1 and 2 are meters and are divided by
                            // meters-per-unit to give drawing units. Any other shape falls back to
                            // the label's insertion point.
                            string[] p = (NzStore.Read(tD, label)?.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30()).Split(';');
                            // A missing meters-per-unit value is treated as 1.0, so the stored
                            // coordinates are then used unchanged.
                            double mpu = s.MetersPerUnit ?? 1.0;
                            Point3d tkPt = p.Length == 3 && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double px) && double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double py) ? new Point3d(px / mpu, py / mpu, lin.Elevation) : label.Location;
                            Point3d q = lin.GetClosestPointTo(tkPt, false);
                            double expA = CableLayout.TkAngle(lin, q, grid, s);
                            // A label counts as wrong against its line when it is not parallel to
                            // the expected angle (sine above 1e-3) or when it points the opposite
                            // way (cosine below 0). Text at 180° from the expected angle passes
                            // the sine test but fails the cosine test.
                            if (Math.Abs(Math.Sin(DrawingMath.GetTextAngle(label) - expA)) > 1e-3 || Math.Cos(DrawingMath.GetTextAngle(label) - expA) < 0)
                            {
                                nTpOff++;
                                // dA records whether the stored angle also differs from the
                                // current text angle, which separates a rotated label from stale
                                // stored data.
                                bool dA = double.TryParse(NzStore.Read(tD, label)?.GetValueOrDefault(StringTable.Text4284()), NumberStyles.Float, CultureInfo.InvariantCulture, out double ta) && Math.Abs(Math.Sin(DrawingMath.GetTextAngle(label) - ta)) > 1e-6;
                                report.Add($"{StringTable.Text7125()}{label.Text}{StringTable.GetString53()}{CableLayout.HandleOf(id)}{StringTable.Text1344()}{(DrawingMath.GetTextAngle(label) * 180 / Math.PI).ToString(StringTable.Text514())}{StringTable.Text7126()}{(expA * 180 / Math.PI).ToString(StringTable.Text514())}{StringTable.Text7127()}{dA}");
                            }
                        }
                    }
                    // The section numbers are parsed, kept only when positive, de-duplicated and
                    // sorted.
                    var secs = free.Plan.Sections.Select(DelegateCache.Instance.ParseSectionNumber).Where(DelegateCache.Instance.IsPositive).Distinct().OrderBy(DelegateCache.Instance.PassThrough).ToList();
                    // rim is true when the sorted numbers start at 1 and the last equals the
                    // count. For example, {1,2,3} gives true, while {1,2,4} ends at 4 with a count
                    // of 3 and gives false.
                    bool rim = secs.Count > 0 && secs[0] == 1 && secs[^1] == secs.Count;
                    int nSec = free.Plan.Sections.Count(free.IsSectionClear);
                    report.Add($"{StringTable.Text7128()}{nBlk}{StringTable.GetString223()}{(s.TkAlong ? StringTable.Text7130() : StringTable.Text7129())}{StringTable.Text7131()}{nTpOff}{StringTable.Text7132()}{nOff}{StringTable.Text7133()}{(grid * 180 / Math.PI).ToString(StringTable.Text512())}{StringTable.Text7134()}{secs.LastOrDefault()}{StringTable.Text7135()}{rim}{StringTable.Text6667()}{secs.Count}{StringTable.Text7136()}{nSec}");
                    foreach (TpRecord tp in FeedChecks.All(db, tD))
                    {
                        TerminalStartFilter start = new TerminalStartFilter();
                        start.Origin = free;
                        start.Terminal = tp;
                        // Lines leaving each terminal are listed in natural name order, so a line
                        // named 2 comes before one named 10.
                        foreach (KlLineRecord kl in start.Origin.Plan.Lines.Where(start.StartsAtTerminal).OrderBy(DelegateCache.Instance.GetLineName2, Core.Spec.NaturalComparer.Instance))
                        {
                            LineScope scope = new LineScope();
                            scope.Context = start;
                            scope.line = kl;
                            // The aggregate starts from a new empty list and AppendIfDifferent
                            // decides, label by label, what is added for the earth pieces of this
                            // line.
                            List<string> pb = scope.Context.Origin.Plan.Layout[scope.line.Id].Pieces.Where(DelegateCache.Instance.IsInEarth).Select(scope.FormatMidLabel).Where(DelegateCache.Instance.IsNonEmpty8).Aggregate(new List<string>(), DelegateCache.Instance.AppendIfDifferent);
                            report.Add($"{StringTable.Text7137()}{scope.Context.Terminal.Name}{StringTable.Text1935()}{scope.line.Name}{StringTable.Text1342()}{string.Join(StringTable.GetString223(), pb)}");
                        }
                    }
                    tD.Commit();
                }
            }

            // The console path saves the report and returns, so the tidy window below opens only
            // outside console mode.
            SaveReportFile(StringTable.Text7075(), report);
            return;
        }
        string err = RunTidyWindow(db, s);
        // An empty string from RunTidyWindow means there is nothing to show; any other text is
        // shown as a message.
        if (err.Length > 0)
        {
            App.Message(StringTable.Text2789() + err);
        }
    }
}
