/*
 * Checks cable-line helpers on small inputs: summing grouped lengths into kilometres, a pipe cell,
 * a trimmed route key, moving sheet objects into model space, and describing changes between
 * candidate groups. Only the sheet test builds a drawing. In it, AddLine puts each line in its own
 * named block record and stores a record with an optional link on it.
 */
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;
using Ixdavel.Core.Kl;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Cable line tables, keys and the sheet-to-model move, each job's rule.</summary>
public class CableLayoutTests
{
    [Fact]
    public void CableGrouper_GivesTheSummedLengthInKilometres()
    {
        var grouper = new CableLayout.CableGrouper();
        grouper.Add2("S", "X", 4, 95, 40);
        grouper.Add2("S", "X", 4, 95, 15);

        var row = grouper.BuildRows(new KlReference()).Single().Row;

        // Both Add2 calls share their first four arguments, so they form one row: 40 + 15 = 55
        // metres, shown as 0.055 in the "км" unit.
        Assert.Equal(("км", 0.055), (row.Unit, row.Qty.Value));
    }

    // PipeSegments lists the box-like pieces as a row of the pipes, so they are taken off once.
    [Fact]
    public void FillPipeCells_TakesTheBoxPiecesOffTheRouteOnce()
    {
        var r = new string[16];
        var pipes = new List<(string R, string T, double D)> { ("a", "", 30), ("b", "", 10), ("box", "", 5) };

        // The route is 120. Taking off the pieces 30, 10 and 5 gives the expected 75, and taking
        // the box's 5 off a second time would give 70.
        CableLayout.FillPipeCells(r, 120, pipes, 0, 5, new Dictionary<string, string>());

        Assert.Equal("75", r[3]);
    }

    [Fact]
    public void NormalizeKey_DropsOnlyTheRouteKeyAndTheSeparator()
    {
        // "L1|no data" loses just the leading "L1|", and the space inside the rest of the text
        // stays.
        Assert.Equal("no data", CableLayout.NormalizeKey("L1|no data", "L1"));
    }

    // B on the second sheet links to A on the first; both go to the model in one call.
    [Fact]
    public void ReplaceWithClones_KeepsALinkToAnObjectOfAnotherSheet()
    {
        var db = new Database(true, false);
        ObjectId a, b;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            a = AddLine(db, tr, "SHEET1", null);
            b = AddLine(db, tr, "SHEET2", a);
            tr.Commit();
        }
        var nums = new List<PaperModelSync.SyncItem>
        {
            new() { Id = a, OnPaper = true, ToModel = Matrix3d.Identity, Layout = "1" },
            new() { Id = b, OnPaper = true, ToModel = Matrix3d.Identity, Layout = "2" },
        };

        PaperModelSync.ReplaceWithClones(db, nums);

        using var t = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        // Single demands that exactly one model-space object carries a link, which is the one
        // cloned from B.
        var link = ms.Cast<ObjectId>().Select(id => NzStore.ReadLink(t, id)).Single(id => !id.IsNull);
        Assert.False(link.IsErased);
        // The link must lead to a live object owned by model space, not to one left on a sheet.
        Assert.Equal(ms.ObjectId, t.GetObject(link, OpenMode.ForRead).OwnerId);
    }

    [Fact]
    public void DescribeChanges_ReportsTheShiftOfAMovedLine()
    {
        var pts = new[] { new Point2d(0, 0), new Point2d(50, 0), new Point2d(100, 0) };
        var before = new Dictionary<string, Commands.CandidateGroup> { ["1A"] = new() { Name = "L1", Points = pts.ToList() } };
        var after = new Dictionary<string, Commands.CandidateGroup> { ["1A"] = new() { Name = "L1", Points = pts.Select(p => new Point2d(p.X, p.Y + 0.012)).ToList() } };

        // The key "1A" is the same on both sides, so there is exactly one change line.
        var change = Assert.Single(Commands.DescribeChanges(before, after));

        // Every point moved 0.012 up in Y, and this is reported as a 12 mm shift.
        Assert.Contains("зсув 12мм", change);
    }

    [Fact]
    public void DescribeChanges_NamesOnlyTheAddedTrenchMember()
    {
        var pts = new List<Point2d> { new(0, 0), new(10, 0) };
        var before = new Dictionary<string, Commands.CandidateGroup> { ["2B"] = new() { Trench = true, Name = "T1", Points = pts, LengthM = 10, Members = "B, C" } };
        var after = new Dictionary<string, Commands.CandidateGroup> { ["2B"] = new() { Trench = true, Name = "T1", Points = pts, LengthM = 10, Members = "A, B, C" } };

        Assert.Equal("«T1»: додано A", Assert.Single(Commands.DescribeChanges(before, after)));
    }

    /// <summary>
    /// Adds a 10-unit line to a new block record named after the sheet and stores a "label" record
    /// with the given link on it; the caller commits.
    /// </summary>
    static ObjectId AddLine(Database db, Transaction tr, string sheet, ObjectId? link)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
        var space = new BlockTableRecord { Name = sheet };
        bt.Add(space);
        tr.AddNewlyCreatedDBObject(space, true);
        var line = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
        var id = space.AppendEntity(line);
        tr.AddNewlyCreatedDBObject(line, true);
        NzStore.Write(tr, line, "label", new Dictionary<string, string>(), link);
        return id;
    }
}
