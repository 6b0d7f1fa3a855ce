/*
 * Evaluates one drawing line against the network calculation, sorts the resulting check messages,
 * builds display labels, and picks a feeder cable and protection for a line. EvaluateLineChecks
 * builds the plan and the calculation inputs. It runs the calculator on each input that contains
 * the line's node and merges the worst values from all of them into one AmpacityEvaluation.
 * IsReportableOpenCheck, IsExemptCheck and HasExcludedPrefix decide which warnings count as the
 * line's own open items. PickBestFeederRow builds a pick row and, in some cases, a second row in
 * loop mode. Each path either returns a row at once or writes the chosen or previous execution
 * back to the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using Txn = Autodesk.AutoCAD.DatabaseServices.Transaction;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// If the plan has no such line, the new evaluation comes back unchanged. Otherwise results
    /// from several inputs are merged: CurrentA, DeltaU and UpDu keep the maximum, while Ik1 and
    /// AllowA keep the minimum.
    /// </summary>
    private static AmpacityEvaluation EvaluateLineChecks(Database db, Transaction tr, ProjectSettings ps, ObjectId lineId)
    {
        var evaluation = new AmpacityEvaluation();
        var plan = Plan(db, tr, ps);
        var line = plan.Line(lineId);
        if (line == null)
        {
            return evaluation;
        }

        // This tag is how the line is matched among calculator nodes, segment ToTag values and
        // check ToTag values.
        string lineTag = "LINE_" + HandleOf(lineId);
        var calculator = new Ixdavel.Core.Calc.NetworkCalculator(NetCalc.Reference);
        var inputs = BuildInputsFor(db, tr, ps, plan, lineId);
        // Inputs whose nodes do not include the line are skipped entirely, so InCalc stays unset
        // when no input contains the line.
        foreach (var input in inputs.Where(candidate => candidate.Nodes.Any(node => node.Tag == lineTag)))
        {
            evaluation.InCalc = true;
            var result = calculator.Calculate(input);
            // This call comes before result.Checks is read further down.
            AddProtectionChecks(tr, db, input, result, plan);
            var lineNode = input.Nodes.First(node => node.Tag == lineTag);
            var lineSegment = result.Segments.FirstOrDefault(segment => segment.ToTag == lineTag);
            if (lineSegment != null)
            {
                // For example, two inputs giving 40 A and 55 A leave CurrentA at 55, while Ik1
                // values of 800 and 600 leave Ik1 at 600.
                evaluation.CurrentA = System.Math.Max(evaluation.CurrentA, lineSegment.CurrentA);
                double? ik1 = lineSegment.Ik1A;
                if (ik1 != null)
                {
                    double ik1Value = ik1!.Value;
                    evaluation.Ik1 = !evaluation.Ik1.HasValue ? ik1Value : System.Math.Min(evaluation.Ik1.Value, ik1Value);
                }

                double? allowable = lineSegment.AllowableA;
                if (allowable != null)
                {
                    double allowableValue = allowable!.Value;
                    evaluation.AllowA = !evaluation.AllowA.HasValue ? allowableValue : System.Math.Min(evaluation.AllowA.Value, allowableValue);
                }
            }

            if (result.Segments.Count > 0)
            {
                // Uses the largest loss of any segment in the input, not just the line's own
                // segment; the ?? 0.0 seeds the first comparison.
                evaluation.DeltaU = System.Math.Max(evaluation.DeltaU ?? 0.0, result.Segments.Max(segment => segment.DeltaUFromSourcePercent));
            }

            // Overwritten on each matching input, so the limit from the last one wins.
            evaluation.Limit = input.LossLimitPercent ?? NetCalc.Reference.VoltageLossLimitPercent;
            // This is the same segment as lineSegment; UpDu and UpAt keep the input where the loss
            // at this line is highest.
            var inbound = result.Segments.FirstOrDefault(segment => segment.ToTag == lineTag);
            if (inbound != null && (!evaluation.UpDu.HasValue || inbound.DeltaUFromSourcePercent > evaluation.UpDu!.Value))
            {
                evaluation.UpDu = inbound.DeltaUFromSourcePercent;
                evaluation.UpAt = inbound.ToName;
                // The upstream node is the one this segment starts from; only a
                // "LINE_" tag maps back to a drawing line, and Substring(5) strips that prefix to
                // get the handle.
                var upTag = input.Nodes.FirstOrDefault(node => node.Id == inbound.FromId)?.Tag ?? "";
                evaluation.UpLine = upTag.StartsWith("LINE_", StringComparison.Ordinal)
                    ? plan.Line(HandleToId(db, upTag.Substring(5)))?.Name ?? ""
                    : "";
            }

            bool hasLineNode = input.Nodes.Any(node => node.Tag == lineTag);
            // Need is filled only once, from the first input that has a check aimed at this line.
            if (evaluation.Need.Length == 0)
            {
                var lineCheck = result.Checks.FirstOrDefault(check => check.ToTag == lineTag);
                if (lineCheck != null)
                {
                    evaluation.Need = lineCheck.Limit;
                }
            }

            bool isFed = hasLineNode || FeedChecks.Read(tr, line.StartId) != null;
            // Only checks aimed at this line set the Kz flags; a failing check whose name contains
            // "5-жил" sets Kz5Fail, and any other failing check sets Kz3Fail.
            foreach (var check in result.Checks.Where(c => c.ToTag == lineTag))
            {
                if (check.Status == Ixdavel.Core.Calc.CheckStatus.Fail)
                {
                    evaluation.KzFail = true;
                    if (check.Name.IndexOf("5-жил", StringComparison.Ordinal) >= 0)
                    {
                        evaluation.Kz5Fail = true;
                    }
                    else
                    {
                        evaluation.Kz3Fail = true;
                    }
                }
                else if (check.Status == Ixdavel.Core.Calc.CheckStatus.Warn)
                {
                    evaluation.KzOpen = true;
                }
                else if (check.Status == Ixdavel.Core.Calc.CheckStatus.Ok)
                {
                    evaluation.KzPass = true;
                }
            }

            // The suffix keeps post-emergency results apart from normal-mode texts for the same
            // check. Fails and Open gather every failing or warning check of the input, not only
            // this line's; the Contains test stops duplicates.
            string suffix = input.PostEmergency ? " ПАВ" : "";
            foreach (var fail in result.Checks.Where(c => c.Status == Ixdavel.Core.Calc.CheckStatus.Fail))
            {
                // For example, name "X", value 120 and limit 150 in post-emergency mode give "X
                // ПАВ: 120<150".
                string failText = $"{fail.Name}{suffix}: {fail.Value}<{fail.Limit}";
                if (!evaluation.Fails.Contains(failText))
                {
                    evaluation.Fails.Add(failText);
                }
            }

            foreach (var warn in result.Checks.Where(c => c.Status == Ixdavel.Core.Calc.CheckStatus.Warn))
            {
                string openText = warn.Name + suffix + ": " + warn.Limit;
                if (!evaluation.Open.Contains(openText))
                {
                    evaluation.Open.Add(openText);
                }

                // OwnOpen is the part of Open that IsReportableOpenCheck accepts, using the line's
                // name and the ToName of its inbound segment, or "" when there is none.
                if (IsReportableOpenCheck(warn, line.Name, result.Segments.FirstOrDefault(segment => segment.ToTag == lineTag)?.ToName ?? "", isFed) && !evaluation.OwnOpen.Contains(openText))
                {
                    evaluation.OwnOpen.Add(openText);
                }
            }
        }

        return evaluation;
    }
    /// <summary>
    /// Non-warnings and exempt checks give false. The "lineName: " prefix is stripped, and a name
    /// with an excluded prefix gives false. A voltage-loss check naming this network, or a name
    /// starting "lineName — между.", gives true. Anything else is true only when the line is fed,
    /// the name has no ": ", and it does not start "Потер.нижк.". An empty networkName switches off
    /// the network rule.
    /// </summary>
    internal static bool IsReportableOpenCheck(Ixdavel.Core.Calc.CheckLine check, string lineName, string networkName, bool isFed)
    {
        // Only warnings qualify, and exempt ones never do. Inside that, a name without an excluded
        // prefix is reported unless a later rule drops it.
        if (check.Status == Ixdavel.Core.Calc.CheckStatus.Warn && !IsExemptCheck(check))
        {
            if (!HasExcludedPrefix(check.Name.StartsWith(lineName + ": ", StringComparison.Ordinal) ? check.Name.Substring(lineName.Length + 2) : check.Name))
            {
                if (networkName.Length <= 0 || !check.Name.StartsWith("Потер.напр ", StringComparison.Ordinal) || !check.Name.Contains(" в сети " + networkName + "."))
                {
                    if (!check.Name.StartsWith(lineName + " — между.", StringComparison.Ordinal))
                    {
                        return isFed && !check.Name.Contains(": ") && !check.Name.StartsWith("Потер.нижк.", StringComparison.Ordinal);
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ordinal and case-sensitive prefix test on a name already stripped of its line prefix.
    /// </summary>
    private static bool HasExcludedPrefix(string name)
    {
        return name.StartsWith("Ин.", StringComparison.Ordinal)
            || name.StartsWith("Iр(K)=", StringComparison.Ordinal)
            || name.StartsWith("Ip=", StringComparison.Ordinal);
    }
    /// <summary>
    /// A check is exempt when its name contains either fixed phrase or its Limit contains a tilde.
    /// </summary>
    internal static bool IsExemptCheck(Ixdavel.Core.Calc.CheckLine check)
    {
        return check.Name.IndexOf("Ток КЗ от известного источника", StringComparison.Ordinal) >= 0
            || check.Name.IndexOf("Советская подстанция — неизвестный источник", StringComparison.Ordinal) >= 0
            || !(check.Limit.IndexOf("~", StringComparison.Ordinal) < 0);
    }
    /// <summary>
    /// Names containing any of the four phrases collapse into one fixed rerouting message; all
    /// others get the "Проверка — " prefix and a trimmed name.
    /// </summary>
    internal static string FormatCheckLabel(string name, string lineName)
    {
        if (name.IndexOf("Ток КЗ от известного источника", StringComparison.Ordinal) < 0
            && name.IndexOf(" токовая ступень больше", StringComparison.Ordinal) < 0
            && name.IndexOf("Советская подстанция — неизвестный источник", StringComparison.Ordinal) < 0
            && name.IndexOf(" по вн.провод", StringComparison.Ordinal) < 0)
        {
            return "Проверка — " + TrimDisplayName(name, lineName);
        }

        return "Превышение токовых РКЗ по 514.13330 (ТУ 1.7.03) — перетрассировать на L3";
    }
    /// <summary>
    /// Caps the result at 170 characters. A 200-character name is cut to 167 characters, trailing
    /// spaces are trimmed, and "..." is appended.
    /// </summary>
    private static string TrimDisplayName(string name, string lineName)
    {
        string trimmed = name.StartsWith(lineName + ": ", StringComparison.Ordinal) ? name.Substring(lineName.Length + 2) : name;
        if (trimmed.Length <= 170)
        {
            return trimmed;
        }

        return trimmed.Substring(0, 167).TrimEnd() + "...";
    }

    /// <summary>Источник таблицы допустимых токов: часть строки до первого двоеточия.</summary>
    private static string GetAmpacitySource()
    {
        // Takes the text before the first colon; a missing ampacity table or an empty prefix falls
        // back to "РД".
        string? source = Reference.Ampacity?.MixedSource.Split(':')[0];
        return (source == null || source.Length <= 0) ? "РД" : source;
    }
    /// <summary>
    /// An empty maker matches every breaker; otherwise the names are compared ignoring case.
    /// </summary>
    internal static bool MatchesBreakerMaker(BreakerInfo breaker, string maker)
    {
        return maker.Length == 0 || string.Equals(breaker.Maker, maker, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Returns an empty list when the mark is unknown, there is no ampacity table, or the cable
    /// lacks electrical data. Otherwise it returns distinct sections in ascending order that the
    /// options allow.
    /// </summary>
    private static List<int> GetAllowedCableSizes(string mark, int cores, MassPickOptions options)
    {
        var reference = Reference;
        var cable = reference.Cable(mark);
        var ampacity = reference.Ampacity;
        if (cable == null || ampacity == null || !cable.HasElectrical)
        {
            return new List<int>();
        }

        return cable.Sizes.Select(size => size.SectionMm2).Distinct().Where(section => options.FeederAllows(section)).OrderBy(section => section)
            .ToList();
    }

    /// <summary>
    /// Подбор сечения и защиты для линии. Если подбор не прошёл или результат спорный,
    /// повторяет его в режиме петли и берёт этот вариант, когда он лучше; иначе записывает
    /// в линию подобранное (или прежнее) исполнение.
    /// </summary>
    private static MassPickRow PickBestFeederRow(Database db, Txn tr, ProjectSettings ps, ObjectId lineId, MassPickOptions options, bool unlock, System.Func<string, bool> later = null)
    {
        // Read before BuildRow so the previous execution can be restored in the final branch.
        var original = ReadLine(tr, lineId);
        var row = BuildRow(db, tr, ps, lineId, options, unlock, later, null);
        bool feederUnlocked = unlock || options.FeederFree(HandleOf(lineId));
        // Each of these conditions returns the first row without a loop retry and without the
        // WriteLine at the end.
        if (!options.WithUnz || later != null || original.Feeder.Unz
            || row.Skipped || (original.FeederManual && !feederUnlocked) || FeedChecks.Read(tr, original.StartId) == null)
        {
            return row;
        }

        // A retry is needed when the row fails, passes but carries the "Кзал в обоих " warning, or
        // has any reason starting "Pkl=".
        bool doubtful = row.Passes && row.Warn.StartsWith("Кзал в обоих ", StringComparison.Ordinal);
        if (!(!row.Passes || doubtful || row.Why.Any(reason => reason.StartsWith("Pkl=", StringComparison.Ordinal))))
        {
            return row;
        }

        MassPickRow loopRow = BuildRow(db, tr, ps, lineId, options, unlock, null, true);
        // Rows are compared on total cross-section, Section × Parallel. For example, a loop row of
        // 1×50 (50) beats 2×35 (70); equal totals let the loop row win only when loseOnEqual is
        // set.
        bool loseOnEqual = doubtful || (row.Passes && row.Why.Any(reason => reason.Contains(" пкл<")));
        if (loopRow.Passes && loopRow.Feeder != null
            && (!row.Passes || loopRow.Section * loopRow.Parallel < row.Section * row.Parallel
                || (loseOnEqual && loopRow.Section * loopRow.Parallel <= row.Section * row.Parallel)))
        {
            // The first reason records the switch from the old proposal (or the contradiction) to
            // the loop proposal.
            loopRow.Why.Insert(0, "Петля ИТБ: " + (row.Passes ? row.Proposed : "противоречие " + row.Reason)
                + " → " + loopRow.Proposed + " (РДУ за " + App.Num(NetCalc.Reference.DisconnectionTimeS) + " с)"
                + (loopRow.Feeder.UnzData ? "" : "; Unz = 0, полоса — чтобы схема прозвонилась"));
            return loopRow;
        }

        // Re-read so that only these five fields are replaced from the row or the original, while
        // other stored fields keep their current values.
        var stored = ReadLine(tr, lineId);
        if (row.Passes && row.Feeder != null)
        {
            stored.Mark = row.Mark;
            stored.Cores = row.Cores;
            stored.Section = row.Section;
            stored.Parallel = row.Parallel;
            stored.Feeder = row.Feeder;
        }
        else
        {
            stored.Mark = original.Mark;
            stored.Cores = original.Cores;
            stored.Section = original.Section;
            stored.Parallel = original.Parallel;
            stored.Feeder = original.Feeder;
        }
        WriteLine(tr, stored);
        return row;
    }
}
