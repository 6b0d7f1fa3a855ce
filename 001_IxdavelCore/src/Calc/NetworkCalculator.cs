/*
 * Works out a consumer list's network load and the number of phases for a house input. The
 * three-argument Load takes the two-argument Load's result and applies a growth percentage. The
 * growth goes either to the whole load or only to the non-stage consumers' share, and the
 * resulting factor scales every component field. HouseInputPhases uses that grown load, or a power
 * from technical conditions, and compares it with the reference single-phase limit. Estate and
 * hot-water cases return three phases before that comparison, and each decision leaves its
 * explanation in Steps or Basis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc;

/// <summary>
/// Расчёт нагрузок сети и числа фаз вводов.
/// </summary>
public sealed partial class NetworkCalculator
{
    /// <summary>
    /// Reference data read by every rule here, including voltages, the single-phase limit, row
    /// sets, labels and source names.
    /// </summary>
    private readonly CalcReference _ref;
    private const double HotTempC = 90;
    private const double ColdTempC = 20;

    /// <summary>Способ расчёта: симметрично.</summary>
    public const string Symmetric = "симметрично";

    /// <summary>Способ расчёта: фаза + ноль.</summary>
    public const string PhaseNeutral = "фаза + ноль";

    private const string PartialLoadNote =
        "; нагрузка задана не у всех потребителей — с ней будет только хуже";

    public const string PartialLoadKnownNote =
        "; нагрузка задана не у всех потребителей — по известной части проходит";

    /// <summary>Линейное напряжение, кВ.</summary>
    private double ULine => _ref.ULineKv;

    /// <summary>Фазное напряжение, кВ.</summary>
    private double UPhase => _ref.UPhaseKv;

    public NetworkCalculator(CalcReference reference)
    {
        _ref = reference;
    }

    /// <summary>
    /// Numbers in the explanations use the fixed culture <see cref="RuCulture"/>.
    /// </summary>
    private static string F(double v, string format = "0.##") => v.ToString(format, RuCulture);

    private static bool IsNonStage(Consumer c) => c.Stage == Periods.NonStage;

    /// <summary>Подписи потребителей для пояснения к расчёту — каждая один раз.</summary>
    private static string? NonStagePart(IEnumerable<Consumer> nonStage)
    {
        var list = nonStage.ToList();
        var labels = list.Select(RefLabel.ItemFor)
            .Where(s => s != null)
            .Distinct()
            .ToList();
        // When no consumer yields a label, the method returns null so the caller can leave out the
        // fragment; Distinct keeps each label once.
        if (labels.Count == 0) return null!;
        // The prefix is added when any consumer has ExplicitKie equal to 1.
        return "; " + (list.Any(c => c.ExplicitKie == 1) ? "с заданным КИЕ: " : "") +
            string.Join(", ", labels!) + ".";
    }

    /// <summary>
    /// Zero or negative counts are skipped rather than subtracted.
    /// </summary>
    private static int UnitCount(IEnumerable<Consumer> consumers) =>
        consumers.Where(c => c.Count > 0).Sum(c => c.Count);

    public LoadResult Load(IReadOnlyList<Consumer> consumers, string method, double growthPercent)
    {
        var result = Load(consumers, method);
        // With no growth or a non-positive base load, the base result comes back unchanged and
        // GrowthK is not set.
        if (growthPercent <= 0 || result.Kw <= 0) return result;

        var growthK = 1 + growthPercent / 100.0;
        // With non-stage consumers present, only their share grows. Example: a 100 kW total with
        // 40 kW non-stage at 10% gives 100 + 0.1 × 40 = 104 kW, so totalK = 1.04 scales every
        // component.
        if (consumers.Any(IsNonStage))
        {
            var nonStageOnly = consumers.Where(IsNonStage).ToList();
            var nonStageKw = nonStageOnly.Count > 0 ? Load(nonStageOnly, method).Kw : 0;
            var factoredKw = result.Kw + (growthK - 1) * nonStageKw;
            // The earlier check keeps result.Kw positive, so this ratio is finite.
            var totalK = factoredKw / result.Kw;
            result.Steps.Add(nonStageKw > 0
                ? "Рост нагрузки " + F(growthPercent) + "% применён к периоду нагружения и " +
                  "не под рефератское нормирование: " + F(result.Kw) + " кВт + " +
                  F(growthK - 1) + " × " + F(nonStageKw) + " = " +
                  F(factoredKw) + " кВт."
                : "Рост нагрузки применён к периоду нагружения.");
            result.GrowthK = totalK;
            result.EveningKw *= totalK;
            result.DayKw *= totalK;
            result.Kvar *= totalK;
            result.HousesKw *= totalK;
            result.HouseholdKw *= totalK;
            result.HeatingKw *= totalK;
            result.PublicKw *= totalK;
            result.ProductionKw *= totalK;
            result.LightingKw *= totalK;
            result.OtherKw *= totalK;
            return result;
        }
        // Uniform growth: 100 kW at 10% gives 100 × 1.1 = 110 kW.
        result.Steps.Add("Рост нагрузки " + F(growthPercent) + "%: " +
            F(result.Kw) + " × " + F(growthK) + " = " + F(result.Kw * growthK) + " кВт.");
        result.GrowthK = growthK;
        result.EveningKw *= growthK;
        result.DayKw *= growthK;
        result.Kvar *= growthK;
        result.HousesKw *= growthK;
        result.HouseholdKw *= growthK;
        result.HeatingKw *= growthK;
        result.PublicKw *= growthK;
        result.ProductionKw *= growthK;
        result.LightingKw *= growthK;
        result.OtherKw *= growthK;
        return result;
    }

    /// <summary>
    /// For the phase-plus-neutral method, the result is false only when the degree matches, the row
    /// has an Sp71 label and that label lacks the cold-water phrase. Otherwise it is false only for
    /// a row in StpNoKieRows with both HeatingKw and HotWaterKw null.
    /// </summary>
    public bool HouseWithKie(Consumer c, string method)
    {
        if (method == СптLib.K_ФАЗА_НОЛЬ)
            return !(c.SpDegree == СптLib.K_НИЖЕ_СТЕПЕНИ8 &&
                _ref.Sp71.Labels.TryGetValue(c.SpRow, out var lbl)) || lbl.Contains("холодного водоснабжения");
        return !_ref.StpNoKieRows.Contains(c.StpRow) || c.HeatingKw != null || c.HotWaterKw != null;
    }

    /// <summary>Число фаз ввода жилого дома: до предельной мощности однофазного ввода — однофазный,
    /// выше — трёхфазный; для усадебной застройки и нагрева воды — трёхфазный.</summary>
    public InputPhaseRule? HouseInputPhases(IReadOnlyList<Consumer> consumers, string method,
        double growthPercent, double? tuKw, bool estate, bool heatingThreePhase = false)
    {
        var maxKw = _ref.SinglePhaseInputMaxKw;
        // No decision is made for an empty list, for any explicit KIE, or for a non-positive
        // limit.
        if (consumers.Count == 0 || consumers.Any(c => c.ExplicitKie == 1) || maxKw <= 0)
            return null;
        double base_;
        // A failed load calculation counts as zero, so the decision then rests on tuKw alone.
        try { base_ = Load(consumers, method, growthPercent).Kw; }
        catch (Exception) { base_ = 0; }
        var floor = new InputPhaseRule { LoadKw = base_ };
        // The Ref text is used when it is non-empty; otherwise the Source text is used.
        var srcLabel = _ref.SinglePhaseInputRef.Length > 0 ? _ref.SinglePhaseInputRef : _ref.SinglePhaseInputSource;
        // The estate and hot-water rules return three phases whatever the load.
        if (estate)
        {
            floor.Phases = 3;
            floor.Basis = "Разреженная и усадебная застройка (поле ПАТ с признаком PAT21): трёхфазный " +
                "вводной комплект по " + (_ref.KieEstateRef.Length > 0 ? _ref.KieEstateRef : _ref.KieEstateSource) +
                ", если не обосновано однофазное.";
            return floor;
        }
        if (heatingThreePhase && consumers.Any(c => c.LineVm == "ГВС (Весь период)"))
        {
            floor.Phases = 3;
            floor.Basis = "На нагрев воды в период горячего водоснабжения вводной комплект трёхфазный " +
                "по ПУЭ 7.1.45, если иное не обосновано техническими условиями (РЛ-1).";
            return floor;
        }
        // A positive tuKw takes precedence over the computed load, and with neither available
        // there is no result.
        double? loadKw = tuKw is > 0 ? tuKw : (base_ > 0 ? base_ : null);
        if (loadKw == null) return null;
        // The epsilon keeps a load equal to the limit single-phase. Example: with a 10 kW limit,
        // 10 kW gives one phase and 10.5 kW gives three.
        floor.Phases = loadKw.Value > maxKw + 1e-9 ? 3 : 1;
        // Placeholder {5} is the limit and is used twice; {1} is the source label chosen above.
        floor.Basis = string.Format(
            "Присоединяемая мощность {0}-фазного ввода жилого дома — " +
            "{1}, п. 8.3: до рейки не выше {5} кВт (40 А), выше — 3-фазный вводной комплект. " +
            "Принято {2}: {3} кВт — {4} {5} кВт.",
            floor.Phases, srcLabel, tuKw > 0 ? "по техническим условиям" : "по нагрузке",
            F(loadKw.Value), floor.Phases == 3 ? "выше" : "до", F(maxKw));
        // The note is added only for a single-phase input when some consumer fails HouseWithKie.
        if (floor.Phases == 1 && consumers.Any(c => !HouseWithKie(c, method)))
            floor.Note = "Для нагрузок не под нормирование " + (
                _ref.KieEstateRef.Length > 0 ? _ref.KieEstateRef : _ref.KieEstateSource) + " п. 8.3 — трёхфазные; " +
                "решают техническими условиями или обоснованием однофазного.";
        return floor;
    }
}
