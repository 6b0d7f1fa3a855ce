/*
 * Builds the mass-pick row for one cable line by trying cable sections on the line itself: each
 * trial writes a section and a fitted device into the line through the transaction, then re-runs
 * the line checks. The first section that passes at the line's own run count wins. Otherwise free
 * lines probe higher run counts up to three and keep the smallest passing section. If nothing
 * passes, the line's original fields are written back and a reason is built from the first and
 * last failures and the upstream voltage drop. Once trials start, the line ends up holding either
 * the chosen design or its original fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>Строка массового подбора по ОДНОЙ КЛ: сечение, число ниток и причина, если подобрать не вышло.</summary>
    static MassPickRow BuildRow(Database db, Transaction tr, ProjectSettings s, ObjectId lineId, MassPickOptions o, bool don, Func<string, bool>? later, bool? unz = null)
    {
        // When a later filter is supplied, extra run counts are not probed and the reason skips
        // the multi-range wording.
        var duLater = later != null;
        var rf = Reference;
        var orig = ReadLine(tr, lineId);
        // An empty device text is replaced by the placeholder from the string table, so the "now"
        // column always has two parts.
        var row = new MassPickRow { LineId = lineId, Key = HandleOf(lineId), Name = orig.Name, Now = orig.CableText(rf) + " · " + (FeederText(orig.Feeder) is { Length: > 0 } feeder ? feeder : StringTable.vE()) };
        // High-voltage lines return before anything is written to the line.
        if (orig.HighVoltage(rf)) { row.Skipped = true; row.Reason = $"напряжение {orig.VoltageKv(rf)} кВ, СРА не берётся"; return row; }

        var pinK = HandleOf(lineId);
        // A manually set section stays locked unless don is set or the options free this line's
        // handle; the device lock follows the same rule.
        row.SectionLocked = orig.SectionManual && !don && !o.CableFree(pinK);
        row.FeederLocked = orig.FeederManual && !don && !o.FeederFree(pinK);
        row.CableManual = orig.SectionManual;
        row.FeederManual = orig.FeederManual;
        // Locked lines keep their own mark and cores; otherwise a null option falls back to the
        // line's value.
        var mark = row.SectionLocked ? orig.Mark : o.Mark ?? orig.Mark;
        var cores = row.SectionLocked ? orig.Cores : o.Cores ?? orig.Cores;
        // A locked line is tried only at its own section, so a failure reports that section alone.
        var sections = row.SectionLocked ? new List<int> { orig.Section } : GetAllowedCableSizes(mark, cores, o);
        if (sections.Count == 0) { row.Reason = $"нет сечения {mark}{StringTable.CvW()}{o.MinSection}–{o.MaxSection}{StringTable.Cvw()}"; return row; }

        var countable = false;
        var plan = Plan(db, tr, s);
        // This branch is entered only when some laying piece carries a manual current and an
        // ampacity reference is loaded.
        if (plan.Layout.TryGetValue(lineId, out var lay) && lay.Pieces.Any(p => p.Laying.ManualA > 0) && rf.Ampacity is { } amp)
        {
            var chk = amp.Line(Conditions(plan, orig, s), rf.Norms);
            // If the worst segment has no allowable current and its laying is the kind named by
            // the string table, the row stops with its current and reason and picks nothing.
            if (chk.Worst is { AllowedA: null } && chk.WorstAt is { } wc && LayingKinds.Normalize(wc.Request.Laying) == StringTable.Le())
            {
                row.CurrentA = EvaluateLineChecks(db, tr, s, lineId).CurrentA;
                row.Reason = $"{StringTable.CvX()}{LayingKinds.Title(StringTable.Le())}: {App.Num(wc.Length, StringTable.eX())} не в каталоге — {GetAmpacitySource()}{StringTable.Cvx()}";
                row.Why.Add(row.Reason);
                return row;
            }
            // Otherwise the manual current pins the original cable. Countable is set and only the
            // original section is tried, so ResultForOutcome reports that cable with whatever
            // device fits it.
            if (lay.Pieces.FirstOrDefault(p => p.Laying.ManualA > 0) is { } man && !row.SectionLocked) { countable = true; sections = new() { orig.Section }; mark = orig.Mark; cores = orig.Cores; row.Why.Add($"{StringTable.CvY()}{LayingKinds.Title(StringTable.Le())} {App.Num(man.Laying.ManualA, "А")} верхом — {orig.CableText(rf)} не проверяется"); }
        }
        var maker = o.Maker.Length > 0 ? o.Maker : "до кошелька";
        var root = FeedChecks.Read(tr, orig.StartId) != null;
        // A stored run count of 0 is treated as a single run.
        var j = Math.Max(1, orig.Parallel);
        var lastFail = StringTable.GetString30(); var skipWhy = StringTable.GetString30(); var skipCur = 0.0; var stopMiss = StringTable.GetString30(); var stopText = StringTable.GetString30();
        if (TryFindSection(j) is { } found) return ResultForOutcome(found) ?? ApplySectionResult(j, found);
        // firstFail keeps the failure at the line's own run count, because the probes below
        // overwrite lastFail.
        var firstFail = lastFail;
        var probes = new List<(int j, (int, FeederData, int) Ans)>();
        var tried = new List<string>();
        if (!row.SectionLocked && !countable && !duLater)
            for (int probe = j + 1; probe <= 3; probe++)
            {
                // Notes added to Why during a probe are cut back afterwards, so probing leaves no
                // trace except the summary below.
                var seen = row.Why.Count;
                var pr = TryFindSection(probe);
                row.Why.RemoveRange(seen, row.Why.Count - seen);
                // Each probe is logged in tried, either as its answer or as the section range with
                // that probe's last failure.
                if (pr is { } ans && ans.Item3 >= 0) { probes.Add((probe, ans)); tried.Add($"{probe}−>{ans.Item1}{StringTable.CWA()}"); }
                else tried.Add($"{probe}−>{sections[0]}–{probe}−>{sections[^1]}: {lastFail}{StringTable.dd()}");
            }
        if (probes.Count > 0)
        {
            // Ordering is by section first, then open checks, then run count. For example, probes
            // 2×120 and 3×95 give best 3×95, because 95 < 120.
            var best = probes.OrderBy(r => r.Ans.Item1).ThenBy(r => r.Ans.Item3).ThenBy(r => r.j).First();
            // FirstOrDefault on a value tuple yields j = 0 when nothing matches, which is why the
            // message below tests rest.j > 0.
            var rest = probes.Where(r => r.j > best.j && r.Ans.Item3 < 0 && r.Ans.Item1 > best.Ans.Item1).OrderBy(r => r.j).FirstOrDefault();
            row.Why.Add($"{(j != 1 ? $"{j}{StringTable.CWB()}" : StringTable.CWb())}{StringTable.GetString53()}{sections[0]}–{sections[^1]}{StringTable.CWC()}{string.Join(StringTable.Fc(), tried)}{StringTable.FM()}{StringTable.CWc()}{FormatPairLabel(best.j, best.Ans.Item1)}{StringTable.CWD()}" +
                (rest.j > 0 ? $"{StringTable.Fc()}{FormatPairLabel(rest.j, rest.Ans.Item1)}{StringTable.CWd()}{rest.j * rest.Ans.Item1}{StringTable.CWE()}{best.j * best.Ans.Item1}{StringTable.CWe()}{rest.j}{StringTable.CWF()}" : StringTable.GetString30()));
            // Applying the best answer overwrites whatever cable the last probe left in the line.
            return ApplySectionResult(best.j, best.Ans);
        }
        // The failed trials left the last trial cable in the line, so the original fields are
        // restored before the current and reasons are read.
        RestoreLineFields();
        var lc = EvaluateLineChecks(db, tr, s, lineId);
        row.CurrentA = lc.CurrentA;
        // Without a current from the calculation there is nothing to size by, so the row is
        // skipped and its probe notes are dropped.
        if (!lc.InCalc || lc.CurrentA <= 0)
        {
            row.Skipped = true;
            row.Reason = NoCalcReason(tr, Plan(db, tr, s), orig) is { Length: > 0 } why ? why : "нелинейный сегмент — ток не меряется, у правок своя обратка";
            row.Why.Clear(); return row;
        }
        // A conflict is detected by a marker phrase in the collected notes.
        var conflict = row.Why.Any(w => w.Contains("в калькуляции НЕТ"));
        // Reason by priority: locked section; then pinned manual-current cable; then an upstream
        // drop at or above the limit; then one at half the limit or more; then, for free lines
        // below three runs, every range from j to 3 with its first and last failure.
        // Enumerable.Range(j, 4 - j) gives 1, 2, 3 for j = 1. If lastFail has no colon, IndexOf
        // returns −1 and the whole text is kept.
        row.Reason = row.SectionLocked ? "поле SECTION — " + (firstFail.Length > 0 ? firstFail : StringTable.CWO()) + ")"
            : countable ? $"{StringTable.CWN()}{LayingKinds.Title(StringTable.Le())}{StringTable.CWn()}{(firstFail.Length > 0 ? firstFail : StringTable.CWO())}{StringTable.CWo()}"
            : lc.UpDu is { } upDu && conflict && upDu >= lc.Limit - 1e-9
                ? $"{StringTable.CWi()}{lc.UpAt}{StringTable.CWJ()}{App.Num(upDu, StringTable.qB())}{StringTable.aft()}{App.Num(lc.Limit, StringTable.eX())}{StringTable.CWM()}{(lc.UpLine.Length > 0 ? StringTable.GetString53() + lc.UpLine : StringTable.GetString30())}{StringTable.CWm()}"
            : lc.UpDu is { } upDuHalf && conflict && upDuHalf >= 0.5 * lc.Limit
                ? $"{StringTable.CWi()}{lc.UpAt}{StringTable.CWJ()}{App.Num(upDuHalf, StringTable.qB())}{StringTable.CWj()}{App.Num(lc.Limit, StringTable.eX())}{StringTable.CWK()}{App.Num(lc.Limit - upDuHalf, StringTable.qB())}{StringTable.CWk()}{sections[^1]}{StringTable.CWL()}{(lc.UpLine.Length > 0 ? StringTable.GetString53() + lc.UpLine : StringTable.GetString30())}{StringTable.CWl()}"
            : !duLater && j < 3
                ? $"{string.Join(", ", Enumerable.Range(j, 4 - j).Select(SectionRangeText))}{StringTable.CWG()}{firstFail}{StringTable.CWg()}{3}−>{sections[^1]}{StringTable.mW()}{lastFail.Substring(lastFail.IndexOf(':') + 1).Trim()}{StringTable.CWH()}{3}{StringTable.CWh()}"
            : SectionRangeText(j) + StringTable.CWG() + firstFail + (j < 3 ? StringTable.GetString30() : $"{StringTable.CWH()}{3}{StringTable.CWI()}");
        return row;

        // Trial of one run count: the allowed sections are tried in ascending order, each written to
        // the line with the device fitted to it, and the first one whose checks pass is the answer:
        // section, device and the number of checks left open. Failures named by later are left to
        // the later pass. Null when no section passes; lastFail then holds the last failure.
        (int, FeederData, int)? TryFindSection(int runs)
        {
            // Sections are tried in list order, and the loop returns on the first success.
            foreach (var k in sections)
            {
                var li = ReadLine(tr, lineId);
                // The line is reread each time, so only mark, cores, section and runs change from
                // the stored state.
                li.Mark = mark; li.Cores = cores; li.Section = k; li.Parallel = runs;
                WriteLine(tr, li);
                var ev = EvaluateLineChecks(db, tr, s, lineId);
                // The device is fitted to the current and allowable current from the first
                // evaluation; a locked device is copied unchanged.
                var feeder = row.FeederLocked ? orig.Feeder.Clone() : FitFeeder(orig.Feeder, ev);
                if (feeder == null)
                {
                    lastFail = $"{FormatPairLabel(runs, k)}: нет аппарата на {App.Num(ev.CurrentA, StringTable.eX())} А";
                    continue;
                }
                // Only an explicit true forces the flag; null or false keeps what the fitted
                // device has.
                if (unz == true) feeder.Unz = true;
                li.Feeder = feeder;
                WriteLine(tr, li);
                // The checks run again because the device itself affects them.
                ev = EvaluateLineChecks(db, tr, s, lineId);
                var fails = ev.Fails.Where(f => later == null || !later(f)).ToList();
                // Checks left open count as passing and come back as the third item; the line's
                // own open checks do not pass.
                if (fails.Count == 0 && ev.OwnOpen.Count == 0) return (k, feeder, ev.Open.Count);
                // The first failure, or else the first own open check, is trimmed of the line name
                // and kept as the last failure.
                lastFail = FormatPairLabel(runs, k) + ": " + TrimDisplayName(fails.Count > 0 ? fails[0] : ev.OwnOpen[0], orig.Name);
            }
            return null;
        }

        // A line with a manually set ampacity keeps its current cable: the answer is reported as the
        // current cable with the device found for it. Any other line gets no result here.
        MassPickRow? ResultForOutcome((int, FeederData, int) ans) =>
            countable ? ApplySectionResult(Math.Max(1, orig.Parallel), (orig.Section, ans.Item2, ans.Item3)) : null;

        // Writes the chosen design to the line and fills the row from its checks.
        MassPickRow ApplySectionResult(int runs, (int, FeederData, int) ans)
        {
            var li = ReadLine(tr, lineId);
            li.Mark = mark; li.Cores = cores; li.Section = ans.Item1; li.Parallel = runs; li.Feeder = ans.Item2;
            WriteLine(tr, li);
            var ev = EvaluateLineChecks(db, tr, s, lineId);
            row.Passes = true;
            // The row mirrors exactly what was written to the line.
            row.Mark = mark; row.Cores = cores; row.Section = ans.Item1; row.Parallel = runs; row.Feeder = ans.Item2;
            row.CurrentA = ev.CurrentA; row.DeltaU = ev.DeltaU; row.Ik1 = ev.Ik1; row.Need = ev.Need;
            row.Proposed = li.CableText(rf) + StringTable.aAL() + FeederText(li.Feeder);
            // Run counts compare after raising 0 to 1, so a stored 0 against a chosen 1 is not a
            // change.
            row.Changes = mark != orig.Mark || cores != orig.Cores || ans.Item1 != orig.Section
                          || runs != Math.Max(1, orig.Parallel) || !SameFeeder(ans.Item2, orig.Feeder);
            // Open checks become a warning but the row still passes.
            if (ev.Open.Count > 0) row.Warn = string.Join(StringTable.Fc(), ev.Open);
            return row;
        }

        // The line's own cable and device are written back.
        void RestoreLineFields()
        {
            var li = ReadLine(tr, lineId);
            // The run count is written back as stored, without the raise to 1.
            li.Mark = orig.Mark; li.Cores = orig.Cores; li.Section = orig.Section; li.Parallel = orig.Parallel; li.Feeder = orig.Feeder;
            WriteLine(tr, li);
        }

        // The sizes tried with a run count, e.g. "2×95–240".
        string SectionRangeText(int runs) => $"{FormatPairLabel(runs, sections[0])}–{sections[^1]}";
    }

    /// <summary>
    /// The device of the line's series for a trial cable: the smallest standard rating that carries
    /// the line's current and does not exceed the cable's allowable current; the line's own device
    /// when its series is not in the catalogue; null when no rating fits.
    /// </summary>
    private static FeederData FitFeeder(FeederData was, AmpacityEvaluation ev)
    {
        var series = SeriesOf(was);
        if (series == null) return was.Clone();
        // A rating must cover the current and stay within the cable's allowable current, each with
        // a 1e-9 margin. With no allowable current, only the lower bound applies.
        var fit = SeriesRatings(series).Where(r => r >= ev.CurrentA - 1e-9 && (ev.AllowA == null || r <= ev.AllowA.Value + 1e-9)).ToList();
        // The first fitting rating in series order is taken, and the old curve is kept. For
        // example, 87 A with 100 A allowed and ratings 80, 100, 125 leaves only 100.
        return fit.Count == 0 ? null : MakeFeeder(was, series, fit[0], was.Curve, null);
    }
}
