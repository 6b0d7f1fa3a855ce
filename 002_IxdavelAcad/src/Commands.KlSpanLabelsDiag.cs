/*
 * Diagnostic and self-test routines for cable lines and their span labels. DiagP231 reads every
 * line whose name ends in "КЛ" in one transaction and writes its spans and the MText and dimension
 * labels tagged to it into a UTF-8 text file. RunLineTest builds a temporary line from board
 * "ВРУ-20" and works through a fixed sequence of transactions. The sequence is: place poles, sync,
 * erase and hide a label, move the last pole, unhide, resync, then erase everything it created;
 * each stage is reported through the result callback. RunTableLayoutTest lays out two tables with
 * the shared text style, checks their column widths and aborts its transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Ixdavel.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_DIAG_P231")]
    public void DiagP231()
    {
        // Выгрузка КЛ чертежа, их пролётов и меток ЭО построчно в текстовый файл; чертёж не меняется.
        var db = Doc.Database;
        // Settings are loaded once; a null MetersPerUnit is treated as 1 when converting spans to
        // meters below.
        var set = ProjectSettings.Load(db);
        var sb = new System.Text.StringBuilder();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Poles and the hidden-key set are read once and reused for every line.
            var poles = PoleLayout.AllPoles(db, tr);
            var hidden = Ixdavel.Acad.SymbolEdits.Hidden(db, tr);
            foreach (var ln in PoleLayout.AllLines(db, tr).Where(l => l.Name.EndsWith("КЛ")))
            {
                sb.AppendLine($"{ln.Name} {CableLayout.HandleOf(ln.Id)} len={EnDims.Offset(ln)} kv={ln.Extra.GetValueOrDefault("кВ")}");
                foreach (var sp in EnDims.Spans(tr, ln, poles, set))
                    sb.AppendLine($"  span {sp.From}→{sp.To} key={sp.Key} A=({FormatPoint(sp.StartPoint)}) B=({FormatPoint(sp.EndPoint)}) planM={sp.PlanM:0.00} factM={(sp.EndPoint - sp.StartPoint).Length * (set.MetersPerUnit ?? 1):0.00} hidden={(hidden.Contains(EnDims.BuildSpanKey(CableLayout.HandleOf(ln.Id), sp.Key)) ? "да" : "нет")}");
                // Model space is scanned again for each line, so the work grows with lines times
                // entities.
                foreach (var o in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    // Erased ids and objects that are not entities are skipped.
                    if (o.IsErased || tr.GetObject(o, OpenMode.ForRead) is not Entity e) continue;
                    if (e is not (MText or Dimension)) continue;
                    var x = NzStore.Read(tr, e);
                    // Only entities tagged NZ_OBJECT "ЭО" whose "line" value equals this line's
                    // handle are kept; untagged entities return null and are skipped.
                    if (x == null || x.GetValueOrDefault("NZ_OBJECT") != "ЭО" || x.GetValueOrDefault("line") != CableLayout.HandleOf(ln.Id)) continue;
                    // Dimension labels are read as AlignedDimension to print both extension-line
                    // points.
                    sb.AppendLine(e is MText mtx ? $"  мет [{mtx.Handle}] @{FormatPoint(mtx.Location)} \"{mtx.Text}\" span={x.GetValueOrDefault("span")}" : $"  размер [{((AlignedDimension)e).Handle}] @{FormatPoint(((AlignedDimension)e).XLine1Point)}→{FormatPoint(((AlignedDimension)e).XLine2Point)} meas={((Dimension)e).Measurement:0.00} \"{((Dimension)e).DimensionText}\" span={x.GetValueOrDefault("span")}");
                }
            }
            tr.Commit();
        }
        // The folder is TEMP if set, else the drawing's folder, else the system temp path;
        // UTF8Encoding(true) writes a byte-order mark.
        File.WriteAllText(Path.Combine(System.Environment.GetEnvironmentVariable("TEMP")
            ?? Path.GetDirectoryName(db.Filename) ?? Path.GetTempPath(), "ixdavel-diag-p231.txt"),
            sb.ToString(), new System.Text.UTF8Encoding(true));
    }

    // Свой кабель на ВРУ-20: размеры и метки пролётов, их скрытие, восстановление и повторный Sync.
    internal static void RunLineTest(Database database, System.Text.StringBuilder report, System.Action<bool, string> result)
    {
        // labels carries the state shared by all stages: database, line id, meters per unit and
        // the key of the removed label.
        var labels = new DimensionLabelBuilder();
        labels.Database2 = database;
        var db = labels.Database2; var pass = result;
        var em = ProjectSettings.Load(db);
        // If span labels were on, SyncSpanMarks is called with false now and with true after
        // cleanup.
        bool labsWas = em.SpanLabels;
        if (labsWas) SyncSpanMarks(db, false);
        // Settings are re-read after SyncSpanMarks so em holds what is stored now.
        em = ProjectSettings.Load(db);
        // pairOff is 4 m in drawing units, passed to every Draw call.
        double pairOff = em.ToUnits(4);
        labels.MetersPerUnit = em.MetersPerUnit ?? 1;
        using (var tr0 = db.TransactionManager.StartTransaction())
        {
            // First throws if the drawing has no board named "ВРУ-20".
            var v20 = DistributionBoard.All(db, tr0).First(v => v.Name == "ВРУ-20").Position;
            // The route runs 40 m west from the board and then 40 m north, 80 m in all.
            var line = CreateLine(db, tr0, [v20, v20 + new Vector3d(-em.ToUnits(40), 0, 0),
                v20 + new Vector3d(-em.ToUnits(40), em.ToUnits(40), 0)], em, out _, out _);
            labels.lineId = line.Id;
            PlacePolesOnLine(db, tr0, line,
                new EnPoleRecord { Series = "СВ110-09", HeightM = 9, Bracket = "СВК-2", LampW = 84, CosPhi = 0.95, RiseM = 1 },
                30, false, false, em);
            tr0.Commit();
        }
        // SyncProject runs after the commit so it sees the new line and poles.
        SyncProject(db, em);
        List<EnDims.Span> spans;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ln = CableLayout.ReadLine(tr, labels.lineId);
            var poles = PoleLayout.AllPoles(db, tr);
            EnDims.Draw(db, tr, ln, poles, em, pairOff);
            spans = EnDims.Spans(tr, ln, poles, em);
            tr.Commit();
        }
        // stubCnt counts the spans IsShortSpan accepts.
        int stubCnt = spans.Count(labels.IsShortSpan);
        string keyList;
        using (var tr2 = db.TransactionManager.StartTransaction())
        {
            var check = new SpanCheckContext();
            check.Geometry = labels;
            var list = check.Geometry.CollectLabels(tr2);
            check.bySpan = spans.ToDictionary(s => s.Key, s => s);
            bool keysOk = list.All(check.MatchesSpanLabel);
            keyList = string.Join(";", list.Select(check.Geometry.LabelText));
            // The check passes with exactly two spans, one of them short, one label per span and
            // every label key matching a span.
            pass(spans.Count == 2 && stubCnt == 1 && list.Count == spans.Count && keysOk,
                $"КЛ свой ВРУ-20: пролётов {spans.Count} (с опорой и размерами {stubCnt}), меток {list.Count}, ключи {keyList}");
            tr2.Commit();
        }
        // The erase handler is attached only around this erase and detached in finally, even when
        // First throws.
        ObjectErasedEventHandler onErased = labels.OnObjectErased;
        db.ObjectErased += onErased;
        try
        {
            using (var tr3 = db.TransactionManager.StartTransaction())
            {
                // The short span is the one labelled with MText (long spans get dimensions); First
                // throws if it has no label.
                var lab17 = labels.CollectLabels(tr3).First(t => t.Item1 is MText && spans.ToDictionary(s => s.Key).TryGetValue(t.Item2, out var sp) && labels.IsShortSpan(sp));
                // The span key of the erased label is kept for the later hidden-set checks.
                labels.RemovedLabel = lab17.Item2;
                lab17.Item1.UpgradeOpen(); lab17.Item1.Erase();
                tr3.Commit();
            }
        }
        finally
        {
            db.ObjectErased -= onErased;
        }
        using (var trPr = db.TransactionManager.StartTransaction()) {
            // Erased entities are hidden in their own transaction, after the erase is committed.
            SymbolEdits.HideErasedEntities(db, trPr); trPr.Commit(); }
        using (var tr4 = db.TransactionManager.StartTransaction())
        {
            var kl = CableLayout.ReadLine(tr4, labels.lineId);
            var onLine = PoleLayout.PolesOn(tr4, kl, PoleLayout.AllPoles(db, tr4), em);
            // Item2 is used as the distance along the line in meters: at 80 with MetersPerUnit 0.5
            // the pole moves to (80 − 3) / 0.5 = 154 units.
            var last = onLine[onLine.Count - 1];
            var moved = ((Polyline)tr4.GetObject(labels.lineId, OpenMode.ForRead)).GetPointAtDist((last.Item2 - 3) / labels.MetersPerUnit);
            var lPole = (BlockReference)tr4.GetObject(last.Item1.Id, OpenMode.ForWrite);
            // Only X and Y move; the pole keeps its Z.
            lPole.Position = new Point3d(moved.X, moved.Y, last.Item1.Position.Z);
            tr4.Commit();
        }
        SyncProject(db, em);
        string nameList;
        using (var tr5 = db.TransactionManager.StartTransaction())
        {
            var genome = labels.CollectLabels(tr5);
            var factSpans = EnDims.Spans(tr5, CableLayout.ReadLine(tr5, labels.lineId), PoleLayout.AllPoles(db, tr5), em);
            nameList = string.Join(";", genome.Select(labels.DisplayText));
            // After the resync, labels must number one less than spans, none may count as gone,
            // and the removed key must still be hidden.
            pass(!genome.Any(labels.IsGone) && genome.Count == factSpans.Count - 1 &&
                SymbolEdits.Hidden(db, tr5).Contains(EnDims.BuildSpanKey(CableLayout.HandleOf(labels.lineId), labels.RemovedLabel)),
                $"устаревшая опора больше не исчезает: меток {genome.Count}, пролётов {factSpans.Count} ({nameList})");
            tr5.Commit();
        }
        int un;
        using (var tr6 = db.TransactionManager.StartTransaction())
        {
            // Unhide returns how many keys it revealed for this line; exactly one is expected.
            un = EnDims.Unhide(db, tr6, CableLayout.HandleOf(labels.lineId));
            var back = CableLayout.ReadLine(tr6, labels.lineId);
            EnDims.Draw(db, tr6, back, PoleLayout.AllPoles(db, tr6), em, pairOff);
            var labels2 = labels.CollectLabels(tr6);
            // After the redraw, labels must again number as many as the spans.
            pass(un == 1 && labels2.Any(labels.IsGoneLabel) &&
                labels2.Count == EnDims.Spans(tr6, back, PoleLayout.AllPoles(db, tr6), em).Count,
                $"восстановленная связь: раскрыт {un}, меток {labels2.Count}");
            tr6.Commit();
        }
        using (var tr7 = db.TransactionManager.StartTransaction())
        {
            var all = labels.CollectLabels(tr7);
            foreach (var t in all)
            {
                t.Item1.UpgradeOpen();
                // Each label is rewritten with tag "ЭО" and only the line handle.
                NzStore.Write(tr7, t.Item1, "ЭО", new Dictionary<string, string> { ["line"] = CableLayout.HandleOf(labels.lineId) }, default);
            }
            // The first MText label is erased without the erase handler attached.
            var victim = all.First(t => t.Item1 is MText);
            labels.RemovedLabel = victim.Item2;
            victim.Item1.Erase();
            Ixdavel.Acad.SymbolEdits.Unhide(db, tr7, k => k.Contains("Полотно"));
            // The line's "кВ" entry is replaced and written back before the next Sync.
            var back = CableLayout.ReadLine(tr7, labels.lineId); back.Extra["кВ"] = "ВЛ 1 кВ ф.П;ф.У";
            CableLayout.WriteLine(tr7, back);
            tr7.Commit();
        }
        using (var tr8 = db.TransactionManager.StartTransaction())
        {
            EnDims.Sync(db, tr8, em, PoleLayout.AllLines(db, tr8), PoleLayout.AllPoles(db, tr8), false);
            var now = labels.CollectLabels(tr8);
            // Every remaining label is cast to MText, so a dimension left here would throw.
            var nowNames = string.Join(";", now.Select(t => ((MText)t.Item1).Contents));
            // Sync must leave exactly one label, none containing the removed key, and that key
            // still hidden.
            pass(!now.Any(labels.IsGoneRecord) && now.Count == 1 &&
                now.All(t => !((MText)t.Item1).Contents.Contains(labels.RemovedLabel)) &&
                SymbolEdits.Hidden(db, tr8).Contains(EnDims.BuildSpanKey(CableLayout.HandleOf(labels.lineId), labels.RemovedLabel)),
                $"метка не разоблачается после Sync: {nowNames}, спрятана {labels.RemovedLabel}");
            tr8.Commit();
        }
        using (var tr9 = db.TransactionManager.StartTransaction())
        {
            var kl = CableLayout.ReadLine(tr9, labels.lineId);
            var poles = PoleLayout.AllPoles(db, tr9);
            // Cleanup removes the line's dimensions, erases its poles and then the line itself.
            EnDims.Remove(db, tr9, new List<KlLineRecord> { kl });
            foreach (var (pole, _) in PoleLayout.PolesOn(tr9, kl, poles, em))
                tr9.GetObject(pole.Id, OpenMode.ForWrite).Erase();
            tr9.GetObject(labels.lineId, OpenMode.ForWrite).Erase();
            tr9.Commit();
        }
        // Span labels are turned back on only if they were on at the start, then the project is
        // synced again.
        if (labsWas) SyncSpanMarks(db, true);
        SyncProject(db, em);
        report.AppendLine($"Итоги: факт {keyList}, после сдвига опоры {nameList}.");
    }

    internal static void RunTableLayoutTest(Database database, StringBuilder report, Action<bool, string> check)
    {
        var db = database; var sb = report; var pass = check;
        var set = ProjectSettings.Load(db);
        var stretched = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The text style is ensured inside the transaction that is aborted at the end.
            var stdId = Labels.EnsureTextStyle(tr, db);
            // The same checks run for the cable table and for the journal.
            foreach (var doc in new[] { BuildCableTable(db, tr, set), CableLayout.Journal(db, tr, set) })
            {
                var width = new ColumnWidthChecker();
                width.Doc2 = doc;
                width.Table = Tables.FromDoc(db, width.Doc2);
                using (width.Table)
                {
                    // Every cell gets the shared style before GenerateLayout, so measured widths
                    // reflect that style.
                    foreach (var r in Enumerable.Range(0, width.Table.Rows.Count))
                    foreach (var c in Enumerable.Range(0, width.Table.Columns.Count))
                        width.Table.Cells[r, c].TextStyleId = stdId;
                    width.Table.GenerateLayout();
                    // Column indexes where the table is wider than the document's width are
                    // collected with a description each.
                    var over = Enumerable.Range(0, doc.Widths.Length)
                        .Where(width.IsWiderThanDoc)
                        .Select(width.DescribeWidthMismatch).ToList();
                    double total = Enumerable.Range(0, width.Table.Columns.Count).Sum(width.ColumnWidth);
                    // A table passes when no column is too wide and the total width is 395 within
                    // 0.01, which the message reports in mm.
                    pass(over.Count == 0 && Math.Abs(total - 395) < 0.01,
                        $"Таблица «{doc.Title}» укладывается в {total:0.00} мм: " + string.Join("; ", over));
                    stretched.Add($"{doc.Title} {total:0.#}");
                }
            }
            // Abort rolls back everything done in this transaction, the text style included.
            tr.Abort();
            // The report line lists each table title with its total width to one decimal.
            sb.AppendLine($"Округления таблицы: " + string.Join("; ", stretched) +
                $" m ≤ ölay. Размеры дотом правки в author; при расширении перехрестка" +
                $"-журнал передель распирать уход на разногло (по моделям), φ и строки авторе выше.");
        }
    }
}
