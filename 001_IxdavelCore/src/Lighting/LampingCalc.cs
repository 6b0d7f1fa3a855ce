using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Lighting
{
    /// <summary>Набор ламп светильника.</summary>
    public sealed class LampSet
    {
        public int Count { get; set; }
        public string Type { get; set; } = "";
        public double FluxLm { get; set; }
        public double PowerW { get; set; }
    }

    /// <summary>
    /// Светотехнические данные светильника из файла IES (формат LM-63).
    /// </summary>
    public sealed class Photometry
    {
        public string Manufacturer { get; set; } = "";
        public string Name { get; set; } = "";
        public string Number { get; set; } = "";
        /// <summary>
        /// Symmetry code read from the file; Parse and MapAzimuth both switch on it, and any value
        /// other than 1–4 means all planes are kept.
        /// </summary>
        public int Isym { get; set; }
        /// <summary>
        /// Number of C-planes declared in the file, before Parse drops the ones that symmetry makes
        /// redundant.
        /// </summary>
        public int Mc { get; set; }
        public int Ng { get; set; }
        public double Lorl { get; set; }
        public double Dff { get; set; }
        public List<LampSet> Lamps { get; set; } = new();
        /// <summary>
        /// C angles of the planes kept by Parse, in the same order as the rows of Intensity.
        /// </summary>
        public double[] StoredC { get; set; } = new double[0];
        public double[] Gamma { get; set; } = new double[0];
        /// <summary>
        /// Candela values indexed [kept plane, gamma index], already scaled by the multiplier Parse
        /// reads.
        /// </summary>
        public double[,] Intensity { get; set; } = new double[0, 0];

        /// <summary>Суммарный световой поток ламп.</summary>
        public double LampFluxLm => Lamps.Sum(l => l.FluxLm);
        public double PowerW => Lamps.Sum(l => l.PowerW);
        /// <summary>Абсолютная фотометрия: у набора ламп отрицательное число.</summary>
        public bool IsAbsolute => Lamps.Any(l => l.Count < 0);

        /// <summary>Световой поток светильника: для абсолютной фотометрии — поток ламп,
        /// иначе с учётом КПД.</summary>
        public double LuminaireFluxLm =>
            IsAbsolute ? LampFluxLm : LampFluxLm * Lorl / 100.0;

        /// <summary>
        /// Requires at least 50 lm of lamp flux, 0.5 W of power and a non-empty intensity table;
        /// Validate stops early when this is false.
        /// </summary>
        public bool IsComplete => LampFluxLm >= 50 && PowerW >= 0.5 && Intensity.Length > 0;

        /// <summary>Сила света по азимуту C и углу γ, с учётом симметрии и интерполяцией.</summary>
        public double I(double cDeg, double gDeg)
        {
            // Without planes or angles there is nothing to interpolate, so the intensity is taken
            // as zero.
            if (StoredC.Length == 0 || Gamma.Length == 0)
                return 0;
            // Gamma outside the table is clamped to its ends: with angles 0…90, a request for 120°
            // reads the 90° values.
            double g = Math.Max(Gamma[0], Math.Min(Gamma[Gamma.Length - 1], gDeg));
            double c = MapAzimuth(Delta(cDeg));
            if (StoredC.Length == 1) // одно сечение
                return InterpGamma(0, g);
            int n = StoredC.Length;
            for (int i = 0; i < n - 1; i++)
            {
                // Angles are measured forward from plane a modulo 360. With planes 0, 90, 180 and
                // c = 45, i = 0 gives da = 90 and dc = 45, so t = 0.5.
                double a = StoredC[i], da = Delta(StoredC[i + 1] - a), dc = Delta(c - a);
                if (dc <= da + 1e-9)
                {
                    // Two planes at the same angle give da ≈ 0; t is then 0, so the first plane is
                    // used instead of dividing by zero.
                    double t = da < 1e-12 ? 0 : dc / da;
                    return InterpGamma(i, g) * (1 - t) + InterpGamma(i + 1, g) * t;
                }
            }
            // окружной шов: последнее сечение → первое через 360°
            double a2 = StoredC[n - 1];
            // Reached when c lies beyond the last plane. With planes 0, 90, 180 and c = 270, da2 =
            // Delta(−180) = 180 and dc2 = 90, so t2 = 0.5 mixes the 180° and 0° planes equally.
            double da2 = Delta(StoredC[0] - a2), dc2 = Delta(c - a2);
            double t2 = da2 < 1e-12 ? 0 : dc2 / da2;
            return InterpGamma(n - 1, g) * (1 - t2) + InterpGamma(0, g) * t2;
        }

        /// <summary>
        /// Linear interpolation along gamma within one kept plane; Gamma must be ascending for the
        /// first bracket found to be the right one.
        /// </summary>
        double InterpGamma(int stored, double g)
        {
            for (int k = 0; k < Gamma.Length - 1; k++)
            {
                if (g <= Gamma[k + 1] + 1e-9)
                {
                    double t = (g - Gamma[k]) / (Gamma[k + 1] - Gamma[k]);
                    return Intensity[stored, k] * (1 - t) + Intensity[stored, k + 1] * t;
                }
            }
            // Only reached when g lies past the last angle or the table has a single angle, so the
            // last value is returned.
            return Intensity[stored, Gamma.Length - 1];
        }

        /// <summary>
        /// Brings any angle into [0, 360). The C# remainder keeps the sign of the dividend, so −30
        /// % 360 is −30, and adding 360 gives 330.
        /// </summary>
        static double Delta(double d)
        {
            d %= 360;
            return d < 0 ? d + 360 : d;
        }

        /// <summary>Отображение азимута на хранимые сечения через симметрии светильника.</summary>
        double MapAzimuth(double c)
        {
            switch (Isym)
            {
                case 1: // полная осевая симметрия: одно сечение
                    return 0;
                case 2: // бисимметрия: C и 360−C
                    // For example, c = 300 maps to 60.
                    return c <= 180 ? c : 360 - c;
                case 3: // полуосевая: C и 180−C
                    return c > 90 && c < 270 ? Delta(180 - c) : c;
                case 4: // квадрантная симметрия
                {
                    double m = c > 180 ? 360 - c : c; // [0, 180]
                    // c = 250 first folds to 110, then to 70.
                    return m <= 90 ? m : 180 - m;
                }
                default: // все вертикали
                    return c;
            }
        }

        /// <summary>Световой поток интегрированием силы света по сфере
        /// (или только по нижней полусфере).</summary>
        public double IntegratedFlux(bool downwardOnly = false, double stepDeg = 1.0)
        {
            double sum = 0;
            // Midpoint rule: each cell is stepDeg wide in both C and gamma, and its solid angle is
            // dW² · sin γ. With stepDeg = 1 the loops take 360 × 180 samples, or 360 × 90 for the
            // lower hemisphere only.
            double dW = stepDeg * Math.PI / 180.0;
            double gMax = downwardOnly ? 90 : 180;
            for (double c = stepDeg / 2; c < 360; c += stepDeg)
                for (double g = stepDeg / 2; g < gMax; g += stepDeg)
                    // dω = dC·dγ·sinγ
                    sum += I(c, g) * Math.Sin(g * Math.PI / 180.0) * dW * dW;
            return sum;
        }

        /// <summary>Проверка файла: интеграл расходится с заявленным потоком больше чем на 5%.</summary>
        public List<string> Validate()
        {
            var msgs = new List<string>();
            if (!IsComplete)
            {
                msgs.Add("файл IES не прочитан");
                return msgs;
            }
            // A coarse 5° grid of 72 × 36 samples keeps the check cheap.
            double computed = IntegratedFlux(stepDeg: 5);
            // The reference flux is 1000 lm for absolute photometry and ten times Lorl otherwise;
            // a zero reference skips the comparison.
            double expected = IsAbsolute ? 1000.0 : 10.0 * Lorl;
            if (expected > 0 && Math.Abs(computed / expected - 1) > 0.05)
                msgs.Add("интеграл " + computed.ToString("F0", CultureInfo.InvariantCulture) +
                         " лм расходится с заявленными " + expected.ToString("F0", CultureInfo.InvariantCulture) +
                         " лм более чем на 5% (ANSI/IES LM-63-02, § 4.7, Таблица 20, Примечание 8)");
            return msgs;
        }

        /// <summary>Лицевая сторона светильника: 270°, если сила света на 40°–70° там
        /// больше чем на 5% выше, чем на 90°.</summary>
        public double FrontC()
        {
            // Sums the intensity at gamma 40, 45, …, 70 (seven samples) on each side of the
            // luminaire.
            double pos = 0, neg = 0;
            for (double g = 40; g <= 70; g += 5)
            {
                pos += I(90, g);
                neg += I(270, g);
            }
            // The 270° side must exceed the 90° side by more than 5% to be chosen; ties and
            // smaller differences return 90.
            return neg > pos * 1.05 ? 270 : 90;
        }

        public static Photometry Parse(IReadOnlyList<string> l)
        {
            // Missing or unparsable lines read as 0, and a comma decimal separator is accepted by
            // turning it into a dot.
            double At(int i) => i < l.Count && double.TryParse(l[i].Trim().Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
            // Integer header values are read as numbers and rounded, so "2.0" gives 2.
            int I(int i) => (int)Math.Round(At(i));
            string S(int i) => i < l.Count ? l[i].Trim() : "";

            // Header values sit at fixed positions in the list: symmetry at 2, plane count at 3,
            // angle count at 5, and the lamp-set count at 25, where a negative count is treated as
            // none.
            int isym = I(2), mc = I(3), ng = I(5);
            int setCount = Math.Max(0, I(25));
            var lamps = new List<LampSet>();
            // Lamp-set data start at position 26 and are laid out column by column: with one set,
            // the count is at 26, the type at 27, the flux at 28 and the power at 31.
            int idx = 26;
            for (int i = 0; i < setCount; i++)
                lamps.Add(new LampSet { Count = I(idx + i), Type = S(idx + setCount + i), FluxLm = At(idx + 2 * setCount + i), PowerW = At(idx + 5 * setCount + i) });
            idx += 6 * setCount;
            // Skips the whole lamp block and then ten more positions, so with one set the plane
            // angles start at 42.
            idx += 10;
            var stored = new double[Math.Max(0, mc)];
            for (int i = 0; i < mc; i++) stored[i] = At(idx + i);
            idx += mc;
            var gamma = new double[Math.Max(0, ng)];
            for (int i = 0; i < ng; i++) gamma[i] = At(idx + i);
            idx += ng;

            int s1, s2;
            // Chooses the 1-based first and last stored plane to keep.
            switch (isym)
            {
                case 1: s1 = 1; s2 = 1; break;                       // осевая — одно сечение 0°
                case 2: s1 = 1; s2 = mc / 2 + 1; break;              // бисимметрия — 0°, 180°
                case 3: s1 = 3 * mc / 4 + 1; s2 = s1 + mc / 2; break; // полуосевая — 270°, 90°
                case 4: s1 = 1; s2 = mc / 4 + 1; break;              // квадрантная
                default: s1 = 1; s2 = mc; break;                     // все сечения
            }
            int n = Math.Max(0, s2 - s1 + 1);
            // A multiplier that is missing or not positive is treated as 1.
            double mult = At(23) > 0 ? At(23) : 1;
            // Clamping the sizes to zero keeps the allocation from failing when the counts are
            // missing or negative.
            var intensity = new double[n, Math.Max(0, ng)];
            var cs = new double[n];
            for (int s = 0; s < n; s++)
            {
                // Wraps the plane index around mc. For symmetry 3 with mc = 8, s1 = 7 and s2 = 11,
                // so the five kept planes take stored indices 6, 7, 0, 1, 2.
                int storedIdx = (s1 - 1 + s) % Math.Max(1, mc);
                // With no planes in the file, the angle of each kept plane defaults to 0.
                cs[s] = mc > 0 ? stored[storedIdx] : 0;
                for (int j = 0; j < ng; j++)
                    intensity[s, j] = At(idx + s * ng + j) * mult;
            }
            return new Photometry
            {
                Manufacturer = S(0), Name = S(8), Number = S(9),
                Isym = isym, Mc = mc, Ng = ng, Dff = At(21), Lorl = At(22),
                Lamps = lamps, StoredC = cs, Gamma = gamma, Intensity = intensity,
            };
        }
    }

    /// <summary>Точка установки светильника.</summary>
    public sealed class LampPlace
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double AzimuthDeg { get; set; }
        public double TiltDeg { get; set; }
        public Photometry Photo { get; set; }
        public double? FrontC { get; set; }
        public string Source { get; set; } = "";
        /// <summary>
        /// The lamp of one of the project's own poles, which carries no source record, lights the
        /// roadway; a separate outdoor lamp (with its source) stands beside the route.
        /// </summary>
        public bool Illuminates => string.IsNullOrEmpty(Source);
    }

    /// <summary>
    /// Результат расчёта освещённости участка: точки сетки, средняя, минимальная
    /// и максимальная освещённость, равномерность.
    /// </summary>
    public sealed class RoadLightResult
    {
        public List<(double X, double Y, double E)> Points { get; } = new();
        public double EAvg { get; set; }
        public double EMin { get; set; }
        public double EMax { get; set; }
        /// <summary>
        /// Uniformity is EMin / EAvg, or 0 when the average is not positive; for example, EMin 2
        /// and EAvg 8 give 0.25.
        /// </summary>
        public double U0 => EAvg > 0 ? EMin / EAvg : 0;
        public double StepM { get; set; }
        public double AreaM2 { get; set; }
    }
}
