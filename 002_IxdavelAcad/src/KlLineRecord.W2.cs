namespace Ixdavel.Acad;

public sealed partial class LinePiece
{
    /// <summary>The piece runs on the axis of a shared trench.</summary>
    public bool Centre => Shared != null && Shared.OnAxis;
}
