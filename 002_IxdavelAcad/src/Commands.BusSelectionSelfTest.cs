/*
 * Three AutoCAD commands exercise the assignment of a substation's cables to its two bus sections
 * against a fixture drawing and write text protocols to the temp folder. The self-test builds a
 * CableBalancer snapshot of substation "1" and cross-checks it against a full NetCalc run. It then
 * brute-forces the four bus placements, checks Balance against that minimum, and simulates
 * exclusion and a lost distribution board inside aborted transactions, before committing the
 * chosen buses. It stores a line description in _p183Before, which the second command compares
 * after the drawing is rolled back, so that command depends on the self-test having run earlier in
 * the same session. The diagnostic command reports every substation before and after moving its
 * lines, always aborting the moves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadTools;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    // Самопроверка подбора шин ТП (p.183) на фикстуре: снимок, расчёт при текущих шинах,
    // перебор вариантов, подбор с бюджетом, исключение линии, потеря ВРУ, применение.
    // Протокол пишется в %TEMP%\nz-selftest.txt.
    [CommandMethod("NZ_SELFTEST_P183")]
    public void SelfTestP183()
    {
        var doc = Doc;
        var db = doc.Database;
        var log = new System.Text.StringBuilder();
        try
        {
            // Collects failure labels; any entry is turned into an exception at the end, so the
            // log then gets no closing "OK" line.
            var testIds = new List<string>();
            var set = ProjectSettings.Load(db);
            TpRecord tp;
            // First throws when no substation is numbered "1"; the catch below then logs the
            // exception and the run counts as failed.
            using (var t = db.TransactionManager.StartTransaction()) { tp = FeedChecks.All(db, t).First(x => TpNumber(x) == "1"); t.Commit(); }
            var s = CableBalancer.Build(db, set, tp);
            log.AppendLine($"snapshot {s.BuildSeconds:F2} s; cables [{string.Join(",", s.Cables.Select(l => l.Name))}]; single [{string.Join(",", s.Cables.Where(l => s.Single.Contains(l.Id)).Select(l => l.Name))}]; works [{string.Join(",", s.Works.Select(w => $"{w.Name}={WorkDesignKw(db, w)}"))}]");
            // Fixture expectations: exactly one single-fed cable, named КЛ-1, and exactly one
            // works item.
            if (s.Single.Count != 1 || s.Works.Count != 1 || s.Cables.First(l => s.Single.Contains(l.Id)).Name != "КЛ-1") testIds.Add("снимок не соответствует ожиданию");

            // Baseline assignment: every cable on bus 1 and each works item at its current bus.
            var testBus = s.Cables.ToDictionary(l => l.Id, l => 1);
            var testWork = s.Works.Select(w => w.Current).ToList();
            // Section loads are computed from the snapshot alone, without touching the drawing.
            var (a183, b183) = s.EvaluateFixedBuses(testBus, testWork);
            using (var t = db.TransactionManager.StartTransaction())
            {
                // A full network calculation in a transaction aborted below, used only to
                // cross-check the snapshot: there must be exactly two sections, each within 0.05
                // of the snapshot's BusKva.
                NetCalc.CalculateAll(db, t, set);
                var kl = NetCalc.Substations.Where(s.Same).OrderBy(z => z.BusSection).ToList();
                log.AppendLine($"[c2] {FormatComparison(s, a183, b183, null, null)}; ТП [{string.Join(",", kl.Select(z => $"{z.BusKva:F2}"))}]");
                if (kl.Count != 2 || Math.Abs(kl[0].BusKva - a183.BusKva) > 0.05 || Math.Abs(kl[1].BusKva - b183.BusKva) > 0.05) testIds.Add("подбор c2");
                t.Abort();
            }
            // The first IsKa cable and the single works item each try buses 1 and 2, giving four
            // combinations; min keeps the lowest imbalance percent as the reference for Balance.
            var kaId = s.Cables.First(l => l.IsKa).Id;
            double min = double.MaxValue;
            foreach (var kaBus in new[] { 1, 2 }) foreach (var wBus in new[] { 1, 2 })
                {
                    var probe = new Dictionary<ObjectId, int>(testBus) { [kaId] = kaBus };
                    var (pa, pb) = s.EvaluateFixedBuses(probe, new[] { wBus });
                    min = Math.Min(min, s.ImbalancePercent(pa, pb));
                    log.AppendLine($"[d] КЛ-1 to ТП-{kaBus}: ВРУ to ТП-{wBus} {FormatComparison(s, pa, pb, null, null)} full={s.ImbalancePercent(pa, pb):F2}");
                }

            var noCables = new HashSet<ObjectId>();
            var noWorks = new HashSet<int>();
            // Balance runs with nothing excluded and a limit of 20000. It must search exhaustively
            // and land within 1 point of the brute-force minimum, with 1e-9 slack for rounding:
            // for min 3.40, up to 4.40 passes.
            var best = s.Balance(testBus, testWork, noCables, noWorks, 20000L);
            var (bestA, bestB) = s.EvaluateFixedBuses(best.Bus, best.Work);
            log.AppendLine($"[214] exact={(best.Exhaustive ? "да" : "нет")},{best.Evaluated} КЛ-1 to ТП-{best.Bus[kaId]}: ВРУ to ТП-{best.Work[0]},{FormatComparison(s, bestA, bestB, null, null)} full={s.ImbalancePercent(bestA, bestB):F2}; minimum={min:F2}");
            if (!best.Exhaustive || s.ImbalancePercent(bestA, bestB) > min + 1.0 + 1e-9) testIds.Add("дельта");

            // Excluding both the cable and works index 0 must report КЛ-1 in Nothing. Excluding
            // only the cable must leave its bus at the baseline value.
            var exclKaAtOne = s.Balance(testBus, testWork, new HashSet<ObjectId> { kaId }, new HashSet<int> { 0 }, 20000L);
            var mixed = s.Balance(testBus, testWork, new HashSet<ObjectId> { kaId }, noWorks, 20000L);
            log.AppendLine($"[vi] КЛ-1 delete={exclKaAtOne.Nothing} bus={mixed.Bus[kaId]} was={testBus[kaId]}");
            if (!exclKaAtOne.Nothing.Contains("КЛ-1") || mixed.Bus[kaId] != testBus[kaId]) testIds.Add("симуляция удаления");
            using (var t = db.TransactionManager.StartTransaction())
            {
                // Switching the first works item's board to InputMode "Real" and rebuilding must
                // leave no works, list ВРУ-1 among FixedVrus and give the cable a non-empty status
                // text. The transaction is aborted, so the board mode in the drawing is unchanged.
                var vruId = s.Works[0].VruId;
                var rec = DistributionBoard.Read(t, vruId);
                rec.InputMode = "Real";
                DistributionBoard.Write(db, t, rec, set);
                var lost = CableBalancer.Build(db, set, tp);
                log.AppendLine($"[de] ВРУ deleted: Works={lost.Works.Count}; FixedVru=[{string.Join(",", lost.FixedVrus.Select(v => $"{v.Item1}={v.Item2}"))}]; KaEkDs={lost.CableStatusText(s.Cables.First(l => l.IsKa).Id)}");
                if (lost.Works.Count != 0 || !lost.FixedVrus.Any(v => v.Item1 == "ВРУ-1") ||
                    lost.CableStatusText(s.Cables.First(l => l.IsKa).Id).Length == 0) testIds.Add("потеря ВРУ");
                t.Abort();
            }
            // The chosen placement must leave no transformer overloaded.
            if (FindOverloadedTransformers(s, bestA, bestB).Count != 0) testIds.Add("восстановление c2");

            // Captured before any change is committed, so the undo check can compare against it.
            _p183Before = DescribeSchemeLines(db, tp);
            List<string> proposals;
            using (var t = db.TransactionManager.StartTransaction())
            {
                // The only committed change in this command; an empty proposal list is counted as
                // a failure further down.
                proposals = ApplyBusAndWorkChanges(db, t, set, s, best.Bus, best.Work);
                t.Commit();
            }
            using (var v = db.TransactionManager.StartTransaction())
            {
                // Recalculating after the commit must reproduce the predicted section loads within
                // 0.05.
                NetCalc.CalculateAll(db, v, set);
                var kl2 = NetCalc.Substations.Where(s.Same).OrderBy(z => z.BusSection).ToList();
                log.AppendLine($"p.183: proposals={(proposals.Count == 0 ? "none" : string.Join(",", proposals))}; ТП [{string.Join(",", kl2.Select(z => $"{z.BusKva:F2}"))}] {DescribeSchemeLines(db, tp)}");
                if (kl2.Count != 2 || Math.Abs(kl2[0].BusKva - bestA.BusKva) > 0.05 || Math.Abs(kl2[1].BusKva - bestB.BusKva) > 0.05) testIds.Add("плацкэт c2");
                v.Commit();
            }
            if (proposals.Count == 0) testIds.Add("плацкэт");
            // Throwing routes the joined labels into the catch, which logs them as EXCEPTION.
            if (testIds.Count > 0) throw new InvalidOperationException(string.Join("; ", testIds));
            log.AppendLine("OK");
        }
        catch (System.Exception ex) { log.AppendLine("EXCEPTION: " + ex); }
        // The protocol is overwritten on each run, UTF-8 with a BOM, in TEMP or the system temp
        // path when TEMP is unset.
        File.WriteAllText(Path.Combine(System.Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz-selftest.txt"), log.ToString(), new System.Text.UTF8Encoding(true));
        // The verdict is found by searching the log text for "OK".
        doc.Editor.WriteMessage("\nNZ_SELFTEST_P183 → %TEMP%\\nz-selftest.txt, OK = " + (log.ToString().Contains("OK") ? "да" : "НЕТ") + "\n");
    }

    // Сверка состава фикстуры с состоянием до прогона p.183; результат дописывается
    // в %TEMP%\nz-selftest.txt.
    [CommandMethod("NZ_SELFTEST_P183U")]
    public void SelfTestP183Undo()
    {
        var doc = Doc;
        var db = doc.Database;
        var file = Path.Combine(System.Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz-selftest.txt");
        // A missing protocol file is treated as empty text.
        var text = File.Exists(file) ? File.ReadAllText(file) : "";
        try
        {
            TpRecord tp;
            using (var t = db.TransactionManager.StartTransaction()) { tp = FeedChecks.All(db, t).First(x => TpNumber(x) == "1"); t.Commit(); }
            var after = DescribeSchemeLines(db, tp);
            // Equal only when the current line description matches the one the self-test stored
            // before applying its changes.
            var ok = after == _p183Before;
            // Every earlier "OK" is stripped so that only the new verdict can carry it. OK=да
            // needs both matching lines and an "OK" in the earlier protocol.
            text = text.Replace("OK", "") + $"после rollback: {after}; до прогона: {(ok ? "совпадает" : "ОТЛИЧАЕТСЯ " + _p183Before)}\n" + (ok && text.Contains("OK") ? "OK=да" : "OK=НЕТ");
        }
        catch (System.Exception ex) { text = text.Replace("OK", "") + "EXCEPTION: " + ex + "\n"; }
        File.WriteAllText(file, text, new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nNZ_SELFTEST_P183U → файл обновлён\n");
    }

    // Диагностика распределения линий ТП по шинам (p.183): расчёт в исходном состоянии
    // и при перестановке линий, изменения откатываются. Запись в %TEMP%\nz-diag.txt.
    [CommandMethod("NZ_DIAG_P183")]
    public void DiagP183()
    {
        var doc = Doc;
        var db = doc.Database;
        var log = new System.Text.StringBuilder();
        try
        {
            var set = ProjectSettings.Load(db);
            List<TpRecord> tps;
            // Every substation of the drawing is diagnosed.
            using (var t = db.TransactionManager.StartTransaction()) { tps = FeedChecks.All(db, t).ToList(); t.Commit(); }
            log.AppendLine($"ТП для диагностики: {tps.Count}");
            foreach (var tp in tps)
            {
                // First report on the unchanged drawing state.
                AppendCalculationReport(db, set, tp, log, "исходное состояние");
                using (var t = db.TransactionManager.StartTransaction())
                {
                    var plan = CableLayout.Plan(db, t, set);
                    var lines = EkScheme.LinesOf(plan, tp);
                    // Lines are moved only when every line of the substation is IsKa. Each gets
                    // the bus number from BuildInstallationRows, and lines whose record cannot be
                    // read are skipped.
                    if (lines.All(l => l.IsKa))
                    {
                        foreach (var (l, num) in BuildInstallationRows(lines))
                        {
                            var rl = CableLayout.ReadLine(t, l.Id);
                            if (rl == null) continue;
                            rl.Bus = num; CableLayout.WriteLine(t, rl);
                        }
                        AppendCalculationReport(db, set, tp, log, "ганимед: вся линия на одну шину 1 (LINETYPE-число не трогаем)");
                    }
                    // Aborting discards the bus writes, so the drawing keeps its original
                    // assignment.
                    t.Abort();
                }
            }
            log.AppendLine("OK");
        }
        catch (System.Exception ex) { log.AppendLine("EXCEPTION: " + ex); }
        // Written to a separate file from the self-test protocol and overwritten on each run.
        File.WriteAllText(Path.Combine(System.Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz-diag.txt"), log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nNZ_DIAG_P183 → %TEMP%\\nz-diag.txt\n");
    }
}
