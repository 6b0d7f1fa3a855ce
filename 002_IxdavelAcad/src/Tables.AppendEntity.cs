using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// <summary>
/// Drawing-table helpers. This part holds what the trench section drawing (KlSection) calls;
/// the rest of the class is written in further partial files.
/// </summary>
public static partial class Tables
{
    /// <summary>Appends the entity to the space with its colour ByLayer and returns its id.</summary>
    public static ObjectId AppendEntityByLayer(Database db, Transaction tr, BlockTableRecord space, Entity e)
    {
        e.ColorIndex = 256;
        var id = space.AppendEntity(e);
        tr.AddNewlyCreatedDBObject(e, true);
        return id;
    }
}
