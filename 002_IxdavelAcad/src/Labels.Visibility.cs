using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>A label block that has no extents of its own cannot be seen on the sheet.</summary>
    public static bool Unseenable(Transaction tr, BlockReference br) => BlockExtents(tr, br) == null;
}
