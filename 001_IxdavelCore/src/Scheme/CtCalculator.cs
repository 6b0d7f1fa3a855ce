/*
 * CtCalculator checks a current transformer installation against reference data and returns a
 * CtCalcResult holding computed values and an ordered list of report lines. Check first validates
 * the ratings, then works through sections in a fixed order: operating mode, secondary current,
 * minimum load, meter class, transformer errors, secondary burden and short-circuit withstand.
 * Each section adds lines through a local Add helper and stores intermediate numbers on the
 * result. The CtCalcReference supplies the limits, lookups and source texts, and the Joule and
 * MaxTripTime formulas serve the thermal withstand part.
 */
namespace Ixdavel.Core.Scheme {
using System;
using System.Linq;
using System.Globalization;
using Ixdavel.Core.Text;

    /// <summary>Калькулятор проверки трансформатора тока.</summary>
    public static class CtCalculator {

        /// <summary>
        /// Culture built from CoreStringTable.f() and used for every number written into report
        /// lines, so the output does not depend on the current thread culture.
        /// </summary>
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());

        /// <summary>
        /// Writes at most three decimals by default; callers pass other format strings from
        /// CoreStringTable.
        /// </summary>
        private static string Fmt(double value, string format = "0.###") { return value.ToString(format, Ru); }

        /// <summary>
        /// Builds a fresh result on each call and shares no state between calls. It can return
        /// early at four points: invalid ratings, voltage at or below 1, missing short-circuit
        /// current, and missing thermal data. Fields tied to later sections then keep their default
        /// values.
        /// </summary>
        public static CtCalcResult Check(CtCalcInput x, CtCalcReference rf) {
            var r = new CtCalcResult();

            // The report lists lines in the order Add is called, so moving a section changes how
            // the output reads.
            void Add(string group, string title, string value, string requirement, string source, CtCheckState state) {
                r.Lines.Add(new CtCheckLine { Group = group, Title = title, Value = value, Requirement = requirement, Source = source, State = state });
            }

            // Gives a secondary current as a percent of the meter nominal current, e.g. 2.5 A on a
            // 5 A meter gives 50. The guard below keeps MeterNominalA positive.
            double PercentOfMeter(double secondaryA) => 100 * secondaryA / x.MeterNominalA;

            // Stops on any non-positive rating, since PrimaryA, SecondaryA and MeterNominalA later
            // serve as divisors. The result then holds only this NoData line.
            if (x.PrimaryA <= 0 || x.SecondaryA <= 0 || x.MeterNominalA <= 0) {
                Add(CoreStringTable.ci(), CoreStringTable.cJ(), CoreStringTable.cj(), CoreStringTable.cK(), CoreStringTable.C(), CtCheckState.NoData);
                return r;
            }
            // Primary to secondary ratio, e.g. 600 / 5 = 120; every primary load below is divided
            // by it to get a secondary current.
            r.Ratio = x.PrimaryA / x.SecondaryA;

            // Takes the first rule matching the CT class. When none matches, the class line is an
            // Error and the secondary-current and minimum-load checks are skipped.
            var rule = rf.SecondaryRules.FirstOrDefault(b => b.CtClass == x.CtClass);
            Add(CoreStringTable.ck(), CoreStringTable.cL(), x.CtClass, CoreStringTable.cl(), rf.ClassRuleSource, rule != null ? CtCheckState.Ok : CtCheckState.Error);

            //  1. Режим работы
            double nom = rf.NearestNominal(x.LoadNormalA);
            // Allowed working current for this primary rating, used only by the repair-mode check
            // below.
            double lim = rf.MaxWorking(x.PrimaryA);
            // The normal load passes when it does not exceed the primary rating; the 1e-9 margin,
            // used throughout, keeps an exact equality from failing through rounding. A zero load
            // gives NoData.
            Add(CoreStringTable.cM(), CoreStringTable.cm(), Fmt(x.LoadNormalA, CoreStringTable.cN()) + CoreStringTable.cn() + Fmt(x.PrimaryA, CoreStringTable.cN()) + CoreStringTable.cO() + Fmt(100 * x.LoadNormalA / x.PrimaryA, CoreStringTable.G()) + CoreStringTable.co(),
                CoreStringTable.cP() + Fmt(x.PrimaryA, CoreStringTable.cN()) + CoreStringTable.cp(), rf.PrimarySource,
                x.LoadNormalA <= 0 ? CtCheckState.NoData : (x.LoadNormalA <= x.PrimaryA + 1e-9 ? CtCheckState.Ok : CtCheckState.Error));
            // The repair-mode line appears only when a repair load is given.
            if (x.LoadRepairA is double repair)
                Add(CoreStringTable.cM(), CoreStringTable.cQ(), Fmt(repair, CoreStringTable.cN()) + CoreStringTable.cp(), CoreStringTable.cq() + Fmt(lim, CoreStringTable.cN()) + CoreStringTable.cp(), rf.MaxWorkingSource,
                    repair <= lim + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);

            //  1a. Завышение номинала ТТ относительно расчётной нагрузки
            r.Inflated = x.LoadNormalA > 0 && nom > 0 && x.PrimaryA > nom + 1e-9;
            if (r.Inflated) {
                // At or above SecondaryFromKv the inflated rating is only Info, below it a
                // Warning, each with its own requirement text.
                bool from1000 = x.VoltageKv >= rf.SecondaryFromKv - 1e-9;
                Add(CoreStringTable.cM(), CoreStringTable.cR(), CoreStringTable.cr() + Fmt(nom, CoreStringTable.cN()) + CoreStringTable.cS() + Fmt(x.PrimaryA, CoreStringTable.cN()) + CoreStringTable.cs(),
                    from1000 ? CoreStringTable.cU() : CoreStringTable.cT() + Fmt(rf.SecondaryFromKv, CoreStringTable.cN()) + CoreStringTable.ct(), rf.SecondarySource, from1000 ? CtCheckState.Info : CtCheckState.Warning);
            } else if (x.LoadNormalA > 0) Add(CoreStringTable.cM(), CoreStringTable.cR(), Fmt(x.PrimaryA, CoreStringTable.cN()) + CoreStringTable.cu() + Fmt(x.LoadNormalA, CoreStringTable.cN()) + CoreStringTable.cp(), CoreStringTable.C(), rf.PrimarySource, CtCheckState.Ok);

            //  2. Ток вторичной цепи в нормальном и ремонтном режимах
            r.SecondaryAtNormalA = x.LoadNormalA / r.Ratio;
            // Needs a class rule and a positive load. The state is Ok when the percent reaches
            // AtMaxPercent; otherwise it is Error only for an inflated rating and Info in the
            // other cases.
            if (rule != null && x.LoadNormalA > 0)
                Add(CoreStringTable.cV(), CoreStringTable.cv(), Fmt(r.SecondaryAtNormalA, CoreStringTable.cN()) + CoreStringTable.cW() + Fmt(PercentOfMeter(r.SecondaryAtNormalA), CoreStringTable.G()) + CoreStringTable.cw(),
                    CoreStringTable.cX() + Fmt(rule.AtMaxPercent, CoreStringTable.cN()) + CoreStringTable.cx(), rf.SecondarySource,
                    PercentOfMeter(r.SecondaryAtNormalA) >= rule.AtMaxPercent - 1e-9 ? CtCheckState.Ok : (r.Inflated ? CtCheckState.Error : CtCheckState.Info));
            // The secondary current in repair mode is compared with the meter maximum current,
            // e.g. 720 A / 120 = 6 A against MeterMaxA.
            if (x.LoadRepairA is double repair2) {
                r.SecondaryAtRepairA = repair2 / r.Ratio;
                Add(CoreStringTable.cV(), CoreStringTable.cY(), Fmt(r.SecondaryAtRepairA, CoreStringTable.cN()) + CoreStringTable.cp(), CoreStringTable.cy() + Fmt(x.MeterMaxA, CoreStringTable.cN()) + CoreStringTable.cp(),
                    CoreStringTable.cZ(), r.SecondaryAtRepairA <= x.MeterMaxA + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
            }

            //  3. Минимальная нагрузка относительно нормируемой точки
            if (rule != null) {
                // Least primary load that keeps the meter at AtMinPercent, e.g. 5 % of 5 A = 0.25
                // A secondary, times a ratio of 120 gives 30 A.
                r.RequiredMinPrimaryA = rule.AtMinPercent / 100.0 * x.MeterNominalA * r.Ratio;
                var expr = CoreStringTable.cX() + Fmt(rule.AtMinPercent, CoreStringTable.cN()) + CoreStringTable.cz() + Fmt(rule.AtMinPercent / 100.0 * x.MeterNominalA, CoreStringTable.cN()) + CoreStringTable.DA() + Fmt(r.RequiredMinPrimaryA, CoreStringTable.cN()) + CoreStringTable.Da();
                // With no minimum load the same requirement is still shown with a NoData state.
                if (x.LoadMinA is double min) {
                    r.SecondaryAtMinA = min / r.Ratio;
                    Add(CoreStringTable.cV(), CoreStringTable.DB(), Fmt(r.SecondaryAtMinA, CoreStringTable.cN()) + CoreStringTable.cW() + Fmt(PercentOfMeter(r.SecondaryAtMinA), CoreStringTable.Db()) + CoreStringTable.cw(), expr,
                        rf.SecondarySource, PercentOfMeter(r.SecondaryAtMinA) >= rule.AtMinPercent - 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
                }
                else
                    Add(CoreStringTable.cV(), CoreStringTable.DB(), CoreStringTable.DC(), expr, rf.SecondarySource, CtCheckState.NoData);
            }

            //  4. Класс точности счётчика
            var mc = rf.MeterClasses.FirstOrDefault(b => b.Class == x.MeterClass);
            // An unknown meter class adds no line in this section.
            if (mc != null) {
                // The class factors scale the meter nominal current into three secondary current
                // thresholds; the requirement text shows them scaled by 1000 and as primary
                // currents multiplied by the ratio.
                double from1 = mc.Start * x.MeterNominalA, norm = mc.NormedFrom * x.MeterNominalA, full = mc.FullFrom * x.MeterNominalA;
                string expr = CoreStringTable.Dc() + Fmt(from1 * 1000, CoreStringTable.cN()) + CoreStringTable.DD() + Fmt(from1 * r.Ratio, CoreStringTable.cN()) + CoreStringTable.Dd() +
                    Fmt(norm * 1000, CoreStringTable.cN()) + CoreStringTable.DD() + Fmt(norm * r.Ratio, CoreStringTable.cN()) + CoreStringTable.DE() + Fmt(mc.NormedError, CoreStringTable.cN()) +
                    CoreStringTable.De() + Fmt(full, CoreStringTable.cN()) + CoreStringTable.cO() + Fmt(full * r.Ratio, CoreStringTable.cN()) + CoreStringTable.DE() + Fmt(mc.FullError, CoreStringTable.cN()) + CoreStringTable.cx();
                // The minimum load converted to the secondary side is sorted into bands. Below
                // Start it is an Error, below NormedFrom a Warning, and otherwise Ok. The measured
                // text also separates the normed-error band from the full-error band at FullFrom.
                if (x.LoadMinA is double min) {
                    double secAtMin = min / r.Ratio;
                    CtCheckState st = secAtMin < from1 ? CtCheckState.Error : (secAtMin < norm ? CtCheckState.Warning : CtCheckState.Ok);
                    string meas = secAtMin < from1 ? CoreStringTable.DG() : secAtMin < norm ? CoreStringTable.Df() :
                        secAtMin < full ? (CoreStringTable.DF() + Fmt(mc.NormedError, CoreStringTable.cN()) + CoreStringTable.cx()) : (CoreStringTable.DF() + Fmt(mc.FullError, CoreStringTable.cN()) + CoreStringTable.cx());
                    Add(CoreStringTable.Dg(), CoreStringTable.DH() + x.MeterClass, Fmt(secAtMin * 1000, CoreStringTable.G()) + CoreStringTable.Dh() + meas, expr, mc.Source, st);
                } else
                    Add(CoreStringTable.Dg(), CoreStringTable.DH() + x.MeterClass, CoreStringTable.DC(), expr, mc.Source, CtCheckState.Info);
            }

            //  5. Погрешности ТТ по току и углу
            double pointPercent;
            // Minimum load as a percent of the primary rating, e.g. 30 A on 600 A gives 5. If
            // ErrorAt finds no class point for it, the line is an Error.
            if (x.LoadMinA is double locMin) {
                pointPercent = 100 * locMin / x.PrimaryA;
                CtCalcReference.ClassPoint pt = rf.ErrorAt(x.CtClass, pointPercent);
                Add(CoreStringTable.Dg(), CoreStringTable.DI() + x.CtClass, Fmt(pointPercent, CoreStringTable.Db()) + CoreStringTable.Di() + (pt != null ? CoreStringTable.Dj() + Fmt(pt.Current, CoreStringTable.cN()) + CoreStringTable.DK() + Fmt(pt.Angle, CoreStringTable.cN()) + CoreStringTable.Dk() : CoreStringTable.DJ()),
                    CoreStringTable.C(), rf.CtClassSource, pt != null ? CtCheckState.Ok : CtCheckState.Error);
            }
            // Normal-load errors are shown only as Info and only when ErrorAt returns a point.
            if (x.LoadNormalA > 0) {
                CtCalcReference.ClassPoint pt = rf.ErrorAt(x.CtClass, 100 * x.LoadNormalA / x.PrimaryA);
                if (pt != null)
                    Add(CoreStringTable.Dg(), CoreStringTable.DL(), Fmt(100 * x.LoadNormalA / x.PrimaryA, CoreStringTable.G()) + CoreStringTable.Dl() + Fmt(pt.Current, CoreStringTable.cN()) + CoreStringTable.DK() + Fmt(pt.Angle, CoreStringTable.cN()) + CoreStringTable.Dk(),
                        CoreStringTable.C(), rf.CtClassSource, CtCheckState.Info);
            }

            //  6. Нагрузка во вторичной цепи
            if (x.RatedBurdenVa > 0 && x.WireSectionMm2 > 0) {
                // Square of the rated secondary current. It converts resistance to VA and turns
                // ExtraBurdenVa back into ohms, and it is positive because of the check at the
                // start.
                double i2 = x.SecondaryA * x.SecondaryA;
                // Wire resistance from resistivity, length factor, length and section, e.g. 0.0175
                // × 2 × 20 / 2.5 = 0.28 ohm.
                r.WireOhm = rf.CopperOhmMm2PerM * x.WireLengthFactor * x.WireLengthM / x.WireSectionMm2;
                // Meter current-circuit resistance from its VA at nominal current, e.g. 0.5 / 25 =
                // 0.02 ohm.
                r.MeterOhm = x.MeterCurrentCircuitVa / (x.MeterNominalA * x.MeterNominalA);
                r.TotalOhm = r.WireOhm + r.MeterOhm + x.ContactOhm + x.ExtraBurdenVa / i2;
                // Burden in VA at rated secondary current, e.g. 5 A with 0.4 ohm total gives 25 ×
                // 0.4 = 10 VA.
                r.BurdenVa = i2 * r.TotalOhm;
                r.BurdenUpperVa = x.RatedBurdenVa * rf.BurdenUpperPercent / 100;
                // A passport lower burden, when given, replaces the percentage of the rated
                // burden.
                r.BurdenLowerVa = x.PassportLowerBurdenVa ?? x.RatedBurdenVa * rf.BurdenLowerPercent / 100;
                Add(CoreStringTable.DM(), CoreStringTable.Dm(), Fmt(x.WireSectionMm2, CoreStringTable.cN()) + CoreStringTable.DN(), CoreStringTable.cX() + Fmt(rf.MinSectionMm2, CoreStringTable.cN()) + CoreStringTable.Dn(), rf.MinSectionSource,
                    x.WireSectionMm2 >= rf.MinSectionMm2 - 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
                Add(CoreStringTable.DM(), CoreStringTable.DO(), CoreStringTable.Do() + Fmt(r.WireOhm, CoreStringTable.DP()) + CoreStringTable.Dp() + Fmt(x.WireLengthFactor * x.WireLengthM, CoreStringTable.Db()) + CoreStringTable.DQ() +
                    Fmt(r.MeterOhm, CoreStringTable.Dq()) + CoreStringTable.DR() + Fmt(x.ContactOhm, CoreStringTable.cN()) + CoreStringTable.Dr() + (x.ExtraBurdenVa > 0 ? CoreStringTable.DS() + Fmt(x.ExtraBurdenVa / i2, CoreStringTable.DP()) + CoreStringTable.Dr() : CoreStringTable.C()) +
                    CoreStringTable.Ds() + Fmt(r.TotalOhm, CoreStringTable.DP()) + CoreStringTable.Dr(), CoreStringTable.C(), CoreStringTable.C(), CtCheckState.Info);
                // Exceeding the upper bound takes precedence: it is an Error and cites
                // BurdenUpperSource; falling below the lower bound is only a Warning.
                bool low = r.BurdenVa < r.BurdenLowerVa - 1e-9, hi = r.BurdenVa > r.BurdenUpperVa + 1e-9;
                Add(CoreStringTable.DM(), CoreStringTable.DT(), Fmt(r.BurdenVa, CoreStringTable.Db()) + CoreStringTable.Dt() + Fmt(100 * r.BurdenVa / x.RatedBurdenVa, CoreStringTable.G()) + CoreStringTable.DU() + Fmt(x.RatedBurdenVa, CoreStringTable.cN()) + CoreStringTable.Du(),
                    CoreStringTable.DV() + Fmt(r.BurdenLowerVa, CoreStringTable.Db()) + CoreStringTable.Dv() + Fmt(r.BurdenUpperVa, CoreStringTable.Db()) + CoreStringTable.Du() + (x.PassportLowerBurdenVa.HasValue ? CoreStringTable.DW() : CoreStringTable.C()),
                    hi ? rf.BurdenUpperSource : rf.BurdenSource, hi ? CtCheckState.Error : (low ? CtCheckState.Warning : CtCheckState.Ok));
                // An Info line follows that shows how much burden is needed to reach the lower
                // bound.
                if (low)
                    Add(CoreStringTable.DM(), CoreStringTable.Dw(), CoreStringTable.DX() + Fmt(r.BurdenLowerVa - r.BurdenVa, CoreStringTable.Db()) + CoreStringTable.Du(), CoreStringTable.Dx(), rf.BurdenLowerNote, CtCheckState.Info);
            } else
                Add(CoreStringTable.DM(), CoreStringTable.DT(), CoreStringTable.DY(), CoreStringTable.C(), rf.BurdenSource, CtCheckState.NoData);

            //  7. Стойкость к токам короткого замыкания (для сетей выше 1 кВ)
            if (x.VoltageKv <= 1) {
                Add(CoreStringTable.Dy(), CoreStringTable.DZ(), CoreStringTable.Dz(), CoreStringTable.C(), rf.ShortCircuitApplySource, CtCheckState.Info);
                return r;
            }
            // With no short-circuit current or a non-positive one, the rest of the section cannot
            // be computed, so the method returns after a NoData line.
            if (x.ShortCircuitKa is not double ik || ik <= 0) {
                Add(CoreStringTable.Dy(), CoreStringTable.DZ(), CoreStringTable.dA(), CoreStringTable.da(), rf.ShortCircuitApplySource, CtCheckState.NoData);
                return r;
            }
            // For example Iк = 10 kA and Kуд = 1.8 give about 25.46 kA.
            r.PeakKa = Math.Sqrt(2) * ik * x.Kud;                                   // iуд = √2·Iк·Kуд
            // Dynamic withstand is compared only when the rated dynamic current is known;
            // otherwise the peak is still shown as NoData.
            if (x.DynamicKa is double dyn2)
                Add(CoreStringTable.Dy(), CoreStringTable.dB(), CoreStringTable.db() + Fmt(r.PeakKa, CoreStringTable.Db()) + CoreStringTable.dC() + Fmt(x.Kud, CoreStringTable.cN()) + CoreStringTable.Bk(), CoreStringTable.dc() + Fmt(dyn2, CoreStringTable.cN()) + CoreStringTable.dD(),
                    rf.ShortCircuitFormulaSource + CoreStringTable.ac() + rf.PeakSource, r.PeakKa <= dyn2 + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
            else
                Add(CoreStringTable.Dy(), CoreStringTable.dB(), CoreStringTable.db() + Fmt(r.PeakKa, CoreStringTable.Db()) + CoreStringTable.dD(), CoreStringTable.dd(), rf.PeakSource, CtCheckState.NoData);
            // Thermal withstand needs both a rated thermal current and a positive rated time;
            // otherwise the method returns early.
            if (x.ThermalKa is not double kMax || x.ThermalTimeSec <= 0) {
                Add(CoreStringTable.Dy(), CoreStringTable.df(), CoreStringTable.dk(), CoreStringTable.dL(), rf.ShortCircuitFormulaSource, CtCheckState.NoData);
                return r;
            }
            // Uses the default trip time from the reference when none is given, and the source
            // text notes which case applied.
            double tp = x.TripTimeSec ?? rf.TripTimeDefaultSec;
            // Joule gives Iк² × (t + Ta × (1 − e^(−2t/Ta))) and drops the aperiodic term when Ta
            // is not positive. For 10 kA, 1 s and Ta 0.05 s this is about 100 × 1.05 = 105 kA²·s.
            r.JouleKa2s = Joule(ik, tp, x.TaSec);
            // Constant current with the same heating over the trip time, e.g. √(105 / 1) ≈ 10.25
            // kA.
            r.ThermalEquivalentKa = Math.Sqrt(r.JouleKa2s / tp);
            // Allowed integral uses the shorter of trip time and rated time, e.g. 20 kA, 3 s rated
            // and 1 s trip give 400 × 1 = 400 kA²·s.
            double limit = kMax * kMax * Math.Min(tp, x.ThermalTimeSec);
            r.MaxTripTimeSec = MaxTripTime(ik, x.TaSec, kMax, x.ThermalTimeSec);
            var tripExpr = x.TripTimeSec.HasValue ? CoreStringTable.dE() + Fmt(tp, CoreStringTable.cN()) + CoreStringTable.dF() : CoreStringTable.dE() + Fmt(tp, CoreStringTable.cN()) + CoreStringTable.de();
            Add(CoreStringTable.Dy(), CoreStringTable.df(), CoreStringTable.dG() + Fmt(r.JouleKa2s, CoreStringTable.G()) + CoreStringTable.dg() + tripExpr + CoreStringTable.dH() + Fmt(r.ThermalEquivalentKa, CoreStringTable.Db()) + CoreStringTable.dD(),
                CoreStringTable.cP() + Fmt(limit, CoreStringTable.G()) + CoreStringTable.dh() + Fmt(kMax, CoreStringTable.cN()) + CoreStringTable.dI() + Fmt(x.ThermalTimeSec, CoreStringTable.cN()) + CoreStringTable.di(),
                rf.ShortCircuitFormulaSource + (!x.TripTimeSec.HasValue ? CoreStringTable.ac() + rf.TripTimeDefaultNote : CoreStringTable.ac() + rf.TripTimeSource), r.JouleKa2s <= limit + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
            // A MaxTripTimeSec of zero is given its own text instead of a time.
            Add(CoreStringTable.Dy(), CoreStringTable.dJ(), r.MaxTripTimeSec <= 0 ? CoreStringTable.dK() : CoreStringTable.dj() + Fmt(r.MaxTripTimeSec, CoreStringTable.G()) + CoreStringTable.dF(), CoreStringTable.C(), rf.TripTimeSource, CtCheckState.Info);
            return r;
        }

        // --- Формулы -----------------------------------------------------------------------------------------------

        public static double Joule(double ikKa, double tripSec, double taSec) => ikKa * ikKa * (tripSec + (taSec > 0 ? taSec * (1 - Math.Exp(-2 * tripSec / taSec)) : 0));

        /// <summary>
        /// Finds the longest trip time whose Joule integral stays within the rated one. Returns 0
        /// when the rated time already exceeds it, so any other result is at least thermalTimeSec.
        /// </summary>
        public static double MaxTripTime(double ikKa, double taSec, double thermalKa, double thermalTimeSec) {
            // Allowed thermal integral, rated current squared times rated time.
            double shots = thermalKa * thermalKa * thermalTimeSec;
            if (Joule(ikKa, thermalTimeSec, taSec) > shots) return 0;
            // Starting from the rated time, hi is doubled until the integral exceeds the limit or
            // hi reaches 1e6 s. Joule rises with time, so the answer lies between lo and hi.
            double lo = thermalTimeSec, hi = thermalTimeSec;
            while (Joule(ikKa, hi, taSec) <= shots && hi < 1e6) hi *= 2;
            // Sixty halvings shrink the bracket far below any shown precision; lo always keeps an
            // integral within the limit.
            for (int i = 0; i < 60; i++) {
                double mid = (lo + hi) / 2;
                if (Joule(ikKa, mid, taSec) <= shots) lo = mid; else hi = mid;
            }
            return lo;
        }
    }
}
