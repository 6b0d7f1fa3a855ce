/*
 * Tests PropertyHost, a registry that finds a provider by its predicate on an object id, builds
 * property rows from it, follows chains of replaced ids and keeps only the rows common to a
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Obvovio.Acad;
using Xunit;

namespace Ixdavel.Tests;

public class PropertyHostTests
{
    /// <summary>
    /// Commits the new lines, so the returned ids refer to entities that exist in the database.
    /// </summary>
    static ObjectId[] Lines(int n)
    {
        var db = new Database(true, true);
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var ids = Enumerable.Range(0, n).Select(i =>
        {
            var l = new Line(new Point3d(i, 0, 0), new Point3d(i, 1, 0));
            var id = ms.AppendEntity(l);
            tr.AddNewlyCreatedDBObject(l, true);
            return id;
        }).ToArray();
        tr.Commit();
        return ids;
    }

    /// <summary>
    /// One property row: a caption and a value.
    /// </summary>
    static Dictionary<string, object> Row(string caption, object value) => new() { ["caption"] = caption, ["value"] = value };

    [Fact]
    public void Cards_FollowReplacedObjectsAndShareOnlyCommonRows()
    {
        var ids = Lines(4);
        var (a, b, c, d) = (ids[0], ids[1], ids[2], ids[3]);
        PropertyHost.Register("test", "ab", id => id == a || id == b,
            id => id == a ? new() { Row("Длина", 1), Row("Марка", "x") } : new() { Row("Длина", 2) });
        // This provider also accepts a, but a still maps to "ab", so the earlier registration
        // wins.
        PropertyHost.Register("test", "late", id => id == a, _ => new() { Row("never", 0) });

        Assert.Equal(("test", "ab"), PropertyHost.Find(a));
        Assert.Null(PropertyHost.Find(c));
        Assert.Empty(PropertyHost.Describe(c));
        // An edit that replaced the object is followed, through a chain of replacements.
        PropertyHost.Replaced(d, c);
        PropertyHost.Replaced(c, b);
        Assert.Equal(b, PropertyHost.Current(d));
        // d resolves through c to b, whose provider gives one row of length 2.
        Assert.Equal(2, PropertyHost.Describe(d).Single()["value"]);
        // a has two captions and b only one, so the common rows hold just the caption both share.
        Assert.Equal(new[] { "Длина" }, PropertyHost.Common(new[] { a, b }).Select(r => (string)r["caption"]));
    }
}
