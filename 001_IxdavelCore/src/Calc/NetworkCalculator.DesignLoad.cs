/*
 * Computes the design electrical load for a list of consumers. Outdoor lighting is summed
 * directly, houses are aggregated by the selected method, and each other consumer becomes one load
 * row. The rows are combined separately for the evening and day terms: the largest row is taken in
 * full and the others are added scaled by participation coefficients. Outdoor lighting is then
 * added to the evening term only. The larger term decides the reactive power, the formula and the
 * breakdown by consumer kind. Every intermediate calculation is appended as text to Steps, and
 * skipped data goes to Problems or the missing-lighting fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc;

public sealed partial class NetworkCalculator
{
    /// <summary>
    /// Нагрузка жилых домов / ШР и суммарная нагрузка по методу расчётных нагрузок.
    /// </summary>
    public LoadResult Load(IReadOnlyList<Consumer> consumers, string method)
    {
        var r = new LoadResult();
        // Each group has its own predicate. Houses are consumers of Residential kind or with
        // IsHouses set. Outdoor lighting is non-house Lighting that is not public lighting. The
        // others are every non-house consumer that is not such outdoor lighting.
        var houses = consumers.Where(x => x.Kind == ConsumerKind.Residential || x.IsHouses).ToList();
        var outdoor = consumers.Where(x =>
                            !x.IsHouses && x.Kind == ConsumerKind.Lighting && !x.IsPublicLighting).ToList();
        var others = consumers.Where(x =>
                         !x.IsHouses && !(x.Kind == ConsumerKind.Lighting && !x.IsPublicLighting)).ToList();

        var houseParts = new List<LoadGroup>();
        r.Houses = houses.Sum(h => h.Count);

        // ---- Наружное освещение ----
        double outdoorP = 0, outdoorQ = 0;
        int outdoorCount = 0;
        foreach (var c in outdoor)
        {
            // An explicit CosPhi wins. Otherwise the reference default is used only when it is
            // positive; if not, cos stays null and the check below rejects the consumer.
            double? cos = c.CosPhi ?? (_ref.DefaultCosPhi > 0 ? _ref.DefaultCosPhi : null);
            // The pattern reads as (not > 0) or (> 1). The consumer is skipped when its power is
            // missing or non-positive, or when cos φ is null, at most 0, or above 1.
            if (c.PowerKw is not > 0 || cos is not > 0 or > 1)
            {
                r.OutdoorLightMissing += c.Count;
                // When both power and cos φ are bad, missing power is the reported reason.
                var why = c.PowerKw is not > 0
                              ? Ixdavel.Core.Loads.LoadMethodMessages.KvoTransformerNoControlLoad
                              : Ixdavel.Core.Loads.LoadMethodMessages.KvoTransformerNoCosPhiData;
                // Reasons build up as one separator-joined string. Contains is a substring test
                // here, and it keeps a reason from being appended twice.
                if (r.OutdoorLightMissingWhy.Contains(why))
                { }
                else
                {
                    r.OutdoorLightMissingWhy = r.OutdoorLightMissingWhy.Length == 0
                        ? why
                        : r.OutdoorLightMissingWhy + Ixdavel.Core.Loads.LoadMethodMessages.KvoTransformerListSeparator + why;
                }
                continue;
            }
            // A note about the assumed cos φ is added, once per distinct text, when the value came
            // from the default or the consumer is flagged CosDefault.
            if (c.CosPhi is null || c.CosDefault)
            {
                var step = Ixdavel.Core.Loads.LoadMethodMessages.KvoTransformerLightingCosStepPrefix
                           + Agg(cos!.Value, Ixdavel.Core.Loads.LoadMethodMessages.KvoDigits2)
                           + Ixdavel.Core.Loads.LoadMethodMessages.KvoTransformerLightingCosStepSuffix;
                if (!r.Steps.Contains(step)) r.Steps.Add(step);
            }
            outdoorP += c.PowerKw!.Value * c.Count;
            // Reactive power is P·tg φ with tg φ = sqrt(1 − cos²)/cos. For example, 10 lamps of
            // 0.1 kW at cos 0.9 give P = 1 kW and Q ≈ 0.436/0.9 ≈ 0.48 kvar.
            outdoorQ += c.PowerKw!.Value * c.Count * Math.Sqrt(1 - cos!.Value * cos.Value) / cos.Value;
            outdoorCount += c.Count;
        }
        // Distinct nominal powers decide whether the text can quote a single lamp wattage (kW ×
        // 1000). With mixed powers the suffix stays empty.
        if (outdoorP > 0)
        {
            var outdoorPowers = outdoor
                .Where(x => x.PowerKw is > 0)
                .Select(x => x.PowerKw!.Value)
                .Distinct().ToList();

            r.OutdoorLightKw = outdoorP;
            // Equivalent cos φ of the whole group is computed from the summed P and Q. With P = 1
            // and Q = 0.48 it is 1/sqrt(1.23) ≈ 0.90.
            r.OutdoorLightCos = outdoorP / Math.Sqrt(outdoorP * outdoorP + outdoorQ * outdoorQ);
            r.OutdoorLightText = string.Format(LoadMethodMessages.KvoOutdoorCountFmt, outdoorCount, PluralForm(outdoorCount))
                                 + (outdoorPowers.Count == 1
                                        ? LoadMethodMessages.KvoOutdoorPowerPrefix + Agg(outdoorPowers[0] * 1000, LoadMethodMessages.KvoDigitsWatts) + LoadMethodMessages.KvoClosingParen
                                        : LoadMethodMessages.Empty);
        }

        // ---- ШР жилых домов ----
        if (houses.Count > 0)
        {
            // Only the two known method keys select an aggregator. Any other non-null value leaves
            // hp null with no message, and a null method adds the unknown-method problem.
            var hp = method == LoadMethodMessages.Method7 ? AggregateSp(houses, r)
                     : method == LoadMethodMessages.MethodP30 ? AggregateStp(houses, r)
                     : null;
            if (method is null)
                r.Problems.Add(LoadMethodMessages.KvoProblemUnknownCalcMethod);
            if (hp is not null)
            {
                houseParts.Add(hp);
                // The house figure is the larger of the aggregated evening and day loads.
                r.HousesKw = Math.Max(hp.Evening, hp.Day);
            }
        }

        // ---- ШР РФ и прочих потребителей ----
        foreach (var c in others)
        {
            var name = c.Name.Length > 0 ? c.Name : ConsumerText.KindName(c.Kind);
            double? cos = c.CosPhi ?? (_ref.DefaultCosPhi > 0 ? _ref.DefaultCosPhi : null);
            // Evening power is taken from motor input, then nominal power, then daytime power. The
            // day value below uses motor input, then PowerDayKw, then this p.
            double? p = c.MotorInputKw ?? c.PowerKw ?? c.PowerDayKw;
            if (p is null || cos is not > 0 or > 1)
            {
                r.Problems.Add(name + LoadMethodMessages.KvoProblemNoPowerOrCosSkipped);
                continue;
            }
            var cosP = cos!.Value;
            // As for lighting, each distinct assumed cos φ note is recorded once.
            if (c.CosPhi is null || c.CosDefault)
            {
                var step = char.ToUpper(name[0]) + name.Substring(1)
                                                 + LoadMethodMessages.KvoSingleCosStepMid
                                                 + Agg(cosP, LoadMethodMessages.KvoDigits2)
                                                 + LoadMethodMessages.KvoSingleCosStepEnd;
                if (!r.Steps.Contains(step)) r.Steps.Add(step);
            }

            // Evening and day are per-unit power times Count, so a row with MotorInputKw has equal
            // terms. Count goes to DesignCount or ExistingCount depending on IsExisting. EmName is
            // filled only for rows that have an EmBoard and no explicit ParticipationK, which
            // later sends them through the board-note logic.
            houseParts.Add(new LoadGroup
            {
                Name = name + (c.Count > 1
                                   ? string.Format(LoadMethodMessages.KvoCountPartSuffix, c.Count)
                                   : LoadMethodMessages.Empty),
                Evening = p!.Value * c.Count,
                Day = (c.MotorInputKw ?? c.PowerDayKw ?? p!.Value) * c.Count,
                Tg = Math.Sqrt(1 - cosP * cosP) / cosP,
                K = c.ParticipationK,
                Category = c.Category,
                Kind = c.Kind,
                DesignCount = IsExisting(c) ? 0 : c.Count,
                ExistingCount = IsExisting(c) ? c.Count : 0,
                EmName = c.ParticipationK is not null
                             ? LoadMethodMessages.Empty
                             : c.EmBoard is { } defaultBoard
                                 ? defaultBoard.Name
                                 : LoadMethodMessages.Empty,
                KindNote = c.EmBoard?.KindNote ?? LoadMethodMessages.Empty,
                Source = c.Source.Trim(),
            });
        }
        // This note is written after all rows are built, so it carries the total missing count
        // with its plural form and all collected reasons.
        if (r.OutdoorLightMissing > 0)
            r.Steps.Add(string.Format(LoadMethodMessages.KvoOutdoorMissingPowerStepFmt,
                r.OutdoorLightMissing, PluralForm(r.OutdoorLightMissing), r.OutdoorLightMissingWhy));

        // With no rows and no usable outdoor lighting there is nothing to combine. The result then
        // holds only the counts, steps and problems gathered so far.
        if (houseParts.Count == 0 && outdoorP <= 0) return r;

        // ---- сведение: встречный коэффициент по строке с макс. Рм ----
        double r7Evening = 0, r7Day = 0;
        // Keyed by term (true for evening, false for day), this stores the max row, the
        // coefficients applied to rows and the formula text. The governing term is picked from it
        // after both passes.
        var participationFrom = new Dictionary<bool, (LoadGroup? rowMax, Dictionary<LoadGroup, double> participation, string formula)>();
        // Holds the text source of each row's coefficient and is shared by both passes.
        var participationSource = new Dictionary<LoadGroup, string>();
        // Co-addition of homogeneous loads applies only to several rows that are all Residential
        // with no explicit coefficient. It also requires the reference table to have the ДПКС row.
        var needsCoAddition = houseParts.Count > 1
                              && houseParts.All(p => p.K is null && p.Kind == ConsumerKind.Residential)
                              && _ref.Stp52.Rows.ContainsKey("ДПКС");
        // Evening runs first. This matters in the regular path, where the day pass fills only the
        // coefficient sources that the evening pass left unset.
        foreach (var evening in new[] { true, false }) // 1-е слагаемое — вечер, 2-е — день
        {
            double RmM(LoadGroup part) => evening ? part.Evening : part.Day;

            // This branch is reached only when outdoor lighting is present. Both terms get an
            // empty entry, so the lookup after the loop finds its key.
            if (houseParts.Count == 0)
            {
                // В списке потребителей есть наружное освещение, но нет домов / ШР РФ —
                // итог по вечернему слагаемому определяется наружным освещением ниже.
                participationFrom[evening] = (null, new Dictionary<LoadGroup, double>(), LoadMethodMessages.Empty);
                continue;
            }
            // OrderByDescending is stable, so among equal loads the first row in list order
            // becomes the max row.
            var max = houseParts.OrderByDescending(RmM).First();
            double minRm = houseParts.Min(RmM);
            double load, loadQ;
            var loadFormula = new List<string> { max.Name + LoadMethodMessages.KvoLoadFromMaxRow + Agg(RmM(max), Ixdavel.Core.Loads.LoadMethodMessages.KvoDigits2) };
            var participation = new Dictionary<LoadGroup, double>();
            var participationFormula = new List<string> { Agg(RmM(max), Ixdavel.Core.Loads.LoadMethodMessages.KvoDigits3) };
            // Co-addition also needs a positive smallest row and a largest row at most four times
            // it. Rows of 10, 12 and 15 kW pass (15 ≤ 40), while 5 and 25 kW fall back to the
            // participation method.
            if (needsCoAddition && minRm > 0 && RmM(max) <= 4 * minRm)
            {
                // Суммирование однородных нагрузок с коэффициентом, зависящим от их количества.
                var residentialCount = houseParts.Sum(p => p.DesignCount);
                // The coefficient depends only on the summed DesignCount; ExistingCount is
                // ignored. With k = 0.9, rows of 10, 12 and 15 kW give 0.9 × 37 = 33.3 kW.
                var k = _ref.Stp52.Value("ДПКС", residentialCount);
                double plain = k * houseParts.Sum(RmM);
                double plainQ = k * houseParts.Sum(p => RmM(p) * p.Tg);
                // Every row, the max row included, is recorded with the same coefficient k.
                var loadByPart = houseParts.ToDictionary(p => p, _ => k);
                foreach (var housesStep in houseParts)
                {
                    participationSource[housesStep] = string.Format(LoadMethodMessages.KvoCoAddLabelFmt, residentialCount);
                }
                if (evening)
                {
                    r.EveningKw = plain;
                    r7Evening = plainQ;
                }
                else
                {
                    r.DayKw = plain;
                    r7Day = plainQ;
                }
                r.Steps.Add((evening ? Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseEveningSummaryPrefix : Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseDaySummaryPrefix) + Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseSummaryCoAddPre
                          + (evening ? Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseSummaryCoEveningTerm : Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseSummaryCoDayTerm)
                          + Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseSummaryCoAdd
                          + string.Format(LoadMethodMessages.KvoCoAddProductFmt,
                              Agg(k, LoadMethodMessages.KvoDigits2),
                              residentialCount,
                              string.Join(LoadMethodMessages.KvoProductMemberSeparator,
                                  houseParts.Select(p => Agg(RmM(p), LoadMethodMessages.KvoDigits2))),
                              Agg(plain, LoadMethodMessages.KvoDigits2)));
                participationFrom[evening] = (max, loadByPart,
                    Ixdavel.Core.Loads.LoadMethodMessages.KvoFormulaHouseAdd + Agg(k, LoadMethodMessages.KvoDigits2) + LoadMethodMessages.KvoCoAddFormulaPre
                    + string.Join(LoadMethodMessages.KvoProductMemberSeparator, houseParts.Select(p => Agg(RmM(p), LoadMethodMessages.KvoDigits3)))
                    + LoadMethodMessages.KvoCoAddFormulaMid
                    + Agg(plain, Ixdavel.Core.Loads.LoadMethodMessages.KvoDigits3) + LoadMethodMessages.KvoCoefClosingCaps);
                continue;
            }
            // In the regular path the max row enters in full and each other row adds k·Rm.
            // Reactive power is scaled by each row's own tg φ.
            load = RmM(max);
            loadQ = RmM(max) * max.Tg;
            foreach (var h in houseParts.Where(x => !ReferenceEquals(x, max)))
            {
                // The coefficient is looked up in order: the row's own K, then the shop table
                // keyed by the max row's load for Production rows, then the category-pair table.
                // kSource follows whichever source supplied the value.
                double? k = h.K;
                var kSource = LoadMethodMessages.KvoParticipationPctShopTable;
                if (k is null && h.Kind == ConsumerKind.Production)
                {
                    var shop = _ref.ShopParticipation(RmM(max));
                    if (shop is not null)
                    {
                        k = shop.Value.Item1;
                        kSource = LoadMethodMessages.KvoPublicParticipationKvoPrefix + Agg(RmM(max), LoadMethodMessages.KvoDigits2)
                                  + LoadMethodMessages.KvoParticipationRow + shop.Value.Item2 + LoadMethodMessages.KvoParticipationClosing;
                    }
                }
                if (k is null)
                {
                    k = _ref.Participation(max.Category, h.Category);
                    kSource = LoadMethodMessages.KvoParticipationDefaultLabel;
                }
                // Rows tied to a board get an explanatory note. col is chosen before the
                // shop-table retry below, which applies to any kind while the coefficient is still
                // missing.
                if (h.EmName.Length > 0)
                {
                    var col = h.KindNote.Length > 0
                                  ? h.KindNote
                                  : k is null
                                      ? LoadMethodMessages.KvoSummaryNodeColMissingKPrefix
                                        + (max.Category.Length > 0 ? max.Category : max.Name)
                                        + LoadMethodMessages.KvoSummaryNodeColMissingKMid + h.Category
                                        + LoadMethodMessages.KvoQuoteClose
                                      : null;
                    if (k is null)
                    {
                        var shop = _ref.ShopParticipation(RmM(max));
                        if (shop is not null)
                        {
                            k = shop.Value.Item1;
                            kSource = LoadMethodMessages.KvoPublicParticipationKvoPrefix + Agg(RmM(max), LoadMethodMessages.KvoDigits2)
                                      + LoadMethodMessages.KvoParticipationRow + shop.Value.Item2 + LoadMethodMessages.KvoParticipationClosing;
                        }
                    }
                    var emStep = LoadMethodMessages.KvoEmNotePrefix + h.EmName + LoadMethodMessages.KvoQuoteClose
                                 + (col != null ? LoadMethodMessages.KvoNoteSeparator + col : LoadMethodMessages.Empty)
                                 + LoadMethodMessages.KvoEmNoteMid + kSource + LoadMethodMessages.KvoSeal;
                    // The note is recorded once, and only when there is column text and a
                    // coefficient was found.
                    if (col != null && k is not null && !r.Steps.Contains(emStep))
                        r.Steps.Add(emStep);
                }
                // A row left without a coefficient is excluded from both the P and Q sums. It is
                // reported once as a problem, quoting its larger term.
                if (k is null)
                {
                    var missing = (h.IsHouses
                                      ? LoadMethodMessages.KvoHousesLabel
                                      : LoadMethodMessages.KvoRowPrefix + h.Name + LoadMethodMessages.KvoQuoteClose)
                                  + LoadMethodMessages.KvoRowsWord + Agg(Math.Max(h.Evening, h.Day), LoadMethodMessages.KvoDigits3)
                                  + LoadMethodMessages.KvoMissingKSuffix;
                    var problem = LoadMethodMessages.KvoProblemMissingKPrefix + missing + LoadMethodMessages.KvoProblemMissingKSuffix;
                    if (!r.Problems.Contains(problem))
                        r.Problems.Add(problem);
                }
                else
                {
                    // For example, a 20 kW max row plus a 10 kW row at k = 0.6 gives 20 + 6 = 26
                    // kW.
                    load += k.Value * RmM(h);
                    loadQ += k.Value * RmM(h) * h.Tg;
                    participation[h] = k.Value;
                    // When the day pass finds a source already set by the evening pass, the
                    // evening source is kept.
                    if (evening || !participationSource.ContainsKey(h))
                        participationSource[h] = kSource;
                    loadFormula.Add(Agg(k.Value, LoadMethodMessages.KvoDigits2) + LoadMethodMessages.KvoTimesSymbol + Agg(RmM(h), LoadMethodMessages.KvoDigits2)
                                    + LoadMethodMessages.KvoRowsWord + h.Name + LoadMethodMessages.KvoParenFragmentMid + kSource + Ixdavel.Core.Loads.LoadMethodMessages.KvoParenFragmentClose);
                    participationFormula.Add(Agg(k.Value, LoadMethodMessages.KvoDigits2) + LoadMethodMessages.KvoTimesSymbol + Agg(RmM(h), LoadMethodMessages.KvoDigits3));
                }
            }
            // The introductory note appears once when any row's coefficient came from a lookup
            // rather than the row's own K.
            if (participation.Keys.Any(x => x.K is null) && !r.Steps.Contains(LoadMethodMessages.KvoParticipationListIntro))
                r.Steps.Add(LoadMethodMessages.KvoParticipationListIntro);
            if (evening)
            {
                r.EveningKw = load;
                r7Evening = loadQ;
            }
            else
            {
                r.DayKw = load;
                r7Day = loadQ;
            }
            // A summary step and formula are produced only when several rows were combined; a
            // single row gets an empty formula.
            if (houseParts.Count > 1)
                r.Steps.Add((evening ? Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseEveningSummaryPrefix : Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseDaySummaryPrefix) + Ixdavel.Core.Loads.LoadMethodMessages.KvoHouseSummaryFromPre
                           + string.Join(LoadMethodMessages.KvoProductMemberSeparator, loadFormula) + Ixdavel.Core.Loads.LoadMethodMessages.KvoLoadSummaryTermDesc + Agg(load, LoadMethodMessages.KvoDigits2)
                           + Ixdavel.Core.Loads.LoadMethodMessages.KvoSealForKvoCoef);
            participationFrom[evening] = (max, participation,
                houseParts.Count > 1
                    ? Ixdavel.Core.Loads.LoadMethodMessages.KvoFormulaHouseAdd + string.Join(LoadMethodMessages.KvoProductMemberSeparator, participationFormula) + Ixdavel.Core.Loads.LoadMethodMessages.KvoLoadSummaryTermDesc
                      + Agg(load, LoadMethodMessages.KvoDigits3) + LoadMethodMessages.KvoCoefClosingCaps
                    : LoadMethodMessages.Empty);
        }
        // 3-е слагаемое наружного освещение суммируется только с вечерним слагаемым.
        // Дневное слагаемое дома зависит только от собственных дневных мощностей.
        if (outdoorP > 0)
        {
            // The house-only evening value is saved before outdoor lighting is added, so the step
            // text can show both the addition and the result.
            double houseEvening = r.EveningKw;
            r.EveningKw += outdoorP;
            r7Evening += outdoorQ;
            r.Steps.Add(LoadMethodMessages.KvoParticipationOutdoor1stStepPrefix + r.OutdoorLightText + LoadMethodMessages.KvoLoadSummaryTermDesc
                              + Agg(outdoorP, LoadMethodMessages.KvoDigits4) + LoadMethodMessages.KvoParticipationOutdoor1stStepThen + Agg(houseEvening, LoadMethodMessages.KvoDigits2) + LoadMethodMessages.KvoProductMemberSeparator
                              + Agg(outdoorP, LoadMethodMessages.KvoDigits4) + LoadMethodMessages.KvoLoadSummaryTermDesc + Agg(r.EveningKw, LoadMethodMessages.KvoDigits2)
                              + LoadMethodMessages.KvoParticipationOutdoor1stStepTail);
        }

        // Reactive power follows the governing term. On a tie the evening term wins, which matches
        // dayLarger being a strict comparison.
        r.Kvar = r.EveningKw >= r.DayKw ? r7Evening : r7Day;
        var dayLarger = r.DayKw > r.EveningKw;
        // Selects the max row, coefficients and formula of the governing term. Both keys are
        // present because every loop pass stores one.
        var (rowMax, participationIn, formula) = participationFrom[!dayLarger];
        r.Formula = formula;

        // cos φ is recovered from tg φ as 1/sqrt(1 + tg²). K is set only for rows that received a
        // coefficient in the governing term, so in the regular path the max row gets null.
        foreach (var c in houseParts)
            r.Parts.Add(new LoadPartInfo
            {
                Name = c.Name,
                IsHouses = c.IsHouses,
                Kind = c.Kind,
                DesignCount = c.DesignCount,
                ExistingCount = c.ExistingCount,
                Evening = c.Evening,
                Day = c.Day,
                CosPhi = 1 / Math.Sqrt(1 + c.Tg * c.Tg),
                IsMax = ReferenceEquals(c, rowMax),
                K = participationIn.TryGetValue(c, out var k) ? k : null,
                KSource = participationSource.TryGetValue(c, out var sub) ? sub
                    : (c.K is not null ? Ixdavel.Core.Loads.LoadMethodMessages.KvoParticipationPctShopTable : Ixdavel.Core.Loads.LoadMethodMessages.KvoParticipationDefaultLabel),
                Source = c.Source,
            });
        // The governing total is split by category using each row's raw value for that term.
        // Participation coefficients are not applied, so the parts are row loads, not their shares
        // of the combined total.
        foreach (var c in houseParts)
        {
            var w = dayLarger ? c.Day : c.Evening;
            if (c.IsHouses)
            {
                r.HeatingKw += c.Heat;
                // For house rows, Heat is added as is, and the household share is the rest of the
                // row value, floored at zero.
                r.HouseholdKw += Math.Max(0, w - c.Heat);
            }
            else if (c.Kind == ConsumerKind.Public) r.PublicKw += w;
            else if (c.Kind == ConsumerKind.Production) r.ProductionKw += w;
            else r.OtherKw += w;
        }

        // Outdoor lighting enters the breakdown only when the evening term governs, because only
        // that term includes it.
        if (!dayLarger)
        {
            r.LightingKw = outdoorP;
        }
        return r;
    }

    /// <summary>
    /// Chooses the noun form for a count. 1, 21 and 101 take form 1; 2–4 and 22–24 take the 2–4
    /// form; 0, 5–20 (including 11–14) and 25 take form 5.
    /// </summary>
    private static string PluralForm(int n)
        => n % 10 == 1 && n % 100 != 11 ? Ixdavel.Core.Loads.LoadMethodMessages.KvoHousesCountForm1 :
                (n % 10 is >= 2 and <= 4 && n % 100 is < 12 or > 14) ? Ixdavel.Core.Loads.LoadMethodMessages.KvoHousesCountForm234
                                                            : Ixdavel.Core.Loads.LoadMethodMessages.KvoHousesCountForm5;
}
