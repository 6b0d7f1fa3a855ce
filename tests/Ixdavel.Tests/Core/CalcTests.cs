/*
 * Runs NetworkCalculator and SectionOptimizer on a fixed small reference and a two-span line
 * ending in a service, comparing results with values worked out by hand. Most expected numbers are
 * rebuilt in the test from the same formulas: drop from P·R + Q·X, current from apparent power,
 * and single-phase fault current from the transformer impedance plus the phase-neutral loop.
 * Reference tables (ReferenceTables, CountTable) are checked on their own. One test calls the
 * private ComposeVerdict by reflection on a finished result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Network calculation: load aggregation, voltage drop, single-phase fault current, protection and loading checks, section choice.</summary>
    public class CalcTests
    {
        /// <summary>Aluminium-like wires: R20 = 30 / S Ω/km, X0 = 0.07 Ω/km; participation 0.6 between any two rows.</summary>
        static CalcReference Reference()
        {
            // ProtectionMultiple 3 is the factor the fault-current check applies to the protection
            // rating; the 5 % limit is used unless an input sets its own.
            var r = new CalcReference { VoltageLossLimitPercent = 5, DefaultCosPhi = 0.9, ProtectionMultiple = 3, ProtectionSource = "PUE" };
            foreach (var s in new[] { 16, 25, 35, 50, 70 })
                r.Wires[s] = new WireData { Section = s, R20 = 30.0 / s, X0FourCore = 0.07, X0TwoCore = 0.08, AllowableA = 4 * s };
            // A single coefficient under empty keys; clearing the table leaves the rows without
            // any coefficient.
            r.ParticipationTable[("", "")] = 0.6;
            return r;
        }

        /// <summary>
        /// With cos φ 0.9, Q = P·√(1 − 0.81)/0.9, about 0.484 × P.
        /// </summary>
        static Consumer Public(double kw) => new Consumer { Kind = ConsumerKind.Public, Name = "P" + kw, PowerKw = kw, CosPhi = 0.9, Phases = 3 };

        /// <summary>
        /// Bus → P1 → P2, each span <paramref name="spanM"/> m, and a 1 m service of 50 mm² from P2 to the
        /// consumer of <paramref name="kw"/> kW. The consumer sits on the service node: elsewhere it would be
        /// copied through its text form, whose hidden separators are blank here.
        /// </summary>
        static CalcInput Line(double kw, double spanM = 100, int section = 50)
        {
            // A 250 kVA, 0.4 kV transformer with uk 4.5 % supplies the transformer term of the
            // fault current.
            var input = new CalcInput
            {
                LineName = "L1", Method = LoadMethodMessages.MethodP30,
                Transformer = new TransformerInfo { Type = "ТМГ-250", SnKva = 250, U2Kv = 0.4, UkPercent = 4.5 },
            };
            input.Nodes.Add(new CalcNode { Id = "bus", Name = "ТП" });
            input.Nodes.Add(new CalcNode { Id = "p1", ParentId = "bus", Name = "1", LengthM = spanM, Section = section });
            input.Nodes.Add(new CalcNode { Id = "p2", ParentId = "p1", Name = "2", LengthM = spanM, Section = section });
            // The 1 m service adds a third segment with almost no drop of its own.
            var service = new CalcNode { Id = "svc", ParentId = "p2", Name = "ввод", LengthM = 1, Section = 50, IsService = true };
            service.Consumers.Add(Public(kw));
            input.Nodes.Add(service);
            return input;
        }

        [Fact]
        public void Line_calculation_gives_drop_current_and_fault_current_along_the_line()
        {
            var result = new NetworkCalculator(Reference()).Calculate(Line(20));

            // Two spans plus the service.
            Assert.Equal(3, result.Segments.Count);
            // For 20 kW, Q ≈ 9.69 kvar.
            var q = 20 * Math.Sqrt(1 - 0.81) / 0.9;
            // ΔU% = (P·R + Q·X)·L / (U²·10) per span, added up from the source.
            var drop = (20 * 0.6 + q * 0.07) * 0.1 / (0.4 * 0.4 * 10);
            Assert.Equal(drop, result.Segments[0].DeltaUPercent, 6);
            // The whole load is at the end, so both spans carry it and the drop at P2 is twice one
            // span's.
            Assert.Equal(2 * drop, result.Segments[1].DeltaUFromSourcePercent, 6);
            // I = √(P² + Q²)/(√3·U) ≈ 22.2 / 0.693 ≈ 32.1 A.
            Assert.Equal(Math.Sqrt(400 + q * q) / (Math.Sqrt(3) * 0.4), result.Segments[1].CurrentA, 6);
            // Ik1 = Uф / (Zт/3 + Σ loop), Zт/3 = uk·U²/Sн, loop = L·√((Rф + Rн)² + (2X)²).
            var zt = 0.045 * 0.16 * 1000 / 250;
            // Two spans of 0.1 km; phase and neutral at 0.6 Ω/km each give 1.2, and 2X = 0.14. The
            // loop is about 0.242 Ω, so Ik1 ≈ 230 / 0.270 ≈ 850 A.
            var loop = 2 * 0.1 * Math.Sqrt(1.2 * 1.2 + 0.14 * 0.14);
            Assert.Equal(230 / (zt + loop), result.Segments[1].Ik1A.Value, 6);
            // Checks[0] is the voltage-drop check, as the next test also relies on.
            Assert.Equal(CheckStatus.Pass, result.Checks[0].Status);
        }

        [Theory]
        // 2 × 0.79 % against 5 % passes, against 1 % fails.
        [InlineData(5.0, CheckStatus.Pass)]
        [InlineData(1.0, CheckStatus.Fail)]
        public void Voltage_drop_check_compares_the_worst_point_with_the_limit(double limit, CheckStatus expected)
        {
            var input = Line(20);
            input.LossLimitPercent = limit;
            Assert.Equal(expected, new NetworkCalculator(Reference()).Calculate(input).Checks[0].Status);
        }

        [Theory]
        // Ik1 ≈ 850 A: 3 × 100 A passes, 3 × 400 A fails.
        [InlineData(100.0, CheckStatus.Pass)]
        [InlineData(400.0, CheckStatus.Fail)]
        public void Fault_current_must_reach_the_protection_multiple_of_the_rating(double nominalA, CheckStatus expected)
        {
            var input = Line(20);
            input.NominalA = nominalA;
            var result = new NetworkCalculator(Reference()).Calculate(input);
            // The check is found by its limit text, which holds the rating in Russian number
            // format between "× " and " =", e.g. "× 100 =". 3 × 100 = 300 A is below about 850 A;
            // 3 × 400 = 1200 A is above.
            Assert.Equal(expected, result.Checks.Single(c => c.Limit.Contains("× " + nominalA.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("ru-RU")) + " =")).Status);
        }

        [Fact]
        public void Load_takes_the_largest_row_whole_and_the_others_by_participation()
        {
            var calc = new NetworkCalculator(Reference());
            var load = calc.Load(new[] { Public(10), Public(30) }, LoadMethodMessages.MethodP30);
            Assert.Equal(30 + 0.6 * 10, load.EveningKw, 9);
            // The total equals the evening figure of 36 kW.
            Assert.Equal(36, load.Kw, 9);
            // Growth scales the whole load when no consumer is outside the stages.
            Assert.Equal(36 * 1.1, calc.Load(new[] { Public(10), Public(30) }, LoadMethodMessages.MethodP30, 10).Kw, 9);
        }

        [Fact]
        public void Row_without_participation_coefficient_is_left_out_and_reported()
        {
            var rf = Reference();
            rf.ParticipationTable.Clear();
            var load = new NetworkCalculator(rf).Load(new[] { Public(10), Public(30) }, LoadMethodMessages.MethodP30);
            // Without a coefficient the 10 kW row is dropped, so only the largest row counts.
            Assert.Equal(30, load.Kw, 9);
            Assert.Single(load.Problems);
        }

        [Fact]
        public void Outdoor_lighting_adds_to_the_evening_term_only()
        {
            // 10 lamps of 0.1 kW give 1 kW.
            var lamps = new Consumer { Kind = ConsumerKind.Lighting, Count = 10, PowerKw = 0.1, CosPhi = 0.9 };
            var load = new NetworkCalculator(Reference()).Load(new[] { Public(20), lamps }, LoadMethodMessages.MethodP30);
            Assert.Equal(21, load.EveningKw, 9);
            Assert.Equal(20, load.DayKw, 9);
            Assert.Equal(1, load.LightingKw, 9);
        }

        [Fact]
        public void Bus_load_gives_transformer_loading_and_adds_existing_load_by_alpha()
        {
            var calc = new NetworkCalculator(Reference());
            var t = new TransformerInfo { Type = "ТМГ-100", SnKva = 100 };
            var bus = calc.BusLoad(t, new[] { new Consumer { Kind = ConsumerKind.Public, PowerKw = 80, CosPhi = 1 } }, true,
                LoadMethodMessages.MethodP30, 0, new ExistingLoad { Kw = 50, CosPhi = 1 }, 0.6);
            // Loading is taken on the bus with the existing load: 110 kVA on 100 kVA.
            Assert.Equal(110, bus.LoadingPercent.Value, 9);
            // A loading of 110 % is reported as Info, not Fail.
            Assert.Equal(CheckStatus.Info, bus.Check.Status);
            // The larger load whole, the smaller times alpha: 80 + 0.6 × 50.
            Assert.Equal(110, bus.BusKw, 9);
            // Without a transformer there is no rating to load, so the check has no data.
            Assert.Equal(CheckStatus.NoData, calc.BusLoad(null, new[] { Public(20) }, true, LoadMethodMessages.MethodP30, 0, null, null).Check.Status);
        }

        [Fact]
        public void Section_choice_takes_the_smallest_section_within_the_drop_limit()
        {
            // 40 kW over 2 × 200 m: ΔU = 10·R + 0.34 %, so R ≤ 0.466 Ω/km needs 70 mm² (50 mm² gives 6.3 %).
            var opt = new SectionOptimizer(new NetworkCalculator(Reference()), Reference());
            // The line starts at 16 mm² with 200 m spans and 40 kW at the end.
            var variants = opt.Variants(new[] { Line(40, 200, 16) }, new OptimizeOptions { MinSection = 16, LossLimitPercent = 5 });

            var standard = variants.Single(v => v.Mode == SectionChangeMode.Standard);
            Assert.True(standard.Feasible);
            Assert.Equal(new[] { 70 }, standard.DistinctSections);
            var combined = variants.Single(v => v.Mode == SectionChangeMode.Combined);
            Assert.True(combined.Feasible);
            // The combined variant must never need more conductor volume than the standard one,
            // allowing rounding of 1e-9.
            Assert.True(combined.VolumeDm3 <= standard.VolumeDm3 + 1e-9);
            // At a 1 % limit, even 70 mm² gives about 4.6 %, so the first variant is infeasible.
            Assert.False(opt.Variants(new[] { Line(40, 200, 16) }, new OptimizeOptions { MinSection = 16, LossLimitPercent = 1 })[0].Feasible);
        }

        [Fact]
        public void Without_transformer_data_the_protection_check_has_no_data()
        {
            var input = Line(20);
            input.Transformer = null;
            var result = new NetworkCalculator(Reference()).Calculate(input);
            // Without the transformer impedance, no segment gets a fault current.
            Assert.All(result.Segments, s => Assert.Null(s.Ik1A));
            // The no-data check is identified by its exact text.
            Assert.Contains(result.Checks, c => c.Status == CheckStatus.NoData && c.Value == "Nem értékelhető.");
        }

        [Fact]
        public void Consumers_without_service_in_a_separate_project_are_reported_with_an_estimated_load()
        {
            // Such a consumer cannot pass through the calculation here: it is copied through its text
            // form, whose hidden separators are blank. The row is added to a finished result instead,
            // and the verdict is composed again.
            var calc = new NetworkCalculator(Reference());
            var input = Line(20);
            var result = calc.Calculate(input);
            // Clearing the checks leaves only the recomposed ones, so Single below cannot match a
            // check left over from Calculate.
            result.Checks.Clear();
            result.WithoutService.Add(new ServiceResult { NodeName = "2", Count = 2, SeparateProject = true });
            result.ConsumersWithoutService = 2;
            // ComposeVerdict is private and builds the checks from the input and the result's
            // counts.
            typeof(NetworkCalculator).GetMethod("ComposeVerdict", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(calc, new object[] { input, result });
            // The value must carry the count of 2 set above.
            Assert.Equal("2 fogyasztó (bekötések nélkül) terhelése becsült értékkel szerepel: 2.", result.Checks.Single(c => c.Name == "Hiányos terhelési adat").Value);
        }

        [Fact]
        public void House_gets_the_first_layout_row_by_default()
        {
            var tables = new ReferenceTables();
            tables.StpRows.Add(new TableRow { Key = "A" });
            var house = tables.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1 });
            Assert.Equal("A", house.StpRow);
            // RowDefault marks that the row was taken by default, not chosen.
            Assert.True(house.RowDefault);
        }

        [Fact]
        public void Count_table_takes_a_column_value_inside_its_range_and_interpolates_between_columns()
        {
            var t = new CountTable();
            t.Columns.Add((1, null));
            // The column for 5 covers counts up to 10.
            t.Columns.Add((5, 10));
            t.Columns.Add((20, null));
            t.Rows["r"] = new[] { 1.0, 0.8, 0.5 };
            // A count of 7 falls inside 5–10, so the column value 0.8 is taken as is.
            Assert.Equal(0.8, t.Value("r", 7), 9);
            // A count of 15 interpolates from the range end 10 to 20: 0.8 + (5/10) × (0.5 − 0.8) =
            // 0.65. Starting from 5 instead would give 0.6.
            Assert.Equal(0.65, t.Value("r", 15), 9);
        }
    }
}
