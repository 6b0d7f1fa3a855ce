using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

/// <summary>Drawing-table helpers: the part the one-line scheme (EkScheme) calls.</summary>
public static partial class Tables
{
    /// <summary>
    /// Puts a built table into the current space with its top-left corner at <paramref name="at"/>,
    /// on the text style of the drawings, and returns its id.
    /// </summary>
    public static ObjectId Insert(Database db, Transaction tr, Table table, Point3d at, ProjectSettings s)
    {
        table.Position = at;
        var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
        return AppendEntityByLayer(db, tr, space, table);
    }
}
