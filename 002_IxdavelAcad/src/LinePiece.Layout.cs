using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public sealed partial class LinePiece
{
    /// <summary>The layout of the line the piece belongs to; its stations are along that line.</summary>
    public LineLayout Layout { get; set; }

    /// <summary>Point of the line at the piece's start station (the origin while no layout is set).</summary>
    public RoutePoint P0 => Layout?.At(FromM) ?? default;

    /// <summary>Point of the line at the piece's end station (the origin while no layout is set).</summary>
    public RoutePoint P1 => Layout?.At(ToM) ?? default;

    /// <summary>Elevation of the piece: pieces lie in the drawing plane.</summary>
    public double Elevation => 0;

    /// <summary>
    /// Where the piece's name comes from: the shared trench it runs in, else its own line (null
    /// while no layout is set).
    /// </summary>
    public string NameSrc => Shared?.Trench.Name ?? Layout?.Line.Name;
}
