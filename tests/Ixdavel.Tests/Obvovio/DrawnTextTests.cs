/*
 * Covers EntityTextHashing and DocumentStateStore against in-memory AutoCAD databases. Format
 * codes are stripped from MText contents, so a stored hash of the plain text tells a real text
 * edit from a change of codes only. Per-document place and scale records are saved under a key and
 * parsed back. Each fact makes its own Database and transaction, and neither is committed.
 */
using System.Collections.Generic;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace Ixdavel.Tests;

public class DrawnTextTests
{
    /// <summary>
    /// Font groups and their braces go, \P becomes a line break and \S1^2; becomes 1/2. An escaped
    /// backslash or brace stays as a literal character.
    /// </summary>
    [Theory]
    [InlineData(@"{\fArial|b1;Итого}\Pстрока", "Итого\nстрока")]
    [InlineData(@"\H2.5x;\C1;Ø\S1^2; м", "Ø1/2 м")]
    [InlineData(@"a\\b \{c\}", @"a\b {c}")]
    public void StripFormatCodes_LeavesThePlainText(string contents, string plain) =>
        Assert.Equal(plain, EntityTextHashing.StripFormatCodes(contents));

    [Fact]
    public void HasTextChanged_TellsAHandEditFromTheDrawnText()
    {
        var db = new Database(true, true);
        using var tr = db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var t = new MText { Contents = @"1. {\fArial;первое}\P2. второе" };
        ms.AppendEntity(t);
        tr.AddNewlyCreatedDBObject(t, true);
        // Before any hash is stored the answer is null, not false.
        Assert.Null(EntityTextHashing.HasTextChanged(tr, t));
        EntityTextHashing.StoreTextHash(tr, t);
        t.Contents = @"1. первое\P2. второе";          // other codes, same text
        Assert.False(EntityTextHashing.HasTextChanged(tr, t));
        t.Contents = @"1. первое\P2. третье";
        Assert.True(EntityTextHashing.HasTextChanged(tr, t));
        // After StoreTextHash, IsLongOrMarked holds for this entity.
        Assert.True(EntityTextHashing.IsLongOrMarked(t));
    }

    [Fact]
    public void DocumentState_KeepsThePlaceAndScaleOfEachDocument()
    {
        var db = new Database(true, true);
        using var tr = db.TransactionManager.StartTransaction();
        DocumentStateStore.SaveDocumentData(db, tr, "tp1", DocumentStateStore.BuildRecordValues(new Point3d(1.5, -2, 0), 0.5, "sig"));
        // The second save under the same key replaces the first, so loading gives point (3, 4) and
        // scale 2.
        DocumentStateStore.SaveDocumentData(db, tr, "tp1", DocumentStateStore.BuildRecordValues(new Point3d(3, 4, 0), 2, "sig2"));
        Assert.Equal((new Point3d(3, 4, 0), 2.0), DocumentStateStore.ParsePoint(DocumentStateStore.LoadDocumentData(db, tr, "tp1")));
        // An unknown key loads as null.
        Assert.Null(DocumentStateStore.LoadDocumentData(db, tr, "tp2"));
        // A Y that does not parse makes the whole point null.
        Assert.Null(DocumentStateStore.ParsePoint(new Dictionary<string, string> { ["X"] = "1", ["Y"] = "n/a", ["Scale"] = "1" }));
    }
}
