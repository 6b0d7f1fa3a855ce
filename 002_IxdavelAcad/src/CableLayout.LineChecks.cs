/*
 * Builds report checks and candidate lists for cable lines. AddLineChecks computes the three-phase
 * short-circuit current from the transformer and the upstream node impedances. It compares the
 * current per cable with the cable's one-second withstand, scaled by the feeder trip time, and
 * checks the line breaker's breaking capacity. FeederCandidates and SectionCandidates put each
 * breaker rating or cable section onto the plan's line object in turn and collect the checks each
 * one produces. Their finally blocks put the saved feeder or section back. FloorRuns joins
 * neighbouring pipe-laid pieces of each line into runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

/// <summary>
/// Проверки кабельных линий: термическая стойкость при КЗ, подбор номинала
/// выводного выключателя и сечения кабеля, группы участков в трубе.
/// </summary>
public static partial class CableLayout
{
    /// <summary>
    /// Вносит в отчёт проверку термической стойкости кабеля при трёхфазном КЗ
    /// и, для линии, отключающей способности её выключателя.
    /// </summary>
    private static void AddLineChecks(
        CalcInput input, CalcNode cnode,
        KlLineRecord line, string clamp, CalcResult res,
        bool upper = false)
    {
        // LineWork holds the line plus the list of upstream impedances that AddUpstreamImpedance
        // fills, so the loops below share one accumulator.
        var work = new LineWork { line = line };
        var ampacity = Reference.Ampacity;
        // With upper set, the head cable's mark and section are checked instead of the line's own;
        // the mark lookup may return null.
        var mark = Reference.Cable(upper ? work.line.HeadMark : work.line.Mark);
        int section = upper ? work.line.HeadSection : work.line.Section;
        // With no ampacity table, or a non-positive maximum short-circuit duration, nothing is
        // added to the report.
        if (ampacity == null || ampacity.ShortCircuitMaxS <= 0) {
            return;
        }
        string? missing;
        if (mark != null) {
            var transformer = input.Transformer;
            // A known mark still needs a transformer with positive rated power and impedance
            // voltage; an unknown mark is reported before the transformer is looked at.
            missing = transformer == null || transformer.SnKva <= 0 || transformer.UkPercent <= 0
                ? StringTable.NoTransformerText()
                : null;
        } else {
            missing = StringTable.UnknownMarkPrefix() + (upper ? work.line.HeadMark : work.line.Mark) +
                StringTable.UnknownMarkSuffix();
        }
        string checkName = work.line.Name + StringTable.ThermalNameJoin() + clamp +
            (upper ? StringTable.HeadCableSuffix() : StringTable.GetString30()) +
            StringTable.ThermalNameSuffix();
        // Missing data gives one Attention entry that carries the reason in the Limit column, and
        // the method returns, so the breaker check below is skipped too.
        if (missing != null) {
            res.Checks.Add(new CheckLine {
                Name = checkName,
                Value = StringTable.NoValueText(),
                Limit = missing,
                Status = CheckStatus.Attention,
                Source = ampacity.ShortCircuitSource
            });
            return;
        }
        // The estimated flag only adds a note to the displayed value.
        var (r, x, estimated) = KlThermal.TransformerRx(input.Transformer);
        // ToDictionary throws if two nodes share an Id.
        var nodes = input.Nodes.ToDictionary(n => n.Id);
        work.upstream = new List<(double, double)>();
        string? parentId = cnode.ParentId;
        // The walk adds each ancestor that still has a parent, so the root is excluded. For
        // root←A←B←cnode it adds B and then A, and it stops when it reaches the root. It also
        // stops at an id that is not in the dictionary.
        while (parentId != null && nodes.TryGetValue(parentId, out var parent) && parent.ParentId != null) {
            work.AddUpstreamImpedance(parent);
            parentId = parent.ParentId;
        }
        // The reference line voltage is stored in kV and converted to volts here.
        double voltage = NetCalc.Reference.ULineKv * 1000;
        // ik3 excludes this line's own impedance. It is the fault current at the line's start and
        // is reused for the breaker check.
        double ik3 = KlThermal.ThreePhaseA(voltage, r, x, work.upstream);
        // A head cable is always treated as a single cable; Parallel values below 1 are raised to
        // 1.
        int parallel = upper ? 1 : Math.Max(1, work.line.Parallel);
        double perCable = ik3;
        string note = StringTable.SingleCableNote();
        // For parallel cables the line's own impedance is added and the current is split evenly,
        // e.g. 12 kA over 3 cables gives 4 kA per cable. A single cable keeps the start-of-line
        // current.
        if (parallel > 1) {
            work.AddUpstreamImpedance(cnode);
            perCable = KlThermal.ThreePhaseA(voltage, r, x, work.upstream) / parallel;
            note = StringTable.ParallelNotePrefix() + parallel + StringTable.ParallelNoteSuffix();
        }
        string value = StringTable.ShortCircuitPrefix() +
            App.Num(perCable / 1000, StringTable.KiloAmpereFormat()) + StringTable.KiloAmpereUnit() + note +
            (estimated ? StringTable.EstimatedTransformerNote() : StringTable.GetString30());
        string source = ampacity.ShortCircuitSource + StringTable.ThermalSourceSuffix();
        // A null mark set missing and returned above, so mark is non-null here.
        double? oneSecond = ampacity.OneSecondA(mark!.Material, mark.Xlpe, section);
        // No one-second withstand value for this material and section gives an Attention entry
        // that still shows the computed current.
        if (oneSecond is not double allowed) {
            res.Checks.Add(new CheckLine {
                Name = checkName,
                Value = value,
                Limit = StringTable.NoOneSecondPrefix() + section + StringTable.MaterialJoin() +
                    mark.Material + StringTable.NoOneSecondSuffix(),
                Status = CheckStatus.Attention,
                Source = source
            });
        } else {
            // The result of the check sets which of the three report entries below is written.
            var thermal = KlThermal.Check(perCable, allowed, ampacity.ShortCircuitMaxS, work.line.Feeder.TripTimeS);
            string withLimit = value + StringTable.OneSecondPrefix() +
                App.Num(allowed / 1000, StringTable.KiloAmpereFormat()) + StringTable.KiloAmpereText();
            // When a permitted current at the feeder trip time exists, the check passes if the
            // current per cable does not exceed it by more than 1e-6 A.
            if (thermal.AllowedAtTripA is double atTrip) {
                res.Checks.Add(new CheckLine {
                    Name = checkName,
                    Value = withLimit,
                    Limit = StringTable.TripTimePrefix() +
                        App.Num(work.line.Feeder.TripTimeS.Value, StringTable.TripTimeFormat()) +
                        StringTable.AllowedAtTripJoin() +
                        App.Num(atTrip / 1000, StringTable.KiloAmpereFormat()) +
                        StringTable.AllowedAtTripSuffix(),
                    Status = perCable <= atTrip + 1e-6 ? CheckStatus.Ok : CheckStatus.Failed,
                    Source = source
                });
            } else if (thermal.AtLimit) {
                // The cable is within the standard's maximum duration, so the entry is Ok and
                // states that limit.
                res.Checks.Add(new CheckLine {
                    Name = checkName,
                    Value = withLimit,
                    Limit = StringTable.MaxTimePrefix() +
                        App.Num(ampacity.ShortCircuitMaxS, StringTable.OneDecimalFormat()) +
                        StringTable.MaxTimeSuffix(),
                    Status = CheckStatus.Ok,
                    Source = source
                });
            } else {
                // Otherwise the permitted duration is shown as Attention; durations under 0.1 s
                // use the finer format.
                res.Checks.Add(new CheckLine {
                    Name = checkName,
                    Value = withLimit,
                    Limit = StringTable.AllowedTimePrefix() +
                        App.Num(thermal.AllowedS,
                            thermal.AllowedS < 0.1 ? StringTable.FineTimeFormat() : StringTable.KiloAmpereFormat()) +
                        StringTable.AllowedTimeSuffix(),
                    Status = CheckStatus.Attention,
                    Source = source
                });
            }
        }
        // Only the line itself gets the breaking check, not the head cable. It uses the
        // start-of-line ik3, not the current per cable.
        if (!upper) {
            // The first reference breaker that matches the line is used. No match, or a zero
            // breaking capacity, adds no entry. E.g. 6 kA against 5800 A is Ok, because 6000 ≥
            // 5800.
            var breaker = NetCalc.Reference.Breakers.FirstOrDefault(work.MatchesLineBreaker);
            if (breaker != null && breaker.BreakingKa > 0) {
                res.Checks.Add(new CheckLine {
                    Name = work.line.Name + StringTable.BreakingCheckJoin() + breaker.TypeText,
                    Value = App.Num(breaker.BreakingKa, StringTable.OneDecimalFormat()) +
                        StringTable.BreakingValueJoin() +
                        App.Num(ik3 / 1000, StringTable.KiloAmpereFormat()) +
                        StringTable.BreakingValueSuffix(),
                    Limit = StringTable.BreakingLimitText(),
                    Status = breaker.BreakingKa * 1000 >= ik3 - 1e-6 ? CheckStatus.Ok : CheckStatus.Failed,
                    Source = StringTable.BreakerSourcePrefix() + breaker.Source
                });
            }
        }
    }

    /// <summary>
    /// Варианты выводного выключателя по сериям справочника: в каждой серии
    /// берётся ближайший номинал не ниже расчётного тока линии.
    /// </summary>
    public static List<FeederCandidate> FeederCandidates(
        Autodesk.AutoCAD.DatabaseServices.Database db,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        ProjectSettings s, Autodesk.AutoCAD.DatabaseServices.ObjectId lineId,
        out string why, out double currentA,
        Func<BreakerInfo, bool>? only = null,
        Func<string, bool>? fatal = null, bool? unz = null)
    {
        // The context carries the AutoCAD database, the open transaction and the filters, and it
        // is filled in step by step below.
        var context = new CalcContext {
            Database = db,
            Transaction = tr,
            Settings = s,
            lineId = lineId,
            only = only,
            unzEnabled = unz
        };
        // On success why stays at this default and currentA receives the line's calculated
        // current.
        why = StringTable.GetString30();
        currentA = 0;
        var result = new List<FeederCandidate>();
        context.plan = Plan(context.Database, context.Transaction, context.Settings);
        var reference = NetCalc.Reference;
        context.line = context.plan.Line(context.lineId);
        // An unknown line id returns an empty list with a reason.
        if (context.line == null) {
            why = StringTable.NoLineText();
            return result;
        }
        context.tag = StringTable.LineTagPrefix() + HandleOf(context.lineId);
        context.calc = new NetworkCalculator(reference);
        // The original feeder is kept so that the finally block can put it back onto the line
        // after all trial variants.
        context.original = context.line.Feeder;
        try {
            // The first pass runs the checks with the line's current feeder. It yields the design
            // current and the failed, open and own-open check texts.
            var bound = new CurrentBound { Owner = context };
            (currentA, List<string> first, List<string> open, List<string> own) =
                bound.Owner.CollectCheckLines(bound.Owner.original);
            // A non-positive current means no calculation ran. The reason is the calculation note,
            // then the overhead note, then a generic no-board text.
            if (currentA <= 0) {
                var note = NoCalcReason(bound.Owner.Transaction, bound.Owner.plan, bound.Owner.line);
                why = string.IsNullOrEmpty(note)
                    ? OverheadNote(bound.Owner.Transaction, bound.Owner.line) ?? StringTable.NoBoardText()
                    : note;
                return result;
            }
            bound.current = currentA;
            // If the caller's fatal predicate matches any first-pass failure, one candidate with
            // the original feeder and its check lists is returned and no series are tried.
            if (fatal != null && first.Any(fatal)) {
                var candidate = new FeederCandidate { Feeder = bound.Owner.original, Text = StringTable.NoFeederBreakerText() };
                candidate.Fails.AddRange(first);
                candidate.Open.AddRange(open);
                candidate.OwnOpen.AddRange(own);
                result.Add(candidate);
                return result;
            }
            // Each breaker series that passes the filter adds at most one candidate.
            foreach (var series in reference.Breakers.Where(bound.Owner.PassesFilter)) {
                var trial = new FeederTrial { Bound = bound, series = series };
                var holder = new NominalHolder();
                // Standard ratings within the series limits are sorted ascending, so the rating
                // chosen below is the lowest acceptable one.
                var candidates = reference.StandardRatingsA
                    .Where(trial.WithinLimits)
                    .OrderBy(v => v)
                    .ToList();
                // A series is skipped when it has no rating or its largest rating is below the
                // current, allowing a 1e-9 tolerance.
                if (candidates.Count == 0 || candidates[candidates.Count - 1] < trial.Bound.current - 1e-9) {
                    continue;
                }
                holder.nominal = candidates.First(trial.Bound.AtLeastCurrent);
                var variants = new List<FeederData>();
                // For modular series the curve list is split on '/', trimmed and upper-cased. The
                // preferred curves are tried first in fixed order, and all listed curves are tried
                // only if neither preferred curve is present.
                if (trial.series.Modular) {
                    var curves = trial.series.Curves.Split(
                            new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(name => name.Trim().ToUpperInvariant()).ToList();
                    foreach (var curve in new[] { StringTable.PreferredCurveFirst(), StringTable.PreferredCurveSecond() }.Where(curves.Contains)) {
                        variants.Add(trial.BuildFeeder(curve, null, ref holder));
                    }
                    if (variants.Count == 0) {
                        foreach (var curve in curves) {
                            variants.Add(trial.BuildFeeder(curve, null, ref holder));
                        }
                    }
                } else if (reference.InstantOptions.TryGetValue(trial.series.Name, out var byRating) &&
                           byRating.TryGetValue(holder.nominal, out var candidateValues) &&
                           candidateValues.Count > 0) {
                    // Series with instantaneous trip options for this rating get one variant per
                    // option, from highest to lowest.
                    foreach (double value in candidateValues.OrderByDescending(v => v)) {
                        variants.Add(trial.BuildFeeder(StringTable.GetString30(), value, ref holder));
                    }
                } else {
                    // Otherwise a single variant is built with no curve and no instantaneous
                    // setting.
                    variants.Add(trial.BuildFeeder(StringTable.GetString30(), null, ref holder));
                }
                // The first usable variant stops the search. If none is usable, the series reports
                // the first variant it tried.
                FeederCandidate? usable = null, firstFailure = null;
                foreach (var feeder in variants) {
                    (_, List<string> fails, List<string> opens, List<string> ownOpens) =
                        trial.Bound.Owner.CollectCheckLines(feeder);
                    // The display text joins the type, nominal, curve, instantaneous setting and
                    // breaking capacity; an empty curve and a null setting are left out.
                    var candidate = new FeederCandidate {
                        Feeder = feeder,
                        BreakingKa = trial.series.BreakingKa,
                        Text =
                            trial.series.TypeText + StringTable.GetString223() +
                            App.Num(holder.nominal, StringTable.OneDecimalFormat()) + StringTable.AmpereUnit() +
                            (feeder.Curve.Length > 0 ? StringTable.CurvePrefix() + feeder.Curve : StringTable.GetString30()) +
                            (feeder.InstantaneousA is double instant
                                ? StringTable.InstantPrefix() + App.Num(instant, StringTable.OneDecimalFormat()) + StringTable.AmpereUnit()
                                : StringTable.GetString30()) +
                            StringTable.BreakingCapacityPrefix() +
                            App.Num(trial.series.BreakingKa, StringTable.OneDecimalFormat()) + StringTable.KiloAmpereText()
                    };
                    candidate.Fails.AddRange(fails);
                    candidate.Open.AddRange(opens);
                    candidate.OwnOpen.AddRange(ownOpens);
                    firstFailure ??= candidate;
                    if (candidate.Usable) {
                        usable = candidate;
                        break;
                    }
                }
                result.Add(usable ?? firstFailure!);
            }
        }
        finally {
            // Runs on early returns and exceptions too, so the trial feeders never stay on the
            // plan's line.
            context.line.Feeder = context.original;
        }
        // Usable candidates come first, then those with fewer open checks, then lower nominal,
        // then lower breaking capacity.
        return result
            .OrderBy(c => c.Usable ? 0 : 1)
            .ThenBy(c => c.Open.Count)
            .ThenBy(c => Math.Abs(c.Feeder!.NominalA ?? 0))
            .ThenBy(c => c.BreakingKa)
            .ToList();
    }

    /// <summary>
    /// Варианты сечения линии по сортаменту её марки: для каждого сечения
    /// повторяется расчёт нагрузок линии с проверками, сечение линии
    /// затем восстанавливается.
    /// </summary>
    public static List<SectionCandidate> SectionCandidates(
        Autodesk.AutoCAD.DatabaseServices.Database db,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        ProjectSettings s, Autodesk.AutoCAD.DatabaseServices.ObjectId lineId,
        out string why)
    {
        var context = new SectionContext();
        why = StringTable.GetString30();
        var result = new List<SectionCandidate>();
        var plan = Plan(db, tr, s);
        var reference = Reference;
        var ampacity = reference.Ampacity;
        context.line = plan.Line(lineId);
        if (context.line == null) {
            why = StringTable.NoLineText();
            return result;
        }
        // The mark must have electrical data and an ampacity table must exist, otherwise no
        // section can be evaluated.
        var cable = reference.Cable(context.line.Mark);
        if (cable == null || !cable.HasElectrical || ampacity == null) {
            why = StringTable.NoAmpacityPrefix() + context.line.Mark + StringTable.NoAmpacitySuffix();
            return result;
        }
        context.tag = StringTable.LineTagPrefix() + HandleOf(lineId);
        var calc = new NetworkCalculator(NetCalc.Reference);
        // The line's real section is saved and restored in the finally block after every trial
        // section.
        int current = context.line.Section;
        try {
            // Each distinct section of the mark is tried in ascending order. Sections without a
            // resistance value at 20 °C are skipped.
            foreach (int section in cable.Sizes.Select(v => v.SectionMm2).Distinct().OrderBy(v => v)) {
                if (ampacity.R20(cable.Material, section) == null) {
                    continue;
                }
                // The section is set on the shared line so that BuildInputs computes with it.
                context.line.Section = section;
                // Only calculation inputs that contain this line's tagged node are kept.
                var inputs = BuildInputs(db, tr, s, plan).Where(context.HasTaggedNode).ToList();
                // An empty set for any section throws away the candidates collected so far and
                // returns an empty list with a reason.
                if (inputs.Count == 0) {
                    string note = NoCalcReason(tr, plan, context.line);
                    why = string.IsNullOrEmpty(note)
                        ? OverheadNote(tr, context.line) ?? StringTable.NoConsumersText()
                        : note;
                    return new List<SectionCandidate>();
                }
                // Current marks the candidate for the section the line had before the search.
                var candidate = new SectionCandidate { Section = section, Cable = context.line.CableOne(reference), Current = section == current };
                foreach (var input in inputs) {
                    var link = new ParentLinkContext();
                    var result0 = calc.Calculate(input);
                    // Protection checks are added to each result before its checks are collected
                    // below.
                    AddProtectionChecks(tr, db, input, result0, plan);
                    link.node = input.Nodes.First(context.IsTaggedNode);
                    var segment = result0.Segments.FirstOrDefault(link.MatchesSegmentTo);
                    // A missing segment into the node, or a zero section on it, counts as a
                    // failure. The line's own note is used if there is one.
                    if (segment == null || link.node.Section == 0) {
                        candidate.Fails.Add(input.Notes.FirstOrDefault(context.IsLineCheckName) ?? StringTable.CalcFailedText());
                        continue;
                    }
                    // The voltage drop is the largest over all segments of the input, not only
                    // this line's segment.
                    double maxDrop = result0.Segments.Max(v => v.DeltaUPercent);
                    // Post-emergency inputs fill the emergency fields and normal inputs fill the
                    // rest; when several inputs of one kind exist, the last one wins.
                    if (input.PostEmergency) {
                        candidate.CurrentEmergencyA = segment.CurrentA;
                        candidate.DeltaUEmergencyPercent = maxDrop;
                    } else {
                        candidate.CurrentA = segment.CurrentA;
                        candidate.AllowableA = segment.AllowableA;
                        candidate.DeltaUPercent = maxDrop;
                        // A missing single-phase current becomes NaN, and LINQ Min returns NaN if
                        // any element is NaN. So 900 A next to a missing value gives null, and so
                        // does having no sectioned segments.
                        candidate.Ik1A = result0.Segments.Where(v => v.Section > 0).Select(v => v.Ik1A ?? double.NaN).DefaultIfEmpty(double.NaN).Min() is var ik && !double.IsNaN(ik) ? ik : null;
                    }
                    string situation = input.PostEmergency ? StringTable.AfterSwitchoverText() : StringTable.GetString30();
                    // own is true when some node in the input hangs below this line's node.
                    var own = input.Nodes.Any(link.IsParentOf);
                    // Failed checks become failure clauses with value and limit, each text added
                    // only once across all inputs.
                    foreach (var check in result0.Checks.Where(v => v.Status == CheckStatus.Failed)) {
                        string clause = check.Name + situation + StringTable.ActualValueJoin() + check.Value + StringTable.GetString223() + check.Limit;
                        if (!candidate.Fails.Contains(clause)) {
                            candidate.Fails.Add(clause);
                        }
                    }
                    // Attention checks go into Open. Those that IsReportableOpenCheck accepts for
                    // this line also go into OwnOpen, each without duplicates.
                    foreach (var check in result0.Checks.Where(v => v.Status == CheckStatus.Attention)) {
                        string name = check.Name + situation + StringTable.ActualValueJoin() + check.Limit;
                        if (!candidate.Open.Contains(name)) {
                            candidate.Open.Add(name);
                        }
                        if (IsReportableOpenCheck(check, context.line.Name, segment.ToName, own) && !candidate.OwnOpen.Contains(name)) {
                            candidate.OwnOpen.Add(name);
                        }
                    }
                }
                result.Add(candidate);
            }
        }
        finally {
            context.line.Section = current;
        }
        return result;
    }

    /// <summary>
    /// Участки линий, проложенные в трубе, склеенные в группы по линии.
    /// </summary>
    public static List<PipeRun> FloorRuns(KlPlan plan)
    {
        var result = new List<PipeRun>();
        foreach (var line in plan.Lines) {
            // Lines without a layout entry produce no runs.
            if (!plan.Layout.TryGetValue(line.Id, out var layout)) {
                continue;
            }
            PipeRun? current = null;
            foreach (var piece in layout.Pieces) {
                // Any piece not laid in pipe, or flagged NoSign, ends the current run.
                if (piece.Laying.Kind != StringTable.PipeLayingKind() || piece.Laying.NoSign) {
                    current = null;
                    continue;
                }
                // A pipe piece that starts within SnapMergeM of the current run's end extends that
                // run instead of starting a new one.
                if (current != null && Math.Abs(current.ToM - piece.FromM) < SnapMergeM) {
                    current.ToM = piece.ToM;
                    continue;
                }
                // A new run records the line, its range and cable count, and is marked as a floor
                // run with a default basis.
                current = new PipeRun {
                    Line = line, FromM = piece.FromM, ToM = piece.ToM, Count = line.Cables(Reference), Floor = true,
                    Choice = new PipeChoice { Basis = StringTable.FloorBasisText() }
                };
                result.Add(current);
            }
        }
        return result;
    }
}
