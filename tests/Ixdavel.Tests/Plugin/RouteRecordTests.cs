/*
 * Writes route, pole, TP, circuit, RU and document facts through the Drawing, Network, FeedChecks,
 * RuConfig and Commands writers, then reads them back through the matching readers. Each test
 * builds its own in-memory Database and does all of its work inside one open transaction. Line
 * commits its setup, so a test's second transaction can see the route and the pole.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Scheme;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>
/// Facts written to a route's record (and the RU and document records) by their writers and read
/// back by their readers under the same keys and kinds.
/// </summary>
public class RouteRecordTests
{
    /// <summary>
    /// With one metre per drawing unit, the 100-unit polyline is a 100 m route.
    /// </summary>
    static readonly ProjectSettings S = new() { Section = 50, MetersPerUnit = 1.0 };

    /// <summary>A new drawing with one 100 m route along X and its pole at 50 m.</summary>
    static (Database Db, ObjectId Route, ObjectId Pole) Line()
    {
        // Builds a drawing with default contents, with no file and no open document behind it.
        var db = new Database(true, false);
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline();
        pl.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(100, 0), 0, 0, 0);
        var route = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        Drawing.MarkRoute(tr, pl, 50, false);
        var pole = Pole(tr, ms, new Point3d(50, 0, 0), "1", route);
        // The commit makes the route and pole visible to the transaction that each test starts
        // afterwards.
        tr.Commit();
        return (db, route, pole);
    }

    /// <summary>A pole of the route written by <see cref="Drawing.WritePole"/> (the reference, and with it InsertPole, cannot be loaded here).</summary>
    static ObjectId Pole(Transaction tr, BlockTableRecord ms, Point3d at, string number, ObjectId route)
    {
        // The block reference has no block definition, so only the pole record written to it
        // matters.
        var br = new BlockReference(at, ObjectId.Null);
        var id = ms.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        Drawing.WritePole(tr, br, new PoleRecord { Number = number, RouteId = route });
        return id;
    }

    [Fact]
    public void Branch_ReadsBackItsStartPole()
    {
        var (db, _, pole) = Line();
        using var tr = db.TransactionManager.StartTransaction();

        // The branch starts at the pole as read back from its record and runs to one point 30
        // units off the route; the out value is not used.
        var branch = Network.CreateBranch(db, tr, Drawing.ReadPole(tr, pole), [new Point3d(50, 30, 0)], S, out _, 35, service: true);

        var r = Drawing.ReadRoute(tr, branch, S);
        Assert.Equal(pole, r.StartPoleId);
        Assert.False(r.SlackStart);
    }

    [Fact]
    public void LineFromATp_ReadsBackItsSourceAndName()
    {
        var db = new Database(true, false);
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        // The TP's record by FeedChecks.Write on a block without attributes (their texts need WPF).
        var tp = new BlockReference(new Point3d(-10, 0, 0), ObjectId.Null);
        var tpId = ms.AppendEntity(tp);
        tr.AddNewlyCreatedDBObject(tp, true);
        // The TP record is written to a bare block reference so that the route below can name the
        // TP's id as its source.
        FeedChecks.Write(db, tr, new TpRecord { Id = tpId, Position = tp.Position, Name = "ТП-1" }, S);
        // The route as FeedChecks.CreateLine writes it (its report needs the reference, not loadable here).
        var pl = new Polyline();
        pl.AddVertexAt(0, new Point2d(-10, 0), 0, 0, 0);
        pl.AddVertexAt(1, new Point2d(100, 0), 0, 0, 0);
        var route = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        Drawing.MarkRoute(tr, pl, 50, false, tpId, 4);
        // The line name goes into the route's data under Drawing.KName, the same key ReadRoute
        // takes it from.
        Drawing.UpdateRouteData(tr, pl, data => data[Drawing.KName] = "Л-7");

        var r = Drawing.ReadRoute(tr, route, S);
        Assert.Equal(tpId, r.SourceId);
        Assert.Equal("Л-7", r.LineName);
        // The line reached through r.Line(1) carries the same name as the route itself.
        Assert.Equal("Л-7", r.Line(1).LineName);
        // FeedingTp works from the route alone and must return the TP written above.
        Assert.Equal(tpId, Drawing.FeedingTp(db, tr, route, S));
    }

    [Fact]
    public void PickedCircuit_ReadsBack()
    {
        var (db, route, _) = Line();
        using var tr = db.TransactionManager.StartTransaction();
        // Two circuits are stored on the route first, so that SetRouteCircuit has a circuit
        // numbered 2 to pick.
        Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(route, OpenMode.ForWrite), d => RouteCircuits.Write(d,
            [new RouteCircuit { Number = 1, Section = 50 }, new RouteCircuit { Number = 2, Section = 35 }]));

        Commands.SetRouteCircuit(tr, route, 2);

        Assert.Equal(2, Drawing.ReadRoute(tr, route, S).PickedCircuit);
    }

    [Fact]
    public void RuSheetOverrides_ReadBackUnderTheirOwnNames()
    {
        var config = new RuConfig { Sections = 1 };
        config.SheetOverrides["X"] = "A3";
        var store = new Dictionary<string, string>();

        // The RU config round-trips through a plain string dictionary, with no drawing involved.
        config.Write(store);

        Assert.Equal("A3", Assert.Single(RuConfig.Read(store).SheetOverrides, p => p.Key == "X").Value);
    }

    [Fact]
    public void InsertedDocument_IsGroupedWithItsSignatureAndMode()
    {
        var db = new Database(true, false);
        using var tr = db.TransactionManager.StartTransaction();
        var doc = new DocTable { Title = "T", Head = ["a", "b"], Widths = [20, 20], Rows = [["1", "2"]] };

        // The table is inserted under the key "src1" in "free" mode at the origin.
        Commands.InsertDocument(db, tr, S, doc, "src1", Point3d.Origin, mode: "free");

        // Model-space parts are grouped by their key, and the group keeps the table's hash and
        // mode.
        var group = Commands.GroupModelSpaceByKey(db, tr)["src1"];
        Assert.NotEmpty(group.Parts);
        Assert.Equal(Commands.ComputeTableHash(doc), group.Signature);
        Assert.Equal("free", group.Mode);
    }
}
