using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Commands run behind the licence guard in a new drawing, as the host runs them.</summary>
[Collection(nameof(ConsoleCollection))]
public class CommandTests
{
    [Fact]
    public void EnScheme_DrawsTheLineSchemeIntoTheDrawing()
    {
        var (output, db) = CommandRun.Run("NZ_EN_SHEMA");

        Assert.Contains("Схема построена.", output);
        Assert.NotEmpty(CommandRun.Entities(db));
    }

    [Fact]
    public void HideDims_TogglesTheSpanDimensionLayer_AndRefusesWithoutIt()
    {
        Assert.Contains("Сначала поставьте размеры между опорами", CommandRun.Run("NZ_RAZMERY_SKRYT").Output);

        var db = new Database(true, false);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
            var layer = new LayerTableRecord { Name = "NZ_SPAN_DIMS" };
            layers.Add(layer);
            tr.AddNewlyCreatedDBObject(layer, true);
            tr.Commit();
        }
        Assert.Contains("Размерные слои скрыты.", CommandRun.Run(db, "NZ_RAZMERY_SKRYT").Output);
        Assert.Contains("Размерные слои снова видны.", CommandRun.Run(db, "NZ_RAZMERY_SKRYT").Output);
    }

    [Fact]
    public void SelfTestEmpty1_ReportsTheSpareRun()
    {
        Assert.Contains("NZ_SELFTEST_EMPTY1: 1/0", CommandRun.Run("NZ_SELFTEST_EMPTY1").Output);
    }
}
