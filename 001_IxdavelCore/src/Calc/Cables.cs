/*
 * Describes cable data and breaker types for calculation code. MakerCurve converts in both
 * directions between a current multiple and a trip time, using log-log interpolation between its
 * points. BreakerInfo builds a lookup key and a display label from its maker, name, current range
 * and breaking capacity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixdavel.Core.Calc
{
    public sealed class WireData
    {
        public int Section { get; set; }
        public double R20 { get; set; }
        public double? R90 { get; set; }
        public double? RDeltaU { get; set; }
        public double? RNeutral20 { get; set; }
        public double? RNeutral90 { get; set; }
        public double X0TwoCore { get; set; }
        public double X0FourCore { get; set; }
        public double AllowableA { get; set; }
        public string AllowableSource { get; set; }
    }

    /// <summary>Cable resistance, reactance and ampacity values.</summary>
    public sealed class CableData
    {
        public double R20;
        public double X;
        public double GostAir;
        public double GostGround;
        public double PueTwoAir;
        public double PueTwoGround;
        public double PueThreeAir;
        public double PueThreeGround;
    }

    /// <summary>Selectable ampacity reference documents.</summary>
    public static class AmpacityDoc
    {
        public const string Gost = "gost";
        public const string Pue = "pue";

        /// <summary>
        /// Only the exact value "pue" selects the ПУЭ title; any other value, including null, gives
        /// the ГОСТ title.
        /// </summary>
        public static string Title(string doc) => doc == Pue
            ? "ПУЭ 7-е 7.6.39"
            : "ГОСТ 53769/52734";
    }

    /// <summary>A breaker trip curve as points of current multiple and time.</summary>
    public sealed class MakerCurve
    {
        public string Id = "";
        public string Figure = "";
        public string Source = "";
        public string Note = "";
        public List<string> Series = new();
        public List<(double Einst, double Time)> Points = new();
        public double InMinA, InMaxA;
        public double? InstantUpperMultiple;
        /// <summary>
        /// A curve without an upper multiple is never instantaneous; the 1e-9 tolerance lets k
        /// equal to the bound count as instantaneous.
        /// </summary>
        public bool Instant(double k) => InstantUpperMultiple is { } high && k >= high - 1e-9;

        /// <summary>Trip time at a current multiple by log-log interpolation; null in the
        /// instantaneous zone or below the first point.</summary>
        public double? TimeAt(double k)
        {
            if (Points.Count == 0 || Instant(k)) return null;
            if (k < Points[0].Einst - 1e-9) return null;
            // Past the last point, the last time is returned only when an instantaneous bound
            // exists, so that region belongs to the delayed tail; otherwise the result is null.
            if (k > Points[Points.Count - 1].Einst + 1e-9)
                return InstantUpperMultiple is not null ? Points[Points.Count - 1].Time : null;
            for (int i = 0; i < Points.Count - 1; i++)
            {
                var (e1, t1) = Points[i];
                var (e2, t2) = Points[i + 1];
                if (k <= e2 + 1e-9)
                {
                    // Worked case: with points (2, 100 s) and (20, 1 s), k = 6.32 gives frac 0.5,
                    // so the time is 10^(2 + 0.5·(0 − 2)) = 10 s.
                    double frac = (Math.Log10(k) - Math.Log10(e1)) / (Math.Log10(e2) - Math.Log10(e1));
                    return Math.Pow(10, Math.Log10(t1) + frac * (Math.Log10(t2) - Math.Log10(t1)));
                }
            }
            // Reached only when the loop does not run, for example a one-point curve with k at
            // that point.
            return Points[Points.Count - 1].Time;
        }

        /// <summary>
        /// The inverse of TimeAt. It reads points in order, with times expected to fall as
        /// multiples rise, and returns the smallest multiple whose trip time is at or below t.
        /// </summary>
        public double? MultipleFor(double t)
        {
            for (int i = 0; i < Points.Count - 1; i++)
            {
                var (e1, t1) = Points[i];
                var (e2, t2) = Points[i + 1];
                // When a segment already starts at or below t, its starting multiple is returned
                // without interpolation.
                if (t1 <= t) return e1;
                if (t2 <= t)
                {
                    double frac = (Math.Log10(t) - Math.Log10(t1)) / (Math.Log10(t2) - Math.Log10(t1));
                    return Math.Pow(10, Math.Log10(e1) + frac * (Math.Log10(e2) - Math.Log10(e1)));
                }
            }
            // After the loop this check can only succeed for a one-point curve; an empty curve
            // gives null.
            return Points.Count > 0 && Points[Points.Count - 1].Time <= t ? Points[Points.Count - 1].Einst : null;
        }
    }

    /// <summary>Circuit breaker type with its current range and breaking capacity.</summary>
    public sealed class BreakerInfo
    {
        public bool Modular { get; set; }

        public string Maker { get; set; } = "";
        public string Name { get; set; } = "";
        public double InMinA { get; set; }
        public double InMaxA { get; set; }
        public double BreakingKa { get; set; }
        public double? IcsKa { get; set; }

        public string Curves { get; set; } = "";
        public string Source { get; set; } = "";

        /// <summary>
        /// Example: maker A, name B, 10–63 A gives "A.B.10.0In≤63.0 " with a trailing space, and
        /// InMinA 0 gives "A.B". A non-empty ExplicitKey overrides both.
        /// </summary>
        public string Key => ExplicitKey.Length > 0 ? ExplicitKey
            : InMinA > 0 ? Maker + "." + Name + "." + Range
            : Maker + "." + Name;
        public string TypeText => Maker + "." + Name;
        private string Range => InMinA <= 0 ? "In≤" + Num(InMaxA) + " "
            : InMinA == InMaxA ? Num(InMaxA) + " "
            : Num(InMinA) + "In≤" + Num(InMaxA) + " ";

        public string ExplicitKey { get; set; } = "";

        public string Label => Num(BreakingKa) + "kA" + Maker + "." + Name + "" + Range
                             + (Curves.Length > 0 ? "(" + Curves + ")" : ")")
                             + (IcsKa is { } i ? "kA" + Num(i) : "");
        /// <summary>
        /// The fixed "en" culture keeps a dot decimal separator with one digit, such as 6.0,
        /// whatever the machine culture is.
        /// </summary>
        private static string Num(double n) => n.ToString("0.0", CultureInfo.GetCultureInfo("en"));
    }
}
