/*
 * Runs a chain of checks against one pole in the open drawing and passes each result to the report
 * callback as four strings, the first always StringTable.bSm() and the last built from what the
 * drawing produced. It picks a calculated pole, edits it step by step through
 * PoleActions.ApplyPoleChange, and reads labels, summaries, protocol remarks and calculation
 * report tables after each edit. Read-only probes run in open-close transactions or in
 * transactions that are aborted, so edits made there are rolled back. The final distribution-board
 * insert is committed and then removed by EraseUnlisted, using the model-space snapshot taken at
 * the start. Later steps depend on the pole edits made by earlier ones, so the order of the blocks
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Acad.Ui;
using static Ixdavel.Acad.Ui.Dialogs;

using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>Command implementations.</summary>
public partial class Commands
{
    private static void WritePoleReport(Database db, ProjectSettings settings, Action<string, string, string, string> report)
    {
        var run = new PoleActions();
        run.db = db;
        run.Settings = settings;
        // This first report does not touch the drawing: it formats a fixed list of four consumers
        // through PoleConsumersCaption. Two households share the name bSO(), one household has no
        // name, and one power consumer has 10 kW with CosPhi set to CoaxialDupShare.
        report(StringTable.bSm(), StringTable.bSN(), StringTable.bSn(), DistributionBoard.PoleConsumersCaption(new List<Consumer>
        {
            new Consumer { Kind = ConsumerKind.Household, Name = StringTable.bSO() },
            new Consumer { Kind = ConsumerKind.Household },
            new Consumer { Kind = ConsumerKind.Household, Name = StringTable.bSO() },
            new Consumer { Kind = ConsumerKind.Power, Name = StringTable.aDq(), PowerKw = 10, CosPhi = CoaxialDupShare },
        }, StringTable.Qq()));

        // Snapshot of the model-space ids before anything is inserted, so EraseUnlisted at the end
        // can tell which entities this run created.
        HashSet<ObjectId> modelIds;
        using (var tr = run.db.TransactionManager.StartOpenCloseTransaction())
        {
            var filter = new CalcPoleFilter();
            // inCalc holds the node ids of every calculation input and used holds the pole ids
            // already referenced by distribution boards; IsCalcPole tests each pole against both
            // sets.
            filter.inCalc = new HashSet<string>(NetCalc.BuildInputs(run.db, tr, run.Settings)
                .SelectMany(i => DelegateCache.Instance.CalcInputNodesB(i))
                .Select(n => DelegateCache.Instance.NodeId2(n)));
            filter.used = new HashSet<ObjectId>(DistributionBoard.All(run.db, tr).Select(v => DelegateCache.Instance.VruPoleIdB(v)));
            run.pole = Drawing.ReadPoles(run.db, tr, null).Where(filter.IsCalcPole).Skip(1).FirstOrDefault();
            modelIds = new HashSet<ObjectId>(((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(run.db), OpenMode.ForRead)).Cast<ObjectId>());
        }
        // Without a pole no later step can run, so one report is sent and the method returns
        // before the drawing is changed.
        if (run.pole == null)
        {
            report(StringTable.bSm(), StringTable.bSo(), StringTable.afM(), StringTable.FB());
            return;
        }

        run.ApplyPoleChange(p => DelegateCache.Instance.AddDefaultConsumer(p));
        string labelDefault = run.GetPoleLabel();
        // The label style is changed on a freshly loaded ProjectSettings copy and saved to the
        // database. The old value is restored later from another fresh copy, so run.Settings is
        // never the object edited. Each save is followed by a pole change before the label or the
        // next step is read.
        var styled = ProjectSettings.Load(run.db);
        string oldStyle = styled.HouseLabelStyle;
        styled.HouseLabelStyle = StringTable.bSP();
        styled.Save(run.db);
        run.ApplyPoleChange(p => DelegateCache.Instance.AlwaysFalsePoleA(p));
        string labelStyled = run.GetPoleLabel();
        var restored = ProjectSettings.Load(run.db);
        restored.HouseLabelStyle = oldStyle;
        restored.Save(run.db);
        run.ApplyPoleChange(p => DelegateCache.Instance.AlwaysFalsePoleB(p));
        // Both labels go into one actual value, joined by Fc().
        report(StringTable.bSm(), StringTable.bSp(), StringTable.bSQ(), labelDefault + StringTable.Fc() + labelStyled);

        int count;
        using (var tr = run.db.TransactionManager.StartTransaction())
        {
            var match = new LineMatchFilter();
            var calcSettings = ProjectSettings.Load(run.db);
            // LoadMethod is overridden only on this local copy; run.Settings keeps its own value.
            calcSettings.LoadMethod = StringTable.xI();
            // count is discarded. The remark is the first one accepted by IsPoleRemark; with none,
            // aGN() is reported instead of text.
            Remark remark = Protocol.Collect(run.db, tr, calcSettings, out count).FirstOrDefault(run.IsPoleRemark);
            report(StringTable.bSm(), StringTable.bSq(), StringTable.qr() + run.pole.Number + StringTable.bSR(),
                remark == null ? StringTable.aGN() : remark.Text + (remark.Info ? StringTable.bSS() : StringTable.bSr()));

            List<CalcResult> results = NetCalc.CalculateAll(run.db, tr, calcSettings);
            List<CheckLine> checks = results.SelectMany(r => DelegateCache.Instance.CheckLines(r))
                .Where(c => DelegateCache.Instance.NameStartsYj(c)).ToList();
            List<string> badChecks = checks.Where(c => DelegateCache.Instance.CheckHasBadMarker(c))
                .Select(c => DelegateCache.Instance.CheckNameAndValue(c)).ToList();
            List<Match> matches = checks.Select(c => DelegateCache.Instance.MatchCheckValue(c))
                .Where(m => DelegateCache.Instance.MatchSucceeded(m)).ToList();
            bool balanced = matches.All(m => DelegateCache.Instance.SumsBalanced(m));
            CheckLine firstCheck = results.SelectMany(r => DelegateCache.Instance.CheckLinesAlt(r))
                .FirstOrDefault(c => DelegateCache.Instance.NameIsDnO(c));

            // With no check found the text is FB(). With a value that lacks bSu() the value itself
            // is used, and with a value that contains it the text is afM().
            string firstText = firstCheck == null || !firstCheck.Value.Contains(StringTable.bSu())
                ? firstCheck?.Value ?? StringTable.FB()
                : StringTable.afM();
            report(StringTable.bSm(), StringTable.bSs(),
                $"{checks.Count}{StringTable.bST()}{matches.Count}{StringTable.bSt()}",
                $"{checks.Count}{StringTable.Fc()}{(badChecks.Count == 0 ? StringTable.GetString342() : string.Join(StringTable.bSU(), badChecks))}{StringTable.Fc()}{matches.Count}{StringTable.GetString223()}{(balanced ? StringTable.FA() : StringTable.FB())}{StringTable.Fc()}{firstText}");
            if (matches.Count == 0)
                report(StringTable.bSm(), StringTable.bSV(), StringTable.afM(), StringTable.FB());

            // mark is bSv() + pole number + bSW(), and HasMatchingStep compares it against the
            // steps held in NetCalc.LastAll after the CalculateAll call above.
            match.mark = StringTable.bSv() + run.pole.Number + StringTable.bSW();
            bool stepFound = NetCalc.LastAll.Values.SelectMany(l => DelegateCache.Instance.AsEnumerable(l)).Any(match.HasMatchingStep);
            match.sub = NetCalc.Substations.FirstOrDefault(r => DelegateCache.Instance.AnySubstationLineMatch(r));
            ReportBlock table = match.sub == null ? null : LoadTable(match.sub, NetCalc.Reference.ULineKv, null, null);
            SubstationLine subLine = match.sub == null ? null : match.sub.Lines.First(l => DelegateCache.Instance.HasPoleHouseGroups(l));
            if (subLine != null)
            {
                // The line name is cut at the first Qv(). For example, a match at index 5 keeps
                // the first five characters; a match at index 0 or no match keeps the whole name.
                int cut = subLine.Name.IndexOf(StringTable.Qv(), StringComparison.Ordinal);
                match.lineName = cut > 0 ? subLine.Name.Substring(0, cut) : subLine.Name;
            }
            else match.lineName = StringTable.GetString30();

            string[] headRow = table != null ? table.Rows.FirstOrDefault(r => DelegateCache.Instance.RowStartsAndEndsWith(r)) : null;
            int headIndex = headRow == null ? -1 : table.Rows.IndexOf(headRow);
            // nextName is the first cell of the row after headRow, or FB() when headRow is missing
            // or is the last row.
            string nextName = headIndex >= 0 && headIndex + 1 < table.Rows.Count ? table.Rows[headIndex + 1][0] : StringTable.FB();
            bool hasMarkedRow = table != null && table.Rows.Any(r => DelegateCache.Instance.RowContainsMarker(r));
            report(StringTable.bSm(), StringTable.bSw(), StringTable.bSX() + match.lineName + StringTable.bSx(),
                $"{(headRow == null ? StringTable.aHq() : StringTable.bSY())}{StringTable.Fc()}{nextName}{StringTable.Fc()}{(hasMarkedRow ? StringTable.afM() : StringTable.FB())}{StringTable.Fc()}{(stepFound ? StringTable.afM() : StringTable.FB())}");

            // The substation Id is parsed as a hexadecimal handle string; the block runs only if
            // that handle resolves to an object in this database.
            if (match.sub != null && run.db.TryGetObjectId(new Handle(long.Parse(match.sub.Id, NumberStyles.HexNumber)), out ObjectId tpId))
            {
                TpRecord tp = FeedChecks.Read(tr, tpId);
                if (tp != null)
                {
                    // Existing1 is replaced by a new ExistingLoad holding one entry for 34
                    // households. It is then written back and recalculated, so the substation
                    // table is rebuilt with that load.
                    tp.Existing1 = new ExistingLoad();
                    tp.Existing1.Composition.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = 34, Stage = StringTable.aDr() }, null, null));
                    FeedChecks.Write(run.db, tr, tp, calcSettings);
                    NetCalc.CalculateAll(run.db, tr, calcSettings);
                    // The substation is found again through IsSameSubstation after the
                    // recalculation rather than reusing match.sub.
                    SubstationResult sub = NetCalc.Substations.FirstOrDefault(match.IsSameSubstation);
                    ReportBlock subTable = sub == null ? null : LoadTable(sub, NetCalc.Reference.ULineKv, null, null);
                    string[] existingRow = subTable != null ? subTable.Rows.FirstOrDefault(r => DelegateCache.Instance.RowEqualsValue(r)) : null;
                    int existingIndex = existingRow == null ? -1 : subTable.Rows.IndexOf(existingRow);
                    string[] afterRow = existingIndex >= 0 && existingIndex + 1 < subTable.Rows.Count ? subTable.Rows[existingIndex + 1] : null;
                    string[] beforeRow = existingIndex >= 1 ? subTable.Rows[existingIndex - 1] : null;
                    string[] busRow = subTable != null ? subTable.Rows.FirstOrDefault(r => DelegateCache.Instance.RowStartsWithCode(r)) : null;
                    // houses is 0 when the cell equals XD(), the parsed number when it is numeric,
                    // and -1 otherwise or when there is no row after the existing one.
                    int houses = afterRow == null ? -1 : afterRow[1] == StringTable.XD() ? 0 : int.TryParse(afterRow[1], out int parsed) ? parsed : -1;
                    bool countOk = false;
                    // For example, with houses = 12 the total is 46: afterRow[3] must read 46 in
                    // App.Ru formatting and afterRow[0] must be XZ() followed by 46, besides
                    // afterRow[2] equalling bSy().
                    if (afterRow != null && houses >= 0 && afterRow[2] == StringTable.bSy())
                    {
                        int total = houses + 34;
                        countOk = afterRow[3] == total.ToString(App.Ru) && afterRow[0] == $"{StringTable.XZ()}{houses + 34}";
                    }
                    bool lineRowFound = subTable != null && subTable.Rows.Any(match.IsLineRow);

                    // The text is FA() when the row before starts with Xx() or XX(). Otherwise it
                    // is that row's first cell, or aHq() when there is no row before.
                    string beforeText = beforeRow == null || !beforeRow[0].StartsWith(StringTable.Xx(), StringComparison.Ordinal) && !beforeRow[0].StartsWith(StringTable.XX(), StringComparison.Ordinal)
                        ? beforeRow?[0] ?? StringTable.aHq()
                        : StringTable.FA();
                    string existingText = existingRow?[2] ?? StringTable.aHq();
                    string afterText = countOk ? StringTable.FA() : afterRow == null ? StringTable.aHq() : string.Join(StringTable.Nm(), afterRow);
                    // Columns 5 and 7 of the bus row must equal sub.BusKw and sub.BusKva formatted
                    // by App.Num with qB(); a missing row or substation gives false.
                    bool busOk = busRow != null && sub != null && busRow[5] == App.Num(sub.BusKw, StringTable.qB()) && busRow[7] == App.Num(sub.BusKva, StringTable.qB());
                    bool taggedRow = subTable != null && subTable.Rows.Any(r => DelegateCache.Instance.RowContainsTag(r));
                    report(StringTable.bSm(), StringTable.bSZ(), StringTable.bSz(),
                        $"{beforeText}{StringTable.Fc()}{existingText}{StringTable.Fc()}{afterText}{StringTable.Fc()}{(lineRowFound ? StringTable.FA() : StringTable.FB())}{StringTable.Fc()}{(busOk ? StringTable.FA() : StringTable.FB())}{StringTable.Fc()}{(taggedRow ? StringTable.afM() : StringTable.FB())}");
                }
            }
            // Abort discards the existing-load edit, so the next block calculates on the
            // unmodified data.
            tr.Abort();
        }

        // This second aborted transaction recalculates with the same LoadMethod override and reads
        // the report block rather than the substation tables.
        using (var tr = run.db.TransactionManager.StartTransaction())
        {
            var calcSettings = ProjectSettings.Load(run.db);
            calcSettings.LoadMethod = StringTable.xI();
            ReportBlock block = CalcReport(NetCalc.CalculateAll(run.db, tr, calcSettings), calcSettings, false, false)
                .FirstOrDefault(b => DelegateCache.Instance.HasMatchingReportRow(b));
            string[] row = block != null ? block.Rows.First(r => DelegateCache.Instance.RowIsSectionTitle(r)) : null;
            // Columns 1 to 3 are reported as they are. Columns 5 and 6 shrink to ya() when they
            // end with it, so only that suffix is compared. The last part tells whether any note
            // passes StartsWithPrefix2.
            string actual = row != null
                ? $"{row[1]}{StringTable.Fc()}{row[2]}{StringTable.Fc()}{row[3]}{StringTable.Fc()}{(row[5].EndsWith(StringTable.ya()) ? StringTable.ya() : row[5])}{StringTable.Fc()}{(row[6].EndsWith(StringTable.ya()) ? StringTable.ya() : row[6])}{StringTable.Fc()}{(block.Notes.Any(n => DelegateCache.Instance.StartsWithPrefix2(n)) ? StringTable.afM() : StringTable.FB())}"
                : StringTable.aGN();
            report(StringTable.bSm(), StringTable.bsA(), run.pole.Number + StringTable.bsa(), actual);
            tr.Abort();
        }

        // The summary is taken before and after each of two pole changes. The check expects the
        // separate-project change to leave it equal to the starting summary and the service change
        // to make it differ.
        string summaryBefore = run.GetPoleSummary();
        run.ApplyPoleChange(p => DelegateCache.Instance.ApplyDefaultService(p));
        string summaryService = run.GetPoleSummary();
        run.ApplyPoleChange(p => DelegateCache.Instance.MarkSeparateProject(p));
        string summarySeparate = run.GetPoleSummary();
        string labelSeparate = run.GetPoleLabel();
        bool remarked;
        // The open-close transaction is only used to read the protocol remarks.
        using (var tr = run.db.TransactionManager.StartOpenCloseTransaction())
        {
            remarked = Protocol.Collect(run.db, tr, run.Settings, out count).Any(run.IsRemarkPrefixMatch);
        }
        report(StringTable.bSm(), StringTable.bsB(), StringTable.bsb(),
            $"{labelSeparate}{StringTable.Fc()}{(remarked ? StringTable.afM() : StringTable.FB())}{StringTable.Fc()}{(summarySeparate == summaryBefore ? StringTable.FA() : StringTable.FB())}{StringTable.Fc()}{(summaryService != summaryBefore ? StringTable.FA() : StringTable.FB())}");

        // The service settings are cleared before the second remark probe, which uses
        // IsRemarkPrefixMatchB.
        run.ApplyPoleChange(p => DelegateCache.Instance.ClearServiceSettings(p));
        using (var tr = run.db.TransactionManager.StartOpenCloseTransaction())
        {
            remarked = Protocol.Collect(run.db, tr, run.Settings, out count).Any(run.IsRemarkPrefixMatchB);
        }
        report(StringTable.bSm(), StringTable.bsC(), StringTable.afM(), remarked ? StringTable.afM() : StringTable.FB());

        // This transaction is committed, so the inserted distribution board stays in the drawing
        // until EraseUnlisted removes it.
        using (var tr = run.db.TransactionManager.StartTransaction())
        {
            var block = (BlockReference)tr.GetObject(run.pole.Id, OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(block.OwnerId, OpenMode.ForWrite);
            var rec = new VruRecord();
            // The board is placed GeoCorridorM to the right of the pole and 10 below it, both
            // converted with Settings.ToUnits, at the pole block's Z.
            rec.Position = new Point3d(run.pole.Position.X + run.Settings.ToUnits(GeoCorridorM), run.pole.Position.Y - run.Settings.ToUnits(10d), block.Position.Z);
            rec.Name = StringTable.bsc();
            rec.PoleId = run.pole.Id;
            rec.End = StringTable.Wn();
            // The board is tied to the pole through PoleId and holds one single-phase household.
            rec.Consumers.Add(App.Tables.HouseDefaults(new Consumer { Kind = ConsumerKind.Household, Count = 1, Phases = 1 }, null, null));
            DistributionBoard.Insert(run.db, tr, space, rec, run.Settings);
            // SyncLines runs before Collect, so the protocol is read with the new board's lines in
            // place.
            DistributionBoard.SyncLines(run.db, tr, run.Settings);
            bool farRemark = Protocol.Collect(run.db, tr, run.Settings, out count).Any(run.IsRemarkPrefixMatchC);
            // The expected value is bsd(); the actual value is bsd() when IsRemarkPrefixMatchC
            // finds a remark, and BYb() otherwise.
            report(StringTable.bSm(), StringTable.bsD(), StringTable.bsd(), farRemark ? StringTable.bsd() : StringTable.BYb());
            tr.Commit();
        }
        EraseUnlisted(run.db, run.Settings, modelIds);
        run.ApplyPoleChange(p => DelegateCache.Instance.ClearConsumers(p));
    }
}
