/*
 * Computes a node's residential evening and day loads from two families of reference tables (the
 * Stp set and the Sp set), and supplies transformer impedance and wire resistance for
 * short-circuit currents. Each aggregation method groups consumers by their table key and sums a
 * kilowatt load per group, either from a stove-power formula or from a per-house unit value. Each
 * group adds a HouseGroupInfo and a formatted step line to the shared LoadResult. Heating and
 * hot-water additions are applied after all groups, and the totals become a LoadGroup. The
 * transformer and resistance helpers report missing data into the caller's lists instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Calc

{
    /// <summary>Расчёт эл. сети: нагрузки по узлам, сопротивления
    /// трансформатора и провода для расчёта токов КЗ.</summary>
    public sealed partial class NetworkCalculator
    {
        // ==================================================================
        // НАГРУЗКИ ПО УЗЛАМ
        // ==================================================================

        private LoadGroup AggregateStp(List<Consumer> j, LoadResult k)
        {
			// общее число домов участка
			int l = j.Sum((Consumer c) => c.Houses);
			// m accumulates evening kW, n the reactive part (kW × tan φ), o day kW; p is cleared
			// once any group's row is missing from the table.
			double m = 0.0;
			double n = 0.0;
			double o = 0.0;
			bool p = true;
            // Consumers with the same row, stove power and area fall into one group, so their
            // Count values are summed and they are reported as a single line.
            foreach (var group in j.GroupBy(
                c => (c.StpRow, c.InstalledKw, c.AreaM2)))
            {
                var first = group.First();
                int s24 = group.Sum(c => c.Count);
                // An unknown row rejects the whole group. The problem text depends on whether a
                // stove power was given, and nothing from that group is added to the totals.
                if (!_ref.StpA1.Rows.ContainsKey(first.StpRow))
                {
                    k.Problems.Add(first.InstalledKw.HasValue
                        ? CoreStringTable.ZX()
                        : CoreStringTable.Zw());
                    p = false;
                    continue;
                }
                if (first.InstalledKw.HasValue)
                {
                    // плита: кВт = Qv × КПВ × коэф. по табл. 5.2 × count
                    double q = first.InstalledKw.Value;
                    bool electric = _ref.StpElectricRows.Contains(first.StpRow);
                    // s comes from A4 by stove power, and rr from table 5.2 at the node-wide house
                    // count l, not the group's own count. For example, q = 8, s = 0.5, rr = 0.3
                    // and s24 = 4 give t = 8 × 0.5 × 0.3 × 4 = 4.8 kW.
                    double s = CalcReference.ByPower(_ref.StpA4, q);
                    double rr = _ref.Stp52.Value(CalcReference.StoveRow(_ref.Stp52, electric), l);
                    double t = q * s * rr * s24;
                    double cosV = electric ? _ref.StpCosElectric : _ref.StpCosGas;
                    m += t;
                    // tan φ = √(1 − cos²)/cos. For example, cos 0.96 gives about 0.2917. cosV must
                    // lie in (0, 1] or the sum becomes NaN or infinite.
                    n += t * Math.Sqrt(1 - cosV * cosV) / cosV;
                    // The day share uses the larger of the two day coefficients whatever the stove
                    // type, both here and in the unit-value branch.
                    o += t * Math.Max(_ref.StpDayGasified, _ref.StpDayNotGasified);
                    int totalHouses = l;

                    k.HouseGroups.Add(new HouseGroupInfo
                    {
                        Label = _ref.StpA1.Labels[first.StpRow]
                            + CoreStringTable.Zx()
                            + Fmt(q, CoreStringTable.Db()) + CoreStringTable.OA()
                            + ConsolidateNote(group),
                        Kind = _ref.StpA1.Names[first.StpRow]
                            + CoreStringTable.Zx() + Fmt(q, CoreStringTable.Db())
                            + CoreStringTable.OA(),
                        AtPoles = AnyAtPoles(group),
                        Table = CoreStringTable.ZY(),
                        DesignCount = group.Where(c => c.IsNew).Sum(c => c.Count),
                        ExistingCount = group.Where(IsExisting).Sum(c => c.Count),
                        TotalHouses = totalHouses,
                        Evening = t,
                        Day = t * Math.Max(_ref.StpDayGasified, _ref.StpDayNotGasified),
                        CosPhi = cosV,
                    });

                    // The argument order must match the placeholders of the format string; the
                    // power and s24 each appear twice.
                    k.Steps.Add(string.Format(
                        CoreStringTable.Zy(),
                        Fmt(q, CoreStringTable.Db()),
                        ConsolidateNote(group),
                        s24,
                        totalHouses,
                        Fmt(q, CoreStringTable.Db()),
                        Fmt(s, CoreStringTable.cN()),
                        Fmt(rr, CoreStringTable.cN()),
                        s24,
                        Fmt(t, CoreStringTable.Db())));
                    // Skips the unit-value path, so a group with a stove power is counted only
                    // once.
                    continue;
                }
                // The per-house unit load is read from A1 at the node's total house count, so
                // adding houses anywhere on the node changes every group's unit value.
                double unitKw = _ref.StpA1.Value(first.StpRow, l);
                string zaTable = CoreStringTable.C();
                // Only rows listed in StpNoKieRows with a known area above StpAreaBase get the
                // surcharge. pct = min(StpAreaMaxPercent, (area − base) × percent per m²). For
                // example, with a base of 150, a rate of 0.5 and a cap of 20, an area of 200 gives
                // min(20, 25) = 20, so unitKw is multiplied by 1.2.
                if (_ref.StpNoKieRows.Contains(first.StpRow)
                    && first.AreaM2.HasValue
                    && first.AreaM2.Value > _ref.StpAreaBase)
                {
                    // площадь сверх базовой увеличивает удельную нагрузку
                    double pct = Math.Min(_ref.StpAreaMaxPercent,
                        (first.AreaM2.Value - _ref.StpAreaBase) * _ref.StpAreaPercentPerM2);
                    unitKw *= 1.0 + pct / 100.0;
                    // Replaces the default table note in the step line with the percentage and
                    // area that were applied.
                    zaTable = CoreStringTable.ZZ() + Fmt(pct, CoreStringTable.Db()) + CoreStringTable.Zz()
                            + Fmt(first.AreaM2.Value, CoreStringTable.Db()) + CoreStringTable.zA();
                }
                double kw = unitKw * s24;
                // Unlike the stove branch, electric is decided here inline by membership in
                // StpElectricRows, with the same effect on cos φ.
                double cos = _ref.StpElectricRows.Contains(first.StpRow)
                    ? _ref.StpCosElectric : _ref.StpCosGas;
                m += kw;
                n += kw * Math.Sqrt(1 - cos * cos) / cos;
                o += kw * Math.Max(_ref.StpDayGasified, _ref.StpDayNotGasified);

                k.HouseGroups.Add(new HouseGroupInfo
                {
                    Label = _ref.StpA1.Labels[first.StpRow] + ConsolidateNote(group),
                    Kind = _ref.StpA1.Names[first.StpRow]
                         + (first.AreaM2.HasValue
                            ? CoreStringTable.za() + Fmt(first.AreaM2.Value, CoreStringTable.Db()) + CoreStringTable.zA()
                            : CoreStringTable.C()),
                    AtPoles = AnyAtPoles(group),
                    Table = CoreStringTable.zB(),
                    DesignCount = group.Where(c => c.IsNew).Sum(c => c.Count),
                    ExistingCount = group.Where(IsExisting).Sum(c => c.Count),
                    TotalHouses = l,
                    UnitKw = unitKw,
                    Evening = kw,
                    Day = kw * Math.Max(_ref.StpDayGasified, _ref.StpDayNotGasified),
                    CosPhi = cos,
                });

                k.Steps.Add(string.Format(
                    CoreStringTable.zb(),
                    _ref.StpA1.Labels[first.StpRow],
                    ConsolidateNote(group),
                    s24,
                    l,
                    Fmt(unitKw, CoreStringTable.cN()),
                    zaTable,
                    Fmt(unitKw, CoreStringTable.cN()),
                    s24,
                    Fmt(kw, CoreStringTable.Db())));
            }

            // heatKw collects heating and hot-water additions and is also written to
            // k.HouseHeatKw.
            double heatKw = 0.0;
            // The morning heating load is summed over every consumer in the list, not only those
            // flagged NoStoveMorning.
            double r = j.Sum(c => c.NoStoveMorningKw);

            // s2 counts only flagged consumers and serves as the column for the hot-water
            // coefficient.
            int s2 = j.Where(c => c.NoStoveMorning).Sum(c => c.Count);
            double t2 = j.Sum(c => c.HotWaterNotHeatedKw);
            // Heating adds to evening and day alike but not to n, so the returned Tg = n/m falls
            // as heating grows.
            if (r > 0)
            {
                m += r;
                o += r;
                heatKw += r;
                k.Steps.Add(CoreStringTable.zC()
                    + Fmt(r, CoreStringTable.Db()) + CoreStringTable.zc());
                // Adds a note when any consumer has a HeatingKw value while HasHeating reports
                // false for it.
                if (j.Any(c => c.HeatingKw is not null && !HasHeating(c)))
                {
                    k.Steps.Add(CoreStringTable.zD());
                }
            }
            if (t2 > 0)
            {
                // The hot-water coefficient comes from the Stp52 hot-water row at column s2.
                double fac = _ref.Stp52.Value(_ref.StpHotWaterRow, s2);
                m += t2 * fac;
                o += t2 * fac;
                heatKw += t2 * fac;
                k.Steps.Add(string.Format(
                    CoreStringTable.zd(),
                    Fmt(t2, CoreStringTable.Db()),
                    Fmt(fac, CoreStringTable.Db()),
                    Fmt(t2 * fac, CoreStringTable.Db()),
                    s2));
                if (j.Any(c => c.HotWaterKw is not null && !HasWater(c)))
                {
                    k.Steps.Add(CoreStringTable.zE());
                }
            }
            // Returns null only when a group was rejected and nothing positive was summed. An
            // empty list or all-valid groups still yield a LoadGroup, possibly with zero load.
            if (!p && m <= 0) return null;
            // IsHouses is always true here; only Category depends on every consumer passing
            // IsSimple.
            var isHouses = j.All(IsSimple);
            k.HouseHeatKw = heatKw;
            return new LoadGroup
            {
                Name = string.Format(CoreStringTable.ze(), l),
                Evening = m, Day = o, Heat = heatKw,
                Tg = Ratio(n, m),
                IsHouses = true,
                Category = isHouses ? CoreStringTable.zf() : CoreStringTable.zF(),
                DesignCount = j.Where(c => c.IsNew).Sum(c => c.Count),
                ExistingCount = j.Where(IsExisting).Sum(c => c.Count),
            };
        }

        /// <summary>
        /// Returns 0 for any denominator at or below 1e-12, including zero and negatives, so an
        /// empty group gives Tg 0 instead of NaN. For example, Ratio(2.9, 10) = 0.29.
        /// </summary>
        private static double Ratio(double j, double k) =>
            k <= 1e-12 ? 0 : j / k;

        /// <summary>
        /// Follows the AggregateStp pattern but keys groups by degree, row and stove power. It
        /// picks Sp72 for one degree and Sp71 otherwise. Day factors depend on gas or electric, and
        /// heating is scaled by two reference coefficients.
        /// </summary>
        private LoadGroup AggregateSp(List<Consumer> j, LoadResult k)
        {
            // домов на узле
            int l = j.Sum((Consumer c) => c.Houses);
            double m = 0.0;
            double n = 0.0;
            double o = 0.0;
            bool p = true;
            foreach (var group in j.GroupBy(
                c => (c.SpDegree, c.SpRow, c.InstalledKw)))
            {
                var first = group.First();
                int s24 = group.Sum(c => c.Count);
                // The table is chosen before validation, so a row key is checked against the table
                // of its own degree.
                var table = first.SpDegree == CoreStringTable.bH()
                    ? _ref.Sp72 : _ref.Sp71;
                var deg = first.SpDegree;
                // && binds tighter than ||, so a group is rejected when its degree is none of the
                // three accepted values, or its row is absent from the chosen table.
                if (deg != CoreStringTable.BX() && deg != CoreStringTable.OE() && deg != CoreStringTable.bH()
                    || !table.Rows.ContainsKey(first.SpRow))
                {
                    k.Problems.Add(CoreStringTable.zG());
                    p = false;
                    continue;
                }
                // The stove formula applies only to the bH degree with a stove power; other
                // degrees with a stove power fall through to the unit-value path.
                if (first.SpDegree == CoreStringTable.bH()
                    && first.InstalledKw.HasValue)
                {
                    // плита: нагрузка = Qv × КПВ × коэф. по табл. × count
                    double q = first.InstalledKw.Value;
                    // Electric is detected by a substring in the row label, not by a row set as in
                    // AggregateStp.
                    bool electric = table.Labels[first.SpRow]
                        .Contains(CoreStringTable.Ye());
                    double s = CalcReference.ByPower(_ref.Sp74, q);
                    double rr = _ref.Sp75.Value(CalcReference.StoveRow(_ref.Sp75, electric), l);
                    double t = q * s * rr * s24;
                    double cosV = electric ? _ref.SpCosElectric : _ref.SpCosGas;
                    m += t;
                    n += t * Math.Sqrt(1 - cosV * cosV) / cosV;
                    // Unlike AggregateStp, the day factor here differs between electric and gas
                    // stoves.
                    o += t
                        * (electric ? _ref.SpDayElectric : _ref.SpDayGas);
                    k.HouseGroups.Add(new HouseGroupInfo
                    {
                        Label = table.Labels[first.SpRow]
                            + CoreStringTable.zg()
                            + Fmt(q, CoreStringTable.Db()) + CoreStringTable.OA()
                            + ConsolidateNote(group),
                        Kind = table.Names[first.SpRow]
                            + CoreStringTable.zg() + Fmt(q, CoreStringTable.Db())
                            + CoreStringTable.OA(),
                        AtPoles = AnyAtPoles(group),
                        Table = CoreStringTable.zH(),
                        DesignCount = group.Where(c => c.IsNew).Sum(c => c.Count),
                        ExistingCount = group.Where(IsExisting).Sum(c => c.Count),
                        TotalHouses = l,
                        Evening = t,
                        Day = t * (electric ? _ref.SpDayElectric : _ref.SpDayGas),
                        CosPhi = cosV,
                    });
                    k.Steps.Add(string.Format(
                        CoreStringTable.zh(),
                        Fmt(q, CoreStringTable.Db()),
                        ConsolidateNote(group),
                        s24, l,
                        Fmt(q, CoreStringTable.Db()),
                        Fmt(s, CoreStringTable.cN()),
                        Fmt(rr, CoreStringTable.cN()),
                        s24, Fmt(t, CoreStringTable.Db())));
                    continue;
                }
                // The unit value is read at the node-wide house count l, as in AggregateStp.
                double unitKw = table.Value(first.SpRow, l);
                double kw = unitKw * s24;
                bool electric5 = table.Labels[first.SpRow].Contains(CoreStringTable.Ye());
                double cos = electric5 ? _ref.SpCosElectric : _ref.SpCosGas;
                m += kw;
                n += kw * Math.Sqrt(1 - cos * cos) / cos;
                o += kw * (electric5 ? _ref.SpDayElectric : _ref.SpDayGas);

                k.HouseGroups.Add(new HouseGroupInfo
                {
                    Label = table.Labels[first.SpRow]
                        + ConsolidateNote(group),
                    Kind = table.Names[first.SpRow],
                    AtPoles = AnyAtPoles(group),
                    Table = first.SpDegree == CoreStringTable.bH()
                        ? CoreStringTable.zi()
                        : CoreStringTable.zI(),
                    DesignCount = group.Where(c => c.IsNew).Sum(c => c.Count),
                    ExistingCount = group.Where(IsExisting).Sum(c => c.Count),
                    TotalHouses = l,
                    UnitKw = unitKw,
                    Evening = kw,
                    Day = kw
                        * (electric5 ? _ref.SpDayElectric : _ref.SpDayGas),
                    CosPhi = cos,
                });

                // This step line also carries the degree and the chosen table's Name, and the
                // arguments must match the format's placeholder order.
                k.Steps.Add(string.Format(
                    CoreStringTable.zJ(),
                    first.SpDegree,
                    table.Labels[first.SpRow],
                    ConsolidateNote(group),
                    s24, l,
                    Fmt(unitKw, CoreStringTable.cN()),
                    table.Name,
                    Fmt(unitKw, CoreStringTable.cN()), s24,
                    Fmt(kw, CoreStringTable.Db())));
            }

            double heatKw = 0.0;
            // Only consumers flagged NoStoveMorning contribute heating and hot water in this
            // method.
            var noStoveSp = j.Where(c => c.NoStoveMorning).ToList();
            // The PressureEndp note is added once, whether or not any heating is found.
            if (j.Any(c => c.PressureEndp))
                k.Steps.Add(CoreStringTable.zj());
            double r = noStoveSp.Sum(c => c.NoStoveMorningKw);
            double t2 = noStoveSp.Sum(c => c.HotWaterNotHeatedKw);
            if (r > 0)
            {
                // Heating is scaled by Kc × Ko. For example, 10 kW with coefficients 0.9 and 1.1
                // adds 9.9 kW to both evening and day.
                double added = r * _ref.SpHeatingKc * _ref.SpHeatingKo;
                m += added;
                o += added;
                heatKw += added;
                k.Steps.Add(CoreStringTable.zC()
                    + Fmt(r, CoreStringTable.Db()) + CoreStringTable.TB()
                    + Fmt(_ref.SpHeatingKc, CoreStringTable.Db()) + CoreStringTable.TB()
                    + Fmt(_ref.SpHeatingKo, CoreStringTable.Db()) + CoreStringTable.Ds()
                    + Fmt(added, CoreStringTable.Db()) + CoreStringTable.zK());
            }
            if (t2 > 0)
            {
                // Uses the first row key of Sp73 at column l, the node's total houses rather than
                // the flagged count. First() throws when Sp73 has no rows.
                double fac = _ref.Sp73.Value(
                    _ref.Sp73.Rows.Keys.First(), l);
                m += t2 * fac;
                o += t2 * fac;
                heatKw += t2 * fac;
                k.Steps.Add(string.Format(
                    CoreStringTable.zk(),
                    Fmt(t2, CoreStringTable.Db()), Fmt(fac, CoreStringTable.Db()),
                    Fmt(t2 * fac, CoreStringTable.Db()), l));
            }
            // Same null rule as in AggregateStp.
            if (!p && m <= 0) return null;
            var isHouses = j.All(IsSpSet);
            k.HouseHeatKw = heatKw;
            return new LoadGroup
            {
                Name = string.Format(CoreStringTable.ze(), l),
                Evening = m, Day = o, Heat = heatKw,
                Tg = Ratio(n, m),
                IsHouses = true,
                Category = isHouses ? CoreStringTable.zf() : CoreStringTable.zF(),
                DesignCount = j.Where(c => c.IsNew).Sum(c => c.Count),
                ExistingCount = j.Where(IsExisting).Sum(c => c.Count),
            };
        }

        // ==================================================================
        // ТРАНСФОРМАТОРЫ И ТОКИ КЗ
        // ==================================================================

        private System.Nullable<double> TransformerZt3(
            Ixdavel.Core.Reference.TransformerInfo t,
            System.Collections.Generic.List<string> j,
            System.Collections.Generic.List<string> k)
        {
            // Returns an impedance, or null after adding an error to j; k receives warnings while
            // a value is still returned. A null transformer is reported as an error, not thrown.
            if (t == null) { j.Add(CoreStringTable.zL()); return null; }
            if (t.Connection.StartsWith(
                CoreStringTable.zl(), System.StringComparison.Ordinal))
            {
                // Computes uk%/100 × U2² × 1000 / Sn, with U2 in kV and Sn in kVA, giving ohms.
                // For example, 4.5 %, 0.4 kV and 100 kVA give 0.045 × 0.16 × 1000 / 100 = 0.072 Ω.
                return t.UkPercent / 100.0 * t.U2Kv * t.U2Kv
                       * 1000.0 / t.SnKva;
            }
            if (t.Connection.StartsWith(
                CoreStringTable.zM(), System.StringComparison.Ordinal))
            {
                // Looks up by exact rated power. When Item2 is below 2, a warning is added but the
                // tabulated Item1 is still returned.
                if (_ref.Zt3StarStar.TryGetValue(t.SnKva, out var zv))
                {
                    if (zv.Item2 < 2)
                    {
                        k.Add(CoreStringTable.zm() + Fmt(t.SnKva, CoreStringTable.Db())
                            + CoreStringTable.zN());
                    }
                    return zv.Item1;
                }
                // Lists the available ratings in ascending order inside the error message, or adds
                // nothing when the table is empty.
                string have = _ref.Zt3StarStar.Count == 0
                    ? CoreStringTable.C()
                    : CoreStringTable.zn()
                      + string.Join(CoreStringTable.L(), _ref.Zt3StarStar.Keys
                          .OrderBy(v => v).Select(x => x.ToString()))
                      + CoreStringTable.zO();
                j.Add(CoreStringTable.zo()
                    + Fmt(t.SnKva, CoreStringTable.Db())
                    + CoreStringTable.zP() + have + CoreStringTable.zp());
                return null;
            }
            // Any other connection prefix is reported together with its connection text, and null
            // is returned.
            j.Add(CoreStringTable.zQ() + t.Connection + CoreStringTable.zq());
            return null;
        }

        private static double ResistanceAt(WireData j, double k, CalcResult l,
            string m = "ток КЗ посчитан")
        {
            // At ColdTempC (within 1e-9) R20 is returned directly, so R90 is not needed.
            if (System.Math.Abs(k - ColdTempC) < 1e-9) return j.R20;
            if (!j.R90.HasValue)
            {
                // Without R90 the cold value is used and a problem naming the section and m is
                // recorded. The Contains check keeps repeated calls from duplicating the message.
                string problem = string.Format(CoreStringTable.zR(),
                    j.Section, m);
                if (!l.Problems.Contains(problem)) l.Problems.Add(problem);
                return j.R20;
            }
            // Linear interpolation that treats R90 as the value 70 degrees above ColdTempC. For
            // example, R20 1.0 and R90 1.28 at ColdTempC + 35 give 1.14. Temperatures outside that
            // span are extrapolated on the same line.
            return j.R20
                + (j.R90.Value - j.R20) * (k - ColdTempC) / 70.0;
        }

        /// <summary>
        /// A default Kind is never concentrated. On a service node only the node's phase count
        /// decides; elsewhere the consumer must be single-phase and have a service length.
        /// </summary>
        public static bool IsConcentrated(CalcNode node, Consumer c)
            => c.Kind != default(ConsumerKind)
               && (node.IsService
                   ? node.Phases == 1
                   : c.Phases == 1 && c.ServiceLengthM != null);
    }
}
