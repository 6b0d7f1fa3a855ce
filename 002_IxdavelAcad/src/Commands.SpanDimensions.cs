/*
 * Builds a diagnostic report for the switch from specifications to section cut-outs, and provides
 * the commands that control span dimensions and their layer. DiagUpdDocs may first place one
 * cut-out, then picks a line and snapshots its documents with BuildReportGroups. It then raises
 * that line's parallel count, commits, resyncs and snapshots again, so the report shows what
 * changed. CollectMarkedBlocks supplies the marked block references that both the report and the
 * snapshots read. The span commands route through ErrorLog.Run; SyncSpanMarks saves the label
 * setting before redrawing marks and dimensions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Диагностика перехода со спецификаций на вырезы (NZ_DIAG_UPD_DOCS). Показывает, что увидел код: BOM-строки ЭТ, агрегат спецификации линии, сечения с таблицей из сборки и без, отличия между набором документов и журналом.</summary>
    [CommandMethod("NZ_DIAG_UPD_DOCS")]
    public void DiagUpdDocs()
    {
        // The whole report is collected in sb and written to a file in finally, so even an early
        // return or an exception still leaves a file.
        var db = Doc.Database;
        var s = ProjectSettings.Load(db);
        var sb = new System.Text.StringBuilder();
        try
        {
            // The NZ_DIAG_LINE environment variable picks the line by name; when it is unset, the
            // literal default is used.
            string want = Environment.GetEnvironmentVariable("NZ_DIAG_LINE") ?? "ЛКМ";
            ObjectId anyPoly = ObjectId.Null;
            string line = "ЛКМ";
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // A cut-out is placed only when the model space holds no marked blocks yet, so
                // later runs reuse the existing ones.
                if (CollectMarkedBlocks(db, tr).Count == 0)
                {
                    var plan = CableLayout.Plan(db, tr, s);
                    // Only lines with Parallel equal to 0 are tried, and the loop stops after the
                    // first line whose midpoint yields a section.
                    foreach (var rec in plan.Lines.Where(l => l.Parallel == 0))
                    {
                        var pl = (Polyline)tr.GetObject(rec.Id, OpenMode.ForRead);
                        var mid = pl.GetPointAtDist(pl.Length / 2);
                        // The distance along the polyline to its midpoint is scaled by
                        // MetersPerUnit, and a missing setting counts as 1.
                        var sec = KlSection.SegmentAt(plan, rec.Id, CableLayout.DistAt(pl, new Point2d(mid.X, mid.Y)) * (s.MetersPerUnit ?? 1),
                            out var tset, out _);
                        if (sec == null) continue;
                        var built = KlSection.Build(tr, plan, sec, tset, mid, s);
                        // When the drawing extents are not valid (max X not above min X, as in an
                        // empty drawing), a 100×100 box at the origin is used instead.
                        var ext = db.Extmax.X > db.Extmin.X ? new Extents3d(db.Extmin, db.Extmax) : new Extents3d(Point3d.Origin, new Point3d(100, 100, 0));
                        // The insert scale is derived from 0.001 converted to drawing units, times
                        // the plan scale, divided by CoaxialDupM.
                        double dup = s.ToUnits(0.001) * KlSection.PlanScale(s) / CoaxialDupM;
                        // The cut-out goes to the right of the extents, offset by CoaxialDupM
                        // converted to units, at the top Y of the extents.
                        KlSection.Insert(db, tr, built, new Point3d(ext.MaxPoint.X + s.ToUnits(CoaxialDupM), ext.MaxPoint.Y, 0), dup, 20, s, sec.TrenchId, true, null, mid, rec.Id, null);
                        sb.AppendLine("вырез " + built.Title + " рядом с " + rec.Name + " (" + sec.Cables.Count + " ЭТ в месте среза)");
                        break;
                    }
                }
                tr.Commit();
            }
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var plan0 = CableLayout.AllLines(db, tr);
                foreach (var t in CollectMarkedBlocks(db, tr))
                {
                    // Each marked block is listed with its handle, its et value, its doc handle
                    // and the name of the line whose handle matches doc.
                    sb.AppendLine(CableLayout.HandleOf(t.контейнер) + ": " + t.атрибуты.GetValueOrDefault("et") +
                                  " лист=" + (t.атрибуты.GetValueOrDefault("doc") ?? "нет") + " линия=" + (plan0.FirstOrDefault(l => CableLayout.HandleOf(l.Id) == t.атрибуты.GetValueOrDefault("doc"))?.Name ?? "нет") + " парал=" + t.парал);
                }
                sb.AppendLine("групп: линий=" + plan0.Count + " портал=" + CollectMarkedBlocks(db, tr).Count);
                // An empty name matches nothing. In that case the first marked block whose doc
                // handle resolves to a known line chooses the line.
                var want0 = want.Length > 0 ? plan0.FirstOrDefault(l => l.Name == want) : null;
                if (want0 == null)
                    foreach (var g in CollectMarkedBlocks(db, tr))
                    {
                        var atr = g.атрибуты;
                        var ln = atr.GetValueOrDefault("doc");
                        if (string.IsNullOrEmpty(ln)) continue;
                        var rec2 = plan0.FirstOrDefault(l => CableLayout.HandleOf(l.Id) == ln);
                        if (rec2 != null) { want0 = rec2; break; }
                    }
                if (want0 != null) { anyPoly = want0.Id; line = want0.Name; }
                tr.Commit();
            }
            // This return is inside try, so the finally block still writes the file.
            if (anyPoly.IsNull) { sb.AppendLine("нет линии для отката"); return; }
            sb.AppendLine("откат на " + line);
            // The snapshot is taken before the change, so it can be compared with the one at the
            // end.
            var beforeLines = BuildReportGroups(db, s, line);
            string jBefore, jAfter;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var cur = CableLayout.Plan(db, tr, s).Line(anyPoly) ?? CableLayout.ReadLine(tr, anyPoly);
                jBefore = cur.CableText(CableLayout.Reference);
                // The change is real and committed to the drawing: Parallel 0 or 1 becomes 2, and
                // 3 becomes 4.
                cur.Parallel = Math.Max(1, cur.Parallel) + 1;
                jAfter = cur.CableText(CableLayout.Reference);
                CommitLine(db, tr, cur, s);
                tr.Commit();
            }
            // Layers are synced before CableLayout.Sync runs in its own transaction, after the
            // line change has been committed.
            SyncDrawingLayers(db, s);
            using (var t2 = db.TransactionManager.StartTransaction())
            {
                CableLayout.Sync(db, t2, s);
                t2.Commit();
            }
            sb.AppendLine("журнал: прежде=" + jBefore + " стало=" + jAfter);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var plan = CableLayout.Plan(db, tr, s);
                foreach (var g in CollectMarkedBlocks(db, tr))
                {
                    var atr = g.атрибуты;
                    // Blocks with no doc value, or whose handle no longer resolves to an object,
                    // are skipped.
                    if (!atr.TryGetValue("doc", out var docЛиния) || string.IsNullOrEmpty(docЛиния)) continue;
                    var lineId = CableLayout.HandleToId(db, docЛиния);
                    if (lineId.IsNull) continue;
                    var gPoly = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
                    // The ux and uy attributes give the cut point and are parsed with the
                    // invariant culture. A missing value counts as 0, and a value that cannot be
                    // parsed throws into the outer catch.
                    double dist = CableLayout.DistAt(gPoly, new Point2d(double.Parse(atr.GetValueOrDefault("ux") ?? "0", CultureInfo.InvariantCulture), double.Parse(atr.GetValueOrDefault("uy") ?? "0", CultureInfo.InvariantCulture)));
                    var sec = KlSection.SegmentAt(plan, lineId, dist * (s.MetersPerUnit ?? 1), out var tset, out _);
                    var rebuilt = sec != null ? KlSection.Build(tr, plan, sec, tset, new Point3d(double.Parse(atr.GetValueOrDefault("ux") ?? "0", CultureInfo.InvariantCulture), double.Parse(atr.GetValueOrDefault("uy") ?? "0", CultureInfo.InvariantCulture), 0), s) : null;
                    sb.AppendLine(CableLayout.HandleOf(g.контейнер) + ": eт=" + atr.GetValueOrDefault("et") + "#" + g.парал + " сечение=" + (rebuilt?.Cables.Count.ToString() ?? "нет") + " [" + string.Join(", ", rebuilt?.Cables.Select(r => r.Text + "×" + r.Number) ?? Array.Empty<string>()) + "] линия=" + rebuilt?.Title);
                }
                tr.Commit();
            }
            var afterLines = BuildReportGroups(db, s, line);
            // Each category from either snapshot is compared. Except works as a set difference, so
            // repeated rows collapse: "-" lists rows that were lost and "+" lists rows that were
            // gained.
            foreach (var doc in beforeLines.Keys.Union(afterLines.Keys))
            {
                var b = beforeLines.GetValueOrDefault(doc) ?? new List<string>();
                var a = afterLines.GetValueOrDefault(doc) ?? new List<string>();
                var lost = b.Except(a).ToList(); var gained = a.Except(b).ToList();
                sb.AppendLine(doc + ": " + (lost.Count + gained.Count == 0 ? "без изменений" : "изменения"));
                foreach (var l in lost) sb.AppendLine("  - " + l);
                foreach (var g2 in gained) sb.AppendLine("  + " + g2);
            }
        }
        catch (System.Exception ex) { sb.AppendLine("ОШИБКА: " + ex); }
        finally { File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz_diag.txt"), sb.ToString(), new System.Text.UTF8Encoding(true)); }
    }

    /// <summary>Группы выреза в пространстве модели: ссылка-реквизит портала и параллельные ЭТ в ней.</summary>
    private static List<(ObjectId контейнер, Dictionary<string, string> атрибуты, int парал)> CollectMarkedBlocks(Database db, Transaction tr)
    {
        // Each entry holds the reference id, its stored attributes and the count of entities in
        // its block definition.
        var result = new List<(ObjectId контейнер, Dictionary<string, string> атрибуты, int парал)>();
        var btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in btr)
        {
            // Erased ids and objects of any other DXF class are skipped before they are opened, so
            // the scan stays cheap.
            if (id.IsErased || id.ObjectClass.DxfName != "dxf.ref") continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) continue;
            var attrs = NzStore.Read(tr, br);
            // A reference counts only when NzStore returns attributes and their key value equals
            // the literal compared here.
            if (attrs == null || attrs.GetValueOrDefault("key") != "KeyValue") continue;
            int count = 0;
            // The parallel count is the number of entities in the block definition whose DXF name
            // matches; an empty definition gives 0.
            foreach (ObjectId inner in (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead))
                if (inner.ObjectClass.DxfName == "dxf.et") count++;
            result.Add((id, attrs, count));
        }
        return result;
    }

    /// <summary>Снимок документов по линии: группы выреза, метки ЭТ, размещённые таблицы, строки расчётных документов, спецификация и журнал.</summary>
    private static Dictionary<string, List<string>> BuildReportGroups(Database db, ProjectSettings s, string lineName)
    {
        // Each key is one document category, and its value is a list of comparable text rows.
        var result = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            result["группы"] = CollectMarkedBlocks(db, tr).Select(g => g.атрибуты.GetValueOrDefault("et") + "#" + g.парал).OrderBy(k => k).ToList();
            var marks = new List<string>();
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (id.IsErased || id.ObjectClass.DxfName != "dxf.mark") continue;
                var attrs = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
                if (attrs != null && attrs.GetValueOrDefault("key") == "mark")
                    marks.Add(attrs.GetValueOrDefault("name") + "×" + attrs.GetValueOrDefault("qty"));
            }
            // Marks are de-duplicated and sorted, so repeats of the same name and quantity show up
            // only once.
            result["ЭТ"] = marks.Distinct().OrderBy(k => k).ToList();
            result["таблицы"] = ScanPlacedTables(db, tr).Select(kv => kv.Key + ": " + kv.Value.Item2.Count).OrderBy(k => k).ToList();
            try
            {
                // Only rows that contain the line name in some cell (a plain substring test) are
                // kept. A failure is stored as a single error row, so the comparison can still
                // run.
                var parts = Documents.CalcParts(NetCalc.CalculateAll(db, tr, s), s, false);
                result["документы"] = parts.SelectMany(p => p.Item3.Rows
                    .Where(r => r.Any(c => c != null && c.Contains(lineName)))
                    .Select(r => p.Item1 + ": " + string.Join(" | ", r))).ToList();
            }
            catch (System.Exception ex)
            {
                result["документы"] = new List<string> { "ОШИБКА: " + ex.Message };
            }
            try
            {
                var rows = CollectBomRows(db, tr, new List<PoleRecord>(), s, out _, out _) ?? new List<BomRow>();
                // Only top-level BOM rows (Level 0) are compared.
                result["спецификация"] = rows.Where(r => r.Level == 0).Select(r => r.Name + "×" + r.Qty).ToList();
            }
            catch (System.Exception ex)
            {
                result["спецификация"] = new List<string> { "ОШИБКА: " + ex.Message };
            }
            // Journal rows are filtered by the same substring test as the document rows.
            result["журнал"] = CableLayout.Journal(db, tr, s).Rows
                .Where(r => r.Any(c => c != null && c.Contains(lineName)))
                .Select(r => string.Join(" | ", r)).ToList();
            // The transaction is only read from, but it is committed before the result is
            // returned.
            tr.Commit();
            return result;
        }
    }

    /// <summary>
    /// Both span commands only wrap a preview handler in ErrorLog.Run with a caption.
    /// </summary>
    [CommandMethod("NZ_RAZMERY_VDOL")]
    public void SpansAsLabels() => ErrorLog.Run("Размеры вдоль линий: общий стиль", HidePreview);

    [CommandMethod("NZ_RAZMERY_LINII")]
    public void SpansAsDims() => ErrorLog.Run("Размеры между смежными опорами вдоль линий", ShowPreview);

    /// <summary>
    /// Returns the sum of the span marks redrawn and the count returned by EnDims.Sync.
    /// </summary>
    internal static int SyncSpanMarks(Database db, bool show)
    {
        var s = ProjectSettings.Load(db);
        // Settings are saved only when the flag actually changes, and always before redrawing,
        // because the redraw reads s.
        if (s.SpanLabels != show)
        {
            s.SpanLabels = show;
            s.Save(db);
        }
        using var tr = db.TransactionManager.StartTransaction();
        int n = Drawing.RedrawSpanMarks(db, tr, s) + EnDims.Sync(db, tr, s, PoleLayout.AllLines(db, tr), PoleLayout.AllPoles(db, tr), true);
        tr.Commit();
        return n;
    }

    private void ShowSpanState(bool show)
    {
        var doc = Doc;
        // Nothing happens when EnsureMetersPerUnit refuses, since the sync depends on drawing
        // units.
        if (!EnsureMetersPerUnit(ProjectSettings.Load(doc.Database))) return;
        int n = SyncSpanMarks(doc.Database, show);
        Ui.RibbonUi.RefreshChecks();
        string what = show ? "Габаритные размеры" : "Размеры между смежными опорами";
        // A count of zero or less gets the message telling the user that the feature will turn on
        // once poles reach the sheet.
        App.Message(n <= 0 ? $"{what} На текущем листе опор нет — включится, когда попадут в лист." : $"{what} включены, {n} ВЛ: обвод и сноска обновлены, опоры под каждой линией собраны. Повторный запуск команды — тот же результат.");
    }

    [CommandMethod("NZ_RAZMERY_SKRYT")]
    public void ToggleDims() => ErrorLog.Run("Скрытие размерных слоёв", ToggleLayerOff);

    private void ToggleLayerOff()
    {
        var doc = Doc;
        var db = doc.Database;
        bool isOff;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            // When the layer is missing, the method returns without committing, so nothing
            // changes.
            if (!lt.Has("NZ_SPAN_DIMS"))
            {
                Report("Сначала поставьте размеры между опорами: без их слоя переключать нечего.");
                return;
            }
            var layer = (LayerTableRecord)tr.GetObject(lt["NZ_SPAN_DIMS"], OpenMode.ForWrite);
            // A layer that is current is never toggled; the user is told instead.
            if (layer.Id == db.Clayer)
            {
                Report("Слой размеров стал текущим — вернуть видимость этой командой нельзя.");
                return;
            }
            layer.IsOff = !layer.IsOff;
            isOff = layer.IsOff;
            tr.Commit();
        }
        // The regeneration runs after the commit, so the changed visibility shows on screen.
        doc.Editor.Regen();
        Report(isOff ? "Размерные слои скрыты." : "Размерные слои снова видны.");
    }
}
