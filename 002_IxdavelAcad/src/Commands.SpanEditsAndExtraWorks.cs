/*
 * Implements AutoCAD commands on the partial Commands class that edit overhead-line spans, feed
 * points, strut rotation, span status and trench-section numbering, and that merge the drawing's
 * extra works into the bill of materials. Most command bodies load ProjectSettings from the
 * drawing and stop early when a check fails. They let the user pick, change the drawing inside one
 * transaction and commit it. Only after that commit do they run Topology.SyncAll and report the
 * result. SyncAll therefore always sees committed edits, and its warnings are gathered into a list
 * and appended to the final report under a separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using LL = Ixdavel.Core.Local.Lang;

namespace Ixdavel.Acad;

/// <summary>Команды AutoCAD.</summary>
public partial class Commands
{
    // ================= Пролёт с провисом у точки =================

    private void ToggleSpanAtPoint()
    {
        var doc = Doc; var db = doc.Database; var ed = doc.Editor;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;

        var route = PickRouteId(ed, db, s);
        if (route.IsNull) return;

        // A cancelled point prompt ends the command before any transaction is opened.
        var p = ed.GetPoint(new PromptPointOptions(LL.Get("break.point")));
        if (p.Status != PromptStatus.OK) return;

        string result;
        try
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // GetPoint returns user-coordinate-system values, so the pick is transformed to
                // world coordinates before it is matched against spans.
                var pick = p.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                (PoleRecord A, PoleRecord B)? span = Slack.SpanAt(db, tr, route, pick, s);
                // When no span lies at the point, the read transaction is committed and the
                // command ends with a message.
                if (span == null) { tr.Commit(); Report(LL.Get("break.none")); return; }

                var (a, b) = span.Value;
                // The command toggles: a span already marked with slack after pole A is removed
                // after confirmation, otherwise a new one is made between A and B.
                if (a.SlackAfter)
                {
                    // Declining the confirmation commits the unchanged transaction and ends the
                    // command without a report.
                    if (!Confirm(LL.Get("remove") + $" {a.Number}–{b.Number}?")) { tr.Commit(); return; }
                    result = Slack.RemoveSpan(db, tr, route, a, b, s);
                }
                else
                {
                    result = Slack.MakeSpan(db, tr, route, a, b, s) + LL.Get("fromPoint");
                }
                tr.Commit();
            }
        }
        catch (InvalidOperationException e)
        {
            // An InvalidOperationException from the Slack calls becomes a user message; the using
            // block disposes the transaction without a commit, so partial edits are discarded.
            Report(e.Message); return;
        }

        var warns = new List<string>();
        // Sync runs after the edit transaction has committed, so it works on the new span state.
        Topology.SyncAll(db, s, Confirm, Report,
            w => warns.Add(w));
        Report(result + (warns.Count > 0 ? LL.Get("hr") + string.Join(Environment.NewLine, warns) : LL.Get("empty")) + LL.Get("empty"));
    }

    /// <summary>Точка питания на линии: пролёт от опоры до точки питания.</summary>
    [CommandMethod("NZ_TOCHKA_PITANIYA", CommandFlags.UsePickSet)] public void FeedPoint() => ErrorLog.Run(LL.Get("main_cmd_feedpt"), InsertFeedPoint);
    private void InsertFeedPoint()
    {
        var doc = Doc; var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;
        EnsureLabelBlock(db);

        var pole = PickPole(doc, "Точка питания: выберите линию");
        if (pole == null) return;

        // The 2 m default is used unchanged in console mode, where no dialog is shown.
        double len = 2.0;
        if (!App.IsConsole)
        {
            var input = Ui.Dialogs.AskText(LL.Get("feed.point"), $"Линия №{pole.Number}\nПролёт от опоры до точки питания, м", "2");
            if (input == null) return;
            // A decimal comma is accepted and parsed with invariant culture, and the range is
            // inclusive: "1,5" becomes 1.5 and passes, while 0.4 or anything above SlackMaxM is
            // refused.
            if (!double.TryParse(input.Replace(',', '.'),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out len)
                || len < 0.5 || len > s.SlackMaxM)
            { Report("Длина от 0,5 до " + App.Num(s.SlackMaxM, "0") + " м"); return; }
        }

        string result;
        ObjectId markId;
        try
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // InsertFeed returns the report text and hands back the new mark's id, which the
                // renumbering after the commit needs.
                result = Slack.InsertFeed(db, tr, pole, len, s, out markId, false);
                tr.Commit();
            }
        }
        catch (InvalidOperationException e) { Report(e.Message); return; }
        result += RenumberRouteText(db, s, markId);

        var warns = new List<string>();
        Topology.SyncAll(db, s, Confirm, Report,
            w => warns.Add(w));
        // Labels are synced in a separate transaction after the topology sync, so they reflect its
        // result.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            Labels.Sync(db, tr, s);
            tr.Commit();
        }
        Report(result + LL.Get("fromPoint") + (warns.Count > 0 ? LL.Get("hr") + string.Join(Environment.NewLine, warns) : LL.Get("empty")) + LL.Get("empty"));
    }

    // ================= Доп. работы чертежа =================

    /// <summary>Доп. работы, сохранённые в документе.</summary>
    internal static System.Collections.Generic.List<string[]> LoadExtraWorks(Database db, Transaction tr)
    {
        // The storage key and the column count of 7 must match those used in SaveExtraWorks, or
        // saved rows will not be read back.
        return KlClosed.ExtraWorks(db, tr, "EXTRA_WORKS", 7);
    }

    /// <summary>Список доп. работ — в документ.</summary>
    internal static void SaveExtraWorks(Database db, Transaction tr, System.Collections.Generic.IReadOnlyList<string[]> extras)
    {
        KlClosed.SaveExtraWorks(db, tr, extras, "EXTRA_WORKS", 7);
    }

    /// <summary>Строка количества из ведомости: сырой текст («100 + 11%», «2 компл.») как есть,
    /// иначе число и единица из справочника.</summary>
    internal static string GetBomQty(Ixdavel.Core.Spec.BomRow r)
    {
        // Non-empty raw quantity text wins over the numeric quantity.
        return r.QtyText.Length > 0 ? r.QtyText : App.Qty(r.Qty, r.Unit);
    }

    /// <summary>Число из текста: «100» или «100,5»; нечисло — null.</summary>
    private static double? ParseOptionalNumber(string s)
    {
        // The text is trimmed, the minus resource text is stripped and a decimal comma becomes a
        // point before an invariant parse, so "100,5" gives 100.5; text that does not parse gives
        // null.
        return double.TryParse(s.Trim().Replace(LL.Get("minus"), LL.Get("empty")).Replace(',', '.'),
            System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)
            ? v : null;
    }

    /// <summary>Доп. работы документа — последним разделом ведомости.</summary>
    internal static void AppendBomRows(Database db, Transaction tr, System.Collections.Generic.List<BomRow> rows)
    {
        var work = LoadExtraWorks(db, tr);
        if (work.Count == 0) return;
        // The section number is one past the largest ordinal among rows that pass IsFile: with
        // ordinals 1 to 4 it is 5, and with no such rows it is 1.
        int n = rows.Where(BomRow.IsFile).Select(BomRow.Ordinal).DefaultIfEmpty(0).Max() + 1;
        string sectionNo = n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        rows.Add(new BomRow { Level = 1, Number = sectionNo, Name = LL.Get("bom.work") });
        int k = 0;
        foreach (var w in work)
        {
            // Items are numbered inside the section, e.g. 5.1, 5.2, and so on. Columns are read as
            // 0 name, 1 designation, 2 supplier, 3 unit, 4 quantity, 5 mass and 6 note.
            var row = new BomRow { Number = sectionNo + "." + (++k).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Name = w[0], Designation = w[1], Supplier = w[2], Unit = w[3], Note = w[6] };
            // A non-numeric quantity such as "100 + 11%" is kept as trimmed text, which GetBomQty
            // later prefers.
            if (ParseOptionalNumber(w[4]) is double q) row.Qty = q; else row.QtyText = w[4].Trim();
            // Non-numeric, non-empty mass text is appended to the note after the mass label,
            // joined by the comma resource when a note already exists.
            if (ParseOptionalNumber(w[5]) is double kg) row.MassKg = kg;
            else if (w[5].Trim().Length > 0) row.Note = (row.Note.Length > 0 ? row.Note + LL.Get("comma") : LL.Get("empty")) + LL.Get("mass") + w[5].Trim();
            rows.Add(row);
        }
    }

    [CommandMethod("NZ_SPEC_SVOI_STROKI")]
    public void SpecOwnRows()
    {
        ErrorLog.Run(LL.Get("main_cmd_extra"), DelegateCache.Instance.ShowExtraWorks);
    }

    /// <summary>Строки спецификации из таблиц, которых нет ни в документе, ни в доп. работах.</summary>
    internal static List<string[]> CollectSpecRows(Database db, Transaction tr, List<Autodesk.AutoCAD.DatabaseServices.Table> boards,
        DocTable doc)
    {
        var cur = new List<string[]>();
        // A null document table or an empty table list yields an empty result.
        if (doc == null || boards.Count == 0) return cur;
        // Known names are collected case-insensitively from document rows that pass
        // HasMultipleColumns, from saved extra works and from the document head, so none of them
        // is offered again.
        var have = new HashSet<string>(doc.Rows
            .Where(DelegateCache.Instance.HasMultipleColumns)
            .Select(DelegateCache.Instance.NormalizeLineValue), StringComparer.OrdinalIgnoreCase);
        foreach (var row in LoadExtraWorks(db, tr)) have.Add(NormalizeText2(row[0]));
        foreach (var h in doc.Head) have.Add(NormalizeText2(h));
        // Only tables that pass IsSpecTable contribute rows.
        foreach (var row in AcadTools.TableDiffReporter.BuildTableRows(boards.Where(t => IsSpecTable(tr, t)).ToList()))
        {
            var name = NormalizeText2(row[1]);
            if (name.Length != 0 && !have.Contains(name))
            {
                // A new name is taken only when column 5 or column 6 has text.
                if (NormalizeText2(row[5]).Length != 0 || NormalizeText2(row[6]).Length != 0)
                {
                    // Adding the name at once keeps a row that repeats across tables from being
                    // collected twice.
                    have.Add(name);
                    // Source columns 1, 2, 4, 5, 6, 7 and 8 are packed into the seven-column
                    // extra-works layout.
                    cur.Add(new[]
                    {
                        name, NormalizeText2(row[2]), NormalizeText2(row[4]), NormalizeText2(row[5]),
                        NormalizeText2(row[6]), NormalizeText2(row[7]), NormalizeText2(row[8])
                    });
                }
            }
        }
        return cur;
    }

    // ================= Удалить лишние (повторы) линии =================

    private static ReportItem BuildReportItem(string title, System.Collections.Generic.List<string[]> hand)
        => new ReportItem
        {
            Key = "HT:" + title,
            Group = LL.Get("main_hand"),
            State = UpdateState.Stale,
            Title = LL.Get("casings.title1s") + hand.Count + LL.Get("casings.title1e"),
            How = "",
            Status = LL.Get("casings.status")
                + (hand[0][0].Length > 60
                ? hand[0][0].Substring(0, 57) + "..."
                : hand[0][0])
                + LL.Get("empty")
                + (hand.Count > 1 ? LL.Get("casings.repair") + (hand.Count - 1) : LL.Get("empty")),
            Apply = (db, s, rep, w) =>
            {
                // Applying the item closes the entries listed in hand and then resyncs. Its status
                // quotes the first entry's text, cut to 57 characters plus "..." when longer than
                // 60, so hand must not be empty.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The third column of each entry is collected into a set, so repeated ids are
                    // passed only once.
                    Drawing.CloseExtra(db, tr, hand.Select(h => h[2]).ToHashSet());
                    tr.Commit();
                }
                // Confirmations in this sync default to No through the dialog, and its warnings go
                // into the caller's list w.
                Topology.SyncAll(db, s, doc => Ui.Dialogs.YesNo(doc, false),
                    doc => Report(doc), msg => w.Add(msg));
            }
        };

    [CommandMethod("NZ_UDALIT_DUBL", CommandFlags.UsePickSet)] public void DeleteDuplicateRoutes() => ErrorLog.Run(LL.Get("main_cmd_del"), DelegateCache.Instance.RemoveDuplicateRoutes);

    /// <summary>Статус пролётов одной линии.</summary>
    [CommandMethod("NZ_SOSTOYANIE")]
    public void SpanStatus()
    {
        ErrorLog.Run(LL.Get("main_cmd_status"), ShowSpanStatus);
    }
    private void ShowSpanStatus()
    {
        var doc = Doc; var ed = doc.Editor; var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;

        var lines = new System.Collections.Generic.List<SpanPickJig.LineView>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Routes with fewer than two poles have no span to pick and are skipped.
            foreach (var id in Drawing.AllRoutes(db, tr))
            {
                var line = Network.ReadLine(db, tr, id, s);
                if (line.Poles.Count < 2) continue;
                lines.Add(new SpanPickJig.LineView
                {
                    RouteId = id, Poles = line.Poles.Select(p => p.Item1.Position).ToList(),
                    Numbers = line.Poles.Select(p => p.Item1.Number).ToList(), Sections = line.Sections
                });
            }
            tr.Commit();
        }
        if (lines.Count == 0) { SendCommandToEditor(LL.Get("status.none"), LL.Get("th.att"), LL.Get("ok")); return; }

        var jig = new SpanPickJig(lines, s);
        PromptResult res;
        while ((res = ed.Drag(jig)).Status == PromptStatus.OK) jig.Click();
        if (res.Status != PromptStatus.None || jig.Line < 0) return;

        // The options pair each status with its index, and that index is mapped back through
        // LineStatus.All.
        int? pick = ChooseOption(LL.Get("span"), LL.Get("status.where") + jig.Summary() + LL.Get("status.span"), LL.Get("status.pick"),
            LineStatus.All.Select((k, i) => (k, i)).ToList(), null);
        if (pick is null) return;
        string st = LineStatus.All[pick.Value];

        try
        {
            using var tr = db.TransactionManager.StartTransaction();
            // Status and widths are changed in one transaction, so a failure leaves neither
            // applied.
            States.SetSpans(db, tr, lines[jig.Line].RouteId, jig.From, jig.To, st, s);
            Drawing.ApplyWidths(db, tr, lines[jig.Line].RouteId, s);
            tr.Commit();
        }
        catch (InvalidOperationException e) { Report(e.Message); return; }
        // Choosing the Hold status adds extra text to the report.
        Report(LL.Get("status.done") + jig.Summary() + LL.Get("status.status") + LineStatus.Title(st) + LL.Get("s") + (st == LineStatus.Hold ? LL.Get("status.holdTr") : LL.Get("empty")));
    }

    [CommandMethod("NZ_PODKOS_POVERNUT", CommandFlags.UsePickSet)] public void RotateStrut() => ErrorLog.Run(LL.Get("main_cmd_rot"), RotateStrutPole);
    private void RotateStrutPole()
    {
        var doc = Doc; var ed = doc.Editor; var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;
        var rec = PickPole(doc, LL.Get("strut.point"));
        if (rec == null) return;
        // A mark absent from the supports reference, or one whose strut placement equals the none
        // value, is reported and not rotated.
        if (!App.Reference.Supports.TryGetValue(rec.Mark, out var info) || info.StrutPlacement == LL.Get("strut.none"))
        { Report(LL.Get("strut.it1") + rec.Number + LL.Get("strut.it2") + rec.Mark + LL.Get("strut.it3")); return; }

        // The previous manual angle is kept so a cancelled drag can restore it.
        var manual0 = rec.StrutManual;
        // ReadBlockRotation first clears the override and runs a sync, so raw is the rotation read
        // after that.
        double raw = ReadBlockRotation(db, s, rec.Id);
        // The jig radius is 2.2 pole diameters, converted to drawing units along with the text
        // height.
        var jig = new StrutJig(rec.Position, raw, s.ToUnits(s.PoleDiameterM) * 2.2, s.ToUnits(s.TextHeightM));
        if (ed.Drag(jig).Status != PromptStatus.OK) { BuildLineReport(db, s, rec.Id, manual0); return; }
        double snapped = StrutRules.Snap(jig.Angle, raw);
        // A snapped angle within 1e-6 of raw is stored as no override, so the pole keeps following
        // the rule; any other angle is saved as the manual value.
        BuildLineReport(db, s, rec.Id, !(StrutRules.Deviation(snapped, raw) <= 1e-6) ? snapped : null);
        // A null result from Check means the angle meets the rules.
        string r = StrutRules.Check(snapped, raw, info, rec.Number);
        Report(r is null ? LL.Get("strut.cond1") + rec.Number + LL.Get("strut.cond2") : r + LL.Get("strut.check"));
    }

    [CommandMethod("NZ_PODKOS_SERIYA", CommandFlags.UsePickSet)] public void StrutBySeries() => ErrorLog.Run(LL.Get("main_cmd_line"), DelegateCache.Instance.ClearStrutOverrides);
    [CommandMethod("NZ_PODKOS_OBRATNYI", CommandFlags.UsePickSet)] public void StrutReverse() => ErrorLog.Run(LL.Get("main_cmd_rev"), DelegateCache.Instance.FlipStrut);

    private static double ReadBlockRotation(Database db, ProjectSettings s, ObjectId id)
    {
        // This clears the manual override and resyncs, so the returned rotation is not the
        // previous manual angle.
        BuildLineReport(db, s, id, null);
        using var tr = db.TransactionManager.StartTransaction();
        var br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
        double a = br.Rotation; tr.Commit(); return a;
    }

    private static void BuildLineReport(Database db, ProjectSettings s, ObjectId id, double? manual)
    {
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var r = Drawing.ReadPole(tr, id);
            if (r != null)
            {
                // With a null value the override is cleared and the block rotation is left as it
                // is; only a real value also sets the rotation.
                r.StrutManual = manual;
                var br = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                Drawing.WritePole(tr, br, r);
                if (manual is double m) br.Rotation = m;
            }
            tr.Commit();
        }
        // This sync confirms every question automatically and discards its messages and warnings.
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });
    }

    // ================= Нумерация секций траншей щелчками =================

    [CommandMethod("NZ_KL_TK_SHCHELCHKI", CommandFlags.UsePickSet)] public void KlTkClicks() => ErrorLog.Run(LL.Get("main_cmd_tkclicks"), RunTrenchClicks);
    private void RunTrenchClicks()
    {
        var doc = Doc; var ed = doc.Editor; var db = doc.Database;
        var s = ProjectSettings.Load(db);
        // A scale is required, and trench sections must be enabled in the settings.
        if (!EnsureMetersPerUnit(s)) return;
        if (!s.TrenchSections) { Report(LL.Get("tk.off")); return; }

        KlPlan plan;
        List<(Ixdavel.Core.Kl.TkSection, Polyline)> sections;
        List<List<Ixdavel.Core.Kl.TkSection>> picked;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Plan and sections are built and the transaction is committed before the interactive
            // picking, so no transaction stays open during clicks.
            plan = CableLayout.Plan(db, tr, s);
            sections = CollectTrenchSections(tr, plan, s);
            tr.Commit();
        }
        if (sections.Count == 0) { Report(LL.Get("tk.none")); return; }

        // A null result means the picking was cancelled, and an empty list means nothing was
        // picked; each gets its own message.
        picked = PickSections(ed, s, plan, sections, false);
        if (picked == null) { Report(LL.Get("tk.cancel")); return; }
        if (picked.Count == 0) { Report(LL.Get("tk.nothing")); return; }
        Report(BuildNumberingReport(db, s, plan, picked));
    }

    private static List<(Ixdavel.Core.Kl.TkSection, Polyline)> CollectTrenchSections(Transaction tr, KlPlan plan, ProjectSettings s)
    {
        // A missing scale falls back to 1.0.
        double mpu = s.MetersPerUnit ?? 1.0;
        var list = new List<(Ixdavel.Core.Kl.TkSection, Polyline)>();
        // Sections are taken in number order, and those for which no polyline can be extracted are
        // dropped.
        foreach (var sec in plan.Sections.OrderBy(x => x.Number))
        {
            var pl = CableLayout.ExtractSectionPolyline(tr, plan, sec, mpu);
            if (pl != null) list.Add((sec, pl));
        }
        return list;
    }
}
