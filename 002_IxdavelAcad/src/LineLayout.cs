using System.Collections.Generic;

namespace Ixdavel.Acad;

/// <summary>Раскладка одной линии: точки трассы, прокладка, общие с траншеями участки и куски.</summary>
public sealed class LineLayout
{
    /// <summary>
    /// Must be set before use; left null after construction.
    /// </summary>
    public KlLineRecord Line { get; set; } = null!;
    public List<Ixdavel.Core.Kl.RoutePoint> Points { get; } = new();
    public List<Ixdavel.Core.Kl.LayingSpan> Laying { get; set; } = new();

    public List<SharedSpan> Shared { get; } = new();

    public double LengthM { get; set; }

    public List<LinePiece> Pieces { get; } = new();

    /// <summary>Point of the route at the given metre.</summary>
    public Ixdavel.Core.Kl.RoutePoint At(double m) => Ixdavel.Core.Kl.RouteGeometry.PointAt(Points, m);
}
