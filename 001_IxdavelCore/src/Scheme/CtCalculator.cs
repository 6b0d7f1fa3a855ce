namespace Ixdavel.Core.Scheme {
using System;
using System.Linq;
using System.Globalization;

    /// <summary>Калькулятор проверки трансформатора тока.</summary>
    public static class CtCalculator {

        /// <summary>
        /// All numbers are formatted with this fixed culture, regardless of the thread culture.
        /// </summary>
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(aea.ahu.f());

        private static string Fmt(double value, string format = "0.###") { return value.ToString(format, Ru); }

        public static CtCalcResult Check(CtCalcInput x, CtCalcReference rf) {
            var r = new CtCalcResult();

            void Add(string group, string title, string value, string requirement, string source, CtCheckState state) {
                r.Lines.Add(new CtCheckLine { Group = group, Title = title, Value = value, Requirement = requirement, Source = source, State = state });
            }

            double PercentOfMeter(double secondaryA) => 100 * secondaryA / x.MeterNominalA;

            // A zero value here would cause division by zero in Ratio and PercentOfMeter. The
            // result then holds only this single NoData line.
            if (x.PrimaryA <= 0 || x.SecondaryA <= 0 || x.MeterNominalA <= 0) {
                Add(aea.ahu.ci(), aea.ahu.cJ(), aea.ahu.cj(), aea.ahu.cK(), aea.ahu.C(), CtCheckState.NoData);
                return r;
            }
            r.Ratio = x.PrimaryA / x.SecondaryA;

            var rule = rf.SecondaryRules.FirstOrDefault(b => b.CtClass == x.CtClass);
            // A missing rule for the CT class is reported but does not stop the check. The
            // secondary-current and minimum-load steps are simply skipped.
            Add(aea.ahu.ck(), aea.ahu.cL(), x.CtClass, aea.ahu.cl(), rf.ClassRuleSource, rule != null ? CtCheckState.Ok : CtCheckState.Error);

            //  1. Режим работы
            double nom = rf.NearestNominal(x.LoadNormalA);
            double lim = rf.MaxWorking(x.PrimaryA);
            Add(aea.ahu.cM(), aea.ahu.cm(), Fmt(x.LoadNormalA, aea.ahu.cN()) + aea.ahu.cn() + Fmt(x.PrimaryA, aea.ahu.cN()) + aea.ahu.cO() + Fmt(100 * x.LoadNormalA / x.PrimaryA, aea.ahu.G()) + aea.ahu.co(),
                aea.ahu.cP() + Fmt(x.PrimaryA, aea.ahu.cN()) + aea.ahu.cp(), rf.PrimarySource,
                x.LoadNormalA <= 0 ? CtCheckState.NoData : (x.LoadNormalA <= x.PrimaryA + 1e-9 ? CtCheckState.Ok : CtCheckState.Error));
            // Repair-mode load is compared with the maximum working current derived from the
            // primary rating, not with the rating itself.
            if (x.LoadRepairA is double repair)
                Add(aea.ahu.cM(), aea.ahu.cQ(), Fmt(repair, aea.ahu.cN()) + aea.ahu.cp(), aea.ahu.cq() + Fmt(lim, aea.ahu.cN()) + aea.ahu.cp(), rf.MaxWorkingSource,
                    repair <= lim + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);

            //  1a. Завышение номинала ТТ относительно расчётной нагрузки
            r.Inflated = x.LoadNormalA > 0 && nom > 0 && x.PrimaryA > nom + 1e-9;
            // An inflated primary rating is only Info at or above SecondaryFromKv. Below that
            // voltage it is a Warning.
            if (r.Inflated) {
                bool from1000 = x.VoltageKv >= rf.SecondaryFromKv - 1e-9;
                Add(aea.ahu.cM(), aea.ahu.cR(), aea.ahu.cr() + Fmt(nom, aea.ahu.cN()) + aea.ahu.cS() + Fmt(x.PrimaryA, aea.ahu.cN()) + aea.ahu.cs(),
                    from1000 ? aea.ahu.cU() : aea.ahu.cT() + Fmt(rf.SecondaryFromKv, aea.ahu.cN()) + aea.ahu.ct(), rf.SecondarySource, from1000 ? CtCheckState.Info : CtCheckState.Warning);
            } else if (x.LoadNormalA > 0) Add(aea.ahu.cM(), aea.ahu.cR(), Fmt(x.PrimaryA, aea.ahu.cN()) + aea.ahu.cu() + Fmt(x.LoadNormalA, aea.ahu.cN()) + aea.ahu.cp(), aea.ahu.C(), rf.PrimarySource, CtCheckState.Ok);

            //  2. Ток вторичной цепи в нормальном и ремонтном режимах
            r.SecondaryAtNormalA = x.LoadNormalA / r.Ratio;
            if (rule != null && x.LoadNormalA > 0)
                Add(aea.ahu.cV(), aea.ahu.cv(), Fmt(r.SecondaryAtNormalA, aea.ahu.cN()) + aea.ahu.cW() + Fmt(PercentOfMeter(r.SecondaryAtNormalA), aea.ahu.G()) + aea.ahu.cw(),
                    aea.ahu.cX() + Fmt(rule.AtMaxPercent, aea.ahu.cN()) + aea.ahu.cx(), rf.SecondarySource,
                    PercentOfMeter(r.SecondaryAtNormalA) >= rule.AtMaxPercent - 1e-9 ? CtCheckState.Ok : (r.Inflated ? CtCheckState.Error : CtCheckState.Info));
            if (x.LoadRepairA is double repair2) {
                // Repair-mode secondary current is limited by the meter's maximum current rather
                // than its nominal current.
                r.SecondaryAtRepairA = repair2 / r.Ratio;
                Add(aea.ahu.cV(), aea.ahu.cY(), Fmt(r.SecondaryAtRepairA, aea.ahu.cN()) + aea.ahu.cp(), aea.ahu.cy() + Fmt(x.MeterMaxA, aea.ahu.cN()) + aea.ahu.cp(),
                    aea.ahu.cZ(), r.SecondaryAtRepairA <= x.MeterMaxA + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
            }

            //  3. Минимальная нагрузка относительно нормируемой точки
            if (rule != null) {
                // The primary current needed to reach the rule's minimum secondary point. For
                // example, 5% of 5 A with ratio 200/5 = 40 gives 0.25 A·40 = 10 A.
                r.RequiredMinPrimaryA = rule.AtMinPercent / 100.0 * x.MeterNominalA * r.Ratio;
                var expr = aea.ahu.cX() + Fmt(rule.AtMinPercent, aea.ahu.cN()) + aea.ahu.cz() + Fmt(rule.AtMinPercent / 100.0 * x.MeterNominalA, aea.ahu.cN()) + aea.ahu.DA() + Fmt(r.RequiredMinPrimaryA, aea.ahu.cN()) + aea.ahu.Da();
                if (x.LoadMinA is double min) {
                    r.SecondaryAtMinA = min / r.Ratio;
                    Add(aea.ahu.cV(), aea.ahu.DB(), Fmt(r.SecondaryAtMinA, aea.ahu.cN()) + aea.ahu.cW() + Fmt(PercentOfMeter(r.SecondaryAtMinA), aea.ahu.Db()) + aea.ahu.cw(), expr,
                        rf.SecondarySource, PercentOfMeter(r.SecondaryAtMinA) >= rule.AtMinPercent - 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
                }
                else
                    Add(aea.ahu.cV(), aea.ahu.DB(), aea.ahu.DC(), expr, rf.SecondarySource, CtCheckState.NoData);
            }

            //  4. Класс точности счётчика
            var mc = rf.MeterClasses.FirstOrDefault(b => b.Class == x.MeterClass);
            if (mc != null) {
                // Start, NormedFrom and FullFrom are fractions of the meter nominal current. They
                // are shown multiplied by 1000, that is, in mA.
                double from1 = mc.Start * x.MeterNominalA, norm = mc.NormedFrom * x.MeterNominalA, full = mc.FullFrom * x.MeterNominalA;
                string expr = aea.ahu.Dc() + Fmt(from1 * 1000, aea.ahu.cN()) + aea.ahu.DD() + Fmt(from1 * r.Ratio, aea.ahu.cN()) + aea.ahu.Dd() +
                    Fmt(norm * 1000, aea.ahu.cN()) + aea.ahu.DD() + Fmt(norm * r.Ratio, aea.ahu.cN()) + aea.ahu.DE() + Fmt(mc.NormedError, aea.ahu.cN()) +
                    aea.ahu.De() + Fmt(full, aea.ahu.cN()) + aea.ahu.cO() + Fmt(full * r.Ratio, aea.ahu.cN()) + aea.ahu.DE() + Fmt(mc.FullError, aea.ahu.cN()) + aea.ahu.cx();
                if (x.LoadMinA is double min) {
                    double secAtMin = min / r.Ratio;
                    // Below Start the load is an Error and below NormedFrom it is a Warning.
                    // Between NormedFrom and FullFrom it only changes which error limit the text
                    // quotes.
                    CtCheckState st = secAtMin < from1 ? CtCheckState.Error : (secAtMin < norm ? CtCheckState.Warning : CtCheckState.Ok);
                    string meas = secAtMin < from1 ? aea.ahu.DG() : secAtMin < norm ? aea.ahu.Df() :
                        secAtMin < full ? (aea.ahu.DF() + Fmt(mc.NormedError, aea.ahu.cN()) + aea.ahu.cx()) : (aea.ahu.DF() + Fmt(mc.FullError, aea.ahu.cN()) + aea.ahu.cx());
                    Add(aea.ahu.Dg(), aea.ahu.DH() + x.MeterClass, Fmt(secAtMin * 1000, aea.ahu.G()) + aea.ahu.Dh() + meas, expr, mc.Source, st);
                } else
                    Add(aea.ahu.Dg(), aea.ahu.DH() + x.MeterClass, aea.ahu.DC(), expr, mc.Source, CtCheckState.Info);
            }

            //  5. Погрешности ТТ по току и углу
            double pointPercent;
            if (x.LoadMinA is double locMin) {
                // The percentage is taken of the CT primary rating, not of the meter current,
                // because ErrorAt looks up the CT class curve.
                pointPercent = 100 * locMin / x.PrimaryA;
                CtCalcReference.ClassPoint pt = rf.ErrorAt(x.CtClass, pointPercent);
                Add(aea.ahu.Dg(), aea.ahu.DI() + x.CtClass, Fmt(pointPercent, aea.ahu.Db()) + aea.ahu.Di() + (pt != null ? aea.ahu.Dj() + Fmt(pt.Current, aea.ahu.cN()) + aea.ahu.DK() + Fmt(pt.Angle, aea.ahu.cN()) + aea.ahu.Dk() : aea.ahu.DJ()),
                    aea.ahu.C(), rf.CtClassSource, pt != null ? CtCheckState.Ok : CtCheckState.Error);
            }
            if (x.LoadNormalA > 0) {
                CtCalcReference.ClassPoint pt = rf.ErrorAt(x.CtClass, 100 * x.LoadNormalA / x.PrimaryA);
                // When no class point covers the normal load, no line is added at all.
                if (pt != null)
                    Add(aea.ahu.Dg(), aea.ahu.DL(), Fmt(100 * x.LoadNormalA / x.PrimaryA, aea.ahu.G()) + aea.ahu.Dl() + Fmt(pt.Current, aea.ahu.cN()) + aea.ahu.DK() + Fmt(pt.Angle, aea.ahu.cN()) + aea.ahu.Dk(),
                        aea.ahu.C(), rf.CtClassSource, CtCheckState.Info);
            }

            //  6. Нагрузка во вторичной цепи
            if (x.RatedBurdenVa > 0 && x.WireSectionMm2 > 0) {
                double i2 = x.SecondaryA * x.SecondaryA;
                r.WireOhm = rf.CopperOhmMm2PerM * x.WireLengthFactor * x.WireLengthM / x.WireSectionMm2;
                // Meter burden is converted to ohms at its nominal current. For example, 0.5 VA at
                // 5 A gives 0.02 Ω.
                r.MeterOhm = x.MeterCurrentCircuitVa / (x.MeterNominalA * x.MeterNominalA);
                // Extra burden in VA is converted to ohms at the rated secondary current.
                // SecondaryA > 0 is guaranteed by the first check, so i2 is never zero.
                r.TotalOhm = r.WireOhm + r.MeterOhm + x.ContactOhm + x.ExtraBurdenVa / i2;
                // Burden is evaluated at the rated secondary current, not at the actual load.
                r.BurdenVa = i2 * r.TotalOhm;
                r.BurdenUpperVa = x.RatedBurdenVa * rf.BurdenUpperPercent / 100;
                // A passport lower limit, when given, replaces the percentage-based lower bound.
                r.BurdenLowerVa = x.PassportLowerBurdenVa ?? x.RatedBurdenVa * rf.BurdenLowerPercent / 100;
                Add(aea.ahu.DM(), aea.ahu.Dm(), Fmt(x.WireSectionMm2, aea.ahu.cN()) + aea.ahu.DN(), aea.ahu.cX() + Fmt(rf.MinSectionMm2, aea.ahu.cN()) + aea.ahu.Dn(), rf.MinSectionSource,
                    x.WireSectionMm2 >= rf.MinSectionMm2 - 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
                Add(aea.ahu.DM(), aea.ahu.DO(), aea.ahu.Do() + Fmt(r.WireOhm, aea.ahu.DP()) + aea.ahu.Dp() + Fmt(x.WireLengthFactor * x.WireLengthM, aea.ahu.Db()) + aea.ahu.DQ() +
                    Fmt(r.MeterOhm, aea.ahu.Dq()) + aea.ahu.DR() + Fmt(x.ContactOhm, aea.ahu.cN()) + aea.ahu.Dr() + (x.ExtraBurdenVa > 0 ? aea.ahu.DS() + Fmt(x.ExtraBurdenVa / i2, aea.ahu.DP()) + aea.ahu.Dr() : aea.ahu.C()) +
                    aea.ahu.Ds() + Fmt(r.TotalOhm, aea.ahu.DP()) + aea.ahu.Dr(), aea.ahu.C(), aea.ahu.C(), CtCheckState.Info);
                // Exceeding the upper bound is an Error. Falling below the lower bound is only a
                // Warning plus an extra hint line.
                bool low = r.BurdenVa < r.BurdenLowerVa - 1e-9, hi = r.BurdenVa > r.BurdenUpperVa + 1e-9;
                Add(aea.ahu.DM(), aea.ahu.DT(), Fmt(r.BurdenVa, aea.ahu.Db()) + aea.ahu.Dt() + Fmt(100 * r.BurdenVa / x.RatedBurdenVa, aea.ahu.G()) + aea.ahu.DU() + Fmt(x.RatedBurdenVa, aea.ahu.cN()) + aea.ahu.Du(),
                    aea.ahu.DV() + Fmt(r.BurdenLowerVa, aea.ahu.Db()) + aea.ahu.Dv() + Fmt(r.BurdenUpperVa, aea.ahu.Db()) + aea.ahu.Du() + (x.PassportLowerBurdenVa.HasValue ? aea.ahu.DW() : aea.ahu.C()),
                    hi ? rf.BurdenUpperSource : rf.BurdenSource, hi ? CtCheckState.Error : (low ? CtCheckState.Warning : CtCheckState.Ok));
                if (low)
                    Add(aea.ahu.DM(), aea.ahu.Dw(), aea.ahu.DX() + Fmt(r.BurdenLowerVa - r.BurdenVa, aea.ahu.Db()) + aea.ahu.Du(), aea.ahu.Dx(), rf.BurdenLowerNote, CtCheckState.Info);
            } else
                Add(aea.ahu.DM(), aea.ahu.DT(), aea.ahu.DY(), aea.ahu.C(), rf.BurdenSource, CtCheckState.NoData);

            //  7. Стойкость к токам короткого замыкания (для сетей выше 1 кВ)
            if (x.VoltageKv <= 1) {
                Add(aea.ahu.Dy(), aea.ahu.DZ(), aea.ahu.Dz(), aea.ahu.C(), rf.ShortCircuitApplySource, CtCheckState.Info);
                return r;
            }
            // Without a positive Ik none of the short-circuit values can be computed.
            if (x.ShortCircuitKa is not double ik || ik <= 0) {
                Add(aea.ahu.Dy(), aea.ahu.DZ(), aea.ahu.dA(), aea.ahu.da(), rf.ShortCircuitApplySource, CtCheckState.NoData);
                return r;
            }
            // For example, Ik = 10 kA and Kud = 1.8 give √2·10·1.8 ≈ 25.46 kA.
            r.PeakKa = Math.Sqrt(2) * ik * x.Kud;                                   // iуд = √2·Iк·Kуд
            if (x.DynamicKa is double dyn2)
                Add(aea.ahu.Dy(), aea.ahu.dB(), aea.ahu.db() + Fmt(r.PeakKa, aea.ahu.Db()) + aea.ahu.dC() + Fmt(x.Kud, aea.ahu.cN()) + aea.ahu.Bk(), aea.ahu.dc() + Fmt(dyn2, aea.ahu.cN()) + aea.ahu.dD(),
                    rf.ShortCircuitFormulaSource + aea.ahu.ac() + rf.PeakSource, r.PeakKa <= dyn2 + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
            else
                Add(aea.ahu.Dy(), aea.ahu.dB(), aea.ahu.db() + Fmt(r.PeakKa, aea.ahu.Db()) + aea.ahu.dD(), aea.ahu.dd(), rf.PeakSource, CtCheckState.NoData);
            // The dynamic check above is already recorded. Only the thermal part stops here.
            if (x.ThermalKa is not double kMax || x.ThermalTimeSec <= 0) {
                Add(aea.ahu.Dy(), aea.ahu.df(), aea.ahu.dk(), aea.ahu.dL(), rf.ShortCircuitFormulaSource, CtCheckState.NoData);
                return r;
            }
            // When no trip time is given, the reference default is used and its note is cited as
            // the source.
            double tp = x.TripTimeSec ?? rf.TripTimeDefaultSec;
            // For example, Ik = 10 kA, tp = 1 s and Ta = 0.05 s give 100·(1 + 0.05·(1 − e^−40)) ≈
            // 105 kA²·s.
            r.JouleKa2s = Joule(ik, tp, x.TaSec);
            // This is the steady current that gives the same integral over tp. It needs tp > 0,
            // and neither the input nor the default is checked here.
            r.ThermalEquivalentKa = Math.Sqrt(r.JouleKa2s / tp);
            // The allowed integral is kMax²·min(tp, ThermalTimeSec). For example, kMax = 20 kA, a
            // rated time of 3 s and tp = 1 s give 400 kA²·s.
            double limit = kMax * kMax * Math.Min(tp, x.ThermalTimeSec);
            // This uses the rated time rather than tp, so it does not depend on the chosen trip
            // time.
            r.MaxTripTimeSec = MaxTripTime(ik, x.TaSec, kMax, x.ThermalTimeSec);
            var tripExpr = x.TripTimeSec.HasValue ? aea.ahu.dE() + Fmt(tp, aea.ahu.cN()) + aea.ahu.dF() : aea.ahu.dE() + Fmt(tp, aea.ahu.cN()) + aea.ahu.de();
            Add(aea.ahu.Dy(), aea.ahu.df(), aea.ahu.dG() + Fmt(r.JouleKa2s, aea.ahu.G()) + aea.ahu.dg() + tripExpr + aea.ahu.dH() + Fmt(r.ThermalEquivalentKa, aea.ahu.Db()) + aea.ahu.dD(),
                aea.ahu.cP() + Fmt(limit, aea.ahu.G()) + aea.ahu.dh() + Fmt(kMax, aea.ahu.cN()) + aea.ahu.dI() + Fmt(x.ThermalTimeSec, aea.ahu.cN()) + aea.ahu.di(),
                rf.ShortCircuitFormulaSource + (!x.TripTimeSec.HasValue ? aea.ahu.ac() + rf.TripTimeDefaultNote : aea.ahu.ac() + rf.TripTimeSource), r.JouleKa2s <= limit + 1e-9 ? CtCheckState.Ok : CtCheckState.Error);
            Add(aea.ahu.Dy(), aea.ahu.dJ(), r.MaxTripTimeSec <= 0 ? aea.ahu.dK() : aea.ahu.dj() + Fmt(r.MaxTripTimeSec, aea.ahu.G()) + aea.ahu.dF(), aea.ahu.C(), rf.TripTimeSource, CtCheckState.Info);
            return r;
        }

        // --- Формулы -----------------------------------------------------------------------------------------------

        public static double Joule(double ikKa, double tripSec, double taSec) => ikKa * ikKa * (tripSec + (taSec > 0 ? taSec * (1 - Math.Exp(-2 * tripSec / taSec)) : 0));

        /// <summary>
        /// Finds the longest trip time whose Joule integral still fits within
        /// thermalKa²·thermalTimeSec. It returns 0 when even a trip time equal to thermalTimeSec
        /// already exceeds that limit. Otherwise the result is never below thermalTimeSec.
        /// </summary>
        public static double MaxTripTime(double ikKa, double taSec, double thermalKa, double thermalTimeSec) {
            double shots = thermalKa * thermalKa * thermalTimeSec;
            if (Joule(ikKa, thermalTimeSec, taSec) > shots) return 0;
            // Joule grows with trip time, so bisection works. The upper bound doubles until it
            // exceeds the limit or reaches 1e6 s, which keeps the loop finite.
            double lo = thermalTimeSec, hi = thermalTimeSec;
            while (Joule(ikKa, hi, taSec) <= shots && hi < 1e6) hi *= 2;
            // After 60 halvings the bracket has shrunk by 2^60. lo always stays on the allowed
            // side, so the answer never overshoots the limit.
            for (int i = 0; i < 60; i++) {
                double mid = (lo + hi) / 2;
                if (Joule(ikKa, mid, taSec) <= shots) lo = mid; else hi = mid;
            }
            return lo;
        }
    }
}
