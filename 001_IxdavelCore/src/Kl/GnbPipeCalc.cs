/*
 * Loads cable-pipe rules from a JSON file and applies them in two checks: Calc for a pipe pulled
 * in by directional drilling, and Trench for a pipe in a narrow trench. Both read only the
 * constants and tables that Load filled, so Load runs first. Calc derives the bundle diameter,
 * reamer size, soil arch and pull force. It then takes the largest of three required ring
 * stiffnesses and compares it, and the pull force, with the pipe's own values. Each check returns
 * errors or numbers plus a summary text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Kl;

/// <summary>gnb_pipe_rule.json: ПРАВИЛА расчёта трубы под кабель.</summary>
public sealed class GnbPipeRules
{
    public static GnbPipeRules Load(string path)
    {
        // Trailing commas are tolerated. The document is disposed on return, so every value is
        // copied out below.
        using var doc = JsonDocument.Parse(File.ReadAllText(path),
            new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;
        // Missing or wrongly typed keys load as 0 or "" through N and S, so a sparse file yields
        // zero constants without an error.
        var r = new GnbPipeRules
        {
            Source = S(root, "source"),
            ElasticityMPa = N(root, "e_energy_mpa"),
            YieldMPa = N(root, "sigma_yield_mpa"),
            SoilDensity = N(root, "soil_density_t_m3"),
            G = N(root, "g_m_s2"),
            TransportSpreadM = N(root, "transport_spread_m"),
            LoadFactor = N(root, "load_factor"),
            SoilModulusFactor = N(root, "soil_modulus_factor_3_2"),
            Friction = N(root, "friction"),
            PullSafety = N(root, "pull_safety"),
            BentoniteOverKPa = N(root, "bentonite_over_kpa"),
            BentoniteDensity = N(root, "bentonite_density_t_m3"),
            BentoniteSafety = N(root, "bentonite_safety")
        };
        // Tables keep file order. Lookups take the first match, and the stiffness and reamer rows
        // give the nearest larger value only when they are listed in ascending order.
        foreach (var a in Arr(root, "transport"))
            r.Transport.Add((S(a, "object"), S(a, "lithology"), N(a, "t")));
        foreach (var a in Arr(root, "stiffness_kn_m2"))
            r.StiffnessRow.Add(a.GetDouble());
        // The pipe count is truncated to int, and a repeated count overwrites the earlier factor.
        foreach (var a in Arr(root, "bundle"))
            r.Bundle[(int)N(a, "pipes")] = N(a, "k");
        foreach (var a in Arr(root, "reamer_by_length"))
            r.Reamer.Add((N(a, "upto_m"), N(a, "k")));
        foreach (var a in Arr(root, "reamer_mm_row"))
            r.ReamerRowMm.Add(a.GetDouble());
        foreach (var a in Arr(root, "soils"))
            r.Soils.Add((S(a, "object"), S(a, "lithology"), N(a, "i")));
        if (root.TryGetProperty("trench", out var tr) && tr.ValueKind == JsonValueKind.Object)
        {
            r.TrenchSource = S(tr, "source");
            r.CompactionDefault = S(tr, "compaction_default");
            if (tr.TryGetProperty("compaction", out var c))
                foreach (var a in c.EnumerateArray())
                    r.Compaction.Add((S(a, "object"), S(a, "lithology"), N(a, "a"), N(a, "b")));
            // §5.10: у уточнённой трассы (ДКС 6) — таблица отсыпки вместо таблицы транспорта.
            if (tr.TryGetProperty("transport_by_object", out var tt))
                foreach (var a in tt.EnumerateArray())
                    r.TransportByObject.Add((S(a, "object_ext"), S(a, "transport"), N(a, "t"),
                        S(a, "transport")));
        }
        return r;
    }

    public double ElasticityMPa { get; private set; }
    public double YieldMPa { get; private set; }
    public double SoilDensity { get; private set; }
    public double G { get; private set; }
    public double TransportSpreadM { get; private set; }
    public double LoadFactor { get; private set; }
    public double SoilModulusFactor { get; private set; }
    public double Friction { get; private set; }
    public double PullSafety { get; private set; }
    public double BentoniteOverKPa { get; private set; }
    public double BentoniteDensity { get; private set; }
    public double BentoniteSafety { get; private set; }
    public string Source { get; private set; } = "";
    public List<(string Object, string Transport, double T)> Transport { get; } = new();
    public List<double> StiffnessRow { get; } = new();
    public Dictionary<int, double> Bundle { get; } = new();
    public List<(double UptoM, double K)> Reamer { get; } = new();
    public List<double> ReamerRowMm { get; } = new();
    public List<(string Soil, string Lithology, double I)> Soils { get; } = new();
    public string TrenchSource { get; private set; } = "";
    public List<(string Object, string Compaction, double A, double B)> Compaction { get; } = new();
    public string CompactionDefault { get; private set; } = "";
    public List<(string ObjectExt, string Object, double T, string Transport)> TransportByObject { get; } = new();

    /// <summary>
    /// Returns the first row whose non-empty ObjectExt occurs in the lowercased title; ObjectExt
    /// itself is not lowercased. Both returned strings come from the row's "transport" key, and no
    /// match gives "" and T = 0.
    /// </summary>
    public (string Transport, double T, string Source) TransportFor(string title)
    {
        string t = (title ?? "").ToLowerInvariant();
        foreach (var (ObjectExt, Object, T, Transport) in TransportByObject)
            if (ObjectExt.Length > 0 && t.Contains(ObjectExt)) return (Transport: Object, T, Source: Transport);
        return (Transport: "", T: 0, Source: "");
    }

    /// <summary>
    /// S and N return "" or 0 rather than throw when a key is absent or of another JSON kind.
    /// </summary>
    internal static string S(JsonElement e, string k) =>
        e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    internal static double N(JsonElement e, string k) =>
        e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : 0;
    private static IEnumerable<JsonElement> Arr(JsonElement e, string k) =>
        e.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();
}

public static class GnbPipeCalc
{
    /// <summary>
    /// ru-RU gives a decimal comma, and "0.#" keeps at most one decimal: 2.54 → "2,5", 3.0 → "3".
    /// </summary>
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");
    private static string F(double v, string f = "0.#") => v.ToString(f, Ru);

    /// <summary>
    /// Computes 1000·E/12·(s/(D−s))³ in kN/m², or 0 when the wall is not positive or not thinner
    /// than D. Example: D = 110 and s = 10 give 0.001·1000·E/12, so E = 1200 yields 100.
    /// </summary>
    public static double Stiffness(GnbPipeRules r, double outerMm, double wallMm) =>
        wallMm > 0 && outerMm > wallMm
            ? 1000 * r.ElasticityMPa / 12.0 * Math.Pow(wallMm / (outerMm - wallMm), 3) : 0;

    /// <summary>
    /// Wall area π(D²−d²)/4 in mm² times yield in N/mm², divided by 1000 for kN. Example: D = 110
    /// and d = 90 give about 3.14·σ kN.
    /// </summary>
    public static double PullLimit(GnbPipeRules r, double outerMm, double innerMm) =>
        Math.PI * (outerMm * outerMm - innerMm * innerMm) / 4.0 / 1000.0 * r.YieldMPa;

    /// <summary>
    /// Soil term density·g·depth plus the vehicle load T·g spread over TransportSpreadM + depth;
    /// the vehicle term is skipped when T ≤ 0. Example: 2·9.81·1 = 19.62, and T = 10 with spread 1
    /// adds 49.05, giving 68.67.
    /// </summary>
    public static double Pressure(GnbPipeRules r, double depthM, double transportT) =>
        r.SoilDensity * r.G * depthM +
        (transportT > 0 ? transportT * r.G / (r.TransportSpreadM + depthM) : 0);

    /// <summary>
    /// A positive listed stiffness wins. Otherwise only a solid-wall pipe is computed, with the
    /// wall taken as half the diameter difference.
    /// </summary>
    public static double PipeStiffness(GnbPipeRules r, PipeInfo p) =>
        p.StiffnessKn > 0 ? p.StiffnessKn : p.SolidWall ? Stiffness(r, p.OuterMm, (p.OuterMm - p.InnerMm) / 2) : 0;

    /// <summary>Узкая траншея под кабель в трубе: давление грунта и транспорта,
    /// модуль грунта по виду покрытия.</summary>
    public static TrenchPipeResult Trench(GnbPipeRules r, double depthM,
        string transport, string compaction)
    {
        var res = new TrenchPipeResult { Source = r.TrenchSource, DepthM = depthM };
        // An empty name falls back to CompactionDefault. An unknown name yields the default tuple
        // with a null Object, which is caught below.
        var comp = r.Compaction.FirstOrDefault(c => c.Object ==
            (compaction.Length > 0 ? compaction : r.CompactionDefault));
        if (comp.Object == null)
        {
            res.Errors.Add("Вид покрытия не задан."); return res;
        }
        if (depthM <= 0)
        {
            res.Errors.Add("Глубину траншеи надо задать больше нуля."); return res;
        }
        // An unknown transport gives T = 0, so the pressure is soil only and the text shows "нет".
        var tr = r.Transport.FirstOrDefault(t => t.Object ==
            (transport.Length > 0 ? transport : "трасса 0,4 кВ"));
        res.PressureKPa = Pressure(r, depthM, tr.T);
        res.SoilModulusMPa = comp.A * depthM + comp.B;
        // Factored pressure minus factored soil modulus, clamped at 0; a value of 0 prints the
        // "not exceeded" text.
        res.SnNeed = Math.Max(0, r.LoadFactor * res.PressureKPa - r.SoilModulusFactor * res.SoilModulusMPa);
        // Picks the first row value not below the need, with 1e-9 absorbing rounding. Example: row
        // 2, 4, 8 and need 3.1 give 4; no such value gives 0.
        res.SnStandard = r.StiffnessRow.Where(k => k >= res.SnNeed - 1e-9).DefaultIfEmpty(0).First();
        res.Text =
            $"Траншея под кабель в пластмассовой трубке: Hнорм={F(depthM)} м. " +
            $"Транспорт: {(tr.T > 0 ? tr.Transport : "нет")}; {comp.Compaction}. " +
            (res.SnNeed <= 0
                ? "Нагрузка на трубку не превышает допустимой"
                : $"{F(res.SnNeed)} кН/м2" +
                  (res.SnStandard > 0
                      ? $" → ближайшая SN≥{F(res.SnStandard)}"
                      : " — ближайшей не найдено")) +
            $". {r.TrenchSource}";
        return res;
    }

    public static GnbPipeResult Calc(GnbPipeRules r, GnbPipeInput x)
    {
        // Each check below returns at its first failure with one error, leaving the numbers at 0
        // and Text empty.
        var res = new GnbPipeResult { Source = r.Source };
        double outer = x.PipeOuterMm, wall = (x.PipeOuterMm - x.PipeInnerMm) / 2.0;
        if (outer <= 0 || wall <= 0) { res.Errors.Add("Размеры трубы не заданы."); return res; }
        if (x.LengthM <= 0) { res.Errors.Add("Длина трубы не задана."); return res; }
        if (!r.Bundle.TryGetValue(x.Pipes, out var bundle))
        {
            res.Errors.Add($"Нет множителя k для {x.Pipes} труб в таблице ({r.Source}; max {r.Bundle.Keys.Max()})."); return res;
        }
        var soil = r.Soils.FirstOrDefault(s => s.Soil == x.Soil);
        if (soil.I <= 0) { res.Errors.Add("Нет уклона трассы."); return res; }
        if (x.MaxDepthM <= 0) { res.Errors.Add("Максимальная глубина отсыпки не задана."); return res; }
        if (x.MinDepthM <= 0) { res.Errors.Add("Глубина трубы не задана."); return res; }
        // An unknown transport is not an error: T = 0, so SN2 counts soil only.
        double transportT = r.Transport.FirstOrDefault(t => t.Object == x.Transport).T;

        res.EquivalentMm = bundle * outer;
        // Takes the first row with a non-positive limit or a limit of at least length − 0.999, so
        // a 100 m limit covers 100.9 m. No match gives factor 0, which is replaced by the last
        // row's factor.
        var reamerK = r.Reamer.FirstOrDefault(p => p.UptoM <= 0 || x.LengthM <= p.UptoM + 0.999).K;
        if (reamerK <= 0) reamerK = r.Reamer[r.Reamer.Count - 1].K;
        double reamer = reamerK * res.EquivalentMm;
        // Rounds up to the first listed size not below the computed one, otherwise keeps the
        // computed size.
        res.ReamerMm = r.ReamerRowMm.Where(mm => mm >= reamer - 1e-9).DefaultIfEmpty(reamer).First();
        // Arch height is reamer/(2·I): 250 mm and I = 0.5 give 0.25 m.
        res.ArchM = res.ReamerMm / 1000.0 / (2.0 * soil.I);
        double density = r.SoilDensity * r.G * res.ArchM;
        // Friction × arch pressure × equivalent diameter in m × length, divided by the pipe count
        // to give the force for one pipe.
        res.FrictionKn = r.Friction * density * res.EquivalentMm * x.LengthM / (1000.0 * x.Pipes);
        res.PullNeedKn = r.PullSafety * res.FrictionKn;

        // A negative radicand gives Sn1 = +∞, so SnNeed is infinite, the text says "не выполнимо"
        // and StiffOk is false.
        double radicand = 1 - 4000 * res.PullNeedKn / (Math.PI * outer * outer * r.YieldMPa);
        if (radicand < 0) res.Sn1 = double.PositiveInfinity;
        else
        {
            double sqrt = Math.Sqrt(radicand);
            res.Sn1 = 1000 * r.ElasticityMPa * Math.Pow(1 - sqrt, 3) / (12 * Math.Pow(1 + sqrt, 3));
        }
        res.Sn2 = r.LoadFactor * Pressure(r, x.MinDepthM, transportT);
        double overKpa = r.BentoniteOverKPa + r.BentoniteDensity * r.G * x.MaxDepthM;
        // Factored arch pressure plus the bentonite excess pressure at maximum depth divided by
        // 24·BentoniteSafety.
        res.Sn3 = r.LoadFactor * density + overKpa / (24.0 * r.BentoniteSafety);
        res.SnNeed = Math.Max(res.Sn1, Math.Max(res.Sn2, res.Sn3));
        res.SnStandard = r.StiffnessRow.Where(k => k >= res.SnNeed - 1e-9).DefaultIfEmpty(0).First();
        // Positive input values override the ones computed from the diameters.
        res.PipeSn = x.PipeSn > 0 ? x.PipeSn : Stiffness(r, outer, wall);
        res.PipePullKn = x.PipePullForceKn > 0 ? x.PipePullForceKn : PullLimit(r, outer, x.PipeInnerMm);
        res.StiffOk = res.PipeSn >= res.SnNeed - 1e-6;
        res.PullOk = res.PipePullKn >= res.PullNeedKn - 1e-6;

        string snNote = double.IsInfinity(res.SnNeed)
            ? "не выполнимо" : $"{F(res.SnNeed)} кН/м2" +
                (res.SnStandard > 0 ? $" → ближайшая SN≥{F(res.SnStandard)}" : " — ближайшей не найдено");
        res.Text =
            $"Расчёт трубы под кабель: {snNote}. " +
            $"SN1={(double.IsInfinity(res.Sn1) ? "N/A" : F(res.Sn1, "0"))}, SN2={F(x.MinDepthM)} м→{F(res.Sn2)}, SN3={F(x.MaxDepthM)} м→{F(res.Sn3)} кН/м2. " +
            $"Жесткость трубы SN={F(res.PipeSn)} кН/м2 — {(res.StiffOk ? "ВЫПОЛНЯЕТСЯ" : "не выполняется")}. " +
            $"Натяжное усилие {F(res.PullNeedKn)} кН — трубе {F(res.PipePullKn)} кН — {(res.PullOk ? "выполняется" : "НЕ выполняется")}. " +
            $"Развальцовка оси {F(res.ReamerMm, "0")} мм. {r.Source}";
        return res;
    }
}
