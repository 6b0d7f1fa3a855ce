using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// Axis distance between two parallel trenches: the larger of what the cable gap and
    /// what the wall gap require.
    /// </summary>
    public static class PairSpacing
    {
        /// <param name="pairs">For each pair: (width of its ditch at the tape, sum of the diameters of its two cables).</param>
        public static double AxisM(double cableGapM, double wallGapM,
            double topWidthAmm, double topWidthBmm,
            IEnumerable<(double WidthAmm, double DiametersMm)> pairs)
        {
            // Each pair lowers the cable requirement by its ditch width plus diameters; with no
            // pairs the bare cable gap is used.
            var byCable = pairs.Select(p => cableGapM - (p.WidthAmm + p.DiametersMm) / 1000.0)
                .DefaultIfEmpty(cableGapM).Max();
            // Half of each top width, converted from mm to m, is the distance from axis to wall.
            var byWall = (topWidthAmm + topWidthBmm) / 2000.0 + wallGapM;
            return Math.Max(byCable, byWall);
        }

        /// <summary>Clear gap between the walls of the two trenches at the given axis spacing.</summary>
        public static double WallGapM(double axisM, double topWidthAmm, double topWidthBmm)
            => axisM - (topWidthAmm + topWidthBmm) / 2000.0;
    }
}
