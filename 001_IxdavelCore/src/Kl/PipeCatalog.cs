using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Kl;

/// <summary>Труба защиты кабельной линии. OuterMm — наружный диаметр, InnerMm — внутренний диаметр,
///  Sdr — маркировка (напр. "SN 8"), StiffnessKn — кольцевая жёсткость по маркировке SN,
///  PullForceKn — тяговое усилие по каталогу, кН (0 — не задано), FlameLayer — огнестойкий слой,
///  Polymer — полимерная труба, SolidWall — гладкостенная труба.</summary>
public sealed class PipeInfo
{
    public string Key { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Standard { get; set; } = "";
    public double OuterMm { get; set; }
    public double InnerMm { get; set; }
    public string Sdr { get; set; } = "";
    public string Origin { get; set; } = "";
    public string Source { get; set; } = "";
    public bool FlameLayer { get; set; }
    public double PullForceKn { get; set; }
    /// <summary>Кольцевая жёсткость по маркировке SN, кН/м²; 0 — не задана.</summary>
    public double StiffnessKn { get; set; }
    /// <summary>Ring stiffness class SN (kN/m²), the value trench loads are checked against.</summary>
    public double Sn => StiffnessKn;
    public bool Polymer { get; set; }
    public bool SolidWall { get; set; }
}

/// <summary>Результат выбора трубы защиты: какая труба взята, вручную или по умолчанию,
///  основание выбора и замечания</summary>
public sealed class PipeChoice
{
    public PipeInfo? Pipe { get; set; }
    public bool Manual { get; set; }
    public bool UnderTransport { get; set; }
    public List<string> Notes { get; } = [];
    public string Stiffness { get; set; } = "";
    public string Basis { get; set; } = "";
}

/// <summary>Справочник труб для защиты кабельных линий, загружается из JSON-файла</summary>
public sealed class PipeCatalog
{
    public List<PipeInfo> Pipes { get; } = [];
    public string RuleSource { get; private set; } = "";
    public string SealText { get; private set; } = "";
    public string ReserveText { get; private set; } = "";
    /// <summary>Коэффициент внутреннего диаметра трубы по длине линии:
    ///  maxLengthM — верхняя граница длины линии (0 — без границы), factor — требуемый коэффициент.</summary>
    public List<(double maxLengthM, double factor)> ByLength { get; } = [];
    public string PipeRequirement { get; private set; } = "";
    public string ReserveRule { get; private set; } = "";

    /// <summary>Требуемый коэффициент внутреннего диаметра по длине линии: первая подходящая запись ByLength;
    ///  если подходящей нет — коэффициент последней записи, при пустом списке — MinInnerByCable.</summary>
    public double Factor(double lengthM)
    {
        // Entries are checked in list order, so ByLength must be sorted by rising bound; a bound
        // of 0 or less matches any length.
        foreach (var (cap, factor) in ByLength)
            if (cap <= 0 || lengthM <= cap + 1e-9)
                return factor;
        // A length past every bound falls to the last factor; an empty list falls to
        // MinInnerByCable.
        return ByLength.Count > 0 ? ByLength[ByLength.Count - 1].Item2 : MinInnerByCable;
    }
    public double MinInnerByCable { get; private set; }
    public double MinInnerByCableSolidAl { get; private set; }
    public double MinInnerShortMm { get; private set; }
    public double MinInnerLongMm { get; private set; }
    public double ShortLengthLimitM { get; private set; }
    public int ReservePerCables { get; private set; }

    /// <summary>Резервных труб на линию: ceil(cables / ReservePerCables);
    ///  0 (правило не задано в справочнике) — резерв не нормируется</summary>
    public int ReserveFor(int cables)
        => ReservePerCables > 0 && cables > 0 ? (int)Math.Ceiling((double)cables / ReservePerCables) : 0;

    /// <summary>Труба по ключу; null — нет такой в справочнике</summary>
    public PipeInfo? Find(string key) => Pipes.FirstOrDefault(p => p.Key == key);

    /// <summary>
    /// Keyed by voltage class, with 1 standing for every class up to 1 kV; the "aqbtp" kind goes to
    /// the closed-variant map.
    /// </summary>
    private readonly Dictionary<int, (string key, string basis, string voltage)> _defaults = [];
    private readonly Dictionary<int, (string key, string basis, string voltage)> _defaultsClosed = [];

    /// <summary>Труба по умолчанию для класса напряжения (≤ 1 кВ — одна запись);
    ///  при closed сначала берётся умолчание для закрытого варианта; null — не задана.</summary>
    public PipeInfo? Default(int voltageKv, bool closed = false)
    {
        // Classes of 1 kV or less share one entry, so 0.4 kV maps to key 1.
        var v = voltageKv <= 1 ? 1 : voltageKv;
        // A closed default whose key is missing from Pipes falls back to the ordinary default.
        if (closed && _defaultsClosed.TryGetValue(v, out var dv) && Find(dv.key) is { } closedPipe)
            return closedPipe;
        return _defaults.TryGetValue(v, out var d) ? Find(d.key) : null;
    }

    private static string Fmt(double value, string format = "0.#") => value.ToString(format, Ru);

    /// <summary>Выбор трубы для КЛ: ручной выбор (manualKey) или по умолчанию для класса напряжения
    ///  с заменой на достаточную по внутреннему диаметру (ПУЭ 2.3.81, табл. 2.3.22) и по жёсткости;
    ///  затем замечания по внутреннему диаметру, огнестойкости и жёсткости.</summary>
    public PipeChoice Select(int voltageKv, double? cableDiameterMm, double lengthM
        , string manualKey = "", bool closed = false, double minStiffness = 0, Func<PipeInfo, double>? stiffnessOf = null, string stiffnessText = "")
    {
        var result = new PipeChoice();
        var v = voltageKv <= 1 ? 1 : voltageKv;
        var pipe = manualKey is { Length: > 0 } ? Find(manualKey) : null;
        // An unknown manual key is noted and the default path is used instead.
        if (manualKey is { Length: > 0 } && pipe is null)
            result.Notes.Add($"Выбрана труба «{manualKey}» отсутствует в справочнике труб — подбор по умолчанию");
        result.Manual = pipe is not null;
        var factor = Factor(lengthM);
        // Without a cable diameter the requirement is 0, so no diameter-based substitution can
        // happen.
        var needByCable = cableDiameterMm is { } d ? factor * d : 0;
        if (pipe is null)
        {
            pipe = Default(v, closed);
            // Nothing more can be checked without a pipe, so the result returns with Pipe left
            // null.
            if (pipe is null) { result.Notes.Add($"В справочнике труб не задана труба по умолчанию для {v} кВ"); return result; }
            // The closed map is read again here so the basis matches the pipe Default chose; the
            // indexer assumes an ordinary default exists when no closed one does.
            result.Basis = closed && _defaultsClosed.TryGetValue(v, out var dvBasis) ? dvBasis.basis : _defaults[v].basis;
            // The replacement keeps the same kind and marking and takes the smallest outer
            // diameter whose inner diameter is large enough; if none fits, the default pipe stays.
            if (needByCable > pipe.InnerMm + 1e-9 && Pipes.Where(p => p.Kind == pipe.Kind && p.Sdr == pipe.Sdr && p.InnerMm >= needByCable - 1e-9).OrderBy(p => p.OuterMm).FirstOrDefault() is { } byCable)
            {
                result.Basis = $"По умолчанию труба {pipe.Key} не удовлетворяет требованию ПУЭ 2.3.81 (z = {Fmt(factor)} × диаметр кабеля {Fmt(cableDiameterMm!.Value)} = {Fmt(needByCable)} мм; {RuleSource})";
                pipe = byCable;
            }
            // замена трубы, если её жёсткость ниже требуемой
            if (minStiffness > 0 && stiffnessOf is not null && pipe.Polymer && stiffnessOf(pipe) is var s && s > 0 && s < minStiffness - 1e-6)
            {
                // Copied to a local so the filter below compares against the pipe before
                // replacement.
                var first = pipe;
                // Candidates are of the same kind, no smaller outside, stiff enough, and still
                // meet the cable-diameter requirement; ties on size go to the lowest stiffness.
                if (Pipes.Where(p => p.Kind == first.Kind && p.OuterMm >= first.OuterMm - 1e-9 && stiffnessOf(p) >= minStiffness - 1e-6
                    && p.InnerMm >= needByCable - 1e-9).OrderBy(p => p.OuterMm).ThenBy(p => stiffnessOf(p)).FirstOrDefault() is { } byStiff)
                {
                    result.Basis = $"Жёсткость трубы {first.Key} ниже требуемой — подобрана полимерная труба по минимальной жёсткости: {stiffnessText}";
                    pipe = byStiff;
                }
            }
        }
        else result.Basis = "Труба выбрана вручную";
        result.Pipe = pipe;
        if (cableDiameterMm is null)
            result.Notes.Add($"Диаметр кабеля не задан: необходимый внутренний диаметр трубы = {Fmt(factor)} × диаметр кабеля; труба {pipe.Key} при длине линии {Fmt(lengthM)} м будет достаточна, если диаметр кабеля не превышает {Fmt(pipe.InnerMm / factor)} мм (ПУЭ табл. 2.3.22)");
        else if (needByCable > pipe.InnerMm + 1e-9)
            result.Notes.Add($"Внутренний диаметр {Fmt(pipe.InnerMm)} мм меньше нормы выбора ПУЭ 2.3.81 {Fmt(factor)} × диаметр кабеля {Fmt(cableDiameterMm.Value)} = {Fmt(needByCable)} мм при длине линии {Fmt(lengthM)} м (ПУЭ табл. 2.3.22; {RuleSource}) — обоснуй выбор");
        // норма внутреннего диаметра по длине линии
        var minByLength = lengthM <= ShortLengthLimitM + 1e-9 ? MinInnerShortMm : MinInnerLongMm;
        // A minimum of 0 means the rule is not set in the catalogue.
        if (minByLength > 0 && pipe.InnerMm < minByLength - 1e-9)
            result.Notes.Add($"Внутренний диаметр {Fmt(pipe.InnerMm)} мм меньше нормы выбора ПУЭ 2.3.81 {Fmt(minByLength)} мм при длине линии {(lengthM <= ShortLengthLimitM + 1e-9 ? $"не более {Fmt(ShortLengthLimitM)} м" : $"более {Fmt(ShortLengthLimitM)} м")} (ПУЭ табл. 2.3.22; {RuleSource})");
        if (PipeRequirement.Length > 0 && pipe.Polymer && !pipe.FlameLayer)
            result.Notes.Add($"Полимерная труба без огнестойкого слоя — {PipeRequirement}");
        // ПУЭ 2.3.82: проверка жёсткости полимерной трубы
        if (stiffnessOf is not null && stiffnessText.Length > 0 && pipe.Polymer && stiffnessOf(pipe) is var ss)
        {
            // With no required stiffness, only the descriptive text is reported.
            if (minStiffness <= 0) result.Stiffness = stiffnessText;
            else if (ss <= 0) result.Notes.Add($"Полимерная труба: жёсткость не задана — обоснуй стойкость к раздавливанию иначе (ПУЭ 2.3.82): {stiffnessText}");
            else if (ss < minStiffness - 1e-6) result.Notes.Add($"Полимерная труба: жёсткость {Fmt(ss)} кН/м² ниже требуемой ПУЭ 2.3.82 — подбери трубу с большей жёсткостью: {stiffnessText}");
            else result.Stiffness = $"{stiffnessText} — жёсткость {Fmt(ss)} кН/м² (ПУЭ 2.3.82)";
        }
        return result;
    }

    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");
    /// <summary>
    /// A missing key or a value of the wrong JSON type reads as an empty string.
    /// </summary>
    internal static string Str(JsonElement o, string key) => o.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() ?? "" : "";
    /// <summary>
    /// A missing key or a value of the wrong JSON type reads as 0, which most rules treat as not
    /// set.
    /// </summary>
    internal static double Num(JsonElement o, string key) => o.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.Number ? p.GetDouble() : 0;

    /// <summary>Загрузка справочника: правила по внутреннему диаметру и резерву ("pipes"),
    ///  список труб ("items") и трубы по умолчанию по классу напряжения ("defaults")</summary>
    public static PipeCatalog Load(string path)
    {
        var c = new PipeCatalog();
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;
        if (root.TryGetProperty("pipes", out var p))
        {
            c.RuleSource = Str(p, "source");
            c.MinInnerByCable = Num(p, "minInnerByCableMultiplier");
            c.MinInnerByCableSolidAl = Num(p, "minInnerByCableSolidAlMultiplier");
            c.MinInnerShortMm = Num(p, "minInnerShortMm");
            c.MinInnerLongMm = Num(p, "minInnerLongMm");
            c.ShortLengthLimitM = Num(p, "shortLengthLimitM");
            c.SealText = Str(p, "sealText");
            c.ReserveText = Str(p, "reserveText");
            c.PipeRequirement = Str(p, "requirePipeText");
            c.ReserveRule = Str(p, "reserveBasis");
            // A fractional value is truncated; 0 turns off the reserve rule in ReserveFor.
            c.ReservePerCables = (int)Num(p, "reservePerLine");
            if (p.TryGetProperty("byLength", out var bl))
                foreach (var e in bl.EnumerateArray())
                    c.ByLength.Add((Num(e, "maxLineM"), Num(e, "factor")));
        }
        if (root.TryGetProperty("items", out var pi))
            foreach (var e in pi.EnumerateArray())
                c.Pipes.Add(new PipeInfo
                {
                    Key = Str(e, "key"),
                    Kind = Str(e, "kind"),
                    Standard = Str(e, "standard"),
                    OuterMm = Num(e, "outerMm"),
                    InnerMm = Num(e, "innerMm"),
                    Sdr = Str(e, "sdr"),
                    Origin = Str(e, "origin"),
                    Source = Str(e, "source"),
                    FlameLayer = e.TryGetProperty("flameLayer", out var fv) && fv.ValueKind == JsonValueKind.True,
                    PullForceKn = Num(e, "pullForceKn"),
                    Polymer = Str(e, "kind").StartsWith("ПНД", StringComparison.Ordinal) || Str(e, "kind").StartsWith("ПВХ", StringComparison.Ordinal),
                    SolidWall = Str(e, "kind").StartsWith("ДКС", StringComparison.Ordinal) || Str(e, "kind").StartsWith("ПВХ", StringComparison.Ordinal),
                    StiffnessKn = Str(e, "sdr").StartsWith("SN ", StringComparison.Ordinal) && double.TryParse(Str(e, "sdr").Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out var sn) ? sn : 0,
                });
        // A later entry for the same voltage and map overwrites an earlier one.
        if (root.TryGetProperty("defaults", out var pd))
            foreach (var e in pd.EnumerateArray())
                (Str(e, "kind") == "aqbtp" ? c._defaultsClosed : c._defaults)[(int)Num(e, "voltageKv")] = (Str(e, "key"), Str(e, "source"), Str(e, "voltage"));
        return c;
    }
}
