using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

/// <summary>Scheme tables drawn into a drawing space.</summary>
public static class SchTable
{
    /// <summary>
    /// Draws a document as one table object (laid out as <see cref="Tables.FromDoc"/> lays it out)
    /// into the space, under everything the space already holds: its upper left corner goes four
    /// text heights below the lowest object, at the left edge of the objects; into an empty space
    /// it goes at the origin. Returns the table's id.
    /// </summary>
    public static ObjectId Draw(Transaction tr, ObjectId spaceId, DocTable doc, double textHeightM)
    {
        var space = (BlockTableRecord)tr.GetObject(spaceId, OpenMode.ForWrite);
        Database db = space.Database;
        double h = ProjectSettings.Load(db).ToUnits(textHeightM);
        Extents3d? used = null;
        foreach (ObjectId id in space)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity e || e.Bounds is not Extents3d b)
            {
                continue;
            }
            if (used is Extents3d u)
            {
                u.AddExtents(b);
                used = u;
            }
            else
            {
                used = b;
            }
        }
        Table table = Tables.FromDoc(db, doc);
        table.Position = used is Extents3d box ? new Point3d(box.MinPoint.X, box.MinPoint.Y - 4 * h, 0) : Point3d.Origin;
        ObjectId tableId = space.AppendEntity(table);
        tr.AddNewlyCreatedDBObject(table, true);
        return tableId;
    }
}
