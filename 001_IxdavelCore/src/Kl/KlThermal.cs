using System;
using System.Collections.Generic;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Kl;

/// <summary>Результат проверки термической стойкости КЛ при коротком замыкании.</summary>
public sealed class ThermalResult
{
    /// <summary>Ток КЗ, А.</summary>
    public double FaultA { get; set; }
    /// <summary>Термический ресурс 1 с (I_доп,1 с), А.</summary>
    public double OneSecondA { get; set; }
    /// <summary>Наибольшее допустимое время t = (I_доп,1 с / I_к)², не более предельного, с.</summary>
    public double AllowedS { get; set; }
    /// <summary>Допустимое время достигает предельного значения.</summary>
    public bool AtLimit { get; set; }
    /// <summary>Допустимый ток для времени отключения tripS, А.</summary>
    public double? AllowedAtTripA { get; set; }
    /// <summary>Трансформатор представлен только реактивностью (Rт = 0).</summary>
    public bool TransformerAsReactance { get; set; }
}

public static class KlThermal
{
    /// <summary>Rт и Xт трансформатора, приведённые к U2;
    ///  без pкз (или при Rт ≥ Zт) — только реактивность (asReactance = true).</summary>
    /// <remarks>Zт = uk%·U2²/Sn; при pкз: Rт = pкз·U2²/Sn², Xт = √(Zт² − Rт²); иначе Rт = 0, Xт = Zт.</remarks>
    public static (double rt, double xt, bool asReactance) TransformerRx(TransformerInfo t)
    {
        // Zт in ohms at U2: uk%·U2²(kV)·1000/Sn(kVA); e.g. uk 4.5 %, U2 0.4 kV, Sn 630 kVA gives
        // 0.045·0.16·1000/630 ≈ 0.0114 Ω. The variable holds Zт until the resistive part is split
        // off.
        double xt = t.UkPercent / 100.0 * t.U2Kv * t.U2Kv * 1000.0 / t.SnKva;
        // A missing or non-positive pkW means no resistive split; the transformer is then treated
        // as pure reactance.
        if (t.PkW is double pk && pk > 0)
        {
            // Rт = pкз·U2²/Sn² with the unit factors reduced to ohms; e.g. pk 7600 W at 0.4 kV and
            // 630 kVA gives 7600·0.16·1000/(630²·1000) ≈ 0.0031 Ω.
            double rt = pk * t.U2Kv * t.U2Kv * 1000.0 / (t.SnKva * t.SnKva * 1000.0);
            // The square root is only real when Rт < Zт; otherwise the code falls back to Xт = Zт
            // and reports asReactance.
            if (rt < xt) return (rt, Math.Sqrt(xt * xt - rt * rt), false);
        }
        return (0, xt, true);
    }

    /// <summary>Ток трёхфазного КЗ, А: U / (√3·Z), где Z — суммарное сопротивление трансформатора
    ///  и вышестоящих участков.</summary>
    public static double ThreePhaseA(double lineVoltageV, double rt, double xt
        , IEnumerable<(double r, double x)>? upstream = null)
    {
        // Resistances and reactances are summed separately, as series complex impedances, before
        // taking the modulus.
        var r = rt;
        var x = xt;
        if (upstream is not null)
        {
            foreach (var (ur, ux) in upstream)
            {
                r += ur;
                x += ux;
            }
        }
        // When the total impedance is zero the current is reported as infinite rather than
        // dividing by zero.
        var z = Math.Sqrt(r * r + x * x);
        return z > 0 ? lineVoltageV / (Math.Sqrt(3) * z) : double.PositiveInfinity;
    }

    /// <summary>Проверка термической стойкости: t = (I_доп,1 с / I_к)², не более maxS;
    ///  при заданном tripS — допустимый ток I_доп,1 с / √t_откл.</summary>
    public static ThermalResult Check(double faultA, double oneSecondA, double maxS, double? tripS)
    {
        // t = (I_доп,1 с / I_к)²
        var allowedS = faultA <= 0 ? maxS : Math.Min(maxS, Math.Pow(oneSecondA / faultA, 2));
        // The small tolerance lets AtLimit stay true when the computed time equals maxS but loses
        // a little to rounding.
        var r = new ThermalResult { FaultA = faultA, OneSecondA = oneSecondA, AllowedS = allowedS, AtLimit = allowedS >= maxS - 1e-9 };
        // Only a positive trip time gives a current; the time is capped at maxS, so a slower trip
        // is rated like the limit.
        if (tripS is > 0)
            r.AllowedAtTripA = oneSecondA / Math.Sqrt(Math.Min(tripS.Value, maxS));
        return r;
    }
}
