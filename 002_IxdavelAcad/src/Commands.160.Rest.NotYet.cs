// Members of Commands.160.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad
{
public partial class Commands
{

    /// <summary>Пустые листы спецификации: вставка спецификации и 50 пустых рамок, отчёт в файл.</summary>
    [CommandMethod("MEOZ_EMPTY", CommandFlags.Session)]
    public void MeozEmpty()
    {
        var db = Doc.Database;
        var report = new StringBuilder();
        var issues = new List<string>();
        try
        {
            ProjectSettings ps = ProjectSettings.Load(db);
            double u = ps.UnitsPerPaperMm;
            // The origin sits 400000 paper millimetres below zero, scaled by units per paper mm.
            // For example, u = 1 puts it at y = -400000.
            Point3d O = new(0, -400000 * u, 0);   // поле подальше — чтоб не залезть на рабочие листы
            // A missing rule set throws here. The catch below records it as an issue, and the
            // report is still written.
            SheetRules sm = Tables.ResolveSheetRules(SheetRules.Current, "snry-formular") ?? throw new InvalidOperationException("Нет правил snry-formular");
            string formats;
            List<ObjectId> frames = new List<ObjectId>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                List<PoleRecord> poles = Drawing.ReadPoles(db, tr, null);
                List<string> names;
                var bom = CollectBomRows(db, tr, poles, ps, out names, out formats) ?? throw new InvalidOperationException("нет линий ПЭ/КЛ — проверьте опоры и стрелки таблицы FOH2L");
                bom.Add(new BomRow()
                {
                    Number = "6.2.1.2",
                    Name = "—",
                    Unit = "шт",
                    Qty = 1
                });
                List<ObjectId> topSheets = InsertDocument(db, tr, ps, Tables.SpecDoc(bom, formats), "NZ_SPEC", O, 0, "ФФФФ", 0, DescribeIdList((List<PoleRecord>)null), "СпецТаблица");
                // New frames take slots from the needed count onward. For example, 3 needed slots
                // give frames in slots 3 to 52.
                _emptyNeed = Tables.LastSlots;
                // The list is cleared first, so whatever it holds after the loop was added by
                // these fifty inserts.
                Tables.LastFrames = new List<ObjectId>();
                for (int k = _emptyNeed; k < _emptyNeed + 50; k++) Tables.InsertSheetFrame(db, ps, sm, O, k, formats, "snry-formular", false);
                frames.AddRange(Tables.LastFrames);
                foreach (ObjectId id in frames)
                {
                    NzStore.Write(tr, tr.GetObject(id, OpenMode.ForWrite), "СпецТаблица", new Dictionary<string, string>
                    {
                        ["FormatCode"] = "NZ_SPEC"
                    }, default(ObjectId));
                }
                // Table objects are skipped. For the rest, frameId and slot are dropped from
                // stored data and locked is set to 1. Objects without data stay untouched.
                foreach (ObjectId id2 in topSheets.Where((ObjectId add) => add.ObjectClass.DxfName != "ACAD_TABLE"))
                {
                    DBObject dBObject = tr.GetObject(id2, OpenMode.ForRead);
                    Dictionary<string, string> dictionary = NzStore.Read(tr, dBObject);
                    if (dictionary != null)
                    {
                        Dictionary<string, string> sanitized = dictionary.Where((kv) => kv.Key != "frameId" && kv.Key != "slot").ToDictionary((KeyValuePair<string, string> kv) => kv.Key, (KeyValuePair<string, string> kv) => kv.Value);
                        sanitized["locked"] = "1";
                        NzStore.Write(tr, tr.GetObject(id2, OpenMode.ForWrite), "СпецТаблица", sanitized, default(ObjectId));
                    }
                }
                tr.Commit();
            }
            // Renumbering runs after the insert transaction has been committed.
            Tables.RenumberSheets(db);
            // The probe is the eleventh new frame. Fewer than eleven frames throws, and the
            // exception ends up in the issues.
            ObjectId probeId = frames[10];
            FrameBox probeBox = SheetDrawing.Box(db, probeId, u);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var note = new MText()
                {
                    Contents = "Пустой лист",
                    Location = ToDrawingPoint(probeBox, probeBox.WidthMm / 2, probeBox.HeightMm / 2),
                    TextHeight = 5 * u
                };
                note.SetDatabaseDefaults(db);
                ms.AppendEntity(note);
                tr.AddNewlyCreatedDBObject(note, true);
                _emptyTotal = GetFrameIds(db, tr).Count;
                report.AppendLine($"формат={formats}; нужно слотов={_emptyNeed}; всего рамок={_emptyTotal}; новых рамок={frames.Count}; атрибут={GetAttributeValue(tr, (BlockReference)tr.GetObject(probeId, OpenMode.ForRead))}");
                tr.Commit();
            }
            // The expected total is the needed slots plus 50, so 4 needed slots give 54. A need
            // below 1 is also flagged.
            if (_emptyNeed < 1 || _emptyTotal != _emptyNeed + 50)
                issues.Add($"рамок {_emptyTotal}, ожидалось {_emptyNeed + 50}");
            ReportItem check = BuildItems(db, ps).FirstOrDefault(MatchesKey);
            report.AppendLine($"проверка: {(check == null ? "нет" : check.Status)}");
            if (check != null)
                issues.Add("найдена незакрытая проверка");
            // These flags are set only when no exception occurred.
            UpdKeysNext = "EMPTY";
            EmptyDeleteNext = true;
        }
        catch (System.Exception ee)
        {
            issues.Add("ОШИБКА: " + ee);
        }
        if (issues.Count > 0)
            report.AppendLine("Замечания: " + string.Join("; ", issues));
        // The report is written even after a failure, with the issues appended.
        File.WriteAllText(EmptyReportPath, report.ToString(), new UTF8Encoding(true));
    }
}
}

