/*
 * Checks cable-line plan helpers one by one: pit syncing, trench erasing, which open checks are
 * reported, the station on a parallel pair, and text style unifying. AddPolyline adds a two-vertex
 * polyline to model space. It uses the caller's transaction, or else one that it opens, commits
 * and disposes itself.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;
using Ixdavel.Core.Calc;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Cable-line plan: pits, trenches, open checks, parallel stations and text styles.</summary>
public class KlPlanTests
{
    [Fact]
    public void SyncPits_ErasesAPitThatNoCrossingWants()
    {
        var db = new Database(true, false);
        var pit = AddPolyline(db, new Point2d(0, 0), new Point2d(2, 0));
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The pit is marked by NzStore.XListPit with KeyWho set to "old".
            NzStore.Write(tr, tr.GetObject(pit, OpenMode.ForWrite), NzStore.XListPit, new Dictionary<string, string> { [NzStore.KeyWho] = "old" });
            tr.Commit();
        }

        using var tx = db.TransactionManager.StartTransaction();
        // With no runs in the plan, the only pit goes: the count is 1 and the object is erased.
        var n = KlClosed.SyncPits(db, tx, new ProjectSettings(), new KlPlan { Db = db, Runs = new() });

        Assert.Equal(1, n);
        Assert.True(pit.IsErased);
    }

    [Fact]
    public void EraseTrench_TakesATrenchAlreadyErasedInTheTransaction()
    {
        var db = new Database(true, false);
        var trench = AddPolyline(db, new Point2d(0, 0), new Point2d(10, 0));
        using var tr = db.TransactionManager.StartTransaction();
        // The trench is erased but not committed, so EraseTrench meets an object already erased in
        // the same transaction and must not fail.
        tr.GetObject(trench, OpenMode.ForWrite).Erase();

        CableLayout.EraseTrench(db, tr, new TrenchRecord { Id = trench });

        Assert.True(trench.IsErased);
    }

    [Fact]
    public void IsReportableOpenCheck_ReportsAVoltageLossWarningOfTheLinesOwnNetwork()
    {
        var check = new CheckLine { Name = "Потер.напр 6% в сети ТП-1.", Limit = "5%", Status = CheckStatus.Warn };

        // The warning names the same network as the line, ТП-1, and 6% is above the 5% limit.
        Assert.True(CableLayout.IsReportableOpenCheck(check, "КЛ-1", "ТП-1", false));
    }

    [Fact]
    public void ParallelStation_KeepsAStationThatIsAlreadyParallel()
    {
        var db = new Database(true, false);
        using var tr = db.TransactionManager.StartTransaction();
        var line = (Polyline)tr.GetObject(AddPolyline(db, new Point2d(0, 0), new Point2d(100, 0), tr), OpenMode.ForRead);
        var pair = (Polyline)tr.GetObject(AddPolyline(db, new Point2d(0, 1), new Point2d(100, 1), tr), OpenMode.ForRead);

        // The pair runs 1 unit beside the line along its whole length, so station 50 comes back
        // unchanged.
        Assert.Equal(50, KlSection.ParallelStation(line, pair, 50, new ProjectSettings()));
    }

    [Fact]
    public void TextUnify_KeepsTextBetweenFontCodesAndStripsTheSlantCode()
    {
        var db = new Database(true, false);
        ObjectId id, style;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            style = db.Textstyle;
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // The \Q15; slant code opens the text, two font groups wrap A and B, and a \S stacking
            // code closes it.
            var m = new MText { Contents = @"\Q15;{\Farial|b0;A} middle {\Farial|b0;B} \S1#2;", TextStyleId = style };
            id = ms.AppendEntity(m);
            tr.AddNewlyCreatedDBObject(m, true);
            tr.Commit();
        }

        using var tx = db.TransactionManager.StartTransaction();
        TextUnify.Apply(db, tx, new[] { style }, out _);

        // The slant and font codes go, the braces and text stay, and the stacking code is kept.
        Assert.Equal(@"{A} middle {B} \S1#2;", ((MText)tx.GetObject(id, OpenMode.ForRead)).Contents);
    }

    static ObjectId AddPolyline(Database db, Point2d from, Point2d to, Transaction outer = null)
    {
        var tr = outer ?? db.TransactionManager.StartTransaction();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var pl = new Polyline();
        pl.AddVertexAt(0, from, 0, 0, 0);
        pl.AddVertexAt(1, to, 0, 0, 0);
        var id = ms.AppendEntity(pl);
        tr.AddNewlyCreatedDBObject(pl, true);
        // A transaction from the caller is left open so the caller can go on reading the new
        // polylines.
        if (outer == null) { tr.Commit(); tr.Dispose(); }
        return id;
    }
}
