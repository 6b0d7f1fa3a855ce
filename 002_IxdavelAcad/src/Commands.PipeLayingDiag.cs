/*
 * Three diagnostic commands work on cable-line plans inside a transaction that is never committed,
 * write a UTF-8 report to the temp folder and print its path in the editor. NZ_DIAG_P187 and
 * NZ_DIAG_P188 read target line names from NZ_P20_LINES, add "pipe" laying marks over a whole line
 * or over its pieces on a named trench, and re-plan. P187 then compares reports taken before and
 * after, and P188 checks that pipe symbols are inserted, erased and re-synced. NZ_DIAG_P192 lists
 * the allowed current of lines whose names start with "АБКл". Any exception is appended to the
 * log, so the file is still written.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad;
using Ixdavel.Core;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Adds pipe marks to the target lines and writes the runner's report for the plan before and
    /// after the change.
    /// </summary>
    [CommandMethod("NZ_DIAG_P187")]
    public void DiagP187()
    {
        var doc = Doc;
        var db = doc.Database;
        var log = new StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            // The scale falls back to 1 when the project has no MetersPerUnit. It converts plan
            // metres back to drawing units for GetPointAtDist.
            var scale = s.MetersPerUnit ?? 1;
            // Names are separated by ';', with empty entries dropped and the rest trimmed. If the
            // variable is unset, nothing is drawn and both reports cover an empty target list.
            var targets = (Environment.GetEnvironmentVariable("NZ_P20_LINES") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList();
            // The parse result is discarded. On a missing or unparsable value TryParse leaves
            // manualA at 0, so no current is attached to the marks or shown in the log. Invariant
            // culture means "12.5" is read with a dot.
            double manualA = 0; _ = double.TryParse(Environment.GetEnvironmentVariable("NZ_P20_MANUAL_A"),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                out manualA);
            using var tr = db.TransactionManager.StartTransaction();
            var before = CableLayout.Plan(db, tr, s);
            // Lookup uses the whole target string, including any '@' part, so "A@T1" must match a
            // line named exactly "A@T1". Its trench is "T1". An unknown name throws, and the catch
            // below logs it.
            var targets2 = targets.Select(name => (rec: before.Lines.FirstOrDefault(l => l.Name == name)
                                                   ?? throw new InvalidOperationException("Нет линии " + name),
                trench: name.Contains('@') ? name.Split('@')[1] : "")).ToList();
            // targets2 keeps the order of targets, so index i in the Where lambda maps each name
            // to its own record when the message lists the rejected names.
            if (targets2.Any(t => !PoleLayout.IsLine(t.rec)))
            {
                throw new InvalidOperationException("Команда служебно-проверочная: линия не СИП — "
                                                    + string.Join("; ", targets.Where((n, i) => !PoleLayout.IsLine(targets2[i].rec))));
            }

            // trenches and names are filled after construction because PieceLabels is a method of
            // this same runner. Both sets are assigned before the first WriteReport.
            var runner = new CheckRunner { before = before, targets = targets2, settings = s, tr = tr };
            var trenches = new HashSet<string>(targets2.SelectMany(runner.PieceLabels));
            var names = new HashSet<string>(targets2.Select(t => t.rec.Name));
            runner.trenches = trenches;
            runner.names = names;
            var context = new DiagContext2 { db = db, log = log };
            // context is passed by ref so that the "before" and "after" reports share one context
            // object.
            runner.WriteReport("ДО", before, ref context);
            foreach (var (rec, trench) in targets2)
            {
                var inner = CableLayout.ReadLine(tr, rec.Id);
                var line = (Polyline)tr.GetObject(rec.Id, OpenMode.ForRead);
                // With no trench, one segment covers the whole line, for example (0, 120) for a
                // 120 m line. Otherwise only pieces accepted by the matcher are used, each with
                // its own metre range.
                var segments = trench.Length == 0
                    ? new List<(double, double)> { (0, before.Layout[rec.Id].LengthM) }
                    : before.Layout[rec.Id].Pieces.Where(new PieceTrenchMatcher { trench = trench }.IsOnTrench)
                        .Select(p => (p.FromM, p.ToM)).ToList();
                foreach (var (fromM, toM) in segments)
                {
                    // Metres are divided by scale, for example 12.5 m at 0.001 m per unit gives
                    // 12500 units. The result is clamped to the polyline length so a range ending
                    // slightly past the end resolves to the end point.
                    var p1 = line.GetPointAtDist(Math.Min(line.Length, fromM / scale));
                    var p2 = line.GetPointAtDist(Math.Min(line.Length, toM / scale));
                    inner.Laying.Add(new LayingMark
                    {
                        Start = new Point2d(p1.X, p1.Y), End = new Point2d(p2.X, p2.Y),
                        Kind = "pipe", ManualA = manualA
                    });
                    log.AppendLine("DRAW " + rec.Name + " " + FormatNumberValue(fromM) + "–" + FormatNumberValue(toM)
                                   + " м " + Ixdavel.Core.Kl.LayingKinds.Title("pipe")
                                   + (manualA > 0 ? "; " + App.Num(manualA, "0.#") + " А" : ""));
                }

                // The line data must be written back so that the second Plan call sees the new
                // marks.
                CableLayout.WriteLine(tr, inner);
            }

            // The second plan is computed in the same transaction, and Abort then discards every
            // mark added above.
            runner.WriteReport("ПОСЛЕ", CableLayout.Plan(db, tr, s), ref context);
            tr.Abort();
            log.AppendLine("OK");
        }
        catch (System.Exception ex)
        {
            log.AppendLine("ОШИБКА: " + ex);
        }

        // TEMP is preferred, with Path.GetTempPath as the fallback. UTF8Encoding(true) writes a
        // BOM so the Cyrillic text is recognised.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(),
            "nz_p187.txt"), log.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage("\nПроверка пропускной способности готова: %TEMP%\\nz_p187.txt\n");
    }

    /// <summary>
    /// Read-only listing: computes ampacity for each matching line and details its pipe sections.
    /// </summary>
    [CommandMethod("NZ_DIAG_P192")]
    public void DiagP192()
    {
        var doc = Doc;
        var db = doc.Database;
        var log = new StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, s);
            // Natural ordering sorts numbered names as numbers rather than character by character.
            foreach (var rec in plan.Lines.Where(l => l.Name.StartsWith("АБКл"))
                         .OrderBy(l => l.Name, Core.Spec.NaturalComparer.Instance))
            {
                // r may be null. The null-conditionals below then produce "н/д: " with an empty
                // reason and an empty rule instead of throwing.
                var r = CableLayout.Ampacity(plan, rec, s);
                log.AppendLine(rec.Name + "  " + rec.CableText(CableLayout.Reference) + "  Iз="
                               + (r?.Worst?.AllowedA is { } ia ? App.Num(ia, "0.00") + " А" : "н/д: " + r?.Worst?.NoData)
                               + " — " + r?.Rule);
                // A null result gives an empty list, so the line is reported without section
                // details.
                foreach (var (cond, answer) in r?.All ?? new List<(Ixdavel.Core.Kl.LayingCondition, Ixdavel.Core.Kl.AmpacityAnswer)>())
                {
                    // Laying names are normalised first, so that only conditions whose kind
                    // normalises to "pipe" are listed.
                    if (Ixdavel.Core.Kl.LayingKinds.Normalize(cond.Request.Laying) == "pipe")
                    {
                        log.AppendLine("   участок " + App.Num(cond.FromM, "0.##") + "–" + App.Num(cond.ToM, "0.##")
                                       + " м " + Ixdavel.Core.Kl.LayingKinds.Title("pipe") + ": "
                                       + (answer.AllowedA is { } v ? App.Num(v, "0.00") + " А" : "н/д: " + answer.NoData)
                                       + " — " + answer.Basis);
                    }
                }
            }

            tr.Abort();
            log.AppendLine("OK");
        }
        catch (System.Exception ex)
        {
            log.AppendLine("ОШИБКА: " + ex);
        }

        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(),
            "nz_p192.txt"), log.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage("\nДобавленные линии Кл: %TEMP%\\nz_p192.txt\n");
    }

    /// <summary>
    /// Adds pipe marks like P187, without a manual current, then checks pipe-symbol sync,
    /// idempotence, erasure and re-sync. Each failed check is collected in problems.
    /// </summary>
    [CommandMethod("NZ_DIAG_P188")]
    public void DiagP188()
    {
        var doc = Doc; var db = doc.Database;
        var log = new StringBuilder();
        var problems = new List<string>();
        try
        {
            var s = ProjectSettings.Load(db);
            var scale = s.MetersPerUnit ?? 1;
            var targets = (Environment.GetEnvironmentVariable("NZ_P20_LINES") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList();
            using var tr = db.TransactionManager.StartTransaction();
            // Model space is opened for reading and is only passed to the collector that
            // enumerates pipe symbols.
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            var before = CableLayout.Plan(db, tr, s);
            foreach (var target in targets)
            {
                var rec = before.Lines.FirstOrDefault(l => l.Name == target)
                          ?? throw new InvalidOperationException("Нет линии " + target);
                var trench = target.Contains('@') ? target.Split('@')[1] : "";
                var inner = CableLayout.ReadLine(tr, rec.Id);
                var line = (Polyline)tr.GetObject(rec.Id, OpenMode.ForRead);
                var segments = trench.Length == 0
                    ? new List<(double, double)> { (0, before.Layout[rec.Id].LengthM) }
                    : before.Layout[rec.Id].Pieces.Where(new PieceTrenchFilter { trench = trench }.IsOnNamedTrench)
                        .Select(p => (p.FromM, p.ToM)).ToList();
                foreach (var (fromM, toM) in segments)
                {
                    var p1 = line.GetPointAtDist(Math.Min(line.Length, fromM / scale));
                    var p2 = line.GetPointAtDist(Math.Min(line.Length, toM / scale));
                    inner.Laying.Add(new LayingMark
                    {
                        Start = new Point2d(p1.X, p1.Y), End = new Point2d(p2.X, p2.Y),
                        Kind = "pipe"
                    });
                }

                CableLayout.WriteLine(tr, inner);
            }

            // holder is passed by ref to every DescribeProject call, so all three descriptions
            // share it.
            var collector = new PolylineCollector { modelSpace = ms, tr = tr, s = s };
            var holder = new DatabaseHolderJc { db = db };
            var recordsBefore = collector.CollectPolylines().Count;
            var checkBefore = collector.DescribeProject(ref holder);
            // Sync runs against a fresh plan that includes the marks written above.
            var added = CableLayout.SyncPipeSymbols(db, tr, s, CableLayout.Plan(db, tr, s));
            var symbolsAfter = collector.CollectPolylines();
            log.AppendLine($"ДО: КЛ-труб {recordsBefore}, вставлено {added}, осталось {symbolsAfter.Count}, слои: "
                           + $"{string.Join("; ", symbolsAfter.Select(p => p.Layer).Distinct())}");
            if (symbolsAfter.Count == 0)
            {
                problems.Add("знаки КЛ-труб не вставлены");
            }

            if (symbolsAfter.Any(p => p.IsErased))
            {
                problems.Add("есть стёртые знаки КЛ-труб");
            }

            var checkAfter = collector.DescribeProject(ref holder);
            log.AppendLine("ДО: сечение " + checkBefore);
            // The description must match before and after the sync.
            if (checkAfter != checkBefore)
            {
                problems.Add("сечение КЛ-труб изменилось");
                log.AppendLine("ПОСЛЕ: сечение " + checkAfter);
            }
            else
            {
                log.AppendLine("ПОСЛЕ: сечение не изменилось");
            }

            // A second sync over an unchanged plan is expected to insert nothing.
            if (CableLayout.SyncPipeSymbols(db, tr, s, CableLayout.Plan(db, tr, s)) != 0)
            {
                problems.Add("вторая синхронизация всё ещё добавляет знаки");
            }

            // Labels are looked up per symbol id. A missing entry gives a null Top, which counts
            // as unsynthesisable below.
            var labels = CableLayout.LabelCatalog(db, tr, s, null);
            foreach (var pipe in symbolsAfter)
            {
                log.AppendLine($"ЗНАК {CableLayout.HandleOf(pipe.ObjectId)}: «{labels.GetValueOrDefault(pipe.ObjectId)?.Top}» "
                               + $"снизу «{labels.GetValueOrDefault(pipe.ObjectId)?.Bottom}»");
            }

            if (symbolsAfter.Any(pipe => string.IsNullOrEmpty(labels.GetValueOrDefault(pipe.ObjectId)?.Top)))
            {
                problems.Add("есть несинтезируемый КЛ-знак");
            }

            // If no symbol was inserted, this index throws and the catch logs the exception.
            var pipeToDelete = symbolsAfter[0];
            // The key and the linked line are read before erasure so that both can still be
            // checked once the symbol is gone.
            var goneKeyBefore = NzStore.Read(tr, pipeToDelete).GetValueOrDefault("nz_key") ?? "";
            var linkedInner = NzStore.ReadLink(tr, pipeToDelete);
            // The symbol is opened for write before Erase, and the erasure is noted first so that
            // Apply can react to it.
            pipeToDelete.UpgradeOpen(); KlPlanEdits.NoteErased(db, pipeToDelete, true); pipeToDelete.Erase();
            // Apply receives freshly read data for every line in a new plan and returns the report
            // entries joined into the log.
            var erasedReport = KlPlanEdits.Apply(db, tr, s,
                CableLayout.Plan(db, tr, s).Lines.Select(l => CableLayout.ReadLine(tr, l.Id)).ToList());
            log.AppendLine($"ПОСЛЕ УДАЛЕНИЯ {goneKeyBefore}: {string.Join("|", erasedReport)}");
            var after2 = CableLayout.Plan(db, tr, s);
            var synced = CableLayout.SyncPipeSymbols(db, tr, s, after2);
            var innerAfter = CableLayout.ReadLine(tr, linkedInner);
            var piecesOk2 = innerAfter != null && after2.Layout[linkedInner].Pieces.Any(p => p.Laying.ManualA > 0);
            var laying2 = innerAfter != null && innerAfter.Laying.Any(l => l.Kind == "pipe");
            log.AppendLine($"ВТОРОЙ РАЗ: КЛ-трубы {collector.CollectPolylines().Count} из {symbolsAfter.Count}, "
                           + $"восстановлено {synced}; связанная линия {innerAfter?.Name}: "
                           + $"участки_восст={(piecesOk2 ? "да" : "нет")}, прокладка_восст={(laying2 ? "есть" : "нет")}");
            // Exactly one symbol fewer must remain, and none may carry the erased key. Erasure has
            // to stick through the re-sync.
            if (collector.CollectPolylines().Count != symbolsAfter.Count - 1
                || collector.CollectPolylines().Any(p => NzStore.Read(tr, p).GetValueOrDefault("nz_key") == goneKeyBefore))
            {
                problems.Add("стёртый знак КЛ-трубы не должен чиниться");
            }
            if (!piecesOk2 || !laying2)
            {
                problems.Add("штатный redraw не восстановил данные линии к его синтезируемому состоянию");
            }
            // The final description is compared with the one taken before the first sync.
            if (collector.DescribeProject(ref holder) != checkBefore)
            {
                problems.Add("второй цикл перерасчёта не воссоздал стёртый знак");
            }

            tr.Abort(); // чертёж не должен измениться
            // OK is written only when every check passed. Otherwise all problems are joined into
            // one error line.
            log.AppendLine(problems.Count == 0 ? "OK" : "ОШИБКА: " + string.Join(" — ", problems));
        }
        catch (System.Exception ex)
        {
            log.AppendLine("ОШИБКА: " + ex);
        }

        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(),
            "nz_p188.txt"), log.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage("\nКЛ-трубы: %TEMP%\\nz_p188.txt\n");
    }
}
