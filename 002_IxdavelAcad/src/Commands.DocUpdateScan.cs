/*
 * Builds the list of report items for the document-update scan and supplies the actions that later
 * apply them. BuildItems runs every collector inside one read transaction, each wrapped in
 * try/catch or RunSafely, then normalises states and decides which items can be applied and which
 * start checked. The per-substation builders compare a freshly computed scheme or sheet with what
 * is already drawn and mark it Stale, Fresh, Old or Hand. Their Apply delegates capture only the
 * substation ObjectId and rebuild everything later in a transaction of their own.
 */
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Всё, что скан видит в чертеже прямо сейчас.</summary>
    internal static List<ReportItem> BuildItems(Database db, ProjectSettings s)
    {
        List<ReportItem> items = [];
        DrawingSheets sheets = DrawingSheets.Build(db, s);
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            var results = new List<CalcResult>();
            try
            {
                // If the calculation throws, the error is logged and results stays empty, so no
                // calculation item is added and CollectLiveEntries receives an empty list.
                results = NetCalc.CalculateAll(db, tr, s);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.GetString10647(), StringTable.GetString10648());
            }

            if (results.Count > 0)
            {
                items.Add(DescribeIdList(results));
            }

            KlPlan? plan = null;
            try
            {
                // Cable planning needs a length scale. Without MetersPerUnit, plan stays null, and
                // both the planned-scheme items and CollectSectionUpdates are skipped.
                if (s.MetersPerUnit is not null)
                    plan = CableLayout.Plan(db, tr, s);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.GetString10647(), StringTable.GetString10648());
            }

            foreach (TpRecord tp in FeedChecks.All(db, tr))
            {
                // plan! is required because the compiler does not carry the null check into the
                // lambda.
                if (plan is not null) RunSafely(() => AddPlannedItem(db, tr, s, tp, plan!, sheets, items));
                RunSafely(() => AddKtpItem(db, tr, s, tp, sheets, items));
            }

            RunSafely(() => CollectLiveEntries(db, tr, s, results, sheets, items));
            RunSafely(() => BuildDocEntries(db, tr, s, sheets, items));
            RunSafely(() => CollectTableUpdates(db, tr, s, sheets, items));
            if (plan is not null) RunSafely(() => CollectSectionUpdates(db, tr, s, plan!, sheets, items));
            // A fixed Info entry is always appended after all collectors have run.
            items.Add(new ReportItem
            {
                Key = StringTable.GetString10649(), Group = StringTable.GetString10650(),
                Title = StringTable.GetString10651(), State = UpdateState.Info,
                Status = StringTable.GetString10652(),
            });

            tr.Commit();
        }

        // Hand exists only while collecting. Afterwards each Hand item is turned into Stale with a
        // shared status, and the hand-edit wording survives only in its HandWarn.
        if (items.Any(d => d.State == UpdateState.Hand))
        {
            foreach (var d in items.Where(d => d.State == UpdateState.Hand))
            {
                d.State = UpdateState.Stale;
                d.Status = StringTable.GetString10653();
            }
        }

        foreach (var it in items)
        {
            // Only items that have an Apply delegate and are Stale, Hand or Old are actionable.
            // Because && binds tighter than ||, Checked is set for actionable Stale items and for
            // the Info item whose key matches the calculation summary from DescribeIdList. That
            // item is preselected although it is not actionable.
            it.Actionable = it.Apply is not null &&
                (it.State is UpdateState.Stale or UpdateState.Hand or UpdateState.Old);
            it.Checked = it.Actionable && it.State == UpdateState.Stale ||
                it.State == UpdateState.Info && it.Key == StringTable.GetString1096();
        }

        // The stale count is stored per database, keyed by the unmanaged pointer of db.
        StaleCount[db.UnmanagedObject] = items.Count(d => d.State == UpdateState.Stale);
        return items;
    }

    private static ReportItem DescribeIdList(List<CalcResult> results)
    {
        // Counts are summed over all results. For example, results with 2 and 1 violations and no
        // underloads give viol = 3 and under = 0, so only the violation part carries a number; the
        // other part is dropped from the join if null or empty.
        int viol = results.Sum(r => r.Violations.Count);
        int under = results.Sum(r => r.UnderloadedNodes.Count);

        ReportItem d = new()
        {
            Key = StringTable.GetString1096(), Group = StringTable.GetString10654(),
            Title = $"{StringTable.GetString10655()}{results.Count}{StringTable.GetString10656()}",
            How = StringTable.GetString10657(),
            State = UpdateState.Info,
        };

        string mark = StringTable.GetString10660();
        if (viol != 0 || under != 0)
        {
            string[] parts =
            [
                viol <= 0 ? StringTable.GetString30() : $"{StringTable.GetString10658()}{viol}",
                under <= 0 ? StringTable.GetString30() : $"{StringTable.GetString10659()}{under}",
            ];
            mark = string.Join(StringTable.GetString525(), parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        d.Status = mark;
        // Applying delegates to CalcApply and ignores the warnings list.
        d.Apply = (db, s, reports, _) => CalcApply(db, s, reports);

        return d;
    }

    /// <summary>
    /// Adds an item for a substation's one-line scheme only when entries under its handle key are
    /// already drawn. It recomputes the line calculation and layout, and EkScheme.Check compares
    /// them with the drawing. A differing composition or any changed entries make the item Stale;
    /// otherwise it is Fresh.
    /// </summary>
    private static void AddPlannedItem(Database db, Transaction tr, ProjectSettings s,
        TpRecord tp, KlPlan plan, DrawingSheets sheets, List<ReportItem> items)
    {
        string key = CableLayout.HandleOf(tp.Id);
        List<(ObjectId, string)> existing = EkScheme.Existing(db, tr, key);
        if (existing.Count == 0)
            return;

        List<(CalcInput, CalcResult)> line = EkScheme.Calc(db, tr, s, tp, plan);
        OneLineDrawing drawing = OneLineLayout.Build(EkScheme.Model(db, tr, s, tp, plan, line), EkScheme.Rules());
        EkScheme.CheckResult check = EkScheme.Check(db, tr, s, key, drawing,
            EkScheme.CalcTables(tp, plan, line), null);

        ReportItem item = new()
        {
            Key = StringTable.GetString8004() + key, Group = StringTable.GetString10661(),
            Title = StringTable.GetString6259() + tp.Name,
            Where = sheets.DescribeFrames(GetPolePoints(tr, existing.Select(e => e.Item1)))
        };
        item.Ids.AddRange(existing.Select(e => e.Item1));
        if (!check.SameComposition)
        {
            item.State = UpdateState.Stale;
            item.How = StringTable.GetString10662();
            item.Status = $"{StringTable.GetString10663()}{check.Missing.Count}{StringTable.GetString10664()}{check.Extra.Count}";
        }
        else if (check.Changed > 0)
        {
            item.State = UpdateState.Stale;
            item.How = StringTable.GetString10665();
            item.Status = $"{StringTable.GetString10666()}{check.Changed}";
        }
        else
        {
            item.State = UpdateState.Fresh;
            item.Status = StringTable.GetString10667();
        }

        // When hand edits are found, a Stale item is raised to Hand and carries a HandWarn. On a
        // Fresh item the count is only appended to the status.
        if (check.Hand.Count > 0)
        {
            string hand = $"{StringTable.GetString10668()}{check.Hand.Count}{StringTable.GetString53()}" +
                PluralForm(check.Hand.Count, StringTable.GetString10324(),
                    StringTable.GetString10669(), StringTable.GetString10670());
            if (item.State == UpdateState.Stale)
            {
                item.State = UpdateState.Hand;
                item.HandWarn = hand + StringTable.GetString10671();
                item.Status = hand + StringTable.GetString10672();
            }
            else
                item.Status += StringTable.GetString525() + hand;
        }

        // Only the ObjectId is captured. The scan transaction is committed and closed before Apply
        // can run, so the delegate must read the substation again.
        ObjectId tpId = tp.Id;
        item.Apply = (d, ps, reports, warnings) => ApplyPlannedUpdate(d, ps, tpId, reports, warnings);
        items.Add(item);
    }

    /// <summary>
    /// Picks the singular, few or many form. For example, 1, 21 and 101 give one; 2, 3, 22 and 104
    /// give few; 5, 11, 13, 112 and 0 give many.
    /// </summary>
    private static string PluralForm(int n, string one, string few, string many) =>
        n % 10 == 1 && n % 100 != 11 ? one
        : n % 10 is >= 2 and <= 4 && (n % 100 < 10 || n % 100 >= 20) ? few
        : many;

    private static void ApplyPlannedUpdate(Database db, ProjectSettings s, ObjectId id,
        List<UpdateReport> reports, List<string> warnings)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        TpRecord? tp = FeedChecks.Read(tr, id);
        // Returning here disposes the transaction without committing it, and no report is added.
        if (tp is null) return;
        string key = CableLayout.HandleOf(tp.Id);
        // The plan is rebuilt here without the MetersPerUnit check that the scan applies.
        KlPlan plan = CableLayout.Plan(db, tr, s);
        List<(CalcInput, CalcResult)> line = EkScheme.Calc(db, tr, s, tp, plan);
        OneLineDrawing drawing = OneLineLayout.Build(EkScheme.Model(db, tr, s, tp, plan, line), EkScheme.Rules());
        List<OneLineTable> tables = EkScheme.CalcTables(tp, plan, line);
        EkScheme.CheckResult check = EkScheme.Check(db, tr, s, key, drawing, tables, null);

        UpdateReport report = new() { Title = StringTable.GetString6259() + tp.Name };
        // With the same composition, the entries are updated in place rather than redrawn.
        if (check.SameComposition)
        {
            EkScheme.UpdateResult item = EkScheme.Update(db, tr, s, key, drawing, tables, null);
            report.Lines.Add(new UpdateLine { Text = $"{StringTable.GetString10673()}{item.Changed}" });
        }
        else
        {
            (Point3d, double)? frame = EkScheme.Origin(db, tr, key, drawing, s.UnitsPerPaperMm);
            // Without a frame origin there is nowhere to redraw, so only a warning is reported and
            // nothing is erased.
            if (frame is null)
            {
                report.Lines.Add(new UpdateLine
                {
                    Text = StringTable.GetString10674(), Warn = true
                });
                reports.Add(report);
                tr.Commit();
                return;
            }

            // The roles of the drawn entries must be read before Erase removes them.
            HashSet<string> had = new(EkScheme.Existing(db, tr, key).Select(e => e.Item2), StringComparer.Ordinal);
            EkScheme.Erase(db, tr, key);
            // The snapshot is taken between erase and insert, so Tables.ToView can compare it
            // against the state after Insert adds tables.
            HashSet<ObjectId> before = Tables.Snapshot(db, tr);
            // Only tables whose Role appeared in the old drawing are inserted; a role absent
            // before is not added.
            EkScheme.Insert(db, tr, s, key, drawing,
                tables.Where(t => had.Contains(t.Role)).ToList(), frame.Value.Item1, null);
            Tables.ToView(db, tr, before, frame.Value.Item1, frame.Value.Item2);
            report.Lines.Add(new UpdateLine
            {
                Text = $"{StringTable.GetString10675()}{check.Missing.Count}{StringTable.GetString10676()}{check.Extra.Count}"
            });
        }

        if (check.Hand.Count > 0)
            report.Lines.Add(new UpdateLine
            {
                Text = $"{StringTable.GetString10677()}{check.Hand.Count}{StringTable.GetString10678()}",
                Warn = true
            });
        reports.Add(report);
        tr.Commit();
    }

    /// <summary>
    /// Adds an item for a substation's sheet keyed by SheetKey, again only when its entries are
    /// drawn. Freshness is judged against a signature saved in the document data. Without a
    /// signature the item is Old, since nothing can be compared, and the hand-edit count is not
    /// reported. Otherwise the rebuilt sheet and questionnaire are signed and compared with the
    /// stored value.
    /// </summary>
    private static void AddKtpItem(Database db, Transaction tr, ProjectSettings s,
        TpRecord tp, DrawingSheets sheets, List<ReportItem> items)
    {
        string key = SheetKey(tp);
        List<(ObjectId, string)> existing = EkScheme.Existing(db, tr, key);
        if (existing.Count == 0)
            return;

        Dictionary<string, string>? stored = DocumentStateStore.LoadDocumentData(db, tr, key);
        ReportItem item = new()
        {
            Key = key, Group = StringTable.GetString10661(),
            Title = StringTable.GetString10679() + tp.Name + StringTable.GetString10680(),
            Where = sheets.DescribeFrames(GetPolePoints(tr, existing.Select(e => e.Item1))),
            How = StringTable.GetString10681()
        };
        item.Ids.AddRange(existing.Select(e => e.Item1));
        // Entries carrying user data are counted here, but the count is used only when a signature
        // exists.
        int hand = existing.Count(e => HasUserData(tr, tr.GetObject(e.Item1, OpenMode.ForRead)));

        string? signature = stored?.GetValueOrDefault(StringTable.GetString4370());
        if (string.IsNullOrEmpty(signature))
        {
            item.State = UpdateState.Old;
            item.Status = StringTable.GetString10682();
            item.HandWarn = StringTable.GetString10683();
        }
        else
        {
            KtpSheetModel model = BuildSheetModel(db, tr, s, tp);
            KtpSheet sheet = BuildSheet(model, s);
            bool changed = SignatureOf(sheet, KtpQuestionnaire.Build(model, sheet.Columns, EkScheme.Rules())) != signature;
            item.State = changed ? UpdateState.Stale : UpdateState.Fresh;
            item.Status = changed ? StringTable.GetString10685() : StringTable.GetString10684();
            if (hand > 0)
            {
                string text = $"{StringTable.GetString10668()}{hand}{StringTable.GetString53()}" +
                    PluralForm(hand, StringTable.GetString10324(),
                        StringTable.GetString10669(), StringTable.GetString10670());
                if (changed)
                {
                    item.State = UpdateState.Hand;
                    item.Status = text + StringTable.GetString10672();
                    item.HandWarn = text + StringTable.GetString10671();
                }
                else
                    item.Status += StringTable.GetString525() + text;
            }
        }

        ObjectId tpId = tp.Id;
        // As with the planned item, only the ObjectId is captured, and the warnings list is
        // ignored.
        item.Apply = (d, ps, reports, _) => ApplyKtpUpdate(d, ps, tpId, reports);
        items.Add(item);
    }

    /// <summary>
    /// Reads the substation and the sheet origin in a short transaction that is committed before
    /// PlaceSheetDrawings runs; that call takes the database, not a transaction. The origin comes
    /// first from the point stored in the document data. Failing that, EkScheme.Origin locates it
    /// from a freshly built sheet drawing.
    /// </summary>
    private static void ApplyKtpUpdate(Database db, ProjectSettings s, ObjectId id, List<UpdateReport> reports)
    {
        TpRecord? tp;
        (Point3d, double)? origin;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            tp = FeedChecks.Read(tr, id);
            origin = tp is not null
                ? DocumentStateStore.ParsePoint(DocumentStateStore.LoadDocumentData(db, tr, SheetKey(tp)))
                : null;
            if (tp is not null && origin is null)
                origin = EkScheme.Origin(db, tr, SheetKey(tp),
                    BuildSheet(BuildSheetModel(db, tr, s, tp), s).Drawing, s.UnitsPerPaperMm);
            tr.Commit();
        }

        // If the substation can no longer be read, nothing is reported.
        if (tp is null) return;
        UpdateReport report = new() { Title = StringTable.GetString10679() + tp.Name };
        // Without an origin the sheet cannot be placed, so only a warning report is added.
        if (origin is null)
        {
            report.Lines.Add(new UpdateLine
            {
                Text = StringTable.GetString10686(), Warn = true
            });
            reports.Add(report);
            return;
        }

        (KtpSheet sheet, int count) = PlaceSheetDrawings(db, s, tp, origin.Value.Item1, origin.Value.Item2);
        report.Lines.Add(new UpdateLine
        {
            Text = $"{StringTable.GetString10687()}{count}"
        });
        // Non-empty notes from the placed drawing are passed on as plain report lines.
        foreach (string note in sheet.Drawing.Notes.Where(n => !string.IsNullOrEmpty(n)))
        {
            report.Lines.Add(new UpdateLine { Text = note });
        }

        reports.Add(report);
    }
}
