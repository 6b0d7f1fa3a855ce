/*
 * Runs NZ_KL_POLY on two plain polylines, answering its selection prompt with "all". It then
 * checks that CableLayout.ReadLine finds a cable-line record on each of them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>The cable-line polyline command, run on plain polylines.</summary>
[Collection(nameof(ConsoleCollection))]
public class KlPolyCommandTests
{
    [Fact]
    public void KlPoly_TurnsPlainPolylinesIntoCableLines()
    {
        var db = new Database(true, false);
        var a = AddPolyline(db, new Point2d(0, 0), new Point2d(10, 0));
        var b = AddPolyline(db, new Point2d(0, 5), new Point2d(10, 5));

        // With "all", both polylines are taken, not only the first.
        CommandRun.Run(db, "NZ_KL_POLY", "all");

        using var tr = db.TransactionManager.StartTransaction();
        Assert.NotNull(CableLayout.ReadLine(tr, a));
        Assert.NotNull(CableLayout.ReadLine(tr, b));
    }

    /// <summary>
    /// Commits in its own transaction so the polylines exist in the drawing before the command
    /// runs.
    /// </summary>
    static ObjectId AddPolyline(Database db, Point2d from, Point2d to)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline();
        pl.AddVertexAt(0, from, 0, 0, 0);
        pl.AddVertexAt(1, to, 0, 0, 0);
        var id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        tr.Commit();
        return id;
    }
}
