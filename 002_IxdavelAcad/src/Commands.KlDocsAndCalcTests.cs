/*
 * Two AutoCAD commands run the cable documentation and calculation code against the open drawing
 * and write a UTF-8 log to the temp folder. NZ_DIAG_KLDOCS only reads: it logs note flags and
 * tables, line inputs, closed-section groups with their profile calculation, then five tables
 * built through WriteTableLog. NZ_SELFTEST_EK3 checks the section candidates of one line, then
 * edits feeder and reduced-neutral data on another line and recomputes the calculation result
 * after each edit, throwing on the first mismatch. Both commands catch exceptions into the log, so
 * the file is still written on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

/// <summary>Команды плагина.</summary>
public partial class Commands
{
    /// <summary>Временный режим диагностики чтения всех полей третьей части ЭК-1–ЭК-3.</summary>
    [CommandMethod("NZ_DIAG_KLDOCS")]
    public void DiagKlDocs()
    {
        var db = Doc.Database;
        // Settings are loaded before the try, so an exception from Load leaves the command without
        // writing the log file.
        var s = ProjectSettings.Load(db);
        var log = new System.Text.StringBuilder();
        try
        {
            App.ConfigureSheetHost();
            log.AppendLine($"project rural={s.Rural}; global loss={s.LossLimitPercent}");
            // Both note handles are read in turn, and flags and sub-entries are sorted so the log
            // order does not depend on stored order.
            foreach (var handle in new[] { NotesHost.KlNotesHandle, NotesHost.KlDocsNotesHandle })
            {
                var notes = NotesHost.Read(handle, db);
                log.AppendLine($"{handle}: flags={string.Join(';', notes.Flags.OrderBy(x => x))}");
                foreach (var item in notes.Subs.OrderBy(x => x.Key))
                    log.AppendLine($"  sub {item.Key}={item.Value}");
            }
            var notesTable = NotesHost.ReadSheetTable(NotesHost.KlNotesHandle, db);
            // A null table means no note rows are logged; each row prints Item1, Item3 and then
            // the joined Item2 values.
            if (notesTable != null)
                foreach (var row in notesTable.Rows)
                    log.AppendLine($"notes-row: {row.Item1}|{row.Item3}|{string.Join("|", row.Item2)}");
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // This inner try keeps a failure in BuildInputs to a one-line message, so the
                // group and table sections below still run.
                try
                {
                    foreach (var input in CableLayout.BuildInputs(db, tr, s)
                        .Where(x => x.LineName.Contains("ВЛ-0.4") || x.LineName.Contains("Л-4") || x.LineName.Contains("Л4")))
                        log.AppendLine($"{input.LineName}: local loss={input.LossLimitPercent?.ToString() ?? "—"}; source={input.LossLimitSource ?? "—"}");
                }
                catch (System.Exception ex) { log.AppendLine($"inputs: {ex.Message}"); }
                var ekPlan = CableLayout.Plan(db, tr, s);
                foreach (var group in KlClosed.Groups(tr, ekPlan, s))
                {
                    log.AppendLine($"closed '{group.Title}': {group.Lines}; doc=L{group.LengthM:0.#}/b{group.DocLengthM:0.#}/{group.Data.ProfileId}");
                    foreach (var run in group.Runs)
                        log.AppendLine($"  run {run.Line.Name}: {run.FromM:0.#}-{run.ToM:0.#}; full=L{run.LengthM:0.#}/{run.ProfileLengthM?.ToString("0.#") ?? "—"}/b{run.DocLengthM:0.#}/концы{run.PipeEndsM:0.##}; труба=L{run.PipeLengthM:0.#}");
                    // A profile is loaded only when the group names one, and a null result from
                    // Load is skipped silently.
                    if (group.Data.ProfileId.Length > 0)
                    {
                        var profile = KlProfile.Load(db, tr, group.Data.ProfileId);
                        if (profile != null)
                        {
                            log.AppendLine($"  profile {profile.Shape}: use L={profile.UseProfileLength}; vert={profile.EntryDepthM}/{profile.EntryAngleDeg}->{profile.ExitDepthM}/{profile.ExitAngleDeg}; R={profile.RadiusM}; концы={profile.PipeEndsM}; ground={profile.Ground.Count}; obstacles={profile.Obstacles.Count}");
                            var profileCalc = KlProfile.Calc(profile, group);
                            log.AppendLine($"  profile-calc: ready={profileCalc.Built}; L={profileCalc.LengthM:0.#}; max={profileCalc.MaxDepthM:0.##}; errors={string.Join(", ", profileCalc.Errors)}");
                            foreach (var seg in profileCalc.Segments) log.AppendLine($"    seg {seg.FromM:0.#}-{seg.ToM:0.#}: {seg.Text}");
                        }
                    }
                }
                // Only reads happen in this transaction.
                tr.Commit();
            }
            // Each table is handed over as a delegate that uses this transaction, and all five
            // share it before the single commit.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                WriteTableLog(db, s, log, "NZ_DIAG_EK1_VL", () => CableLayout.Journal(db, tr, s));
                WriteTableLog(db, s, log, "NZ_DIAG_EK1_KL06", () => CableLayout.Checks(db, tr, s));
                WriteTableLog(db, s, log, "NZ_DIAG_EK1_KL_DOCS", () => CableLayout.Trenches(db, tr, s));
                WriteTableLog(db, s, log, "NZ_DIAG_EK2_SPEC", () => CrossingMarks.WorksAll(db, tr, s));
                WriteTableLog(db, s, log, "NZ_DIAG_EK3_JOURNAL", () => CableLayout.Pipes(db, tr, s));
                tr.Commit();
            }
            // OK is reached only when no exception got to the outer catch; a failure in
            // BuildInputs alone still ends with OK.
            log.AppendLine("OK");
        }
        catch (System.Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
        // TEMP is preferred and Path.GetTempPath is the fallback; UTF8Encoding(true) writes a
        // byte-order mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel_diag_kldocs.txt"), log.ToString(), new UTF8Encoding(true));
        // The same message is shown whatever the outcome; the details are only in the log file.
        Doc.Editor.WriteMessage("\nЭК-1/ЭК-2/ЭК-3: OutputSetting → consumer → DWG.");
    }

    [CommandMethod("NZ_SELFTEST_EK3")]
    public void SelfTestEk3()
    {
        var doc = Doc;
        var db = doc.Database;
        var log = new System.Text.StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Single throws unless the drawing has exactly one feed check, which ends the test
                // through the catch below.
                var tp = FeedChecks.All(db, tr).Single();
                var plan0 = CableLayout.Plan(db, tr, s);
                // Line A is the first plan line whose LinePath contains 1, and line B the first
                // containing 2; First throws if none matches.
                var closedA = plan0.Lines.First(x => LinePath(plan0, x).Contains(1));
                var closedB = plan0.Lines.First(x => LinePath(plan0, x).Contains(2));
                // best is used only in the error text when there are too few candidates.
                var candidates = CableLayout.SectionCandidates(db, tr, s, closedB.Id, out string best);
                if (candidates.Count < 4)
                    throw new InvalidOperationException(
                        $"частные размеры ЭК-3: ожидаем минимум 4 сечения (1→2, 2+1, 1+2, 2→1), получено {candidates.Count}: {best}");
                // The first passing candidate is the expected choice, and its position sets the
                // prefix that must not overheat below.
                var expected = candidates.FirstOrDefault(c => c.Passes);
                if (expected == null)
                    throw new InvalidOperationException("частные размеры ЭК-3: вычисленный вариант 2+1 не выбран. Сечения: "
                                                      + string.Join("|", candidates.Select(c => $"{c.Section}: K{c.Fails.Count}, I={c.CurrentA.ToString("0.##")}, u={c.DeltaUPercent};Ik1={c.Ik1A?.ToString("0.#") ?? "—"}")));
                // Single throws unless exactly one candidate is marked current; that candidate and
                // line B must both carry the expected section.
                if (candidates.Single(c => c.Current).Section != expected.Section || closedB.Section != expected.Section)
                    throw new InvalidOperationException(
                        $"частные размеры ЭК-3: линии ожидают вариант 2+1={expected.Section}, " +
                        $"а КЛ-ЭК-1={closedB.Section}");
                // No candidate ordered before the expected one may overheat. For any neighbouring
                // pair whose Ik1A differs by at most 0.05 A (e.g. 412.30 and 412.34), a larger
                // voltage drop in the later (larger) candidate fails the test. Every candidate needs an Ik1A value,
                // or .Value throws.
                if (candidates.TakeWhile(c => c != expected).Any(Overheats) ||
                    candidates.Zip(candidates.Skip(1), (before, after) => Math.Abs(after.Ik1A!.Value - before.Ik1A!.Value) <= .05 && after.DeltaUPercent > before.DeltaUPercent)
                        .Any(worse => worse))
                    throw new InvalidOperationException("частные размеры ЭК-3 не прошли критерий Приложения 3.");
                // Line B is read back through the transaction to confirm the stored record agrees
                // with the plan.
                var current = CableLayout.ReadLine(tr, closedB.Id);
                if (current.Section != expected.Section)
                    throw new InvalidOperationException("КЛ-ЭК-1 и линия таблицы получили разные сечения.");
                var variants = string.Join(", ", candidates.Select(c => $"{c.Section}: ТКЗ={c.Ik1A:0.#} А, допуст.={c.AllowableA:0}"));
                log.AppendLine("КЛ-ЭК-1 Приложения 3 по трём критериям: " + variants +
                               $"; выбран {expected.Cable}, I={expected.AllowableA:0} А, I_д={expected.CurrentA:0.#} А, ΔU={expected.DeltaUPercent:0.##}%, ТКЗ={expected.Ik1A:0.#} А");
                // This baseline result is taken before any line is edited.
                var calc0 = ComputeCalcResult(db, tr, s, tp);
                var ground0 = calc0.Checks.Where(c => KindOf(c) == CheckType.Ground).ToList();
                // Exactly two ground checks are required, at least one Separate and none
                // NotSource.
                if (ground0.Count != 2 || !ground0.Any(c => c.Status == CheckStatus.Separate) || ground0.Any(c => c.Status == CheckStatus.NotSource))
                    throw new InvalidOperationException("раздельный PAS ожидался без ошибки заземления: " + string.Join(';', calc0.Checks.Select(c => $"{c.Status}/{c.Source}")));
                // The remaining non-Separate check must be a Warning whose limit text mentions
                // PAS.
                var ground = ground0.First(c => c.Status != CheckStatus.Separate);
                if (ground.Status != CheckStatus.Warning || !ground.Limit.Contains("PAS"))
                    throw new InvalidOperationException("проверка заземления дала иной предел: " + ground.Limit);
                var lineA = CableLayout.ReadLine(tr, closedA.Id);
                // First throws if no reference breaker reaches 125 A.
                var breaker = NetCalc.Reference.Breakers.First(b => b.InMaxA >= 125);
                lineA.Feeder = new FeederData
                {
                    ApparatusType = breaker.TypeText,
                    CatalogKey = breaker.Key,
                    NominalA = 125,
                    TripTimeS = 0.02
                };
                // The feeder must be written back before the recompute, or calc1 would still see
                // the old line data.
                CableLayout.WriteLine(tr, lineA);
                var calc1 = ComputeCalcResult(db, tr, s, tp);
                var breakerCheck = calc1.Checks.First(c => KindOf(c) == CheckType.Breaker);
                // The breaker check passes as Ok or Info, and only if its limit text contains
                // "125".
                if (!(breakerCheck.Status is CheckStatus.Ok or CheckStatus.Info) || !breakerCheck.Limit.Contains("125"))
                    throw new InvalidOperationException("проверка автомата 125 А не принята: " + breakerCheck.Limit + "; " + breakerCheck.Status);
                // Any check whose value text names the chosen breaker type counts as the apparatus
                // check.
                var typeCheck = calc1.Checks.FirstOrDefault(c => c.Value.Contains(breaker.TypeText))
                    ?? throw new InvalidOperationException("проверка выбранного аппарата не найдена.");
                log.AppendLine($"заземление: {ground.Value} / {ground.Limit}; автомат: {breakerCheck.Limit}: {breakerCheck.Status}; {breaker.TypeText}: {typeCheck.Value}; {typeCheck.Status}");
                // The last segment is kept for comparison with the result after the
                // reduced-neutral change.
                var before = calc1.Segments.Last();
                lineA.ReducedNeutral = true;
                CableLayout.WriteLine(tr, lineA);
                // The line is read back so the cable text comes from the stored record, not from
                // the in-memory object.
                var selectedCable = CableLayout.ReadLine(tr, closedA.Id).CableText(CableLayout.Reference);
                // The comparison is an exact string match, including the × sign.
                if (selectedCable != "3×16-4×16")
                    throw new InvalidOperationException("выбранное сечение не доступно для условных компоновок: " + selectedCable);
                var after = ComputeCalcResult(db, tr, s, tp).Segments.Last();
                // All three must hold strictly: for example Ik1A 500 → 480 A passes only if
                // AllowableA also rises and the wire text equals the selected cable; an unchanged
                // Ik1A fails.
                if (!(after.Ik1A < before.Ik1A && after.AllowableA > before.AllowableA && after.WireText == selectedCable))
                    throw new InvalidOperationException(
                        $"сниженная нейтраль: ТКЗ {before.Ik1A:0.#} → {after.Ik1A:0.#} А, допуст. {before.AllowableA:0} → {after.AllowableA:0} А, провод {after.WireText}.");
                // The journal is rebuilt inside the same transaction, so it reflects the
                // uncommitted edits.
                if (!CableLayout.Journal(db, tr, s).Rows.Any(row => row.Contains(selectedCable)))
                    throw new InvalidOperationException("кабель не записан в журнал: " + selectedCable);
                log.AppendLine($"сниженная нейтраль {selectedCable}: ТКЗ {before.Ik1A:0.#} → {after.Ik1A:0.#} А, допуст. {before.AllowableA:0} → {after.AllowableA:0} А");
                // Committing keeps the feeder and reduced-neutral edits in the drawing; an
                // exception before this disposes the transaction without commit and the edits are
                // rolled back.
                tr.Commit();
                log.AppendLine("OK");
            }
        }
        catch (System.Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel_selftest_ek3.txt"), log.ToString(), new UTF8Encoding(true));
        // The pass message depends only on the log containing "OK" anywhere.
        doc.Editor.WriteMessage("\nСамопроверка ЭК-3: " + (log.ToString().Contains("OK") ? "пройдена" : "не пройдена") + ".");
    }
}
