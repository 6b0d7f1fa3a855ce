/*
 * Implements three network-calculation commands: a summary of calculated lines, a wire-section
 * selection for one transformer point, and output of that point's one-line scheme as a table in
 * model space. Each command loads ProjectSettings from the drawing database and reads drawing
 * objects inside a short transaction. It then shows a modal window with no transaction open, and
 * writes any results in a new transaction. Section selection and the scheme both keep only
 * NetCalc.BuildInputs lines whose SourceId equals the picked point's handle string. Under the test
 * console, calculation still runs but the dialogs are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

/// <summary>Команды AutoCAD.</summary>
public partial class Commands
{
    /// <summary>Интерактивный расчёт сетей: сводная таблица результатов.</summary>
    private void ShowCalcSummary()
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        List<CalcResult> results;
        int dropInputs;
        // Holds the handle string of a pole taken from the pickfirst selection. It later keys
        // NetCalc.LastAll so the window opens on that pole's report block; null means nothing is
        // preselected.
        string? chosen = null;

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Only the first selected object that gives a pole, or a route with its own poles,
            // decides the choice; the loop breaks right after it.
            var sel = doc.Editor.SelectImplied();
            if (sel != null && sel.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                foreach (var id in sel.Value.GetObjectIds())
                {
                    // выбрали надпись — берём опору, с которой она связана
                    var owner = Labels.PoleOf(tr, id);
                    // When the object is not a label, PoleOf yields a null id and the selected
                    // object itself is read as a pole.
                    var pole = Drawing.ReadPole(tr, !owner.IsNull ? owner : id);
                    if (pole != null)
                    {
                        chosen = pole.Id.Handle.ToString();
                        break;
                    }
                    // For a route, the pole with the largest Item2 is taken. For example, Item2
                    // values 0, 5 and 12 pick the pole paired with 12.
                    if (Drawing.ReadRoute(tr, id, s) != null)
                    {
                        var own = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), s);
                        var last = own.OrderBy(o => o.Item2).Select(o => o.Item1).LastOrDefault();
                        if (last != null) { chosen = last.Id.Handle.ToString(); break; }
                    }
                }

            // Network results come first, and transformer-point results are appended after them.
            results = NetCalc.CalculateAll(db, tr, s);
            // A failure in the transformer-point calculation is logged, and the summary still
            // shows the network results.
            try
            {
                results.AddRange(EnCalc.Calculate(db, tr, s, EnCalc.SupplyFromLast(tr))
                    .Select(EnCalc.ToResult));
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, "EN-445", "расчёт трансформаторных пунктов пропущен");
            }

            // Counts routes whose line name is empty, meaning routes not assigned to any line; the
            // window receives this count.
            dropInputs = Drawing.AllRoutes(db, tr).Select(id => Drawing.ReadRoute(tr, id, s))
                .Count(r => r != null && r.LineName.Length == 0);
            tr.Commit();
        }

        // Both calculations gave nothing, so a second transaction counts drawn lines to choose
        // between the two messages.
        if (results.Count == 0)
        {
            // Линии есть, но ни одной рассчитанной — проблема в характеристиках, а не «не найдено».
            int lineCount;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                lineCount = Kl.AllLines(db, tr).Count;
                tr.Commit();
            }
            Report(lineCount > 0
                ? $"Найдены линии ({lineCount}), но ни одна не получила характеристик (марка, сечение, материал). Загрузите таблицы /НЗ_Загрузить_ПКТЭ_и_КЛ из НЗТ (каталог оборудования и марки кабелей) и проставьте характеристики /НЗ_Характеристики."
                : "Не найдено трасс сетей 0,4 кВ и ЛЭП 0,4–20 кВ.");
            return;
        }

        // Консоль тестов: только сам расчёт, без диалогов.
        if (App.IsConsole)
            return;

        // The flagged line names are read before MarkP263 runs in its own transaction. The message
        // appears only when that list is non-empty.
        if (NetCalc.P263Pending)
        {
            var flagged = NetCalc.P263Lines();
            using (var tag = db.TransactionManager.StartTransaction())
            {
                NetCalc.MarkP263(db, tag);
                tag.Commit();
            }
            if (flagged.Count > 0)
                Report("Изменилась схема электрических соединений — требуется повторное определение сечения кабелей для: " + string.Join(", ", flagged));
        }

        // Окно — сводная таблица; выбор строки выводит её расчётный блок.
        var rep = chosen != null && NetCalc.LastAll.TryGetValue(chosen, out var blocks) && blocks.Count > 0
            ? blocks[0].Item2 : null;
        // rep is the first block's text for the chosen pole, or null. The row callback rebuilds a
        // report for that single result through CalcReport.
        Modal.Show(new Ui.CalcSummaryWindow(results, NetCalc.Substations.ToList(),
            r => CalcReport(new List<CalcResult> { r }, s, false, true), rep, dropInputs));
    }

    /// <summary>
    /// Passes the text and blocks unchanged to Ui.Dialogs.Report.
    /// </summary>
    private static void BuildReportItem(string text, List<Ui.Dialogs.ReportBlock> blocks)
        => Ui.Dialogs.Report(text, blocks);

    /// <summary>NZ_PODBOR — подбор сечений проводов (оптимизатор ТП).</summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_PODBOR", Autodesk.AutoCAD.Runtime.CommandFlags.Session)]
    public void OptimizeSections() => ErrorLog.Run("Подбор сечений ТП", () =>
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        // Incomplete settings stop the command before the user is asked to pick a point.
        if (!CheckSettingsComplete(s)) return;

        var tp = PickTp(doc, "Подбор сечений: укажите трансформаторный пункт");
        if (tp == null) return;

        Ui.OptimizeWindow.Setup setup;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The setup is built and the transaction committed before the window opens, so the
            // dialog runs with no open transaction.
            setup = BuildOptimizeSetup(db, tr, s, tp);
            tr.Commit();
        }
        // An empty list means no line in the inputs is fed from this point.
        if (setup.Lines.Count == 0)
        {
            Report($"У ТП «{tp.Name}» нет отходящих линий 0,4 кВ с расчётной нагрузкой.");
            return;
        }

        if (App.IsConsole) return;
        // Dialog parameters may already be saved here even when the user cancels; null means
        // cancel.
        var chosen = ChooseOptimizedVariant(setup, s, db);
        if (chosen == null) return;

        try
        {
            int changed;
            List<string> warnings;
            // ApplySections writes the chosen sections and returns the number of changed lines
            // plus warnings. An InvalidOperationException from this block is shown as a message.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                (changed, warnings) = NetCalc.ApplySections(db, tr, s, tp.Id, chosen);
                tr.Commit();
            }
            // Runs after the commit, so it sees the new sections; its warnings are merged without
            // duplicates.
            Topology.SyncAll(db, s, Confirm, Report, w =>
            {
                if (!warnings.Contains(w)) warnings.Add(w);
            });
            // Distinct sections are listed with a unit suffix; for example, 35 and 50 give "35
            // мм², 50 мм²".
            Report($"ТП: {chosen.Title} — {string.Join(", ", chosen.DistinctSections.Select(x => x + " мм²"))}; " +
              $"обновлено линий в проекте: {changed}.{(warnings.Count > 0 ? "\n" + string.Join("\n", warnings) : "")}\n" +
              "Перезапустите команды расчёта (/Q, /Саф) — у них свои кэши.");
        }
        catch (System.InvalidOperationException ex) { Report(ex.Message); }
    });

    /// <summary>Исходные данные окна подбора сечений для ТП.</summary>
    internal static Ui.OptimizeWindow.Setup BuildOptimizeSetup(Database db, Transaction tr, ProjectSettings s, TpRecord tp)
    {
        var reference = NetCalc.Reference;
        var source = tp.Id.Handle.ToString();
        // Ice region "I" uses MinSectionIceI and any other value uses MinSectionIceII. Inside a
        // settlement the larger of that and MinSectionSettlement applies; for example, ice 25 and
        // settlement 35 give 35 inside and 25 outside.
        var inSettl = s.Ice == "I" ? reference.MinSectionIceI : reference.MinSectionIceII;
        return new Ui.OptimizeWindow.Setup
        {
            TpName = tp.Name,
            Lines = NetCalc.BuildInputs(db, tr, s)
                .Where(li => li.SourceId == source).ToList(),
            Options = NetCalc.OptimizeOptions(s),
            MinInSettlement = Math.Max(inSettl, reference.MinSectionSettlement),
            MinOutside = inSettl,
            InSettlement = s.InSettlement,
            NormLossLimit = reference.VoltageLossLimitPercent,
            NormLossSource = reference.VoltageLossSource,
            DeltaUTempC = s.DeltaUTempC,
            GrowthPercent = s.GrowthPercent,
            FreeRoutes = Drawing.AllRoutes(db, tr).Select(id => Drawing.ReadRoute(tr, id, s))
                .Count(r => r != null && r.LineName.Length == 0),
        };
    }

    /// <summary>Запуск подбора. Параметры диалога сохраняются сразу — независимо от «Применить».</summary>
    private static OptimizedVariant? ChooseOptimizedVariant(Ui.OptimizeWindow.Setup setup, ProjectSettings s, Database db)
    {
        // The optimizer and its network calculator share the same NetCalc.Reference tables.
        var dlg = new Ui.OptimizeWindow(setup, new SectionOptimizer(new NetworkCalculator(NetCalc.Reference), NetCalc.Reference));
        var applied = Modal.Show(dlg) == true;
        // Settings are written only when one of the three values changed, and this happens whether
        // or not the user pressed apply.
        if (s.InSettlement != dlg.InSettlement || s.KeepSpans != dlg.KeepSpans || s.LossLimitPercent != dlg.LossLimit)
        {
            s.InSettlement = dlg.InSettlement;
            s.KeepSpans = dlg.KeepSpans;
            s.LossLimitPercent = dlg.LossLimit;
            s.Save(db);
        }
        // Chosen is returned only when the dialog closed with true.
        return applied ? dlg.Chosen : null;
    }

    /// <summary>NZ_SHEMA — однолинейная схема ТП таблицей в пространстве модели.</summary>
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_SHEMA", Autodesk.AutoCAD.Runtime.CommandFlags.Session)]
    public void DrawScheme() => ErrorLog.Run("Вывести схему", () =>
    {
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        // The pickfirst selection is captured before PickTp prompts the user.
        var sel = ed.SelectImplied();
        List<ObjectId> ids = sel != null && sel.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK
            ? sel.Value.GetObjectIds().ToList() : new List<ObjectId>();
        var tp = PickTp(doc, "Схема: укажите трансформаторный пункт");
        if (tp == null) return;

        List<(string Line, string Title)> lines0;
        HashSet<string> suggested;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Each pair keeps the input line name as the key and the result line name as the title
            // shown in the dialog.
            var pairs = BuildSchemeLines(db, tr, s, tp);
            lines0 = pairs.Select(t => (t.In.LineName, t.Res.LineName)).ToList();
            var poleKeys = new HashSet<string>();
            // A selected pole adds its own handle. A selected route adds every own pole lying on
            // it.
            foreach (var id in ids)
            {
                var pole = Drawing.ReadPole(tr, id);
                if (pole != null) poleKeys.Add(pole.Id.Handle.ToString());
                else if (Drawing.ReadRoute(tr, id, s) != null)
                    foreach (var (rec, _) in Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), s))
                        poleKeys.Add(rec.Id.Handle.ToString());
            }
            // выбраны опоры или трассы — предлагаются линии, проходящие через них
            var fromSel = pairs.Where(t => t.In.Nodes.Any(n => poleKeys.Contains(n.Id)))
                .Select(t => t.In.LineName).ToList();
            // SchemeLinesOff holds '|'-joined names of lines left unchecked last time, and empty
            // pieces are dropped. Suggestions come from lines through selected poles, otherwise
            // from lines not switched off. If that leaves nothing, all lines are suggested; for
            // example, lines A, B, C with "A|B|C" stored and no selection suggest all three.
            var off = new HashSet<string>(s.SchemeLinesOff.Split('|').Where(x => x.Length > 0));
            suggested = new HashSet<string>(fromSel.Count > 0
                ? fromSel
                : lines0.Select(t => t.Line).Where(l => !off.Contains(l)));
            if (suggested.Count == 0)
                suggested = lines0.Select(t => t.Line).ToHashSet();
            tr.Commit();
        }
        // Checked after the commit, so the transaction is closed on this early return.
        if (lines0.Count == 0)
        {
            Report($"У ТП «{tp.Name}» нет расчётных линий 0,4 кВ и ЛЭП.");
            return;
        }
        // In the console the stored kind and the suggested lines are used without a dialog.
        int kind = s.SchemeKind;
        var chosen = suggested.ToList();
        if (!App.IsConsole)
        {
            var dlg = new Ui.SchemeWindow(tp.Name, lines0, suggested, s.SchemeKind, s.SchemePartMm, s.SchemePartWidthMm, s.SchemeCompact);
            var ok = Modal.Show(dlg) == true;
            if (!ok) return;
            kind = dlg.Kind;
            chosen = dlg.Selected;
            s.SchemePartMm = dlg.PartMm;
            s.SchemePartWidthMm = dlg.PartWidthMm;
            s.SchemeCompact = dlg.Compact;
            s.SchemeKind = kind;
            // Stores the complement of the chosen set, so lines absent from this list come up
            // suggested next time.
            s.SchemeLinesOff = string.Join("|", lines0.Select(t => t.Line).Where(l => !chosen.Contains(l)));
            s.Save(db);
        }

        // Text height is converted from metres to drawing units for the corner preview.
        var h = s.ToUnits(s.TextHeightM);
        var inserted = PlaceJig.Pick(ed, "Укажите точку вывода схемы (левый верхний угол) в любом месте чертежа",
            PlaceJig.Corner(CoaxialDupM * s.UnitsPerPaperMm, "Схема ТП " + tp.Name, h));
        // Null means the user cancelled placement.
        if (inserted == null) return;
        var pt = inserted!.Value;

        using var k = db.TransactionManager.StartTransaction();
        // The lines are recalculated inside this transaction instead of reusing the pairs from the
        // earlier, committed one.
        var curLines = BuildSchemeLines(db, k, s, tp);
        // The table snapshot is taken before drawing and passed to ToView afterwards, together
        // with the insertion point.
        var before = Ixdavel.Acad.Tables.Snapshot(db, k);
        var drawn = DrawSchemeAt(db, k, s, tp, curLines, chosen, kind, pt, s.SchemeCompact);
        Ixdavel.Acad.Tables.ToView(db, k, before, pt);
        k.Commit();
        // Compares the number of chosen pairs with the number Scheme.Draw reports as placed.
        App.Message($"Схема ТП {tp.Name}: выбрано {chosen.Count} пар, размещено {drawn}.");
    });

    /// <summary>Размещение схемы ТП в пространстве модели.</summary>
    internal static int DrawSchemeAt(Database db, Transaction tx, ProjectSettings s, TpRecord tp,
        List<(CalcInput In, CalcResult Res)> lines, ICollection<string> chosenLines, int kind,
        Autodesk.AutoCAD.Geometry.Point3d pt, bool compact = false)
    {
        // Each line is labelled with the wire of its first segment. Duplicate line names make
        // ToDictionary throw.
        var names = lines.ToDictionary(t => t.In.LineName, t => t.Res.Segments.FirstOrDefault()?.WireText ?? "");
        // Kind 1 or 3 sets the first flag, and kind 2 or higher sets the second; kind 0 clears
        // both and kind 3 sets both.
        return Scheme.Draw(db, tx, s, tp, lines, kind is 1 or 3, pt, kind >= 2,
            null, null, chosenLines, names, false, "", compact);
    }

    /// <summary>Участки других линий 0,4 кВ, общие с расчётом линии.</summary>
    internal static string BuildReportText(CalcResult r, IEnumerable<CalcResult> all)
    {
        var parts = new List<string>();
        // Only results that have segments are compared.
        foreach (var o in all.Where(o => o.Segments.Count > 0))
        {
            // Keeps this result's segments whose end node matches any segment end of the other
            // result, in this result's order.
            var segs = r.Segments.Where(x => o.Segments.Any(y => y.ToId == x.ToId)).ToList();
            if (segs.Count == 0) continue;
            var nm0 = o.LineName;
            var i0 = nm0.IndexOf(" на ", System.StringComparison.Ordinal);
            // The line name is cut before " на "; for example, "Л-1 на ТП-5" becomes "Л-1". A name
            // that starts with " на " stays whole because the index must be above zero.
            var shortName = i0 > 0 ? nm0.Substring(0, i0) : nm0;
            parts.Add(shortName + ": " + StripShortPrefix(segs[0].ToName) + "…" + StripShortPrefix(segs[segs.Count - 1].ToName));
        }
        // Returns an empty string when no other line shares a segment.
        return parts.Count > 0 ? "участки " + string.Join("; ", parts) : "";
    }

    /// <summary>Расчётные линии ТП вместе с результатом расчёта каждой.</summary>
    internal static List<(CalcInput In, CalcResult Res)> BuildSchemeLines(Database db, Transaction tr, ProjectSettings s, TpRecord tp)
    {
        // One calculator over NetCalc.Reference computes each input of this point once.
        var calc = new NetworkCalculator(NetCalc.Reference);
        return NetCalc.BuildInputs(db, tr, s)
            .Where(li => li.SourceId == tp.Id.Handle.ToString())
            .Select(li => (li, calc.Calculate(li)))
            .ToList();
    }

    /// <summary>Обозначение участка «откуда — куда».</summary>
    internal static string FormatSegmentRange(SegmentResult r)
    {
        const string TP = "ТП-";
        var to = r.ToName;
        // The prefix match is ordinal, so case matters, and only these three spellings are
        // recognised.
        var pfx = new[] { "опора", "Опора", "опоры" }.FirstOrDefault(pf => to.StartsWith(pf, System.StringComparison.Ordinal));
        if (pfx != null)
        {
            var rest = to.Substring(pfx.Length).TrimStart(' ', '—').Trim();
            // After the prefix, spaces and dashes are trimmed. Empty, "№" or "n" gives "КТП"; for
            // example, "опора 12" gives "ОП №12-КТП", and the final text is the from name, then
            // "ТП-", then this part.
            to = (rest.Length == 0 || rest == "№" || rest == "n" ? "КТП" : "ОП №" + rest + "-КТП");
        }
        else to = StripShortPrefixCopy(to);
        return StripShortPrefixCopy(r.FromName) + TP + to;
    }

    /// <summary>Перечень линий ТП с замечаниями по нагрузке, иначе — переданные имена.</summary>
    internal static string FormatSubstationLines(SubstationResult sub, IReadOnlyList<string> fallback)
    {
        // Only lines with load problems are listed, each name once; when there are none, the
        // fallback names are used.
        var names = sub.Lines.Where(l => l.Load.Problems.Count > 0).Select(l => l.Name).Distinct().ToList();
        return "Линии: " + (names.Count > 0 ? string.Join(", ", names) : string.Join(", ", fallback));
    }
}
