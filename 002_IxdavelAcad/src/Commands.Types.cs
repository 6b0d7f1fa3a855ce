/*
 * Declares three enums nested in the partial Commands class, each numbered explicitly from zero.
 */
namespace Ixdavel.Acad;

public partial class Commands
{
    internal enum PlacementOutcome
    {
        Made = 0,
        Skipped = 1,
        Locked = 2,
    }

    internal enum RouteKind
    {
        None = 0,
        Air = 1,
        Cable = 2,
    }

    /// <summary>
    /// Private, so only Commands members can name it.
    /// </summary>
    private enum KerbMode
    {
        Pick = 0,
        Draw = 1,
        Layer = 2,
        Part = 3,
    }
}
