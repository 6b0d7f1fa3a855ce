/*
 * Tests the drawing side of sheets on in-memory databases. Frames are placed in model space with
 * SheetFrameNext or SheetFrameBlock. SheetDrawing.Scan finds them, and Renumber writes numbers and
 * project-card fields into their title-block attributes. SheetList.Put writes the sheet list as
 * MText into the general-data sheet, and SheetDrawing.Box measures a frame at a given scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Sheets;
using Xunit;

namespace Ixdavel.Tests;

public class SheetDrawingTests
{
    /// <summary>
    /// Reads a block reference's attributes by tag, ignoring case, through an open-close
    /// transaction that changes nothing.
    /// </summary>
    static Dictionary<string, string> Attributes(Database db, ObjectId id)
    {
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (ObjectId ai in br.AttributeCollection)
        {
            var ar = (AttributeReference)tr.GetObject(ai, OpenMode.ForRead);
            d[ar.Tag] = ar.TextString;
        }
        return d;
    }

    [Fact]
    public void PlacedSheets_AreFoundAndRenumberedWithTheProjectCard()
    {
        var db = new Database(true, true);
        // The project card is stored on the database first. After Renumber the object, designer
        // and date appear in the stamps.
        ProjectCard.Set(db, StampFields.ToDict(new StampData { Object = "Школа", Designer = "Иванов", Date = "05.25" }));
        var a3 = SheetFormats.BySize(420, 297);
        // The plan is numbered 7 and the cut is not. After renumbering the general-data sheet
        // comes first, then the numbered plan, then the cut.
        var plan = SheetFrameNext.PlaceSheet(db, new Point3d(500, 0, 0), a3, "7", "План", true, 0);
        var cut = SheetFrameNext.PlaceSheet(db, new Point3d(1000, 0, 0), a3, "", "Разрез", false, 0);
        var general = SheetFrameBlock.PlaceInModel(db, new Point3d(0, 0, 0), new Point3d(420, 297, 0), "Общие данные");
        Assert.True(plan.Ok && cut.Ok && general.Ok);
        Assert.Equal(3, SheetDrawing.Scan(db).Count);
        // A frame too small for its title-block is refused.
        Assert.False(SheetFrameBlock.PlaceInModel(db, new Point3d(0, 0, 0), new Point3d(100, 50, 0), "x").Ok);

        SheetDrawing.Renumber(db);

        var g = Attributes(db, general.Id);
        // The first sheet also carries the total of 3 and the card's object, and signer row 1
        // takes the card's designer.
        Assert.Equal(("1", "3", "Школа"), (g[StampTags.Sheet], g[StampTags.Sheets], g[StampTags.Object]));
        Assert.Equal("Иванов", g["1" + StampTags.Signer + "1"]);
        Assert.Equal("05.25", g[StampTags.Date + "1"]);
        // Sheets after the first leave the total blank.
        Assert.Equal(("2", ""), (Attributes(db, plan.Id)[StampTags.Sheet], Attributes(db, plan.Id)[StampTags.Sheets]));
        Assert.Equal("3", Attributes(db, cut.Id)[StampTags.Sheet]);
        // PDF pages follow the same numbering.
        Assert.Equal(new[] { 1, 2, 3 }, SheetPdf.Pages(db).Select(p => p.Number));
    }

    [Fact]
    public void SheetList_GoesIntoTheGeneralDataSheetsFirstColumn()
    {
        var db = new Database(true, true);
        Assert.NotEqual("", SheetList.Put(db, null).Why);      // no general-data sheet yet
        var a3 = SheetFormats.BySize(420, 297);
        SheetFrameNext.PlaceSheet(db, new Point3d(1000, 0, 0), a3, "1", "Общие данные", true, 0);
        SheetFrameNext.PlaceSheet(db, new Point3d(1500, 0, 0), a3, "2", "План", false, 0);
        var r = SheetList.Put(db, null);
        // Columns is the A3 column count of 2.
        Assert.Equal(("", 2, 2, true), (r.Why, r.Sheets, r.Columns, r.Fits));
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var t = (MText)tr.GetObject(r.Id, OpenMode.ForRead);
        // The list starts at the first column's top: frame x 1000 plus the column X of 20, and the
        // column top of 292.
        Assert.Equal(new Point3d(1020, 292, 0), t.Location);
        // Each row is number, tab, title, and the rows are joined by the MText paragraph code \P.
        Assert.Equal("1\tОбщие данные\\P2\tПлан", t.Contents);
    }

    [Fact]
    public void Box_GivesTheSheetInMillimetresAtItsScale()
    {
        var db = new Database(true, true);
        // UnitsPerMm is a static hook, so it is reset in finally.
        SheetHost.UnitsPerMm = _ => 2.0;
        try
        {
            var r = SheetFrameNext.PlaceSheet(db, new Point3d(100, 50, 0), SheetFormats.BySize(594, 420), "1", "t", true, 0);
            // Box is given the same scale of 2. It returns the sheet size in millimetres, with its
            // lower-left corner at the insertion point.
            var box = SheetDrawing.Box(db, r.Id, 2.0);
            Assert.Equal((594.0, 420.0), (Math.Round(box.WidthMm, 6), Math.Round(box.HeightMm, 6)));
            Assert.Equal(new Point3d(100, 50, 0), box.Min);
        }
        finally { SheetHost.UnitsPerMm = null; }
    }
}
