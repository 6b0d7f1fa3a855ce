/*
 * Commands for pole grounding and for a documentation diagnostic dump. ApplyGroundToPoles writes a
 * manual grounding mode onto chosen poles inside one transaction. It then re-syncs labels, reruns
 * the automatic grounding pass and re-syncs lock marks, and builds a summary string. RunGrounding
 * runs only the automatic pass and turns its decisions into report blocks through
 * BuildGroundingReport, which the dialog shares. WriteDiagnostics reads settings, poles, routes,
 * cable lines, wire lengths and crossing works in one read transaction, then writes the text to a
 * UTF-8 file.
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
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using ReportBlock = Ixdavel.Acad.Ui.Dialogs.ReportBlock;

namespace Ixdavel.Acad
{
    /// <summary>Обработчики команд AutoCAD.</summary>
    public partial class Commands
    {
        /// <summary>Записывает режим заземления выбранным опорам и возвращает итоговое сообщение</summary>
        internal static string ApplyGroundToPoles(Database db, ProjectSettings s, List<ObjectId> ids, string zagMan)
        {
            // Maps the requested mode to a label: the gate constant, the short-circuit constant,
            // and any other value, including empty, read as no grounding.
            string label = zagMan == GroundRules.ZagGate ? "заземляющие разъединители" : zagMan == GroundRules.ZagKz ? "добавлены КЗ" : "без заземления";
            int done = 0; var nums = new List<string>();
            // Declared before the transaction, so the scope covers every write below and is
            // disposed only after the transaction is disposed.
            using var d = OwnStyle.Scope(db);
            var tr = db.TransactionManager.StartTransaction();
            try
            {
                foreach (var id in ids)
                {
                    var r = Drawing.ReadPole(tr, id);
                    // Ids that do not read as poles are skipped and are left out of both the list
                    // and the count.
                    if (r == null) continue;
                    nums.Add(r.Number);
                    // Only poles whose mode actually differs are rewritten, so done counts real
                    // changes and can be lower than nums.Count.
                    if (r.GroundManual != zagMan) { r.GroundManual = zagMan; Drawing.UpdatePole(db, tr, r, s); done++; }
                }
                // Labels, automatic grounding and lock marks run in this order after all manual
                // modes are written, so the automatic pass sees the new manual overrides across
                // the whole network.
                Labels.Sync(db, tr, s);
                Grounding.Apply(db, tr, s, out var _);
                LockMarks.Sync(db, tr, s);
                // Re-reads the selected poles after the grounding pass and counts those now
                // grounded, excluding poles whose manual mode is the explicit no-ground value.
                int grounded = ids.Select(id => Drawing.ReadPole(tr, id)).Count(r => r is { Grounded: true } && r.GroundManual != GroundRules.ManNot);
                tr.Commit();
                // The transaction is already committed here, so an empty selection still saves the
                // network-wide resync.
                if (nums.Count == 0) return "Предыдущая точка не найдена.";
                // Up to six numbers are listed by name, for example "№ 3, 4, 5"; seven or more
                // collapse to a count such as "7 шт.".
                string list = nums.Count > 6 ? $"{nums.Count} шт." : "№ " + string.Join(", ", nums);
                // An empty mode string means the mode was cleared back to automatic.
                string mode = zagMan.Length == 0 ? "авто" : "вручную";
                return "Навигация выполнена: " + label + " (" + list + ") → " +
                       (done >= nums.Count ? "сохранено ✓" : $"записано {done}, остальные без изменений") +
                       ", заземлено точек всего: " + grounded + " (" + mode + "). " +
                       "Маркеры «заземлить» перераставлены по всей сети. Подписи: отдельная команда «подписи».";
            }
            finally { tr.Dispose(); }
        }

        /// <summary>Общий режим заземления опор; null — если опоры расходятся или их нет</summary>
        internal static string? GetCommonGround(Transaction tr, IEnumerable<ObjectId> ids)
        {
            // Collects the distinct manual modes of all readable poles in the selection.
            var modes = ids.Select(id => Drawing.ReadPole(tr, id))
                .Where(r => r != null)
                .Select(r => r!.GroundManual)
                .Distinct()
                .ToList();
            // Returns null when nothing readable was selected (zero modes) or the poles disagree
            // (two or more), so callers only get a mode that every pole shares.
            if (modes.Count != 1) return null;
            return modes[0];
        }

        /// <summary>
        /// Registers the AutoCAD command; ErrorLog.Run wraps the body under the given title.
        /// </summary>
        [CommandMethod("NZ_ZAZEMLENIE")]
        public void GroundPoles() => ErrorLog.Run("Автозаземление", RunGrounding);

        private void RunGrounding()
        {
            var doc = Doc; var db = doc.Database; var s = ProjectSettings.Load(db);
            // Stops silently here when project settings are incomplete; CheckSettingsComplete is
            // left to tell the user.
            if (!CheckSettingsComplete(s)) return;
            List<(TpRecord Tp, List<GroundDecision> D)> result;
            List<string> warnNoSource;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The automatic pass writes to the drawing and also returns, per substation, its
                // grounding decisions plus warnings about missing sources.
                result = Grounding.Apply(db, tr, s, out warnNoSource);
                tr.Commit();
            }
            // Refreshes the screen after commit so the changed markers show before any report
            // appears.
            doc.Editor.UpdateScreen();
            if (result.Count == 0)
            {
                // Warnings are joined with newlines and appended straight after the sentence.
                Report("Автозаземление: стоек без заземления не потребовалось." +
                       string.Join("\n", warnNoSource));
                return;
            }

            var blocks = BuildGroundingReport(result, warnNoSource, s);
            // The report dialog is built only when not running in console mode.
            if (!App.IsConsole) BuildReportItem("Автозаземление опор", blocks);
        }

        /// <summary>Критерии шагов — формулировки из АНД (без кода). Общие для диалога и отчёта</summary>
        internal static List<ReportBlock> BuildGroundingReport(
            List<(TpRecord Tp, List<GroundDecision> D)> result, List<string> notes, ProjectSettings? s = null)
        {
            var blocks = new List<ReportBlock>();
            // Thresholds shown in the criteria text come from the same options the grounding pass
            // uses, so the report matches the rules applied.
            var cfg = Grounding.Options();
            var rule = new ReportBlock { Heading = "Критерии расстановки (АНД)" };
            rule.Lines.Add($"1) база через {App.Num(cfg.BranchRepeatLengthM)} м от опоры-источника, отходящей от {GroundingRules.SrcEnd}; также: опора с животным, ИП-опора, опора КТП → база вместо прохода;\n" +
                           "2) ответвление есть на анкерной опоре → база вместо ответвления;\n" +
                           $"3) расстояние до предыдущей базы ≥ {App.Num(cfg.IntervalM)} м;\n" +
                           "4) концевик ветви (без база, без ветви) — заземляем только при уже на одну базу меньше нормы;\n" +
                           $"5) ветвевой участок ДО ответвления ≤ {App.Num(cfg.EndDistanceM)} м → базы не ставятся; при ≤ {App.Num(cfg.ServicePoleDistanceM)} м опора зачисляется на последнюю базу;");
            rule.Lines.Add("6) ручная правка имеет приоритет над правилом.");
            // Names the per-base electrode count only when settings are given, an electrode is
            // set, and the reference table knows its key; otherwise it points to the parameter
            // instead.
            rule.Lines.Add(s != null && s.GroundElectrode.Length > 0 && App.Reference.PoleGroundKey(s.GroundElectrode) != null
                ? $"Заземляющий выпуск: {s.GroundElectrodes} на каждую базу (по таблице ЗАЗЕМЛЯЮЩЕГО ВЫПУСКА при проектировании)."
                : "Заземляющий выпуск: по параметру «Н6.2.5 → количество заземляющих выпусков на базу».");
            // Caller notes, such as missing-source warnings, follow the criteria in the same
            // block.
            rule.Lines.AddRange(notes);
            blocks.Add(rule);
            foreach (var (tp, d) in result)
            {
                // Heading counts every decision, while the rows below list only decisions that
                // carry reasons.
                var b = new ReportBlock { Heading = $"{tp.Name}: баз {d.Count(x => x.Ground)}, проходов {d.Count(x => !x.Ground)} шт." };
                b.Head = new[] { "опора", "итог", "до пред. базы, м", "почему" };
                // Wide and Head describe the four-column table layout consumed by ReportBlock.
                b.Wide = 3;
                foreach (var x in d.Where(x => x.Reasons.Count > 0))
                {
                    b.Rows.Add(new[] { "№" + x.Number, x.Ground ? "БАЗА" : "проход",
                        x.Ground ? App.Num(x.DistanceToPreviousM) : "—", string.Join("; ", x.Reasons) });
                    // Kinds runs in step with Rows: 1 for a base, 2 for a pass whose reasons
                    // mention distance, reference data or a branch break, and 0 for any other
                    // pass.
                    b.Kinds.Add(x.Ground ? 1 : x.Reasons.Any(r => r.Contains("дистанции") || r.Contains("опорных данных") || r.Contains("разрыв ветви")) ? 2 : 0);
                }
                blocks.Add(b);
            }
            return blocks;
        }

        /// <summary>
        /// Registers the diagnostic command under the same ErrorLog wrapper.
        /// </summary>
        [CommandMethod("NZ_DIAG_DOCS")]
        public void DiagDocs() => ErrorLog.Run("Диагностика документации", WriteDiagnostics);

        private void WriteDiagnostics()
        {
            var db = Doc.Database;
            var s = ProjectSettings.Load(db);
            var sb = new StringBuilder();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                sb.AppendLine($"Проектные параметры: complete={s.IsComplete}, источник·пл.сеч={s.MetersPerUnit} (задаётся при регистрации ТП), гололёд={s.Ice}, ветер={s.Wind}, пл.сеч={s.Section}, метод={s.LoadMethod}");
                var poles = Drawing.ReadPoles(db, tr);
                var st = Ixdavel.Acad.States.PoleStatuses(db, tr, s);
                // Tallies pole states as "state×count" pairs, for example two poles in state A
                // giving "A×2".
                sb.AppendLine($"Опор: {poles.Count}, на ветвях: {poles.Count(p => !p.RouteId.IsNull)}; состояния: " + string.Join(", ", st.Values.GroupBy(x => x).Select(g => g.Key + "×" + g.Count())));
                // The bill of materials is guarded so a failure becomes a text line and the rest
                // of the dump still runs.
                try
                {
                    var b = CollectBomRows(db, tr, poles, s, out var bomLines, out var bomTotal);
                    sb.AppendLine($"Ведомость а/м: {(b != null ? b.Count(r => r.Level != 1) + " поз." : "нет")}, {bomTotal}");
                    // Only the first twelve bill lines are written.
                    foreach (var l in bomLines.Take(12)) sb.AppendLine("  " + l);
                }
                catch (System.Exception ex) { sb.AppendLine("Ведомость а/м: ошибка — " + ex); }
                var overlaps = Drawing.RouteOverlaps(db, tr, s);
                foreach (var id in Drawing.AllRoutes(db, tr))
                {
                    var r = Drawing.ReadRoute(tr, id, s);
                    var own = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), s);
                    var spans = Drawing.Spans(db, tr, id, s);
                    // A route with no overlap entry keeps the default tuple, so its length prints
                    // as 0 and no intersection suffix is added.
                    overlaps.TryGetValue(id, out var ov);
                    sb.AppendLine(
                        $"Ветвь {id.Handle} «{r.LineName}» сек.{r.Section} {r.LengthM:F2} м: " +
                        $"собств. опор по полилинии {own.Count}, пролётов между собств. опорами {spans.Count} " +
                        $"({spans.Sum(x => x.LengthM):F2} м), state={r.Status}, source={(r.SourceId.IsNull ? "∅" : r.SourceId.Handle.ToString())}, " +
                        $"startPole={(r.StartPoleId.IsNull ? "∅" : r.StartPoleId.Handle.ToString())}, SLACK={r.SlackStart}, " +
                        $"полка КЛ {ov.Item1:F2} м" + (ov.Item1 > 0 ? $" → ПЕРЕСЕЧЕНИЕ с {ov.Item2.Handle}" : ""));
                }
                // A second pass over routes prints endpoints, feeding substation, line title and
                // cable feeds per route.
                foreach (var id in Drawing.AllRoutes(db, tr))
                {
                    sb.AppendLine($"Ветвь {id.Handle}: старт ({((Polyline)tr.GetObject(id, OpenMode.ForRead)).StartPoint.X:F2},{((Polyline)tr.GetObject(id, OpenMode.ForRead)).StartPoint.Y:F2}) → конец ({((Polyline)tr.GetObject(id, OpenMode.ForRead)).EndPoint.X:F2},{((Polyline)tr.GetObject(id, OpenMode.ForRead)).EndPoint.Y:F2}); питающая ТП {(Drawing.FeedingTp(db, tr, id, s) is { IsNull: false } tp ? tp.Handle.ToString() : "∅")}, {Drawing.LineTitle(db, tr, id, s, out _)}; КЛ-стругов: " + string.Join("; ", Kl.CableFeeds(db, tr, id).Select(x => x.Item1.Name + " → №" + x.Item2.Number)));
                }
                // Each cable line is described by its two end assets and polyline endpoints.
                foreach (var kl in Kl.AllLines(db, tr))
                {
                    var pl = (Polyline)tr.GetObject(kl.Id, OpenMode.ForRead);
                    sb.AppendLine($"КЛ-линия {kl.Id.Handle} «{kl.Name}»: {DescribeAssetLabel(tr, kl.StartId)} — {DescribeAssetLabel(tr, kl.EndId)}: ({pl.StartPoint.X:F2},{pl.StartPoint.Y:F2}) — ({pl.EndPoint.X:F2},{pl.EndPoint.Y:F2})");
                }
                // Lists only poles flagged as feed points.
                foreach (var p in poles.Where(p => p.FeedPoint))
                    sb.AppendLine($"Источник: №{p.Number} {p.Id.Handle} ({p.Position.X:F2},{p.Position.Y:F2}), pole={(p.RouteId.IsNull ? "∅" : p.RouteId.Handle.ToString())}");
                var wl = Ixdavel.Acad.Documents.WireLengths(db, tr, s);
                foreach (var kv in wl.Item1) sb.AppendLine($"Провод {kv.Key}: {kv.Value.Item1:F2} м");
                foreach (var extra in wl.Item6) sb.AppendLine("  " + extra);
                // Crossing works are guarded like the bill; rows whose index is in Sections get a
                // "[deriv] " prefix.
                try
                {
                    var k = CrossingMarks.WorksAll(db, tr, s);
                    for (int i = 0; i < k.Rows.Count; i++) sb.AppendLine((k.Sections.Contains(i) ? "[deriv] " : "") + string.Join(" │ ", k.Rows[i]));
                    foreach (var n in k.Notes) sb.AppendLine("  " + n);
                }
                catch (System.Exception ex) { sb.AppendLine("КЛ по ветвям: ошибка — " + ex); }
                // Commits the read-only transaction before writing the file.
                tr.Commit();
            }
            // NZ_DIAG_DIR overrides the output folder when set and non-empty; otherwise the system
            // temp folder is used.
            var dir = Environment.GetEnvironmentVariable("NZ_DIAG_DIR");
            File.WriteAllText(Path.Combine(!string.IsNullOrEmpty(dir) ? dir : Path.GetTempPath(), "nz_diag_docs.txt"),
                sb.ToString(), new UTF8Encoding(true));
            App.Message("Диагностика документации записана в файл.");
        }
    

        /// <summary>What a cable end is tied to: the object's handle and its kind, or ∅ for none.</summary>
        private static string DescribeAssetLabel(Transaction tr, ObjectId id)
        {
            // A null or erased id prints as ∅ rather than being opened.
            if (id.IsNull || id.IsErased) return "∅";
            var obj = tr.GetObject(id, OpenMode.ForRead);
            // Uses the stored kind when NzStore reports one and falls back to the .NET type name.
            return id.Handle + " " + (NzStore.Kind(tr, obj) ?? obj.GetType().Name);
        }
}
}
