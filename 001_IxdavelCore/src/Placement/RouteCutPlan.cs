using System.Collections.Generic;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// A hole cut into a planned route: the two pieces on either side of it and where it lies.
    /// </summary>
    public sealed class RouteCutPlan
    {
        /// <summary>Points of the piece before the hole.</summary>
        public List<Pt> First { get; } = new List<Pt>();

        /// <summary>Points of the piece after the hole.</summary>
        public List<Pt> Second { get; } = new List<Pt>();

        /// <summary>Start of the hole along the axis run.</summary>
        public double HoleFrom { get; set; }

        /// <summary>End of the hole along the axis run.</summary>
        public double HoleTo { get; set; }

        /// <summary>Edge before the hole, or -1 where there is none.</summary>
        public int EdgeBefore { get; set; } = -1;

        /// <summary>Edge after the hole, or -1 where there is none.</summary>
        public int EdgeAfter { get; set; } = -1;

        public string OnlyRevert { get; set; }
    }
}
