/*
 * Reads the CT calculation reference JSON once into lookup collections and typed records, then
 * answers lookups over the nominal-current series and the accuracy-class error curves. Load builds
 * a fresh instance and fills a section only if its property exists in the root object. It reads
 * fields through Str, Num and Arr, so absent or mistyped scalar fields become empty strings or
 * zeros, and absent arrays become empty lists. The nominal lookups and ErrorAt use only
 * MaxWorkingA and CtClasses, the two collections that Loaded checks. Comparisons allow a 1e-9
 * tolerance, so values read from JSON that differ only by rounding still match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Scheme;

/// <summary>
/// Справочные данные расчёта ТТ, загружаемые из файла ct_calc/ct_calc_reference.json:
/// наибольшие рабочие токи по номиналам, кривые токовой погрешности классов точности,
/// номинальные нагрузки, диапазон нагрузки, правила вторичного тока, классы и типы приборов,
/// провода и контакты, данные КЗ. Значения берутся только из файла, в коде они не задаются.
/// </summary>
public sealed class CtCalcReference
{
    /// <summary>
    /// Keyed by nominal current with exact double equality, so a nominal matches only when it
    /// equals the value read from the file; each key maps to the value the lookups treat as that
    /// nominal's largest working current.
    /// </summary>
    public Dictionary<double, double> MaxWorkingA { get; } = new();
    public string MaxWorkingSource { get; private set; } = "";

    /// <summary>
    /// Each class name maps to its error-curve points sorted by ascending Percent, which ErrorAt
    /// relies on.
    /// </summary>
    public Dictionary<string, List<ClassPoint>> CtClasses { get; } = new();
    public string CtClassSource { get; private set; } = "";

    public List<double> RatedBurdensVa { get; } = new();
    public string RatedBurdensSource { get; private set; } = "";
    public string RatedBurdensNote { get; private set; } = "";
    public string BurdenSource { get; private set; } = "";
    public string BurdenLowerNote { get; private set; } = "";
    public string BurdenUpperSource { get; private set; } = "";
    public double BurdenLowerPercent { get; private set; }
    public double BurdenUpperPercent { get; private set; }

    public List<SecondaryRule> SecondaryRules { get; } = new();
    public string SecondarySource { get; private set; } = "";
    public string PrimarySource { get; private set; } = "";
    public string ClassRuleSource { get; private set; } = "";
    public double SecondaryFromKv { get; private set; }

    public List<MeterClass> MeterClasses { get; } = new();
    public List<Meter> Meters { get; } = new();
    public double CopperOhmMm2PerM { get; private set; }
    public double MinSectionMm2 { get; private set; }
    public string MinSectionSource { get; private set; } = "";
    public List<WireScheme> WireSchemes { get; } = new();
    public double ContactOhmUpTo3 { get; private set; }
    public double ContactOhmOver3 { get; private set; }
    public string ContactNote { get; private set; } = "";
    public string ShortCircuitApplySource { get; private set; } = "";
    public string ShortCircuitFormulaSource { get; private set; } = "";
    public string PeakSource { get; private set; } = "";
    public string TripTimeSource { get; private set; } = "";
    public double TripTimeDefaultSec { get; private set; }
    public string TripTimeDefaultNote { get; private set; } = "";
    public List<PeakCase> PeakCases { get; } = new();

    /// <summary>Загружены кривые классов точности и ряд наибольших рабочих токов.</summary>
    public bool Loaded { get; private set; }

    /// <summary>
    /// Returns an instance with Loaded false when the file is missing; malformed JSON makes
    /// JsonDocument.Parse throw, and the exception is not caught here.
    /// </summary>
    public static CtCalcReference Load(string referenceDir)
    {
        var r = new CtCalcReference();
        var path = Path.Combine(referenceDir, "ct_calc", "ct_calc_reference.json");
        if (!File.Exists(path)) return r;

        // JsonElement values are valid only while doc is alive, so every value is copied into
        // plain fields, strings and lists before the using scope disposes it.
        using var doc = JsonDocument.Parse(File.ReadAllText(path));
        var root = doc.RootElement;

        if (root.TryGetProperty("max_working", out var mw))
        {
            r.MaxWorkingSource = Str(mw, "source");
            foreach (var row in Arr(mw, "vozmozhnye"))
                r.MaxWorkingA[Num(row, "nom_a")] = Num(row, "kratnost_max_rab");
        }

        if (root.TryGetProperty("ct_classes", out var ctc))
        {
            r.CtClassSource = Str(ctc, "source");
            foreach (var cls in Arr(ctc, "vozmozhnye"))
                r.CtClasses[Str(cls, "klass")] = Arr(cls, "GranichnaiaSti")
                    .Select(p => new ClassPoint
                    {
                        Percent = Num(p, "nGranub"),
                        Current = Num(p, "IGranicha"),
                        Angle = Num(p, "gradus")
                    })
                    .OrderBy(p => p.Percent).ToList();
        }

        if (root.TryGetProperty("rated_burdens", out var rb))
        {
            r.RatedBurdensSource = Str(rb, "source");
            r.RatedBurdensNote = Str(rb, "note");
            // Unlike Num, GetDouble here throws if an array item is not a number.
            r.RatedBurdensVa.AddRange(Arr(rb, "nominalnye_tuzki").Select(e => e.GetDouble()));
        }

        if (root.TryGetProperty("burden", out var bu))
        {
            r.BurdenSource = Str(bu, "source");
            r.BurdenLowerNote = Str(bu, "diapazon_note");
            r.BurdenUpperSource = Str(bu, "verkhniy_limit_source");
            r.BurdenLowerPercent = Num(bu, "nominalnoe_percent_snizu");
            r.BurdenUpperPercent = Num(bu, "maksimalnoe_percent_sverhu");
        }

        if (root.TryGetProperty("secondary", out var se))
        {
            r.SecondarySource = Str(se, "source");
            r.PrimarySource = Str(se, "pervichka_source");
            r.ClassRuleSource = Str(se, "klass_source");
            r.SecondaryFromKv = Num(se, "normalizovannoe_value");
            foreach (var rule in Arr(se, "vozmozhnye"))
                r.SecondaryRules.Add(new SecondaryRule
                {
                    CtClass = Str(rule, "klass"),
                    AtMaxPercent = Num(rule, "pri_max_rab"),
                    AtMinPercent = Num(rule, "pri_min_rab")
                });
        }

        if (root.TryGetProperty("meter_classes", out var mc))
        {
            foreach (var m in Arr(mc, "vozmozhnye"))
                r.MeterClasses.Add(new MeterClass
                {
                    Class = Str(m, "klass"),
                    Source = Str(m, "source"),
                    Start = Num(m, "nGranichaNachalo"),
                    NormedFrom = Num(m, "normirovannyy_diapazon"),
                    NormedError = Num(m, "normirovannaia_pogreshnost"),
                    FullFrom = Num(m, "fullDiapazon"),
                    FullError = Num(m, "fullPogreshnost")
                });
        }

        if (root.TryGetProperty("meter", out var me))
        {
            foreach (var m in Arr(me, "vozmozhnye"))
                r.Meters.Add(new Meter
                {
                    Type = Str(m, "tip"),
                    Source = Str(m, "source"),
                    MaxFactor = Num(m, "maksimalnduyKratnist"),
                    CurrentCircuitVa = Num(m, "tuzki_v_toke_rt"),
                    Classes = Arr(m, "klass_tochnosti").Select(e => e.GetString() ?? "").ToList(),
                    NominalA = Arr(m, "nom_a").Select(e => e.GetDouble()).ToList()
                });
        }

        if (root.TryGetProperty("wire_and_contact", out var wc))
        {
            r.CopperOhmMm2PerM = Num(wc, "gammaCu_ohm_mm2_per_m");
            r.MinSectionMm2 = Num(wc, "minSection_mm2");
            r.MinSectionSource = Str(wc, "minSection_source");
            r.ContactOhmUpTo3 = Num(wc, "contactOhmUpTo3");
            r.ContactOhmOver3 = Num(wc, "contactOhmOver3");
            r.ContactNote = Str(wc, "contactNote");
            foreach (var s in Arr(wc, "vozmozhnye"))
                r.WireSchemes.Add(new WireScheme
                {
                    Id = Str(s, "id"),
                    Title = Str(s, "nome"),
                    Note = Str(s, "note"),
                    LengthFactor = Num(s, "dlinaOboiho")
                });
        }

        if (root.TryGetProperty("short_circuit", out var sc))
        {
            r.ShortCircuitApplySource = Str(sc, "apply_source");
            r.ShortCircuitFormulaSource = Str(sc, "formula_source");
            r.PeakSource = Str(sc, "voshik_source");
            r.TripTimeSource = Str(sc, "ta_source");
            r.TripTimeDefaultSec = Num(sc, "ta_default_sec");
            r.TripTimeDefaultNote = Str(sc, "ta_default_note");
            foreach (var c in Arr(sc, "vozmozhnye"))
                r.PeakCases.Add(new PeakCase
                {
                    Id = Str(c, "id"),
                    Title = Str(c, "nome"),
                    Kud = Num(c, "Kud"),
                    TaSec = Num(c, "ta_sec")
                });
        }

        // Only these two sections count, so an instance with empty meter, wire or short-circuit
        // data still reports Loaded.
        r.Loaded = r.CtClasses.Count > 0 && r.MaxWorkingA.Count > 0;
        return r;
    }

    /// <summary>Наибольший рабочий ток для номинала из ряда; если номинала в ряду нет — сам номинал.</summary>
    public double MaxWorking(double nominalA) =>
        MaxWorkingA.TryGetValue(nominalA, out var v) ? v : nominalA;

    /// <summary>Ближайший номинал ряда, не меньший заданного тока; 0, если такого нет.</summary>
    public double NearestNominal(double currentA) =>
        MaxWorkingA.Keys.Where(k => k >= currentA - 1e-9).DefaultIfEmpty(0).Min();

    /// <summary>Наименьший номинал ряда, у которого наибольший рабочий ток не меньше заданного; 0, если такого нет.</summary>
    public double NearestByMaxWorking(double currentA) =>
        MaxWorkingA.Where(kv => kv.Value >= currentA - 1e-9).Select(kv => kv.Key).DefaultIfEmpty(0).Min();

    /// <summary>Точка кривой погрешности класса: последняя точка с процентом не больше заданного;
    /// null, если класса нет или процент ниже первой точки.</summary>
    public ClassPoint? ErrorAt(string ctClass, double percent)
    {
        // With points at 5, 20 and 100 percent, a request for 3 percent returns null here, while
        // 4.9999999999 still passes because of the tolerance.
        if (!CtClasses.TryGetValue(ctClass, out var pts) || pts.Count == 0
            || percent < pts[0].Percent - 1e-9)
            return null;
        // For 50 percent this returns the point at 20. The guard above ensures at least the first
        // point qualifies, so Last never throws, and above the final point the last point is
        // returned rather than null.
        return pts.Last(p => p.Percent <= percent + 1e-9);
    }

    /// <summary>
    /// One point of a class error curve, kept in the order Load sorts it.
    /// </summary>
    public sealed class ClassPoint
    {
        public double Percent;
        public double Current;
        public double Angle;
    }

    /// <summary>
    /// Per-class rule from the secondary section; the two percentages are read as plain numbers and
    /// not checked against each other.
    /// </summary>
    public sealed class SecondaryRule
    {
        public string CtClass = "";
        public double AtMaxPercent;
        public double AtMinPercent;
    }

    /// <summary>
    /// Meter class record; every numeric field is 0 when its key is absent.
    /// </summary>
    public sealed class MeterClass
    {
        public string Class = "";
        public string Source = "";
        public double Start;
        public double NormedFrom;
        public double NormedError;
        public double FullFrom;
        public double FullError;
    }

    /// <summary>
    /// Meter type with its own lists of supported classes and nominal currents, both empty when
    /// their arrays are missing.
    /// </summary>
    public sealed class Meter
    {
        public string Type = "";
        public string Source = "";
        public double MaxFactor;
        public double CurrentCircuitVa;
        public List<string> Classes = new();
        public List<double> NominalA = new();
    }

    /// <summary>
    /// Wire scheme; LengthFactor is 0 when its key is missing, not the default 2 that CtCalcInput
    /// uses for WireLengthFactor.
    /// </summary>
    public sealed class WireScheme
    {
        public string Id = "";
        public string Title = "";
        public string Note = "";
        public double LengthFactor;
    }

    /// <summary>
    /// Short-circuit case; Id and Title are strings from the file, and Kud and TaSec are 0 when
    /// absent.
    /// </summary>
    public sealed class PeakCase
    {
        public string Id = "";
        public string Title = "";
        public double Kud;
        public double TaSec;
    }

    // Чтение полей JsonElement: если поля нет или у значения другой тип,
    // возвращается пустая строка, 0 или пустая последовательность.
    internal static string Str(JsonElement e, string key) =>
        e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? "" : "";

    /// <summary>
    /// A numeric value stored as a JSON string, such as "5", is read as 0, since only the Number
    /// kind is accepted.
    /// </summary>
    internal static double Num(JsonElement e, string key) =>
        e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number
            ? v.GetDouble() : 0;

    /// <summary>
    /// EnumerateArray is lazy and tied to the document, so callers in Load finish iterating or call
    /// ToList before the document is disposed.
    /// </summary>
    internal static IEnumerable<JsonElement> Arr(JsonElement e, string key) =>
        e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();
}
