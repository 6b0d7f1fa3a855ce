/*
 * Holds two pieces of the Commands class: a scripted self-check that edits the current drawing and
 * checks the resulting reports, and an interactive AutoCAD command that copies selected pole
 * characteristics from one source pole onto pole targets the user picks one at a time. The check
 * runs each step in its own transaction and calls SyncProject or SyncSpanMarks between committed
 * edits, so each later read sees rebuilt labels. The copy command resolves the source pole, asks
 * which characteristics to copy, then loops over target picks, applying, syncing and highlighting
 * after each pick. BuildReportItem turns the collected targets into the final Russian summary
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Each step reports through check(passed, message), and one summary line is appended to log at
    /// the end. The drawing must contain a cable line and a line passing PoleLayout.IsLine that
    /// carries at least seven poles, because indexes 4 to 6 are read; otherwise First or the
    /// indexer throws.
    /// </summary>
    internal static void RunCheckReport(Database db, StringBuilder log, Action<bool, string> check)
    {
        var builder = new CableReportBuilder { SourceDatabase = db, Settings = ProjectSettings.Load(db) };
        var s = builder.Settings;
        var offset = s.ToUnits(4);
        ObjectId net0Id, net1Id;
        string net0Before, net1Text;
        string poleNumber;
        string moveNote;
        double spanBefore = 0, spanAfter = 0;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var allLines = PoleLayout.AllLines(db, tr);
            var allPoles = PoleLayout.AllPoles(db, tr);
            net0Id = allLines.First(l => l.IsCable).Id;
            net1Id = allLines.First(PoleLayout.IsLine).Id;
            // Dimensions are drawn for every net reachable from both roots and committed here, so
            // the next transaction reads them back as existing objects.
            foreach (var root in new[] { net0Id, net1Id })
            foreach (var net in EnDims.NetOf(tr, allLines, allLines.First(l => l.Id == root), allPoles, s))
                EnDims.Draw(db, tr, net, allPoles, s, offset);
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            net0Before = builder.BuildReport(tr, net0Id, out var net0Ok);
            net1Text = builder.BuildReport(tr, net1Id, out var net1Ok);
            var line1 = PoleLayout.AllLines(db, tr).First(PoleLayout.IsLine);
            var textCount = EnDims.Texts(db, tr, line1.Id).Count;
            var poleCount = PoleLayout.PolesOn(tr, line1, PoleLayout.AllPoles(db, tr), s).Count;
            // Passes only when both reports succeed and NET_1 has exactly one label per pole.
            check(net0Ok & net1Ok && textCount == poleCount, $"Габариты: NET_0 {net0Before}, NET_1 {net1Text}, подписи/столбы NET_1 {textCount}/{poleCount}.");
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var line = CableLayout.ReadLine(tr, net1Id);
            var poles = PoleLayout.PolesOn(tr, line, PoleLayout.AllPoles(db, tr), s);
            // Item2 is the pole's station along the line, so spanBefore is the gap between the
            // fifth and sixth poles.
            var pole = poles[5].Item1;
            var curve = (Polyline)tr.GetObject(net1Id, OpenMode.ForRead);
            spanBefore = poles[5].Item2 - poles[4].Item2;
            // The station minus 4 is divided by MetersPerUnit (1.0 when unset) to get a curve
            // distance; e.g. station 120 with 0.5 m per unit gives GetPointAtDist(232).
            var at = curve.GetPointAtDist((poles[5].Item2 - 4) / s.MetersPerUnit.GetValueOrDefault(1.0));
            poleNumber = pole.Number;
            var block = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite);
            // Only X and Y follow the curve; the pole keeps its original Z.
            block.Position = new Point3d(at.X, at.Y, pole.Position.Z);
            tr.Commit();
        }
        // Runs after the commit so the sync sees the moved block.
        SyncProject(db, s);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var poles = PoleLayout.PolesOn(tr, CableLayout.ReadLine(tr, net1Id), PoleLayout.AllPoles(db, tr), s);
            spanAfter = poles[5].Item2 - poles[4].Item2;
            var labels = builder.BuildReport(tr, net1Id, out var ok);
            // Expects the span to shrink by exactly 4 (e.g. 40 → 36) and both new spans, before
            // and after the moved pole, to appear among the rebuilt label texts.
            check(ok && Math.Abs(spanBefore - spanAfter - 4) < 1e-06 && builder.CollectSortedTexts(tr, net1Id).Contains(App.Num(spanAfter)) && builder.CollectSortedTexts(tr, net1Id).Contains(App.Num(poles[6].Item2 - poles[5].Item2)), $"{poleNumber}: предельные габариты очищены (NET_1: {App.Num(spanBefore)} → {App.Num(spanAfter)}); подписи перестроены: {labels}");
            tr.Commit();
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Shifts vertex 1 of the NET_0 polyline 6 units along X, so the polyline needs at
            // least two vertices; the next check passes only if the NET_0 report text changes.
            var marker = (Polyline)tr.GetObject(net0Id, OpenMode.ForWrite);
            var vertex = marker.GetPoint2dAt(1);
            marker.SetPointAt(1, new Point2d(vertex.X + 6, vertex.Y));
            moveNote = $"маркер NET_0 сдвинут в полку {App.Coord(vertex.X)};{App.Coord(vertex.Y)} → {App.Coord(vertex.X + 6)};{App.Coord(vertex.Y)}.";
            tr.Commit();
        }
        SyncProject(db, s);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var after = builder.BuildReport(tr, net0Id, out var ok);
            check(ok && after != net0Before, "тесты не меняют габариты: перестроена только разметка — " + moveNote + " NET_0: " + net0Before + " → " + after);
            moveNote = moveNote + " " + after;
            tr.Commit();
        }
        bool spanLabels = s.SpanLabels;
        // Span labels are flipped to the opposite of the saved setting for one check, then
        // restored.
        SyncSpanMarks(db, !spanLabels);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var text = builder.BuildReport(tr, net0Id, out var ok);
            check(ok, "без подписей пролётов размеры по своим форматам: " + text);
            tr.Commit();
        }
        SyncSpanMarks(db, spanLabels);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var table = BuildCableTable(db, tr, s);
            var col = Array.IndexOf(table.Head, "участок");
            var sections = table.Rows.Where(r => col < r.Length).Select(r => r[col]).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToList();
            // warnings is true when at least one row has no empty cell, while partial flags an
            // empty cell in any row except the last.
            var warnings = table.Rows.Any(x => !x.Any(string.IsNullOrEmpty));
            var partial = table.Rows.Take(table.Rows.Count - 1).Any(x => x.Any(string.IsNullOrEmpty));
            // warnings must agree with the presence of "Причина:" notes, with any pole having a
            // number, and with an "Ошибка:" warning; no note may start with "Ошибка:".
            check(!partial && warnings == table.Notes.Any(n => n.StartsWith("Причина:", StringComparison.Ordinal)) && warnings == PoleLayout.AllPoles(db, tr).Any(p => p.Number.Length > 0) && !table.Notes.Any(n => n.StartsWith("Ошибка:", StringComparison.Ordinal)) && warnings == table.Warnings.Any(n => n.StartsWith("Ошибка:", StringComparison.Ordinal)), $"partial={partial}; warnings={warnings}; причины={table.Notes.Any(n => n.StartsWith("Причина:", StringComparison.Ordinal))}");
            var numbers = PoleLayout.AllPoles(db, tr).Select(p => p.Number).Where(n => n.Length > 0).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToList();
            var columns = BuildDocTable(db, tr, s).Composite.First(c => c.Head.Length == 2).Rows.First(g => g[0] != SchemePhaseRow).Skip(1).Where(e => e.Length > 0).Distinct().OrderBy(e => e, StringComparer.Ordinal).ToList();
            // Compares against fixed expected section, column and pole-number sets.
            check(sections.SequenceEqual(new[] { "", "2", "3" }) && columns.All(e => e != SchemePhaseRow) && numbers.SequenceEqual(new[] { "1-1", "1-2b", "1-3 (2)" }) && PoleLayout.PhaseName("1-2b") == "2", $"участки={string.Join(", ", sections)}; столбцы={string.Join(", ", columns)}; номера={string.Join(", ", numbers)}.");
            tr.Commit();
        }
        log.AppendLine($"{poleNumber}: NET_1 {App.Num(spanBefore)} → {App.Num(spanAfter)}; {moveNote}");
    }
    internal static string[] EnCopyItems => EnCopyText.Items;
    [CommandMethod("NZ_EN_KOPIROVAT", CommandFlags.UsePickSet)]
    public void EnCopyProps() => ErrorLog.Run("Копирование характеристик столба ВЛИ", CopyPoleProperties);
    private void CopyPoleProperties()
    {
        // Console mode returns at once because the command needs interactive prompts.
        if (App.IsConsole) { return; }
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) { return; }
        var source = ObjectId.Null;
        var impSel = ed.SelectImplied();
        if (impSel.Status == PromptStatus.OK)
        {
            using var impTr = db.TransactionManager.StartTransaction();
            // Takes the first preselected object that ReadPole recognises; with none, source stays
            // ObjectId.Null and the pick prompt runs.
            source = impSel.Value.GetObjectIds().FirstOrDefault(id => PoleLayout.ReadPole(impTr, id) != null);
            impTr.Commit();
        }
        if (source.IsNull)
        {
            var opts = new PromptEntityOptions("\nВыберите опору ВЛИ-0,4 кВ: ");
            opts.SetRejectMessage("\nВыберите блок опоры.");
            opts.AddAllowedClass(typeof(BlockReference), true);
            var res = ed.GetEntity(opts);
            if (res.Status != PromptStatus.OK) { return; }
            using (var otr = db.TransactionManager.StartTransaction())
            {
                if (PoleLayout.ReadPole(otr, res.ObjectId) is null) { otr.Commit(); Report("Выбранный блок не является опорой ВЛИ."); return; }
                source = res.ObjectId;
                otr.Commit();
            }
        }
        EnPoleRecord from;
        // The null-forgiving read relies on source having been confirmed as a pole above.
        using (var tr = db.TransactionManager.StartTransaction()) { from = PoleLayout.ReadPole(tr, source)!; tr.Commit(); }
        // Falls back to the mark when the pole has no number.
        var poleNumber = from.Number.Length > 0 ? from.Number : from.Mark;
        var title = "Копировать характеристики столба ВЛИ № " + poleNumber;
        var msg = $"Выберите не более одного характеристики для копирования из столба № {poleNumber} ({from.Mark}).";
        // All items start checked; the returned flags line up by index with EnCopyItems.
        var flags = Ui.Dialogs.ChooseMany(title, msg, EnCopyItems.ToList(), EnCopyItems.Select(_ => true).ToArray());
        if (flags is null || !flags.Any(x => x)) { return; }
        // Clears the pick set so it does not feed the next selection prompt.
        ed.SetImpliedSelection(Array.Empty<ObjectId>());
        var targets = new List<EnPoleRecord>();
        var messages = new List<string>();
        var highlighted = new List<ObjectId>();
        // DXF group code 0 limits picks to block inserts, lightweight polylines, attribute
        // definitions and dimensions.
        var filter = new SelectionFilter(new[] { new TypedValue(0, "INSERT,LWPOLYLINE,ATTDEF,DIMENSION") });
        try
        {
            // SingleOnly makes each pass take one pick; any status other than OK, such as Enter or
            // Esc, ends the loop.
            while (true)
            {
                var sel = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = "\nВыберите целевые опоры / линии ВЛИ для копирования характеристик столба № " + poleNumber + " (Enter — завершить): ", SingleOnly = true }, filter);
                if (sel.Status != PromptStatus.OK) { break; }
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The source is reread each pass because the previous SyncProject may have
                    // rewritten it.
                    var to = PoleLayout.ReadPole(tr, source)!;
                    // Skips the source itself and targets already processed in earlier passes.
                    foreach (var id in sel.Value.GetObjectIds().Where(id => id != source && !targets.Any(t => t.Id == id)))
                        if (PoleLayout.ReadPole(tr, id) is { } td)
                        {
                            if (ApplyChanges(tr, to, td, flags) is { } change) { messages.Add(change); }
                            // The target is written back even when ApplyChanges returns no
                            // message.
                            PoleLayout.Update(db, tr, td);
                            targets.Add(td);
                            highlighted.Add(id);
                        }
                    tr.Commit();
                }
                SyncProject(db, s);
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Re-highlights every target so far, since the sync may have redrawn them;
                    // erased ids are skipped.
                    foreach (var id in highlighted)
                        if (!id.IsErased) { ((Entity)tr.GetObject(id, OpenMode.ForRead)).Highlight(); }
                    tr.Commit();
                }
                ed.UpdateScreen();
            }
        }
        finally
        {
            // Runs even if a prompt throws, so no target stays highlighted.
            using var cleanupTr = db.TransactionManager.StartTransaction();
            foreach (var id in highlighted)
                if (!id.IsErased) { ((Entity)cleanupTr.GetObject(id, OpenMode.ForRead)).Unhighlight(); }
            cleanupTr.Commit();
        }
        if (targets.Count == 0) { App.Message("Подходящие целевые опоры или линии ВЛИ с выбранными характеристиками не выбраны."); return; }
        // Change messages are joined with spaces after the summary, which then ends with a period.
        App.Message(BuildReportItem(poleNumber, targets) + (messages.Count > 0 ? " " + string.Join(" ", messages) + "." : "."));
    }
    /// <summary>
    /// Chooses the Russian plural for the count: 1 and 21 give "опора"; 3 and 22 give "опоры"; 5,
    /// 11, 13 and 0 give "опор". Target numbers are listed through JoinRanges.
    /// </summary>
    internal static string BuildReportItem(string from, List<EnPoleRecord> targets)
    {
        var n = targets.Count;
        string word;
        if (n % 10 != 1 || n % 100 == 11)
        {
            var last = n % 10;
            word = last >= 2 && last <= 4 && (n % 100 < 10 || n % 100 >= 20) ? "опоры" : "опор";
        }
        else
        {
            word = "опора";
        }
        return $"Характеристики столба № {from} - скопированы в {n} {word} ({JoinRanges(targets.Select(p => p.Number).ToList())}).";
    }
}
