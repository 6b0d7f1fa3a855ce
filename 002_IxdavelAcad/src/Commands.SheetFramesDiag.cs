/*
 * Two diagnostic AutoCAD commands write a plain-text report to a temp folder. DiagP201 places
 * three sheet frames and saves a project card. It then scans the drawing for frames, merges the
 * stamp read from them with the stored card, writes the stamp back and saves and reloads the card.
 * It compares the reloaded card and each placed block's attributes with the expected values and
 * collects any mismatch as a contract violation. DiagP200Frames reports prefixed blocks before and
 * after the sheet preparation step. Both commands catch exceptions into the log, so the report
 * file and the editor message are produced even on failure.
 */
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public partial class Commands
{
    // Однозапусковая диагностика листов: построение, карточка проекта, скан и обратное чтение; отчёт во временную папку.
    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_DIAG_P201")]
    public void DiagP201()
    {
        var doc = Doc; var db = doc.Database;
        var log = new System.Text.StringBuilder();
        var contractViolation = new System.Collections.Generic.List<string>();
        try
        {
            App.ConfigureSheetHost();
            // Logs whether two successive reads of doc.Database give the same managed wrapper and
            // the same native pointer.
            bool sameDb = object.ReferenceEquals(doc.Database, doc.Database);
            bool sameUnmanaged = doc.Database.UnmanagedObject == doc.Database.UnmanagedObject;
            log.AppendLine($"{StringTable.DbSameLabel()}{(sameDb ? StringTable.YesText() : StringTable.NoText())}{StringTable.UnmanagedSameLabel()}{(sameUnmanaged ? StringTable.YesText() : StringTable.NoText())}");
            var ps = ProjectSettings.Load(db);
            // The default of 1.0 is stored only when the card has no value, so an existing project
            // setting is kept.
            if (ps.MetersPerUnit is null) { ps.MetersPerUnit = 1.0; ps.Save(db); }
            // Converts millimetres to drawing units and falls back to 1.0 when the host hook is
            // unset or returns null; with 1.0 the first frame spans 400 by 270 units.
            double uppmm = Obvovio.Acad.Sheets.SheetHost.UnitsPerMm?.Invoke(db) ?? 1.0;

            var p1 = Obvovio.Acad.Sheets.SheetFrameBlock.PlaceInModel(db, new(0,0,0),     new(400*uppmm, 270*uppmm, 0), StringTable.DiagFrameName());
            // With uppmm = 1, this sheet sits 400 units below the origin and the next one 500
            // units to its right, both sized 420 by 297.
            var p2 = Obvovio.Acad.Sheets.SheetFrameNext.PlaceSheet(db, new(0,-400*uppmm,0), Obvovio.Core.Sheets.SheetFormats.BySize(420,297), StringTable.Sheet2Number(), StringTable.Sheet2Title(), false, 0);
            var p3 = Obvovio.Acad.Sheets.SheetFrameNext.PlaceSheet(db, new(500*uppmm,-400*uppmm,0), Obvovio.Core.Sheets.SheetFormats.BySize(420,297), StringTable.Sheet3Number(), StringTable.Sheet3Title(), false, 0);
            var card = new System.Collections.Generic.Dictionary<string,string>{
                [StringTable.CardKey1()] = StringTable.CardValue1(),
                [StringTable.TitleKey()] = StringTable.Page1Title(),
                [StringTable.Text907()] = StringTable.Text908(),
                [StringTable.CardKey2()] = StringTable.CardValue2(),
                [StringTable.CardKey3()] = StringTable.CardValue3(),
                [StringTable.StampKey1()] = StringTable.StampValue1(),
                [StringTable.StampKey2()] = StringTable.StampValue2(),
                [StringTable.StampKey3()] = StringTable.StampValue3(),
                [StringTable.StampKey4()] = StringTable.StampValue4(),
                [StringTable.StampKey5()] = StringTable.StampValue5()};
            // The card is saved before the scan so that the merge below starts from these values.
            ProjectCard.Save(db, card);

            var found = Obvovio.Acad.Sheets.SheetDrawing.Scan(db);
            // Turns each found frame's bounding-box corners into a core SheetFrame for the stamp
            // reader and the ordering step.
            static Obvovio.Core.Sheets.SheetFrame F(Obvovio.Acad.Sheets.FoundFrame f){ return new(f.Bounds.Min.X,f.Bounds.Min.Y,f.Bounds.Max.X,f.Bounds.Max.Y); }
            var frames = found.Select(F).ToList();

            var stampOld = Obvovio.Core.Sheets.StampFields.FromDict(ProjectCard.Load(db));
            var stamp = Obvovio.Core.Sheets.StampFields.Merge(stampOld, Obvovio.Core.Sheets.SheetStamps.Read(frames),
                out var conflicts, out _);
            // Writes the merged stamp into the found frames, following the order SheetStamps.Order
            // computes from their geometry.
            Obvovio.Acad.Sheets.SheetDrawing.Write(db, found, Obvovio.Core.Sheets.SheetStamps.Order(frames), stamp);
            // скан→карточка→немедленное обратное чтение
            ProjectCard.Save(db, Obvovio.Core.Sheets.StampFields.ToDict(stamp));
            var reread = ProjectCard.Load(db);
            // Every key saved at the start must survive the merge, the second save and the reload
            // with its original value.
            foreach (var kv in card){ if (reread[kv.Key] != kv.Value){ contractViolation.Add($"{StringTable.CardMismatchPrefix()}{kv.Key}{StringTable.Text815()}{reread[kv.Key]}{StringTable.ValueSeparator()}{kv.Value}{StringTable.MessageEnd()}"); } }

            // Only attributes are read here, so an open-close transaction is enough.
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (var (id,label,expect) in new[]{(p1.Id,StringTable.Page1Label(),StringTable.Page1Title()),(p2.Id,StringTable.Page2Label(),StringTable.Page2Title()),(p3.Id,StringTable.Page3Label(),StringTable.Page3Title())})
                {
                    // A null id means the placement produced no block; the page is recorded as a
                    // violation and skipped.
                    if (id.IsNull){ contractViolation.Add(label+StringTable.NotInsertedSuffix()); continue; }
                    var br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                    // Tags are matched case-insensitively, so the title lookup works regardless of
                    // the tag's case.
                    var atr = new System.Collections.Generic.Dictionary<string,string>(System.StringComparer.OrdinalIgnoreCase);
                    foreach (ObjectId aid in br.AttributeCollection){ if (tr.GetObject(aid, OpenMode.ForRead) is AttributeReference ar) atr[ar.Tag] = ar.TextString; }
                    // Only attributes with non-empty text appear in the log line.
                    log.AppendLine(label+StringTable.LabelSeparator()+string.Join(StringTable.ListSeparator(),atr.Where(k=>!string.IsNullOrEmpty(k.Value)).Select(k=>k.Key+"="+k.Value)));
                    if (atr.GetValueOrDefault(StringTable.TitleKey()) != expect) contractViolation.Add($"{label}{StringTable.TitleMismatchPrefix()}{atr.GetValueOrDefault(StringTable.TitleKey())}{StringTable.TitleMismatchSeparator()}{expect}{StringTable.MessageEnd()}");
                    foreach (var tag in new[]{StringTable.StampValue1(), StringTable.StampValue2(),
                                              StringTable.StampValue3(), StringTable.StampValue4(), StringTable.StampValue5()})
                        if (!atr.ContainsValue(tag)) contractViolation.Add(label+StringTable.MissingValuePrefix()+tag+StringTable.MessageEnd());
                }
                tr.Commit();
            }
            log.AppendLine(StringTable.CardDumpPrefix()+string.Join(StringTable.ListSeparator(),reread.Select(k=>k.Key+"="+k.Value)));
            // The report ends with either a single OK line or all the violations joined together.
            log.AppendLine(contractViolation.Count==0? StringTable.OkText() : StringTable.ErrorPrefix()+string.Join(StringTable.ListSeparator(),contractViolation));
        }
        catch (System.Exception ex) { log.AppendLine(StringTable.ErrorPrefix()+ex); }
        // The environment variable named in StringTable chooses the folder, with GetTempPath as
        // the fallback; the encoder writes a UTF-8 byte-order mark.
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.TempVariable()) ?? System.IO.Path.GetTempPath(), StringTable.DiagP201FileName()), log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.DiagP201Done());
    }

    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_DIAG_P200F")]
    public void DiagP200Frames()
    {
        var doc = Doc; var db = doc.Database; var log = new System.Text.StringBuilder();
        try
        {
            // Preparation runs between two identical reports, so comparing them shows what Prepare
            // changed among the prefixed blocks.
            App.ConfigureSheetHost(); ReportPrefixedBlocks(StringTable.BeforePrepareTag(), db, log); Obvovio.Acad.Sheets.SheetDrawing.Prepare(db); ReportPrefixedBlocks(StringTable.AfterPrepareTag(), db, log);
        }
        catch (System.Exception ex) { log.AppendLine(StringTable.DiagP200ErrorPrefix()+ex); }
        // Uses the same folder rule and encoding as the P201 report.
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.TempVariable()) ?? System.IO.Path.GetTempPath(),StringTable.DiagP200FileName()), log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.DiagP200Done());
    }
}
