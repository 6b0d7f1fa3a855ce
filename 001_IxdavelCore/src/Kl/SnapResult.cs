/*
 * Tallies of moved, inserted and removed points, the largest shift, and vertices each paired with
 * an OldT value.
 */
using System.Collections.Generic;
namespace Ixdavel.Core.Kl;
public sealed class SnapResult {
    public int Moved { get; set; }
    public int Inserted { get; set; }
    public int Removed { get; set; }
    public double MaxShiftM { get; set; }
    public List<(RoutePoint P, double OldT)> Verts { get; set; } = new();
}
