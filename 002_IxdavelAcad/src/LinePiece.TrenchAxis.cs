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

public sealed partial class LinePiece
{
    /// <summary>
    /// The drawn line here is not where the cable lies: the piece runs in a shared trench off that
    /// trench's axis, so the cable is laid along the trench, not along this part of the polyline.
    /// </summary>
    public bool Phantom => Shared != null && !Shared.OnAxis;
}
