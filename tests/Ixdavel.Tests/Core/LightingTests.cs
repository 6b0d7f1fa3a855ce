/*
 * Tests for the lighting calculations and the pole catalogue rules. RoadLighting gives point
 * illuminance from a luminaire and its placements, and samples an outline into cells. NormCheck
 * and EnReference compare the mean and the max-to-mean ratio against limits. PoleCatalogRules and
 * PoleSeries order inlet panels, find pole sizes, build marks and count lamp places. Even() builds
 * a luminaire whose intensity is the same in every direction, so the expected lux follow from
 * distance and cosine alone.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Lamp calculations: illuminance from a luminaire, a lit area against its norm; pole catalogue choices.</summary>
    public class LightingTests
    {
        /// <summary>A luminaire of 100 cd per 1000 lm in every direction, with a 1000 lm lamp.</summary>
        static Photometry Even()
        {
            // There is one stored C plane and three gamma angles, all at 100. Intensity is
            // therefore 100 whatever angle is looked up. The Intensity array shape [1, 3] matches
            // StoredC and Gamma.
            var p = new Photometry
            {
                Isym = 1, Mc = 1, Ng = 3,
                StoredC = new[] { 0.0 }, Gamma = new[] { 0.0, 90.0, 180.0 },
                Intensity = new double[1, 3] { { 100, 100, 100 } },
            };
            // One 1000 lm lamp scales the 100 cd per 1000 lm to 100 cd.
            p.Lamps.Add(new LampSet { Count = 1, FluxLm = 1000, PowerW = 10 });
            return p;
        }

        /// <summary>
        /// At x = 10 the lamp is 10 m up and 10 m aside. The squared distance is 200 and the cosine
        /// is about 0.7071, so 100 × 0.7071 / 200 ≈ 0.35355 lx.
        /// </summary>
        [Theory]
        // Straight below at 10 m: 100 cd / 100 m².
        [InlineData(0, 1.0)]
        // 10 m aside: 100 cd · cos 45° / 200 m².
        [InlineData(10, 0.35355339059327373)]
        public void Horizontal_illuminance_is_intensity_times_cosine_over_distance_squared(double x, double lux)
        {
            var lamp = new LampPlace { X = 0, Y = 0, Z = 10 };
            Assert.Equal(lux, RoadLighting.Horizontal(Even(), new[] { lamp }, x, 0, 0, 90), 9);
        }

        [Fact]
        public void A_lamp_below_the_point_gives_no_light()
        {
            // The lamp at Z = -1 is below the point at height 0, so Horizontal returns exactly
            // zero.
            var lamp = new LampPlace { X = 0, Y = 0, Z = -1 };
            Assert.Equal(0, RoadLighting.Horizontal(Even(), new[] { lamp }, 0, 0, 0, 90));
        }

        [Fact]
        public void Evaluate_samples_cell_centres_inside_the_outline_and_applies_the_maintenance_factor()
        {
            // The 2 × 2 square at cell size 1 gives four cells, with centres at (±0.5, ±0.5). All
            // four are the same distance from the lamp overhead. So every point gets the same lux
            // and U0 comes out as 1.
            var outline = new List<(double X, double Y)> { (-1, -1), (1, -1), (1, 1), (-1, 1) };
            var lamps = new[] { new LampPlace { X = 0, Y = 0, Z = 10 } };

            var plain = RoadLighting.Evaluate(Even(), lamps, outline, 1);
            var kept = RoadLighting.Evaluate(Even(), lamps, outline, 1, 0.8);

            Assert.Equal(4, plain.Points.Count);
            Assert.Equal(4, plain.AreaM2, 9);
            // The averages differ by exactly the factor 0.8: dividing plain by 0.8 gives kept.
            Assert.Equal(plain.EAvg / 0.8, kept.EAvg, 9);
            Assert.Equal(1.0, plain.U0, 9);
        }

        [Fact]
        public void Evaluate_of_a_degenerate_outline_is_empty()
        {
            // Two points enclose no area, so no cell centre falls inside. The result has no
            // points, and U0 is 0, not undefined.
            var r = RoadLighting.Evaluate(Even(), new[] { new LampPlace { Z = 10 } }, new List<(double X, double Y)> { (0, 0), (1, 0) }, 1);
            Assert.Empty(r.Points);
            Assert.Equal(0, r.U0);
        }

        [Theory]
        [InlineData(10, 30, true, true)]
        [InlineData(9, 18, false, true)]
        [InlineData(10, 40, true, false)]
        public void Norm_check_compares_the_mean_and_the_max_to_mean_ratio(double eAvg, double eMax, bool avgOk, bool ratioOk)
        {
            var rf = new EnReference();
            // The one range row allows a max-to-mean ratio of 3 for a mean of 10. Worked cases:
            // 30/10 = 3 passes and 10 meets the norm. 18/9 = 2 passes but 9 is below 10. 40/10 = 4
            // fails.
            rf.MaxToAvg.Add((null, 5, 20, null, 3));
            var norm = new LightNorm { Key = "B", EAvgLx = 10 };

            var v = NormCheck.Check(rf, norm, eAvg, eMax);

            Assert.Equal(avgOk, v.AvgOk);
            Assert.Equal(ratioOk, v.MaxToAvgOk);
            Assert.Equal(avgOk && ratioOk, v.Ok);
        }

        [Fact]
        public void Max_to_avg_limit_takes_the_first_range_that_matches()
        {
            var rf = new EnReference();
            rf.MaxToAvg.Add((20, null, null, null, 2));
            rf.MaxToAvg.Add((null, 10, 20, null, 3));
            rf.MaxToAvg.Add((null, null, null, 10, 5));
            // 30 matches the first row. 20 does not match it and falls to the second row. 4 falls
            // through to the third. A reference with no rows returns null.
            Assert.Equal(2, rf.MaxToAvgLimit(30));
            Assert.Equal(3, rf.MaxToAvgLimit(20));
            Assert.Equal(5, rf.MaxToAvgLimit(4));
            Assert.Null(new EnReference().MaxToAvgLimit(4));
        }

        [Fact]
        public void Inlet_panels_that_do_not_take_the_cable_or_the_pole_are_listed_after_the_fitting_ones_with_the_reasons()
        {
            var rf = new EnReference();
            // The request is 5 cores of 25 mm² on a pole with a 133 mm bottom. "small" fails both
            // the core count and the section, so its remark holds two reasons joined by "; ".
            // "big" fits and is listed first, even though it was added second.
            rf.Panels.Add(new InletPanel { Mark = "small", CableMaxCores = 4, CableMaxMm2 = 16 });
            rf.Panels.Add(new InletPanel { Mark = "big", CableMaxCores = 5, CableMaxMm2 = 35, BottomDiameterMinMm = 100 });
            var series = new PoleSeries { Key = "s" };
            var size = new PoleSize { HeightM = 8, BottomDiameterMm = 133, WallMm = "4" };

            var choices = PoleCatalogRules.Panels(rf, series, size, 5, 25);

            Assert.Equal(new[] { "big", "small" }, choices.Select(c => c.Item.Mark));
            Assert.True(choices[0].Fits);
            Assert.Equal(2, choices[1].Remark.Split("; ").Length);
        }

        [Fact]
        public void Pole_series_finds_its_size_by_height_and_builds_its_mark()
        {
            var series = new PoleSeries { Designation = "ОГК" };
            series.Sizes.Add(new PoleSize { HeightM = 8 });
            series.Sizes.Add(new PoleSize { HeightM = 10, Mark = "ОГК-10-Ф" });

            // The 8 m size has no Mark, so MarkOf builds one from the designation and the height.
            // The 10 m size's own Mark is returned as it is. A height with no size gives null.
            Assert.Equal("ОГК-8", series.MarkOf(series.Size(8)));
            Assert.Equal("ОГК-10-Ф", series.MarkOf(series.Size(10)));
            Assert.Null(series.Size(9));
            // A bracket of two arms gives two lamp places; a built-in bracket one.
            Assert.Equal(2, PoleCatalogRules.LampPlaces(series, new Bracket { Arms = 2 }));
            series.BuiltinLuminaire = "встроенный";
            Assert.Equal(1, PoleCatalogRules.LampPlaces(series, new Bracket { Arms = 2 }));
        }
    }
}
