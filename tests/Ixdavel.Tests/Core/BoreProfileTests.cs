/*
 * Checks the static bore-profile rules: rejection of unusable input by Build, the bundle diameter
 * for a pipe count, and the bottom elevation proposed from ground points and obstacles. Each test
 * builds its own BoreInput, so nothing is shared between cases.
 */
using Ixdavel.Core.Kl;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Checks of a bore (HDD) profile: input rejections, bundle size, the bottom level the obstacles need.</summary>
    public class BoreProfileTests
    {
        [Theory]
        [InlineData(0, 2, 2, 300, 10, 10)]     // no length
        [InlineData(100, -1, 2, 300, 10, 10)]  // negative depth
        [InlineData(100, 2, 2, 0, 10, 10)]     // curved profile without a radius
        [InlineData(100, 2, 2, 300, 90, 10)]   // entry angle of 90°
        public void Build_rejects_impossible_input_without_an_axis(double length, double entry, double exit, double radius, double entryAngle, double exitAngle)
        {
            // Each data row breaks one field of an otherwise workable curved profile (100 m long,
            // 2 m depths, 300 m radius, 10° angles). The curved shape is what makes a zero radius
            // an error.
            var r = BoreProfile.Build(new BoreInput
            {
                LengthM = length, EntryDepthM = entry, ExitDepthM = exit, RadiusM = radius,
                EntryAngleDeg = entryAngle, ExitAngleDeg = exitAngle, Shape = BoreShapes.Curved,
            });
            // One error per row: a single bad value must not set off further errors, and no axis
            // is built.
            Assert.Single(r.Errors);
            Assert.False(r.Built);
        }

        [Theory]
        [InlineData(1, 110, 110)]
        [InlineData(3, 110, 237.02)]
        [InlineData(6, 110, 330)]
        public void Bundle_size_is_the_circle_enclosing_the_pipes(int pipes, double outer, double size)
        {
            // Compared to two decimals. Three pipes of 110 mm give 110 × (1 + 2/√3) ≈ 237.02, and
            // six give 3 × 110 = 330.
            Assert.Equal(size, BoreProfile.BundleSizeMm(pipes, outer).Value, 2);
        }

        [Fact]
        public void Bundle_size_is_unknown_past_seven_pipes()
        {
            Assert.Null(BoreProfile.BundleSizeMm(8, 110));
        }

        [Fact]
        public void Suggested_bottom_clears_the_deepest_known_obstacle_by_its_clearance_and_half_the_bundle()
        {
            var input = new BoreInput { LengthM = 100, EntryDepthM = 2, ExitDepthM = 3, BundleMm = 200 };
            input.Ground.Add(new GroundPoint { StationM = 0, ElevM = 10 });
            input.Ground.Add(new GroundPoint { StationM = 100, ElevM = 10 });
            input.Obstacles.Add(new ProfileObstacle { StationM = 50, Value = 4, ClearanceM = 1, Name = "газопровод" });
            // This obstacle is deeper (9 m) but unknown, so it must not move the bottom. The basis
            // still names the known pipeline.
            input.Obstacles.Add(new ProfileObstacle { StationM = 60, Value = 9, ClearanceM = 1, Name = "неизвестно", Known = false });

            var elev = BoreProfile.SuggestBottomElev(input, out var basis);

            // Top of the pipeline at 10 − 4 = 6 m, minus 1 m clearance and 0.1 m half bundle.
            Assert.Equal(4.9, elev.Value, 6);
            Assert.Equal("газопровод", basis);
        }

        [Fact]
        public void Suggested_bottom_is_none_without_known_obstacles()
        {
            var input = new BoreInput { LengthM = 100, EntryDepthM = 2, ExitDepthM = 3 };
            // With no obstacles there is nothing to clear, so no elevation is proposed and the
            // basis is ignored.
            Assert.Null(BoreProfile.SuggestBottomElev(input, out _));
        }
    }
}
