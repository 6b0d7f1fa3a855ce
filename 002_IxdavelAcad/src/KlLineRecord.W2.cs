namespace Ixdavel.Acad;

public sealed partial class LinePiece
{
    /// <summary>The piece runs on the axis of a shared trench.</summary>
    public bool Centre => Shared != null && Shared.OnAxis;
}

public sealed partial class LinePiece
{
    /// <summary>
    /// The piece runs in a box-like channel: laid along the floor (inside a building), where the
    /// cable goes in a box or tray and not in earth, a pipe or the air.
    /// </summary>
    public bool BoxLike => Laying.Kind == Ixdavel.Core.Kl.LayingKinds.Floor;
}
