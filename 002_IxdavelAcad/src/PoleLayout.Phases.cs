namespace Ixdavel.Acad;

public static partial class PoleLayout
{
    /// <summary>The three phase values a lighting pole stores, in rotation order A, B, C.</summary>
    public static string PhaseA => PhaseL1;

    public static string PhaseB => PhaseL2;

    public static string PhaseC => PhaseL3;
}
