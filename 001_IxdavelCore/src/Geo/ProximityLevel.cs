namespace Ixdavel.Core.Geo
{
    /// <summary>
    /// How a proximity breaks the norm: below the norm but within the reduced distance allowed
    /// under conditions, or a violation (also read as a bad place).
    /// </summary>
    public enum ProximityLevel
    {
        Reduced,
        Violation,
        Bad = Violation,
    }
}
