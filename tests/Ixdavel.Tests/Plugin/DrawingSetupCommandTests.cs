/*
 * Runs frame renaming, report-writing checks and the label block set-up on new drawings. It then
 * inspects the block table, the report files in the temp folder and model space. WithBlocks fills
 * a new drawing with empty named block records. BlockNames lists every record, the default ones
 * included.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Frame renaming, checks that write a report file and the label block set-up, run behind the
/// licence guard as the host runs them.</summary>
[Collection(nameof(ConsoleCollection))]
public class DrawingSetupCommandTests
{
    [Fact]
    public void DiagFrames3_RenamesOldFrameBlocksOfAKnownFormat_AndSkipsTheRest()
    {
        var report = Path.Combine(Path.GetTempPath(), "obvovio_sheets_report.txt");
        // Deleting the report first keeps one from an earlier run from passing.
        File.Delete(report);
        // Of the three FR_ blocks, only FR_А3_420x297 is renamed. FR_junk stays, and so does
        // FR_А4_210x297, whose ФР_ name is already taken. This gives 3 found, 1 renamed and 2
        // skipped.
        var db = WithBlocks("FR_А3_420x297", "FR_junk", "ФР_А4_210x297", "FR_А4_210x297");

        var output = CommandRun.Run(db, "NZ_DIAG_FRAMES3").Output;

        Assert.Contains("obvovio_sheets_report.txt", output);
        // Names starting with "*" are the default space records and are left out; ordinal order
        // keeps the check independent of culture.
        Assert.Equal(new[] { "FR_junk", "FR_А4_210x297", "ФР_А3_420x297", "ФР_А4_210x297" },
            BlockNames(db).Where(n => !n.StartsWith("*")).OrderBy(n => n, System.StringComparer.Ordinal));
        var text = File.ReadAllText(report);
        Assert.Contains("блоков FR_* (старое обозначение): 3; переименовано в ФР_*: 1; пропущено как нетиповые: 2", text);
        Assert.Contains("остались блоки FR_*", text);
    }

    [Theory]
    [InlineData("NZ_DIAG_KLDOCS", "ЭК-1/ЭК-2/ЭК-3: OutputSetting → consumer → DWG.", "ixdavel_diag_kldocs.txt", "KL_DOCS_NOTES: flags=")]
    [InlineData("NZ_DIAG_P190C", "DIAG_P190C записан.", "diag.txt", "ERROR System.InvalidOperationException")]
    [InlineData("NZ_SELFTEST_EK3", "Самопроверка ЭК-3: не пройдена.", "ixdavel_selftest_ek3.txt", "ОШИБКА: System.InvalidOperationException")]
    public void GivenAnEmptyDrawing_TheCheckReportsAndWritesItsReportFile(string command, string expected, string file, string line)
    {
        var path = Path.Combine(Path.GetTempPath(), file);
        File.Delete(path);

        var (output, db) = CommandRun.Run(command);

        Assert.Contains(expected, output);
        Assert.Contains(line, File.ReadAllText(path));
        // The checks write their reports but add nothing to model space.
        Assert.Empty(CommandRun.Entities(db));
    }

    [Fact]
    public void Oformlenie_SetsUpTheLabelBlockOnce()
    {
        var db = new Database(true, false);

        CommandRun.Run(db, "NZ_OFORMLENIE");
        // The second run on the same drawing must not add the block's parts again.
        CommandRun.Run(db, "NZ_OFORMLENIE");

        Assert.Contains("NZ_ВЫНОСКА", BlockNames(db));
        using var tr = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        var parts = ((BlockTableRecord)tr.GetObject(bt["NZ_ВЫНОСКА"], OpenMode.ForRead)).Cast<ObjectId>()
            .Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToArray();
        // Exactly one line and two attribute definitions, in this order, show the block was filled
        // once.
        Assert.Equal(new[] { "Line", "AttributeDefinition", "AttributeDefinition" }, parts.Select(e => e.GetType().Name));
        Assert.Equal(new[] { "ПОДПИСЬ", "ПОДПИСЬ2" }, parts.OfType<AttributeDefinition>().Select(a => a.Tag));
        Assert.All(parts.OfType<AttributeDefinition>(), a =>
            Assert.Equal("NZ_ГОСТ", ((TextStyleTableRecord)tr.GetObject(a.TextStyleId, OpenMode.ForRead)).Name));
        // Setting up the block inserts nothing into model space.
        Assert.Empty(CommandRun.Entities(db));
    }

    static Database WithBlocks(params string[] names)
    {
        var db = new Database(true, false);
        using var tr = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
        foreach (var name in names)
        {
            var btr = new BlockTableRecord { Name = name };
            bt.Add(btr);
            tr.AddNewlyCreatedDBObject(btr, true);
        }
        tr.Commit();
        return db;
    }

    static string[] BlockNames(Database db)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        return bt.Cast<ObjectId>().Select(id => ((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name).ToArray();
    }
}
