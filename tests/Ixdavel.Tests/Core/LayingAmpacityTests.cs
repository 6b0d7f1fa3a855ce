/*
 * Tests for two things: how laying marks along a cable line resolve into spans, and how a loaded
 * ampacity table plus correction norms give a cable's permissible current. Each ampacity test
 * writes the inline JSON table to a temporary file and loads it with Ampacity1kV.Load. It then
 * calls Calculate for one request, or Line for several stretches, with KlNorms supplying the
 * factors by cable count and by soil. Results are compared as span tuples, or as amperes to six
 * decimal places.
 */
using System.IO;
using System.Linq;
using Ixdavel.Core.Kl;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Laying spans of a line and the permissible current with its corrections.</summary>
    public class LayingAmpacityTests
    {
        [Fact]
        public void Resolve_covers_the_line_clamps_reversed_marks_and_lets_the_later_mark_win()
        {
            // The line is 100 m long. The first mark runs backwards from 120 to 80, so it is
            // clamped and turned into 80–100. The air mark 10–50 is partly overwritten by the
            // later pipe marks 30–40 and 40–50. Those two pipe pieces end up as one span, 30–50.
            // Every stretch no mark covers comes back as Ground.
            var spans = LayingSpan.Resolve(100, new[]
            {
                new LayingSpan { FromM = 120, ToM = 80, Kind = LayingKinds.Pipe },
                new LayingSpan { FromM = 10, ToM = 50, Kind = LayingKinds.Air },
                new LayingSpan { FromM = 30, ToM = 40, Kind = LayingKinds.Pipe },
                new LayingSpan { FromM = 40, ToM = 50, Kind = LayingKinds.Pipe },
            });

            // The expected spans run from 0 to 100 with no gap or overlap, so Resolve must tile
            // the whole line.
            Assert.Equal(new[]
            {
                (0.0, 10.0, LayingKinds.Ground), (10.0, 30.0, LayingKinds.Air), (30.0, 50.0, LayingKinds.Pipe),
                (50.0, 80.0, LayingKinds.Ground), (80.0, 100.0, LayingKinds.Pipe),
            }, spans.Select(s => (s.FromM, s.ToM, s.Kind)));
        }

        [Fact]
        public void Resolve_keeps_bundles_of_different_counts_apart()
        {
            // The two touching spans have the same kind and differ only in BundleCount. Getting
            // two spans back shows the count keeps them from being merged.
            var spans = LayingSpan.Resolve(60, new[]
            {
                new LayingSpan { FromM = 0, ToM = 30, Kind = LayingKinds.Bundle, BundleCount = 2 },
                new LayingSpan { FromM = 30, ToM = 60, Kind = LayingKinds.Bundle, BundleCount = 3 },
            });
            Assert.Equal(2, spans.Count);
        }

        /// <summary>
        /// Holds one section row, 95 mm², in one column set. The cases below read 200 A in air and
        /// 250 A in earth from it. The only bundle range covers 2 to 3 pipes with factor 0.8.
        /// </summary>
        const string Table = @"{
  ""r20"": { ""медные"": { ""95"": 0.193 }, ""алюминиевые"": { ""95"": 0.32 } },
  ""xReactance"": { ""k"": 0.06 },
  ""pue1kV"": { ""conductorC"": 80, ""airC"": 25, ""groundC"": 15, ""cols"": {}, ""fourCoreAl"": { ""k"": 0.92 } },
  ""gost50270"": { ""cols"": { ""медные|ПвПнг"": { ""имя"": ""табл. 1"", ""conductorC"": 90, ""rows"": [ [95, 300, 320, 200, 250] ] } },
                 ""neutralSection"": { ""k"": 0.93 } },
  ""collector"": { ""pipeToEarth"": {}, ""mixedCollectorDriverMinWholeM"": { ""тороМ"": 10 }, ""pipeReserve"": {},
                 ""bundleOfPipes"": { ""multi"": { ""multi"": [ { ""fromCount"": 2, ""toCount"": 3, ""k"": 0.8 } ], ""singleCore"": [] },
                                      ""singleLayer"": { ""singleLayer"": [] } } }
}";

        /// <summary>
        /// Ampacity1kV.Load takes a path, so the table goes through a temp file. The finally block
        /// deletes it even when Load throws.
        /// </summary>
        static Ampacity1kV Load()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, Table);
            try { return Ampacity1kV.Load(path); }
            finally { File.Delete(path); }
        }

        static KlNorms Norms()
        {
            // The counts 1, 2 and 3 line up with the factors 1.0, 0.9 and 0.85 in the row keyed
            // 100. That key matches the requests' ClearMm of 100.
            var n = new KlNorms { AmpacityCounts = new[] { 1, 2, 3 } };
            n.AmpacityByCount.Add((100, new[] { 1.0, 0.9, 0.85 }));
            n.AmpacityBySoil.Add(("песок", 0, 1.05));
            return n;
        }

        /// <summary>
        /// Only the laying kind, the nearby count, the soil and the bundle count vary. Section 95
        /// is the one row the table holds.
        /// </summary>
        static AmpacityRequest Request(string laying, int nearby = 1, string soil = "", int bundle = 1) => new AmpacityRequest
        {
            Material = "медные", Xlpe = true, Cores = 4, ReducedNeutral = true, SectionMm2 = 95,
            Laying = laying, NearbyCount = nearby, ClearMm = 100, Soil = soil, BundleCount = bundle,
        };

        /// <summary>
        /// Worked values: 250 × 0.9 × 1.05 = 236.25. Five cables take the three-cable factor: 250 ×
        /// 0.85 = 212.5. In air: 200 × √(75/65) ≈ 214.834. A bundle: 200 × 0.8 = 160.
        /// </summary>
        [Theory]
        // In earth: table 250 A, two cables side by side 0.9, sand 1.05.
        [InlineData(LayingKinds.Ground, 2, "песок", 1, 236.25)]
        // More cables than the table lists take its last column.
        [InlineData(LayingKinds.Ground, 5, "", 1, 212.5)]
        // In air: table 200 A corrected from 25 °C air to 15 °C: sqrt((90-15)/(90-25)).
        [InlineData(LayingKinds.Air, 1, "", 1, 214.83446221182986)]
        // A bundle of three pipes: the in-air column times 0.8, no temperature correction.
        [InlineData(LayingKinds.Bundle, 1, "", 3, 160)]
        public void Allowed_current_is_the_table_value_times_its_corrections(string laying, int nearby, string soil, int bundle, double allowed)
        {
            var a = Load().Calculate(Request(laying, nearby, soil, bundle), Norms());
            Assert.Null(a.NoData);
            Assert.Equal(allowed, a.AllowedA.Value, 6);
        }

        [Fact]
        public void Missing_correction_or_section_gives_no_data_instead_of_a_current()
        {
            var amp = Load();
            // Four pipes: no bundle row takes them.
            Assert.NotNull(amp.Calculate(Request(LayingKinds.Bundle, bundle: 4), Norms()).NoData);
            // A 120 mm² section has no row in the table. The result must carry a NoData message
            // and leave AllowedA null, not zero.
            var odd = Request(LayingKinds.Ground);
            odd.SectionMm2 = 120;
            var a = amp.Calculate(odd, Norms());
            Assert.NotNull(a.NoData);
            Assert.Null(a.AllowedA);
        }

        [Theory]
        // A 5 m low stretch is under the 10 m threshold: the long run at 250 A limits the line.
        [InlineData(5, 250, 100)]
        // A 20 m low stretch is a run of its own and limits it.
        [InlineData(20, 160, 20)]
        public void Line_is_limited_by_the_lowest_run_longer_than_the_threshold(double lowTo, double allowed, double worstTo)
        {
            // The pipe stretch carries 160 A (200 × 0.8) and the earth stretch 250 A. In the 5 m
            // case the worst result is the earth run ending at 100 m. In the 20 m case it is the
            // pipe run ending at 20 m.
            var stretches = new[]
            {
                new LayingCondition { FromM = 0, ToM = lowTo, Where = "в трубах", Request = Request(LayingKinds.Bundle, bundle: 3) },
                new LayingCondition { FromM = lowTo, ToM = 100, Where = "в земле", Request = Request(LayingKinds.Ground) },
            };
            var l = Load().Line(stretches, Norms());
            Assert.Equal(allowed, l.Worst.AllowedA.Value, 6);
            Assert.Equal(worstTo, l.WorstAt.ToM, 6);
        }
    }
}
