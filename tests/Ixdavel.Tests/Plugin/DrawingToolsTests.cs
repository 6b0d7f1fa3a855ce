/*
 * Exercises drawing helpers on objects made in each test: the points of an elliptical kerb arc,
 * the coordinate table built from a polyline, the splitting of a wide document table into parts,
 * and the general-facts snapshot cache. The cache test calls the private Snapshot method by
 * reflection.
 */
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Drawing helpers of the plug-in (kerb outlines, coordinate and document tables, the
/// general facts' cache), run on a drawing made here.</summary>
[Collection(nameof(ConsoleCollection))]
public class DrawingToolsTests
{
    [Fact]
    public void KerbPoints_OfAnEllipticalArc_EndAtItsEndPoint()
    {
        // The major radius is 10 along X with ratio 0.5, running from parameter 0 to 2.5 radians.
        // The arc is therefore open, and its end differs from its start.
        var arc = new Ellipse(Point3d.Origin, Vector3d.ZAxis, new Vector3d(10, 0, 0), 0.5, 0, 2.5);

        var pts = Kerbs.PointsOf(arc);

        Assert.True(pts[^1].GetDistanceTo(new Point2d(arc.EndPoint.X, arc.EndPoint.Y)) < 1e-6);
    }

    [Fact]
    public void CoordinateTable_WritesGeodeticYUnderYAndXUnderX()
    {
        var db = new Database(true, false);
        ObjectId id;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            var pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(100, 200), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(130, 240), 0, 0, 0);
            id = ms.AppendEntity(pl);
            tr.AddNewlyCreatedDBObject(pl, true);
            tr.Commit();
        }

        DocTable table;
        using (var tr = db.TransactionManager.StartTransaction())
            table = Geo.Table(db, tr, new ProjectSettings(), new[] { id }, out _);

        // Geodetic X is the drawing's Y and geodetic Y the drawing's X.
        Assert.Equal(("Y, м", "X, м"), (table.Head[2], table.Head[3]));
        // Only the first vertex, (100, 200), is checked.
        Assert.Equal(("100", "200"), (table.Rows[0][2], table.Rows[0][3]));
    }

    [Fact]
    public void SplitTable_KeepsASectionRowShorterThanTheColumns()
    {
        // The section row has one cell while the head has five.
        var table = new DocTable
        {
            Head = ["№", "a", "b", "c", "Итого"],
            Widths = [10, 20, 20, 20, 15],
            ColumnSplit = (1, 1, 2),
            Rows = [["Раздел 1"], ["1", "a1", "b1", "c1", "6"]],
            Sections = [0],
        };

        var parts = table.Parts();

        Assert.Equal(2, parts.Count);
        Assert.All(parts, p => Assert.Equal(["Раздел 1"], p.Rows[0]));
        // The second part's data row keeps the "№" and "Итого" cells beside "c1".
        Assert.Equal(["1", "c1", "6"], parts[1].Rows[1]);
    }

    [Fact]
    public void GeneralFacts_OfADrawingOpenedWhereAClosedOneWas_FollowItsEdits()
    {
        var snapshot = typeof(GeneralFacts).GetMethod("Snapshot", BindingFlags.NonPublic | BindingFlags.Static);
        var closed = new Database(true, false);
        snapshot.Invoke(null, [closed]);
        closed.Dispose();
        var db = new Database(true, false);
        // The new drawing reuses the disposed one's native address, as asserted, so the snapshot
        // must follow edits rather than the address alone.
        Assert.Equal(closed.UnmanagedObject, db.UnmanagedObject);
        var before = snapshot.Invoke(null, [db]);

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            var line = new Line(Point3d.Origin, new Point3d(10, 0, 0));
            ms.AppendEntity(line);
            tr.AddNewlyCreatedDBObject(line, true);
            tr.Commit();
        }

        // After the line is added, Snapshot returns a different object from the one taken before.
        Assert.NotSame(before, snapshot.Invoke(null, [db]));
    }
}
