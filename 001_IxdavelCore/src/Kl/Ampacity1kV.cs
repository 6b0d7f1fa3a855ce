/*
 * Computes the permitted continuous current of 1 kV cables from tables read out of a JSON file,
 * and also serves the resistance, reactance, short-circuit and reduced-neutral figures kept in
 * that file. Load is the only code here that fills the private tables and the public factors.
 * Calculate picks a table value for one stretch, multiplies it by temperature, grouping, soil and
 * core-count factors, and writes each step into a text basis. Line runs Calculate over every
 * stretch of a route and chooses the limiting stretch or contiguous run.
 */
using System.Globalization; using System.Text.Json;
using System; using System.Collections.Generic; using System.IO; using System.Linq;
namespace Ixdavel.Core.Kl;

/// <summary>Допустимые токи кабелей 1 кВ по таблицам ПУЭ и ГОСТ Р 50270.</summary>
public sealed class Ampacity1kV
{
    /// <summary>
    /// Resistance table keyed by conductor material name, then by section in mm²; lookups need the
    /// exact material string because the comparer is ordinal.
    /// </summary>
    private readonly Dictionary<string, Dictionary<double, double>> _r20 = new(StringComparer.Ordinal);
    /// <summary>
    /// PUE tables keyed by the JSON property name under "cols"; each row maps a section to its
    /// columns, where column 0 is the first cell after the section.
    /// </summary>
    private readonly Dictionary<string, (string Name, Dictionary<double, double?[]> Cols)> _pue = new(StringComparer.Ordinal);
    /// <summary>
    /// GOST tables keyed "material|insulation" as built in Calculate; Kn holds that table's
    /// conductor temperature, which Calculate uses as the design temperature.
    /// </summary>
    private readonly Dictionary<string, (string Name, double Kn, Dictionary<double, double?[]> Cols)> _gost = new(StringComparer.Ordinal);
    /// <summary>
    /// Bundle-of-pipes factors as inclusive count ranges, kept in file order; BundleFactor returns
    /// the first range that contains the count.
    /// </summary>
    private readonly List<(int From, int To, double K)> _bundleMulti = new(), _bundleSingleCore = new(), _bundleSingleLayer = new();
    public string R20Source { get; private set; } = "";
    public string ReactanceSource { get; private set; } = "";
    public double ReactanceOhmPerKm { get; private set; }
    public double PueConductorC { get; private set; }
    public double PueFourCoreAl { get; private set; } = 1;
    public string PueFourCoreAlSource { get; private set; } = "";
    public double AirC { get; private set; }
    public double GroundC { get; private set; }
    public double GostFourFiveCore { get; private set; } = 1;
    public string GostFourFiveCoreSource { get; private set; } = "";
    public string PipeSource { get; private set; } = "";
    public double MixedMinLengthM { get; private set; }
    public string MixedSource { get; private set; } = "";
    public string BundleSource { get; private set; } = "";
    public string ReserveNote { get; private set; } = "";
    public double FusePercent { get; private set; }
    public double InstantOnlyPercent { get; private set; }
    public double FixedInversePercent { get; private set; }
    public double AdjustableInversePercent { get; private set; }
    public string ProtectionByCurrentSource { get; private set; } = "";
    public string ProtectionRatioSource { get; private set; } = "";
    public double OverloadFusePvcPercent { get; private set; }
    public double OverloadFusePaperPercent { get; private set; }
    public double OverloadFixedInversePercent { get; private set; }
    public double OverloadAdjustablePvcPercent { get; private set; }
    public double OverloadAdjustablePaperXlpePercent { get; private set; }
    public string OverloadSource { get; private set; } = "";
    public string OverloadRequiredText { get; private set; } = "";
    public string OverloadRequiredSource { get; private set; } = "";
    public const string FloorNoSource = "нет данных для кабеля в трубе в подготовке пола — задайте допустимый ток по данным изготовителя кабеля";
    public const string FloorBasis = "по ПУЭ п. 1.3.16, как для трубы в земле — подготовка пола на грунте, решение проектировщика";
    /// <summary>
    /// Short-circuit rows keyed by section; the column order is given by _oneSecondColumns.
    /// </summary>
    private readonly Dictionary<double, double?[]> _oneSecond = new();
    private string[] _oneSecondColumns = Array.Empty<string>();
    public double ShortCircuitMaxS { get; private set; }
    public string ShortCircuitSource { get; private set; } = "";
    public string FaultPlaceSource { get; private set; } = "";
    public string FaultCurrentSource { get; private set; } = "";

    /// <summary>Ток односекундной термической стойкости, А (в таблице — кА).</summary>
    public double? OneSecondA(string material, bool xlpe, double sectionMm2)
    {
        // Builds the same "material|insulation" key as the GOST branch of Calculate; it must equal
        // one of the loaded column names.
        var key = material + "|" + (xlpe ? "ПвПнг" : "Бум");
        int col = Array.IndexOf(_oneSecondColumns, key);
        // Returns null when the column, the section row or the cell is missing, including a row
        // shorter than the column index; a table value of 2.5 kA comes back as 2500 A.
        return col >= 0 && _oneSecond.TryGetValue(sectionMm2, out var row) && col < row.Length && row[col] is { } v ? v * 1000 : null;
    }
    private readonly Dictionary<int, int> _neutral = new();
    public string ReducedNeutralSource { get; private set; } = "";
    public string ReducedNeutralAmpacityNote { get; private set; } = "";
    public int ReducedNeutralCores { get; private set; } = 4;

    /// <summary>
    /// Looks up the reduced neutral section for the given main conductor section; sections absent
    /// from the loaded map give null.
    /// </summary>
    public int? ReducedNeutral(int mainSectionMm2) => _neutral.TryGetValue(mainSectionMm2, out var n) ? n : null;
    private readonly Dictionary<string, double> _alpha = new(StringComparer.Ordinal);
    public string TemperatureSource { get; private set; } = "";
    private readonly Dictionary<string, double> _rhoDu = new(StringComparer.Ordinal);
    public string DeltaUSource { get; private set; } = "";
    /// <summary>
    /// Treats exactly 2 and 3 cores as not three-phase and any other count, including 1, 4 and 5,
    /// as three-phase; Calculate relies on this to pick columns.
    /// </summary>
    public static bool ThreePhase(int cores) => cores is not 2 and not 3;
    public double? R20(string material, double sectionMm2) => _r20.TryGetValue(material, out var r) && r.TryGetValue(sectionMm2, out var v) ? v : null;
    public double? Alpha(string material) => _alpha.TryGetValue(material, out var a) ? a : null;
    /// <summary>
    /// Scales R20 linearly with temperature: with r = 1.0, alpha = 0.004 and 70 °C it gives 1.0 ×
    /// (1 + 0.004 × 50) = 1.2; either lookup missing gives null.
    /// </summary>
    public double? RAt(string material, double sectionMm2, double tempC) => R20(material, sectionMm2) is {} r && Alpha(material) is {} a ? r * (1 + a * (tempC - 20)) : null;
    /// <summary>
    /// Divides the per-material coefficient by the section, so 0.0225 over 10 mm² gives 0.00225; a
    /// zero or negative section returns null rather than dividing.
    /// </summary>
    public double? RDeltaU(string material, double sectionMm2) => sectionMm2 > 0 && _rhoDu.TryGetValue(material, out var rho) ? rho / sectionMm2 : null;
    /// <summary>
    /// Up to one pipe needs no correction and returns 1; otherwise the single-layer table takes
    /// priority over the single-core flag, and a count outside every loaded range returns null,
    /// which Calculate reports as missing data.
    /// </summary>
    public double? BundleFactor(int count, bool singleCore, bool singleLayer)
    {
        if (count <= 1) return 1;
        var table = singleLayer ? _bundleSingleLayer : singleCore ? _bundleSingleCore : _bundleMulti;
        foreach (var (from, to, k) in table) if (count >= from && count <= to) return k;
        return null;
    }
    /// <summary>
    /// Square-root temperature correction: with conductor 65, base 25 and ambient 15 °C it gives
    /// √(50/40) ≈ 1.118; it returns 0 when the ambient or the base is not below the conductor
    /// temperature, which Calculate treats as no data.
    /// </summary>
    public static double TemperatureFactor(double conductorC, double baseC, double ambientC)
        => ambientC >= conductorC || baseC >= conductorC ? 0 : Math.Sqrt((conductorC - ambientC) / (conductorC - baseC));
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// Formats with the ru-RU decimal comma and at most two decimals by default, so 2.5 prints as
    /// "2,5" in basis texts.
    /// </summary>
    private static string Fmt(double v, string f = "0.##") => v.ToString(f, Ru);

    /// <summary>
    /// Every early return fills NoData and does not assign AllowedA, except the floor case with a
    /// manual current, which sets both TableA and AllowedA to the user's value.
    /// </summary>
    public AmpacityAnswer Calculate(AmpacityRequest q, KlNorms norms)
    {
        var a = new AmpacityAnswer();
        var laying = LayingKinds.Normalize(q.Laying);
        bool floorPipe = laying == LayingKinds.Floor;
        // A cable in a floor pipe takes its current straight from ManualA when it is positive,
        // skipping all tables and factors.
        if (floorPipe && q.ManualA > 0) { a.TableA = a.AllowedA = q.ManualA; a.Basis = $"задано пользователем {Fmt(q.ManualA)} А по данным изготовителя кабеля"; return a; }
        // Floor pipes and ordinary pipes both read the air columns; floorPipe and inPipe keep the
        // original kind for the temperature step and the basis text.
        if (floorPipe) laying = LayingKinds.Air; // подготовка пола — по той же таблице, основание пишется отдельно
        bool inPipe = laying == LayingKinds.Pipe;
        if (inPipe) laying = LayingKinds.Air;
        bool inEarth = laying == LayingKinds.Ground;
        string withPipe = inEarth ? "в земле" : "в воздухе";
        bool oneCore = q.Cores == 1;
        bool three = ThreePhase(q.Cores);
        var parts = new List<string>();
        double At; // расчётная температура жилы, °C
        // Any Doc other than "pue1kV" goes to the GOST branch.
        if (q.Doc == "pue1kV")
        {
            At = PueConductorC;
            // The PUE tables are used only for non-XLPE insulation; an XLPE request is pointed to
            // the GOST mode.
            if (q.Xlpe) { a.Basis = "ПУЭ не даёт данных для ПвПнг Прил. 1.3.28 — только бумажная/резиновая изоляция."; a.NoData = "Используйте режим ГОСТ (изоляция ПвПнг)."; return a; }
            if (!_pue.TryGetValue(q.Material, out var t)) { a.NoData = $"ПУЭ без данных для материала жилы «{q.Material}» 1-1 кВ."; return a; }
            var basis = $"ПУЭ, {t.Name}";
            if (!t.Cols.TryGetValue(q.SectionMm2, out var row)) { a.Basis = basis; a.NoData = $"{Fmt(q.SectionMm2)} мм² нет в {t.Name} 1-1 кВ."; return a; }
            // Single-core cables read column 0 and have no earth column in this branch.
            if (oneCore)
            {
                if (inEarth) { a.Basis = basis; a.NoData = "ПУЭ не даёт данных для одножильных кабелей в земле."; return a; }
                a.TableA = row[0]; parts.Add($"{basis} одна жила");
            }
            else { a.TableA = three ? (inEarth ? row[4] : row[3]) : (inEarth ? row[2] : row[1]); parts.Add(three ? $"{basis} три жилы {withPipe}" : $"{basis} две жилы {withPipe}"); }
            // The four-core aluminium factor goes into Kcores and multiplies the result at the
            // end.
            if (q.Material == "алюминиевые" && q.Cores == 4) { a.Kcores = PueFourCoreAl; parts.Add($"алюминий ч/з 4 кабеля (коэффициент {Fmt(PueFourCoreAl)})"); }
            // A null cell means the table has no value for this laying, so the answer stops here
            // with the basis gathered so far.
            if (a.TableA == null) { a.Basis = string.Join(". ", parts); a.NoData = $"Для {Fmt(q.SectionMm2)} мм² {t.Name} нет данных по условиям прокладки."; return a; }
        }
        else
        {
            var key = q.Material + "|" + (q.Xlpe ? "ПвПнг" : "Бум");
            if (!_gost.TryGetValue(key, out var g)) { a.NoData = $"ГОСТ без данных для «{key}» 1-1 кВ."; return a; }
            // The design conductor temperature comes from the chosen GOST table rather than from
            // PUE.
            At = g.Kn;
            var basis = $"ГОСТ Р 50270, {g.Name}";
            if (!g.Cols.TryGetValue(q.SectionMm2, out var row)) { a.Basis = basis; a.NoData = $"{Fmt(q.SectionMm2)} мм² нет в {g.Name}."; return a; }
            // Single-core columns are 0 (air) and 1 (earth); multi-core columns are 2 and 3.
            if (oneCore) { a.TableA = inEarth ? row[1] : row[0]; parts.Add($"{basis} одна жила {withPipe}"); }
            else
            {
                a.TableA = inEarth ? row[3] : row[2]; // трёхжильные и четырёхжильные = трёхжильные, допущение ПЗ
                parts.Add($"{basis} многожильные, трёхжильные и четырёхжильные — одинаково, допущение ПЗ, {withPipe}");
                // Since ThreePhase(4) is true, every four-core cable without ReducedNeutral gets
                // the neutral-section factor, as do all cables of five or more cores; a
                // reduced-neutral four-core cable gets no factor.
                if (q.Cores == 4 && q.ReducedNeutral) parts.Add("четырёхжильный с пониженным нулём — по ГОСТ Р 58747");
                else if (q.Cores >= 5 || (q.Cores == 4 && three)) { a.Kcores = GostFourFiveCore; parts.Add($"{(q.Cores >= 5 ? "пяти" : "четырёхжильный")} ч/з ток нулевой жилы — ГОСТ Р 50270 Прил. 1 таб. 6.2, коэффициент {Fmt(GostFourFiveCore)}"); }
            }
            if (a.TableA == null) { a.Basis = string.Join(". ", parts); a.NoData = $"Для {Fmt(q.SectionMm2)} мм² {g.Name} нет данных по условиям прокладки."; return a; }
        }
        // parts[0] is always the table description added above, so the table current is appended
        // to it.
        parts[0] += $" — {Fmt(a.TableA!.Value)} А";
        // Floor pipes use FloorC as the ambient when given, else GroundC, against AirC as the
        // table base temperature.
        if (laying == LayingKinds.Air && floorPipe)
        {
            double ambientFloor = q.FloorC ?? GroundC;
            a.Kt = TemperatureFactor(At, AirC, ambientFloor);
            parts.Add($"подготовка пола на грунте — по ПУЭ п. 1.3.16 как для трубы в земле, отдельного коэффициента подготовки пола в нормативах нет, решение проектировщика; температура {(ambientFloor >= 0 ? "+" : "")}{Fmt(ambientFloor)} °C, коэффициент перерасчёта {Fmt(a.Kt, "0.###")}");
        }
        else if (laying == LayingKinds.Air)
        {
            // Air and pipe laying recalculate from the table base AirC to GroundC as the ambient
            // temperature.
            a.Kt = TemperatureFactor(At, AirC, GroundC);
            parts.Add((inPipe ? "в трубе" : "в воздухе") + $" при температуре {Fmt(GroundC)} °C, коэффициент перерасчёта {Fmt(a.Kt, "0.###")}");
        }
        // A zero factor from TemperatureFactor means the ambient or base is at or above the
        // conductor temperature, so no current is given.
        if (a.Kt <= 0) { a.Basis = string.Join(". ", parts); a.NoData = "Температура жилы не выше температуры среды — перерасчёта нет."; return a; }
        if (LayingKinds.InEarth(laying) && !floorPipe)
        {
            // The count used for the grouping lookup is clamped to 1..maxCount; with norms counts
            // of at most 6 and 8 nearby cables the lookup uses 6 and the basis records both
            // numbers. If norms list no counts, maxCount equals NearbyCount itself.
            int maxCount = norms.AmpacityCounts.Length > 0 ? norms.AmpacityCounts.Max() : q.NearbyCount;
            var groupSource = norms.AmpacityFactor(Math.Min(Math.Max(1, q.NearbyCount), maxCount), q.ClearMm, out var src);
            a.Kgroup = groupSource;
            if (a.Kgroup == null) { a.Basis = string.Join(". ", parts); a.NoData = "Нет нормативной поправки на тесноту для этого расстояния."; return a; }
            // The grouping source is written only when there is more than one cable, though Kgroup
            // is set in both cases.
            if (q.NearbyCount > 1) parts.Add(src + (q.NearbyCount > maxCount ? $" (кабелей {q.NearbyCount}, в таблице до {maxCount})" : ""));
        }
        else if (laying == LayingKinds.Bundle)
        {
            // Bundle count and layout pick the factor through BundleFactor; one pipe yields 1 and
            // a note that no crowding applies.
            a.Kgroup = BundleFactor(q.BundleCount, oneCore, q.SingleLayer);
            if (a.Kgroup == null) { a.Basis = string.Join(". ", parts); a.NoData = $"Нет поправки на пучок из {q.BundleCount} труб {(q.SingleLayer ? "в один ряд" : "плотно пакетом")}."; return a; }
            parts.Add(q.BundleCount <= 1 ? "одна труба основания — тесноты труб с жилами нет" : $"в пучке из {q.BundleCount} труб {(q.SingleLayer ? "в один ряд" : "пакетом")} — коэффициент {Fmt(a.Kgroup!.Value)}");
        }
        if (laying == LayingKinds.Ground)
        {
            // An unknown soil leaves Ksoil as it was and adds nothing to the basis.
            var ss = norms.SoilFactor(q.Soil, out var soilSource);
            if (ss != null) { a.Ksoil = ss.Value; parts.Add(soilSource); }
        }
        // The allowed current is the product of the table value and all four factors, e.g. 200 A ×
        // 0.9 × 0.85 × 1 × 0.93 ≈ 142.3 A.
        a.AllowedA = a.TableA!.Value * a.Kt * a.Kgroup!.Value * a.Ksoil * a.Kcores;
        a.Basis = string.Join(". ", parts);
        return a;
    }

    /// <summary>
    /// Stretches of 0.005 or less are dropped; the rest are sorted by FromM and each is tried as a
    /// limit, lowest allowed current first, with missing currents ranked lowest.
    /// </summary>
    public LineAmpacity Line(IReadOnlyList<LayingCondition> stretches, KlNorms norms)
    {
        var l = new LineAmpacity();
        foreach (var s in stretches) if (s.Length > 0.005) l.All.Add((s, Calculate(s.Request, norms)));
        if (l.All.Count == 0) return l;
        List<(LayingCondition Stretch, AmpacityAnswer Answer)> ordered = l.All.OrderBy(x => x.Item1.FromM).ToList();
        var worst = ordered[0];
        var whole = true;
        // For each candidate limit the scan finds the longest chain of adjacent stretches whose
        // current does not exceed it; the first candidate whose chain is longer than
        // MixedMinLengthM wins. Example: 0–100 at 200 A, 100–400 at 150 A, 400–450 at 120 A and a
        // threshold of 200: limit 120 gives a run of 50, limit 150 joins 100–450 into 350, which
        // becomes the worst stretch with the 150 A answer.
        foreach (var cand in ordered.OrderBy(AllowedOrMin))
        {
            double limit = cand.Answer.AllowedA ?? double.NegativeInfinity;
            double run = 0, runFrom = 0; double bestLen = 0, bFrom = 0, bTo = 0;
            for (int i = 0; i < ordered.Count; i++)
            {
                // Stretches count as adjacent when one starts within 0.01 of where the previous
                // ended; a run only continues if it is already under way.
                bool contig = i > 0 && run > 0 && Math.Abs(ordered[i].Stretch.FromM - ordered[i - 1].Stretch.ToM) < 0.01;
                // A stretch above the limit breaks the run, so the next qualifying stretch starts
                // a new one.
                if ((ordered[i].Answer.AllowedA ?? double.NegativeInfinity) > limit + 1e-9) { run = 0; continue; }
                if (!contig) { run = 0; runFrom = ordered[i].Stretch.FromM; }
                run += ordered[i].Stretch.Length;
                if (run > bestLen) { bestLen = run; bFrom = runFrom; bTo = ordered[i].Stretch.ToM; }
            }
            // The reported stretch spans the whole run but takes its Where and Request from the
            // candidate stretch.
            if (bestLen > MixedMinLengthM + 1e-9) { worst = (new LayingCondition { FromM = bFrom, ToM = bTo, Where = cand.Stretch.Where, Request = cand.Stretch.Request }, cand.Answer); whole = false; break; }
        }
        if (whole)
        {
            // Участки без данных (труба в подготовке пола) в выборе худшего не участвуют, если есть другие
            var withData = ordered.Where(x => !IsNoData(x)).ToList();
            // Without a long enough run, the single stretch with the lowest current is limiting;
            // null currents sort first, so floor stretches without data are excluded while any
            // stretch has data.
            worst = (withData.Count > 0 ? withData : ordered).OrderBy(AllowedOrMin).First();
        }
        l.Worst = worst.Answer; l.WorstAt = worst.Stretch;
        // When the limiting answer has no current, Rule is left unset and the floor listing below
        // is skipped.
        if (worst.Answer.AllowedA == null) return l;
        // A route with a single stretch gets no rule text.
        if (l.All.Count > 1)
            l.Rule = whole ? $"По всей трассе разные условия; невязка покрыта {Fmt(MixedMinLengthM)} км, общая скирка ниже минимума, участка протяжённостью более порога нет."
                : $"Разные условия по трассе: добавлено на всю трассу, {Fmt(MixedMinLengthM)} км непрерывно быстрее минимума — {MixedSource.Split(':')[0]}. Ограничивает корректный участок {worst.Stretch.Where}, {Fmt(worst.Stretch.FromM, "0.#")}–{Fmt(worst.Stretch.ToM, "0.#")}";
        // Участки трубы в подготовке пола без данных перечисляются отдельно.
        var floorParts = ordered.Where(IsNoData).ToList();
        // Floor stretches without data are listed by their metre ranges after any rule text.
        if (floorParts.Count > 0) l.Rule += (l.Rule.Length > 0 ? ". " : "") + LayingKinds.Title(LayingKinds.Floor) + " — нет данных по участкам " + string.Join(", ", floorParts.Select(x => $"{Fmt(x.Stretch.FromM, "0.#")}–{Fmt(x.Stretch.ToM, "0.#")}")) + $" м, не участвует в скирке длиной более {Fmt(MixedMinLengthM)} км — {MixedSource.Split(':')[0]}.";
        return l;
    }
    /// <summary>
    /// Sort key for stretches: a missing current sorts before every real value.
    /// </summary>
    internal static double AllowedOrMin((LayingCondition, AmpacityAnswer) x) => x.Item2.AllowedA ?? double.NegativeInfinity;
    /// <summary>
    /// Only stretches laid in a floor pipe with no current count as no-data; other missing currents
    /// stay in the ranking.
    /// </summary>
    internal static bool IsNoData((LayingCondition Stretch, AmpacityAnswer Answer) x) => x.Answer.AllowedA == null && LayingKinds.Normalize(x.Stretch.Request.Laying) == LayingKinds.Floor;

    /// <summary>
    /// Reads the whole JSON file, allowing trailing commas. Sections r20, xReactance, pue1kV,
    /// gost50270 and collector are required, and GetProperty throws when they or their listed
    /// fields are missing; temperature, deltaU, protectionCurrent, shortCircuit and reducedNeutral
    /// are optional and leave their defaults when absent.
    /// </summary>
    public static Ampacity1kV Load(string path)
    {
        var a = new Ampacity1kV();
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;
        var r20 = root.GetProperty("r20");
        a.R20Source = Str(r20, "источник");
        foreach (var mat in new[] { "медные", "алюминиевые" })
        {
            var tbl = new Dictionary<double, double>();
            // Section keys are parsed with the invariant culture, so the JSON names must use a dot
            // such as "2.5"; both material names are required in r20.
            foreach (var p in r20.GetProperty(mat).EnumerateObject()) tbl[double.Parse(p.Name, System.Globalization.CultureInfo.InvariantCulture)] = p.Value.GetDouble();
            a._r20[mat] = tbl;
        }
        if (root.TryGetProperty("temperature", out var tem))
        {
            a.TemperatureSource = Str(tem, "источник");
            foreach (var mat in new[] { "медные", "алюминиевые" })
                if (tem.TryGetProperty(mat, out var al)) a._alpha[mat] = al.GetDouble();
        }
        if (root.TryGetProperty("deltaU", out var du))
        {
            a.DeltaUSource = Str(du, "источник");
            foreach (var mat in new[] { "медные", "алюминиевые" })
                if (du.TryGetProperty(mat, out var rho)) a._rhoDu[mat] = rho.GetDouble();
        }
        var reac = root.GetProperty("xReactance");
        a.ReactanceOhmPerKm = reac.GetProperty("k").GetDouble();
        a.ReactanceSource = Str(reac, "источник");

        var pue = root.GetProperty("pue1kV");
        a.PueConductorC = pue.GetProperty("conductorC").GetDouble();
        a.AirC = pue.GetProperty("airC").GetDouble();
        a.GroundC = pue.GetProperty("groundC").GetDouble();
        // Each PUE table key becomes the material name that Calculate looks up with q.Material.
        foreach (var m in pue.GetProperty("cols").EnumerateObject())
            a._pue[m.Name] = (Str(m.Value, "имя"), ReadRows(m.Value));
        a.PueFourCoreAl = pue.GetProperty("fourCoreAl").GetProperty("k").GetDouble();
        a.PueFourCoreAlSource = Str(pue.GetProperty("fourCoreAl"), "источник");

        var gost = root.GetProperty("gost50270");
        foreach (var m in gost.GetProperty("cols").EnumerateObject())
            a._gost[m.Name] = (Str(m.Value, "имя"), m.Value.GetProperty("conductorC").GetDouble(), ReadRows(m.Value));
        a.GostFourFiveCore = gost.GetProperty("neutralSection").GetProperty("k").GetDouble();
        a.GostFourFiveCoreSource = Str(gost.GetProperty("neutralSection"), "источник");
        if (root.TryGetProperty("protectionCurrent", out var prot))
        {
            a.ProtectionByCurrentSource = "ФСК Прил. 2 " + Str(prot.GetProperty("sourceCatalogCell"), "ячейкаКаталога");
            var ratio = prot.GetProperty("protectionToLoadRatio");
            a.ProtectionRatioSource = "ФСК Прил. 2 " + Str(ratio, "ячейкаКаталога");
            a.FusePercent = ratio.GetProperty("fusePercent").GetDouble();
            a.InstantOnlyPercent = ratio.GetProperty("instantOnlyPercent").GetDouble();
            a.FixedInversePercent = ratio.GetProperty("fixedInversePercent").GetDouble();
            a.AdjustableInversePercent = ratio.GetProperty("adjustableInversePercent").GetDouble();
            if (prot.TryGetProperty("overload", out var ov))
            {
                a.OverloadSource = "ФСК Прил. 2 " + Str(ov, "ячейкаКаталога");
                a.OverloadRequiredSource = "ФСК Прил. 2 " + Str(ov, "источник");
                a.OverloadRequiredText = Str(ov, "требование");
                a.OverloadFusePvcPercent = ov.GetProperty("fusePvcPercent").GetDouble();
                a.OverloadFusePaperPercent = ov.GetProperty("fusePaperPercent").GetDouble();
                a.OverloadFixedInversePercent = ov.GetProperty("fixedInversePercent").GetDouble();
                a.OverloadAdjustablePvcPercent = ov.GetProperty("adjustablePvcPercent").GetDouble();
                a.OverloadAdjustablePaperXlpePercent = ov.GetProperty("adjustablePaperXlpePercent").GetDouble();
            }
        }
        if (root.TryGetProperty("shortCircuit", out var sc))
        {
            a.ShortCircuitSource = Str(sc, "источник");
            a.ShortCircuitMaxS = sc.GetProperty("maxS").GetDouble();
            a.FaultPlaceSource = Str(sc, "местоКЗ");
            a.FaultCurrentSource = Str(sc, "токКЗ");
            // Non-string column names become empty strings, so they never match a key built in
            // OneSecondA.
            a._oneSecondColumns = sc.GetProperty("columns").EnumerateArray().Select(c => c.GetString() ?? "").ToArray();
            foreach (var p in sc.GetProperty("oneSecond").EnumerateObject())
                a._oneSecond[double.Parse(p.Name, CultureInfo.InvariantCulture)] = p.Value.EnumerateArray().Select(v => v.ValueKind == JsonValueKind.Number ? (double?)v.GetDouble() : null).ToArray();
        }
        if (root.TryGetProperty("reducedNeutral", out var rn))
        {
            a.ReducedNeutralSource = Str(rn, "источник");
            a.ReducedNeutralAmpacityNote = Str(rn, "примечание");
            // ReducedNeutralCores stays 4 unless the file gives cores.
            if (rn.TryGetProperty("cores", out var rnCores)) a.ReducedNeutralCores = rnCores.GetInt32();
            foreach (var p in rn.GetProperty("map").EnumerateObject())
                a._neutral[int.Parse(p.Name, CultureInfo.InvariantCulture)] = p.Value.GetInt32();
        }

        var coll = root.GetProperty("collector");
        a.PipeSource = Str(coll.GetProperty("pipeToEarth"), "источник");
        // This is the length threshold Line uses to accept a continuous run.
        a.MixedMinLengthM = coll.GetProperty("mixedCollectorDriverMinWholeM").GetProperty("тороМ").GetDouble();
        a.MixedSource = Str(coll.GetProperty("mixedCollectorDriverMinWholeM"), "источник");
        a.BundleSource = Str(coll.GetProperty("bundleOfPipes"), "источник");
        a.ReserveNote = Str(coll.GetProperty("pipeReserve"), "источник");
        // Packed bundles read the multi and singleCore lists nested under the multi object; the
        // single-layer list sits under singleLayer.
        var bundle = coll.GetProperty("bundleOfPipes");
        {
            var packed = bundle.GetProperty("multi");
            var singleLayer = bundle.GetProperty("singleLayer");
            ReadBundle(packed.GetProperty("multi"), a._bundleMulti);
            ReadBundle(packed.GetProperty("singleCore"), a._bundleSingleCore);
            ReadBundle(singleLayer.GetProperty("singleLayer"), a._bundleSingleLayer);
        }

        return a;
    }
    private static Dictionary<double, double?[]> ReadRows(JsonElement e)
    {
        var d = new Dictionary<double, double?[]>();
        foreach (var r in e.GetProperty("rows").EnumerateArray())
        {
            var cells = r.EnumerateArray().ToList();
            // The first cell of each row is the section and the remaining cells shift down by one,
            // so row[0] in Calculate is the second JSON cell; a repeated section overwrites the
            // earlier row.
            d[cells[0].GetDouble()] = cells.Skip(1).Select(c => c.ValueKind == JsonValueKind.Number ? (double?)c.GetDouble() : null).ToArray();
        }
        return d;
    }
    private static void ReadBundle(JsonElement e, List<(int, int, double)> target)
    {
        foreach (var c in e.EnumerateArray())
            target.Add((c.GetProperty("fromCount").GetInt32(), c.GetProperty("toCount").GetInt32(), c.GetProperty("k").GetDouble()));
    }
    /// <summary>
    /// Returns an empty string when the key is missing or not a JSON string, so absent source texts
    /// never throw.
    /// </summary>
    private static string Str(JsonElement e, string k) => e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
}
