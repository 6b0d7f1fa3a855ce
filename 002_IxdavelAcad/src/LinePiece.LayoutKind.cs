using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

/// <summary>How a piece of a line's route is laid, as the cable journal groups it.</summary>
public enum LayoutKind
{
    /// <summary>Any other laying (pipe, closed pipe, bundle, or earth inside a shared trench).</summary>
    None,
    /// <summary>Laid along the floor inside a building.</summary>
    Walkable,
    /// <summary>Laid openly through the air.</summary>
    Sidedrop,
    /// <summary>Laid in earth outside any shared trench.</summary>
    Flat,
}

public sealed partial class LinePiece
{
    /// <summary>The piece's laying kind as the journal groups it.</summary>
    public LayoutKind Kind => LayingKinds.Normalize(Laying.Kind) switch
    {
        LayingKinds.Floor => LayoutKind.Walkable,
        LayingKinds.Air => LayoutKind.Sidedrop,
        LayingKinds.Ground when Shared == null => LayoutKind.Flat,
        _ => LayoutKind.None,
    };
}

public sealed partial class KlLineRecord
{
    /// <summary>Phases the line carries: 1 when its lighting data is single-phase, else 3.</summary>
    public int Phases => PoleLayout.Data(this).ThreePhase ? 3 : 1;
}
