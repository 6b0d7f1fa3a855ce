/*
 * Runs plug-in commands by their global names on new or prepared drawings. It checks what they
 * print, the report files they leave in the temp folder and what they add to model space.
 * WithLayer and IsOff build a drawing with one named layer and read that layer's off flag in a
 * transaction of their own.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;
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
        // Any entity in model space counts as the drawn scheme.
        Assert.NotEmpty(CommandRun.Entities(db));
    }

    [Fact]
    public void HideDims_TogglesTheSpanDimensionLayer_AndRefusesWithoutIt()
    {
        // The first run uses a drawing without NZ_SPAN_DIMS and must refuse. The next two runs
        // share one drawing that has the layer and toggle it off and back on.
        Assert.Contains("Сначала поставьте размеры между опорами", CommandRun.Run("NZ_RAZMERY_SKRYT").Output);

        var db = WithLayer("NZ_SPAN_DIMS", out _);
        Assert.Contains("Размерные слои скрыты.", CommandRun.Run(db, "NZ_RAZMERY_SKRYT").Output);
        Assert.Contains("Размерные слои снова видны.", CommandRun.Run(db, "NZ_RAZMERY_SKRYT").Output);
    }

    [Fact]
    public void HideProximityMarks_TogglesItsLayer_ButNeverTheCurrentOne()
    {
        var db = WithLayer("ObvovioNzCall", out var layerId);
        CommandRun.Run(db, "NZ_SBLIZHENIYA_SKRYT");
        Assert.True(IsOff(layerId));
        // A second run on the same drawing turns the layer back on.
        CommandRun.Run(db, "NZ_SBLIZHENIYA_SKRYT");
        Assert.False(IsOff(layerId));

        // After the second toggle the layer is on; once it is made current, the third run must
        // leave it on.
        db.Clayer = layerId;
        CommandRun.Run(db, "NZ_SBLIZHENIYA_SKRYT");
        Assert.False(IsOff(layerId));
    }

    [Fact]
    public void SelfTestEmpty1_ReportsTheSpareRun()
    {
        Assert.Contains("NZ_SELFTEST_EMPTY1: 1/0", CommandRun.Run("NZ_SELFTEST_EMPTY1").Output);
    }

    [Theory]
    [InlineData("NZ_DIAG_DEM", "DBG готов")]
    [InlineData("NZ_DIAG_FEED", "Не найден файл норм КЛ")]
    [InlineData("NZ_EN_FAZY", "EN: brak linii")]
    [InlineData("NZ_EN_RAZMERY", "EN: brak linii")]
    [InlineData("NZ_EN_RAZMERY_UDALIT", "EN: brak linii")]
    [InlineData("NZ_KL_TK_PO_PRAVILU", "Помеченных участков нет (марка 14).")]
    [InlineData("NZ_KOORD_VEDOMOST", "Подложка не привязана")]
    [InlineData("NZ_RAZMERY_UDALIT", "Маршрут не знайдено.")]
    [InlineData("NZ_RAZMERY_VDOL", "На текущем листе опор нет")]
    [InlineData("NZ_DIAG_GLYPHS", "Report saved to the TEMP folder, entries: 0")]
    [InlineData("NZ_SELFTEST_EMPTY2", "NZ_SELFTEST_EMPTY2: 0/1 (empty pole left)")]
    public void GivenAnEmptyDrawing_TheCommandReports(string command, string expected)
    {
        // Each command reports on the empty drawing and must leave model space empty.
        var (output, db) = CommandRun.Run(command);

        Assert.Contains(expected, output);
        Assert.Empty(CommandRun.Entities(db));
    }

    [Fact]
    public void Vru_PlacesTheBoardAtThePickedPoint()
    {
        // "5,7" answers the point prompt, so the board lands at (5, 7, 0).
        var (_, db) = CommandRun.Run("NZ_VRU", "5,7");

        var board = Assert.IsType<BlockReference>(Assert.Single(CommandRun.Entities(db)));
        Assert.Equal(new Point3d(5, 7, 0), board.Position);
        Assert.False(board.ExtensionDictionary.IsNull);
        using var tr = db.TransactionManager.StartTransaction();
        // The board carries an extension dictionary holding a non-empty stored record.
        Assert.NotEmpty(NzStore.Read(tr, board));
    }

    [Fact]
    public void Klyuch_ReportsTheRefusedLicence()
    {
        var output = CommandRun.Run("NZ_KLYUCH").Output;

        // The licence in this run is refused, and the command must print both its state and its
        // message.
        var status = Obvovio.Core.Licensing.LicenseManager.Current;
        Assert.False(status.Allowed);
        Assert.NotEmpty(status.Message);
        Assert.Contains(status.State.ToString(), output);
        Assert.Contains(status.Message, output);
    }

    [Theory]
    [InlineData("BOMDIAG", "BOMDIAG.txt", "=== Надписи без столба: 0")]
    [InlineData("NZ_DIAG_DOCS", "nz_diag_docs.txt", "Проектные параметры: complete=False")]
    [InlineData("NZ_DIAG_P183", "nz-diag.txt", "ТП для диагностики: 0")]
    [InlineData("NZ_DIAG_P103", "ixdavel_props.txt", "--- ТП: ok")]
    [InlineData("NZ_DIAG_P145", "nz-diag-p145.txt", "trenches: 0, lines: 0")]
    [InlineData("NZ_DIAG_P173", "nz_diag_p173.txt", "концов 0, ВРУ сброшено 0")]
    [InlineData("NZ_DIAG_P193", "NZ_P193.txt", "масштаб бумаги: 0.5000 ед/мм")]
    [InlineData("NZ_DIAG_P202", "ixdavel_p202_diag.txt", "готово: проблемы не найдены")]
    [InlineData("NZ_DIAG_P212", "ixdavel_diag_p212.txt", "PDMODE=0 PDSIZE=0")]
    [InlineData("NZ_DIAG_SPEED", "НАРУЗКА_В.xml", "документы: 0 объектов")]
    public void GivenAnEmptyDrawing_TheDiagnosticWritesItsReportFile(string command, string file, string expected)
    {
        var path = Path.Combine(Path.GetTempPath(), file);
        // Deleting the file first keeps a file from an earlier run from passing the check.
        File.Delete(path);

        CommandRun.Run(command);

        // Each diagnostic is checked only for one line of its report, not for what it prints.
        Assert.Contains(expected, File.ReadAllText(path));
    }

    [Fact]
    public void LibInsert_ImportsThePendingLibraryFileIntoTheDrawing()
    {
        var path = Path.Combine(Path.GetTempPath(), "ixdavel-lib-insert-test.dwg");
        using (var lib = new Database(true, false))
        {
            using (var tr = lib.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(lib), OpenMode.ForWrite);
                var line = new Line(new Point3d(1, 2, 0), new Point3d(11, 7, 0));
                ms.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                tr.Commit();
            }
            // The library drawing holds one line from (1, 2) to (11, 7) and is saved before the
            // command is pointed at it.
            lib.SaveAs(path, DwgVersion.Current);
        }
        LibraryCommands.PendingFile = path;

        var (_, db) = CommandRun.Run("NZ_LIB_INSERT");

        // Exactly one entity, a line with the library line's end points, must arrive in model
        // space.
        var imported = Assert.IsType<Line>(Assert.Single(CommandRun.Entities(db)));
        Assert.Equal(new Point3d(1, 2, 0), imported.StartPoint);
        Assert.Equal(new Point3d(11, 7, 0), imported.EndPoint);
        // A successful import clears PendingFile.
        Assert.Null(LibraryCommands.PendingFile);
    }

    /// <summary>
    /// Adds a layer of the given name to a new drawing, commits, and hands back the layer id.
    /// </summary>
    static Database WithLayer(string name, out ObjectId id)
    {
        var db = new Database(true, false);
        using var tr = db.TransactionManager.StartTransaction();
        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
        var layer = new LayerTableRecord { Name = name };
        id = layers.Add(layer);
        tr.AddNewlyCreatedDBObject(layer, true);
        tr.Commit();
        return db;
    }

    static bool IsOff(ObjectId layerId)
    {
        using var tr = layerId.Database.TransactionManager.StartTransaction();
        return ((LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead)).IsOff;
    }
}
