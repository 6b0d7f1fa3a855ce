using System;
using System.Linq;

namespace Ixdavel.Acad;

/// <summary>Derived profile numbers: lowest ground and the end-box bottom elevation.</summary>
public static class KlProfileNumbers
{
    /// <summary>Lowest ground elevation from station 0 to lengthM, both ends included.</summary>
    public static double LowGround(ProfileData p, double lengthM)
    {
        // Ground at both ends is read through GroundAt, so the ends count even without a point
        // exactly there.
        double low = Math.Min(Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, 0), Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, lengthM));
        // Points outside 0..lengthM are ignored; end points were already counted.
        foreach (var g in p.Ground.Where(g => g.StationM > 0 && g.StationM < lengthM)) low = Math.Min(low, g.ElevM);
        return low;
    }

    /// <summary>The profile end-box bottom elevation: the explicit elevation unless it is set by depth;
    /// then the depth under the lowest ground (low ground - depth).</summary>
    public static double? BottomElev(ProfileData p, double lengthM)
    {
        if (!p.BottomByDepth) return p.BottomElevM;
        // No depth set gives no bottom rather than a guess.
        if (p.BottomDepthM is not { } d) return null;
        // Example: lowest ground 102.5 and depth 3.0 give 99.5.
        return LowGround(p, lengthM) - d;
    }
}
