/*
 * Two AutoCAD session commands that run parts of the drawing's logic and write plain-text reports
 * to disk. MeozRun can first clear second-transformer keys, then runs the network calculation and
 * writes calculation problems, document tables, distribution boards and per-substation load
 * breakdowns into one file in the temp folder. MeozEmpty inserts a specification plus fifty extra
 * blank frames far below the working area, tags and locks the resulting sheets, labels one new
 * frame, and checks the frame count and open review items. It stores its counts in _emptyNeed and
 * _emptyTotal and sets UpdKeysNext and EmptyDeleteNext, which are fields shared across the partial
 * class.
 */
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

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Расчёт сети и отчёт о нагрузках в файл.</summary>
    [CommandMethod("MEOZ_RUN", CommandFlags.Session)]
    public void MeozRun()
    {
        var db = Doc.Database;
        var ps = ProjectSettings.Load(db);
        var sb = new StringBuilder();
        // The reset pass runs only when the variable is exactly "1"; any other value, or no value
        // at all, skips it.
        bool seed = Environment.GetEnvironmentVariable("PARS_SEED_TPS") == "1";
        if (seed)
        {
            // The using declaration sits inside the if block, so this transaction is disposed when
            // the block ends, before calcTr is started.
            using var trSeed = db.TransactionManager.StartTransaction();
            foreach (var t in FeedChecks.All(db, trSeed)
                .Where((TpRecord t) => t.Transformer2Key.Length > 0))
            {
                // Only records that still have a second transformer key are cleared and written
                // back, and each one gets a line in the report.
                t.Transformer2Key = "";
                FeedChecks.Write(db, trSeed, t, ps);
                sb.AppendLine($"TP-{t.Name} — сброшен второй трансформатор");
            }
            trSeed.Commit();
        }

        // расчёт нагрузок и сечений
        using var calcTr = db.TransactionManager.StartTransaction();
        // This one transaction stays open through all of the reading below and is committed only
        // after the per-substation section is written.
        var calcs = NetCalc.CalculateAll(db, calcTr, ps);
        foreach (CalcResult cr in calcs)
        {
            sb.AppendLine($"КЛ «{cr.LineName}», замечаний: {cr.Problems.Count}");
            foreach (string p in cr.Problems) sb.AppendLine($"  ! {p}");
        }

        // очередь документов
        var parts = Documents.CalcParts(calcs, ps, true);
        foreach (var (cat, kind, table) in parts)
        {
            sb.AppendLine($"== {cat}; {kind}; {table.Title}");
            sb.AppendLine(string.Join("; ", table.Head));
            foreach (string[] r in table.Rows) sb.AppendLine(string.Join("; ", r));
            foreach (string n in table.Notes) sb.AppendLine("  note: " + n);
        }
        // Boards are sorted by handle value so the order of lines is stable from run to run. A
        // null value prints U+2011, a non-breaking hyphen, instead of an empty gap.
        foreach (VruRecord v in DistributionBoard.All(db, calcTr).OrderBy((VruRecord v) => v.Id.Handle.Value))
            sb.AppendLine($"ОбщВРУ h{v.Id.Handle}: \u00AB{DistributionBoard.PlanCaption(v, ps)}\u00BB \u00AB{DistributionBoard.Title(v)}\u00BB режим={v.InputMode} {v.Em1Kw?.ToString() ?? "\u2011"}/{v.Em2Kw?.ToString() ?? "\u2011"}/{v.EmTotalKw?.ToString() ?? "\u2011"} sinφ={v.EmCos?.ToString() ?? "\u2011"} K={v.EmKu?.ToString() ?? "\u2011"}");
        sb.AppendLine($"РТМ pending={NetCalc.P263Pending}; hегн=" + string.Join("; ", NetCalc.P263Lines()));
        // Substations and the Whole map are merged into one sequence of (label, result) pairs.
        // Both kinds are then written in the same format, with a "ТП" or "Сеть" prefix.
        var substations = NetCalc.Substations.Select(r => ("ТП " + r.Name, r))
            .Concat(NetCalc.Whole.Select(kv => ("Сеть " + kv.Key + " " + kv.Value.Name, kv.Value)));
        foreach (var (nm, s) in substations)
        {
            sb.AppendLine($"{nm}: объем {s.Total.Kw:0.0}/шина {s.BusKw:0.0}; КЗИ={s.Total.Kvar:0.0}; РТМ={s.Total.EveningKw:0.0}; РТП={s.Total.DayKw:0.0}; Сэ={s.P263BeforeKw?.ToString("0.0") ?? "\u2011"}; {s.Total.Formula}");
            foreach (Ixdavel.Core.Calc.LoadPartInfo pp in s.Total.Parts) sb.AppendLine($"   {pp.Name} {pp.Kind} Пэ={pp.Evening:0.0}/Пn={pp.Day:0.0} sinφ={pp.CosPhi:0.0} макс={pp.IsMax} K={pp.K?.ToString("0.0") ?? "\u2011"}({pp.KSource})");
            foreach (Ixdavel.Core.Loads.Consumer c in s.Consumers) sb.AppendLine($"   - {c.Name} {c.Kind}/{c.Category}x{c.Count} Pэ={c.PowerKw?.ToString("0.0") ?? "\u2011"} Pn={c.PowerDayKw?.ToString("0.0") ?? "\u2011"} sinφ={c.CosPhi?.ToString("0.0") ?? "\u2011"} P={c.ParticipationK?.ToString("0.0") ?? "\u2011"}");
            foreach (string v in s.Total.Steps) sb.AppendLine($"     * {v}");
        }
        // The commit happens before any file I/O, so a write failure cannot leave the transaction
        // open.
        calcTr.Commit();
        // If TEMP is null or empty, the system temp path is used instead. The same choice is
        // repeated on 72, so the message shows the path that was written.
        string dir = Environment.GetEnvironmentVariable("TEMP");
        // UTF8Encoding(true) emits a byte-order mark. The file is overwritten on every run.
        File.WriteAllText(Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nz_meoz_probe.txt"), sb.ToString(), new UTF8Encoding(true));
        App.Message("Отчёт: " + Path.Combine(dir != null && dir.Length > 0 ? dir : Path.GetTempPath(), "nz_meoz_probe.txt"));
    }


    /// <summary>Пустые листы спецификации: вставка спецификации и 50 пустых рамок, отчёт в файл.</summary>
    [CommandMethod("MEOZ_EMPTY", CommandFlags.Session)]
    public void MeozEmpty()
    {
        var db = Doc.Database;
        var report = new StringBuilder();
        var issues = new List<string>();
        try
        {
            using var docLock = Doc.LockDocument();
            ProjectSettings ps = ProjectSettings.Load(db);
            double u = ps.UnitsPerPaperMm;
            Point3d O = new(0, -400000 * u, 0);   // поле подальше — чтоб не залезть на рабочие листы
            // A missing rule set throws at this point, and the catch below turns that into a
            // report issue rather than an unhandled error.
            SheetRules sm = Tables.ResolveSheetRules(SheetRules.Current, "snry-formular") ?? throw new InvalidOperationException("Нет правил snry-formular");
            string formats;
            List<ObjectId> frames = new List<ObjectId>();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                List<PoleRecord> poles = Drawing.ReadPoles(db, tr, null);
                List<string> names;
                // A null BOM also aborts the command through the catch. The names output is not
                // used after this call.
                var bom = CollectBomRows(db, tr, poles, ps, out names, out formats) ?? throw new InvalidOperationException("нет линий ПЭ/КЛ — проверьте опоры и стрелки таблицы FOH2L");
                bom.Add(new BomRow()
                {
                    Number = "6.2.1.2",
                    Name = "—",
                    Unit = "шт",
                    Qty = 1
                });
                List<ObjectId> topSheets = InsertDocument(db, tr, ps, Tables.SpecDoc(bom, formats), "NZ_SPEC", O, 0, "ФФФФ", 0, DescribeIdList((List<PoleRecord>)null), "СпецТаблица");
                // LastSlots is read immediately after InsertDocument, before the frame inserts
                // that follow could affect it.
                _emptyNeed = Tables.LastSlots;
                // LastFrames is set to an empty list before the loop and read right after it, so
                // whatever it holds on 109 was added during these inserts.
                Tables.LastFrames = new List<ObjectId>();
                // Slots continue from the last slot used. For example, with _emptyNeed = 3, k runs
                // from 3 to 52, which is fifty inserts.
                for (int k = _emptyNeed; k < _emptyNeed + 50; k++) Tables.InsertSheetFrame(db, ps, sm, O, k, formats, "snry-formular", false);
                frames.AddRange(Tables.LastFrames);
                foreach (ObjectId id in frames)
                {
                    NzStore.Write(tr, tr.GetObject(id, OpenMode.ForWrite), "СпецТаблица", new Dictionary<string, string>
                    {
                        ["FormatCode"] = "NZ_SPEC"
                    }, default(ObjectId));
                }
                // ACAD_TABLE objects are skipped, so only the non-table sheet objects get
                // re-tagged.
                foreach (ObjectId sheetId in topSheets.Where((ObjectId id) => id.ObjectClass.DxfName != "ACAD_TABLE"))
                {
                    DBObject sheetObject = tr.GetObject(sheetId, OpenMode.ForRead);
                    Dictionary<string, string> data = NzStore.Read(tr, sheetObject);
                    if (data != null)
                    {
                        // The frameId and slot keys are removed, the remaining data is marked
                        // locked and written back under the same section name.
                        Dictionary<string, string> sanitized = data.Where((kv) => kv.Key != "frameId" && kv.Key != "slot").ToDictionary((KeyValuePair<string, string> kv) => kv.Key, (KeyValuePair<string, string> kv) => kv.Value);
                        sanitized["locked"] = "1";
                        NzStore.Write(tr, tr.GetObject(sheetId, OpenMode.ForWrite), "СпецТаблица", sanitized, default(ObjectId));
                    }
                }
                tr.Commit();
            }
            // Renumbering runs after the commit, outside any transaction opened in this method.
            Tables.RenumberSheets(db);
            // The probe is the eleventh new frame. Its box is used to place the label at the
            // frame's centre.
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
            // With _emptyNeed = 3, the check expects _emptyTotal to be 53. It also flags a result
            // of zero slots.
            if (_emptyNeed < 1 || _emptyTotal != _emptyNeed + 50)
                issues.Add($"рамок {_emptyTotal}, ожидалось {_emptyNeed + 50}");
            // The first report item that satisfies MatchesKey counts as an open check. None found
            // means no issue is recorded.
            ReportItem check = BuildItems(db, ps).FirstOrDefault(DelegateCache.Instance.MatchesKey);
            report.AppendLine($"проверка: {(check == null ? "нет" : check.Status)}");
            if (check != null)
                issues.Add("найдена незакрытая проверка");
            // These flags are set only if every step above finished without throwing.
            UpdKeysNext = "EMPTY";
            EmptyDeleteNext = true;
        }
        catch (System.Exception ee)
        {
            // ToString includes the exception type and stack trace, so the report keeps the full
            // failure details.
            issues.Add("ОШИБКА: " + ee);
        }
        if (issues.Count > 0)
            report.AppendLine("Замечания: " + string.Join("; ", issues));
        // The report is written whether the run succeeded or failed, with a byte-order mark, to
        // EmptyReportPath.
        File.WriteAllText(EmptyReportPath, report.ToString(), new UTF8Encoding(true));
    }
}
