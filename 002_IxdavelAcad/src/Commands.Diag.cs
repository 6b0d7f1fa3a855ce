/*
 * Runs a one-off diagnostic of sheet frames and sheet data in the active drawing and writes the
 * findings to a text file in the temp folder. It converts old-style frame blocks, snapshots
 * per-tag entity counts, clears the stored designation on every sheet entity in model space inside
 * one transaction, and then compares the counts taken before and after. When the environment
 * variable NZ_REPEAT is "1", it places the document tables a second time and checks that every
 * newly found frame is A4. Any exception is appended to the report, and the file is written either
 * way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Obvovio.Acad.Sheets;
using static Ixdavel.Acad.App;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad;

// Диагностируемые команды: каждый вывод - конкретный, часто разовый вопрос к чертежу.
public partial class Commands
{
    /// <summary>Диагностика вставки чертежных листов: рамки старого и нового обозначения, перепись листов и, по запросу, повторная вставка с проверкой новых рамок.</summary>
    [CommandMethod("NZ_DIAG_FRAMES3")]
    public void DiagFrames3()
    {
        Database db = Doc.Database;
        var report = new StringBuilder();
        var problems = new List<string>();
        try
        {
            ProjectSettings project = ProjectSettings.Load(db);
            double mm = project.UnitsPerPaperMm;
            report.Append(BuildSummaryReport("Листы и рамки в активном чертеже", db));
            // Рамки в чертеже.
            int frames = SheetFrameBlock.CountOld(db);
            (int Renamed, int Skipped) res = SheetFrameBlock.ConvertOld(db);
            report.AppendLine($"блоков FR_* (старое обозначение): {frames}; переименовано в ФР_*: {res.Renamed}; пропущено как нетиповые: {res.Skipped}");

            // Counts are taken after ConvertOld so that renaming old frames is not reported as a
            // change in the comparison below.
            Dictionary<string, int> before = CountTaggedEntities(db);
            report.Append(BuildSummaryReport("Вставка стандартных листов (конверт и шрифт отключены)", db));
            if (SheetFrameBlock.CountOld(db) > 0)
                problems.Add("после сопутствующей обработки остались блоки FR_* (старое обозначение) - их надо переименовать в префикс ФР_");

            // Перепись: у листов снимаются сохранённые сведения, обозначение очищается.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                int changed = 0;
                // Iterates object ids of model space without opening each one, so the DXF-name
                // filter below is cheap.
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    if (id.IsErased || id.ObjectClass.DxfName != Ixdavel.Acad.App.NzEntity)
                        continue; // только листы
                    var record = tr.GetObject(id, OpenMode.ForRead);
                    Dictionary<string, string> data = NzStore.Read(tr, record);
                    if (data == null || data.GetValueOrDefault(NzStore.DataType) != NzStore.TitleData)
                        continue; // только листы
                    // The record was opened ForRead and must be upgraded before NzStore.Write can
                    // modify it.
                    record.UpgradeOpen();
                    data.Remove(NzStore.DataType);
                    data.Remove(NzStore.Formatka);
                    data[NzStore.Designation] = string.Empty;
                    NzStore.Write(tr, record, NzStore.TitleData, data);
                    changed++;
                }
                // UpdateDocuments2 runs inside the same transaction, so it sees the cleared
                // designations before the commit.
                report.AppendLine($"перепись листов: обработано листов {changed}, документов {UpdateDocuments2(db, tr, project)}");
                tr.Commit();
            }

            Dictionary<string, int> after = CountTaggedEntities(db);
            report.Append(BuildSummaryReport("Перепись после обработки", db));
            // Only keys present before are compared, so a tag that first appears after the rewrite
            // is not reported. For example, a tag with 5 before and 3 after adds "X: 5 → 3", and a
            // tag that vanished shows as "→ 0".
            foreach (var kv in before)
                if (!after.TryGetValue(kv.Key, out var n) || n != kv.Value)
                    problems.Add($"{kv.Key}: {kv.Value} → {(after.TryGetValue(kv.Key, out var m) ? m : 0)}");
            if (SheetFrameBlock.CountOld(db) > 0)
                problems.Add("после вставки остались блоки FR_* (старое обозначение) - листа между ними быть не должно");

            if (Environment.GetEnvironmentVariable("NZ_REPEAT") == "1")
            {
                // Handles of frames that exist before the second placement let the later scan pick
                // out only the frames it added.
                var pass1Frames = new HashSet<long>(SheetDrawing.Scan(db).Select(f => f.Id.Handle.Value));
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    List<(string Designation, string DocType, DocTable Table)> items = Documents.CalcParts(NetCalc.CalculateAll(db, tr, project), project, false).Where(x => x.Table.Sheet != null).ToList();
                    Dictionary<string, (Point3d Insert, List<ObjectId> Entities)> index = ScanPlacedTables(db, tr);
                    List<((string Designation, string DocType, DocTable Table) Item, string Type, string Reason)> ordered = AttachPlacements(items, index);
                    List<((string Designation, string DocType, DocTable Table) Item, string Type, string Reason)> unplaced = ordered.Where(IsUnplaced).ToList();
                    var since = db.Extmax;
                    // The new tables start 50 paper millimetres to the right of the drawing
                    // extents. With UnitsPerPaperMm = 1 and Extmax (1000, 200), they start at
                    // (1050, 200, 0).
                    PlaceTables(db, tr, project, ordered, index, unplaced, new Point3d(since.X + 50 * mm, since.Y, 0), null, null, null);
                    tr.Commit();
                    // On an empty list, FirstOrDefault yields a default tuple whose Table is null,
                    // which the null-conditional accesses below absorb.
                    var first = items.FirstOrDefault().Table;
                    report.AppendLine($"вторая вставка: документов {items.Count}, без места {unplaced.Count}, лист {first?.Sheet?.WidthMm}×{first?.Sheet?.HeightMm}");
                }

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    List<FoundFrame> added = SheetDrawing.Scan(db).Where(f => !pass1Frames.Contains(f.Id.Handle.Value)).ToList();
                    foreach (FoundFrame frame in added)
                    {
                        var br = (BlockReference)tr.GetObject(frame.Id, OpenMode.ForRead);
                        FrameBox box = SheetDrawing.Box(db, frame.Id, mm);
                        string format = SheetFrameBlock.FormatOfPublic(br)?.Name ?? frame.Block;
                        report.AppendLine($"  рамка {frame.Block} [{br.Handle}]: {format}, {box?.WidthMm:0.#}×{box?.HeightMm:0.#} мм");
                        // Only portrait A4 within 1 mm passes, so a 297×210 frame or a missing box
                        // is recorded as a problem.
                        if (box == null || Math.Abs(box.WidthMm - 210d) > 1d || Math.Abs(box.HeightMm - 297d) > 1d)
                            problems.Add($"рамка {br.Handle} не формата А4");
                    }
                    if (added.Count == 0)
                        problems.Add("после повторной вставки новых рамок не найдено");
                    tr.Commit();
                }
                report.Append(BuildSummaryReport("Повторная вставка", db));
            }

            report.AppendLine(problems.Count == 0 ? "Замечаний нет." : "ОШИБКА: " + string.Join("; ", problems));
        }
        catch (System.Exception ex)
        {
            report.AppendLine("ОШИБКА: " + ex);
        }

        // TEMP is preferred, and GetTempPath is the fallback when that variable is unset.
        string reportPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? System.IO.Path.GetTempPath(), "obvovio_sheets_report.txt");
        // Passing true writes a UTF-8 byte-order mark, which helps editors read the Cyrillic text
        // correctly.
        System.IO.File.WriteAllText(reportPath, report.ToString(), new System.Text.UTF8Encoding(true));
        Doc.Editor.WriteMessage("\nРезультат диагностики записан в obvovio_sheets_report.txt во временной папке.");
    }
}
