/*
 * Runs the network calculation and the table layout for the current drawing and writes a
 * plain-text diagnostic report to the temp folder. Settings are loaded first and one transaction
 * is opened. The report then takes the computed lines, segments, consumer nodes and substations,
 * followed by each table part's layout and a set of text checks. Parts keyed "П-212" are placed
 * beside the drawing, and the extents of selected placed tables are logged in view-aligned
 * coordinates.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    // Диагностика П-210: расчёт сети, таблицы документов и их размещение; отчёт во временный файл.
    [CommandMethod("NZ_DIAG_P210")]
    public void DiagP210()
    {
        var db = Doc.Database;
        // The report is built here and written to the file even when an exception stops the run
        // partway.
        var log = new System.Text.StringBuilder();
        try
        {
            var proj = ProjectSettings.Load(db);
            // One transaction serves every read and the table placement. If an exception escapes
            // before Commit, disposing it aborts the transaction, so any placed tables are rolled
            // back.
            using var tr = db.TransactionManager.StartTransaction();
            var inputs = NetCalc.BuildInputs(db, tr, proj);
            var results = NetCalc.CalculateAll(db, tr, proj);
            foreach (var r in results)
            {
                // Inputs are matched to results by LineName, and only the first match is used.
                // With no match, ci is null and the bus section and post-emergency fields print
                // empty.
                var ci = inputs.FirstOrDefault(x => x.LineName == r.LineName);
                log.AppendLine($"{r.Kind} {r.LineName} {r.LineKey} {r.SourceId} s.{ci?.BusSection} по{ci?.PostEmergency} | {r.IdleText}" +
                    $" | сегм {r.Segments.Count}, узлов {r.Services.Count}, вне ветви {r.WithoutService.Count}");
                foreach (var sg in r.Segments)
                    log.AppendLine($"    {sg.FromId}-{sg.ToId}  {sg.FromName}-{sg.ToName}  место {sg.Place}  {sg.WireText}  {FormatRounded2(sg.LengthM)} м  {FormatRounded2(sg.Load.Kw)} кВт  I {FormatRounded2(sg.CurrentA)} А  Iдоп {sg.AllowableA}  Δu {FormatRounded2(sg.DeltaUPercent)}%  Δu от ТП {FormatRounded2(sg.DeltaUFromSourcePercent)}%  Iкз1 {sg.Ik1A}/{sg.Ik1HotA}");
                foreach (var sv in r.Services.Concat(r.WithoutService))
                    log.AppendLine($"    :{sv.Consumer}  {sv.NodeName} ({sv.NodeId})  {FormatRounded2(sv.Kw)} кВт  Δu {FormatRounded2(sv.DeltaUFromSourcePercent)}%  Iкз1 {sv.Ik1A}");
            }
            // Line current is derived as S/(√3·U). For example, 100 kVA at 0.4 kV gives
            // 100/(1.732·0.4) ≈ 144.34 A.
            foreach (var s in NetCalc.Substations)
                log.AppendLine($"  БК {s.Name} ({s.Id}) s.{s.BusSection}  " + string.Join(", ", s.Lines.Select(l => $"{l.Name} {l.Load.Kw} кВт I {FormatRounded2(l.Load.Kva / (Math.Sqrt(3) * NetCalc.Reference.ULineKv))} А")));
            var parts = Documents.CalcParts(results, proj, false);
            var skipped = new List<string>();
            // Parts are grouped by their key to print counts; three parts with the same key appear
            // as "key×3".
            log.AppendLine($"  таблиц №2: {parts.Count}  ({string.Join(", ", parts.GroupBy(p => p.Item2).Select(gr => gr.Key + "×" + gr.Count()))})");
            foreach (var part in parts)
            {
                // Parts whose key is not in NetCalc.Works are left out of both the listing and the
                // checks below.
                if (!NetCalc.Works.Contains(part.Item2)) continue;
                var t = part.Item3;
                // The table width is the sum of the column widths and is logged in millimetres.
                double tw = t.Widths.Sum();
                log.AppendLine($"  {part.Item1} «{part.Item2}» {t.Title}: колонок {t.Head.Length}, ширина {FormatRounded2(tw)} мм, лист {t.Sheet?.WidthMm}×{t.Sheet?.HeightMm}, строк {t.Rows.Count}");
                log.AppendLine("        шапка: " + string.Join(" | ", t.Head) + (t.Groups != null ? "      групп.: " + string.Join(" | ", t.Groups.Select(g => $"{g.Item1}×{g.Item2}")) : ""));
                foreach (var row in t.Rows) log.AppendLine("        строка: " + string.Join(" | ", row));
                foreach (var note in t.Notes) log.AppendLine("        прим.: " + note);
                // Управляющие и недопустимые символы в текстах таблицы.
                var texts = Enumerable.Concat(Enumerable.Concat(new[] { t.Title }, t.Head), t.Rows.SelectMany(r => r)).Concat(t.Notes).ToList();
                // This flags control characters other than tab, CR and LF, any UTF-16 surrogate
                // code unit, and U+FFFD. Distinct lists each character once, in U+XXXX hex.
                var bad = texts.SelectMany(s => s.Where(c => (c < 0x20 && c != '\t' && c != '\r' && c != '\n') || (c >= 0xD800 && c <= 0xDFFF) || c == 0xFFFD)).Distinct().ToList();
                if (bad.Count > 0) skipped.Add("служ. sym " + string.Join(",", bad.Select(c => $"U+{(int)c:X4}")));
                if (texts.Any(s => s.Contains('Ё') || s.Contains('ё'))) skipped.Add(part.Item2 + ": ё — предупр. (CP1251)");
                // A null Sheet also counts as not 420, so such a part is flagged whenever the
                // width test passes.
                if (part.Item2.StartsWith("П", StringComparison.Ordinal) && tw > 185.5 && t.Sheet?.WidthMm != 420)
                    skipped.Add("! НЕ 420-лист: ширина " + FormatRounded2(tw) + ">192");
            }
            if (!parts.Any(x => x.Item2 == "П-120")) skipped.Add("П-120 НЕ БИЛДИТСЯ (see FNDS)");
            var placed = ScanPlacedTables(db, tr);
            // Only "П-212" parts go to placement. Rows with a non-empty Item2 are counted as
            // matched with a placed table.
            var rows = AttachPlacements(Enumerable.ToList(Enumerable.Where(parts, x => Enumerable.Contains(new[] { "П-212" }, x.Item2))), placed);
            var matched = rows.Where(x => !string.IsNullOrEmpty(x.Item2)).ToList();
            // Tables start 50 paper millimetres to the right of the drawing's maximum extents, at
            // the same Y. With 1000 units per mm, that is Extmax.X + 50000.
            var origin = db.Extmax; var tableOrigin = new Point3d(origin.X + 50 * proj.UnitsPerPaperMm, origin.Y, 0);
            int ins = PlaceTables(db, tr, proj, rows, placed, matched, tableOrigin, null, null, null);
            log.AppendLine($"  таблиц: {ins} вхождений; совпали с запросом: {matched.Count}  в {FormatRounded2(tableOrigin.X)},{FormatRounded2(tableOrigin.Y)}  ед/мм {FormatRounded2(proj.UnitsPerPaperMm)}");
            // The drawing is rescanned after placement, so newly placed tables are included; only
            // the listed keys are reported.
            foreach (var kv in Enumerable.ToList(Enumerable.Where(ScanPlacedTables(db, tr), x => x.Key is "ТП-526" or "ТП-527" or "ТП-765" or "ТП-4179" or "ТП-БККП-765" or "Л-2" or "ЭГ-1" or "ТП-2287" or "ТП-623ВЛ" or "Д-006")))
            {
                // This is the union of the entities' geometric extents; entities that throw are
                // skipped. If nothing contributes, the extents stay at their default zeros.
                var ext = default(Extents3d); bool hasExt = false; foreach (var bid in kv.Value.Item2) { var en = tr.GetObject(bid, OpenMode.ForRead) as Entity; if (en != null) try { var ge = en.GeometricExtents; if (hasExt) ext.AddExtents(ge); else { ext = ge; hasExt = true; } } catch { } }
                log.AppendLine($"  {kv.Key} state={kv.Value.Item2.Count}  extmin {FormatRounded2(ext.MinPoint.X)},{FormatRounded2(ext.MinPoint.Y)} extmax {FormatRounded2(ext.MaxPoint.X)},{FormatRounded2(ext.MaxPoint.Y)}");
                double angle = AcadTools.DrawingMath.GetViewAngle(db), minU = double.MaxValue, minV = double.MaxValue, maxU = double.MinValue, maxV = double.MinValue;
                // The corners assume Position is the table's upper-left corner, with width along
                // Direction and height downward. Each corner is rotated by minus the view angle:
                // at 90°, the point (0,10) becomes u = 10, v = 0.
                foreach (var bid in kv.Value.Item2) { var tab = tr.GetObject(bid, OpenMode.ForRead) as Table; if (tab != null) { var corners = new Point3d[] { tab.Position, tab.Position + tab.Direction.GetNormal() * tab.Width, tab.Position - Vector3d.ZAxis.CrossProduct(tab.Direction.GetNormal()) * tab.Height, tab.Position + tab.Direction.GetNormal() * tab.Width - Vector3d.ZAxis.CrossProduct(tab.Direction.GetNormal()) * tab.Height }; foreach (var p in corners) { double u = p.X * Math.Cos(-angle) - p.Y * Math.Sin(-angle), v = p.X * Math.Sin(-angle) + p.Y * Math.Cos(-angle); minU = Math.Min(minU, u); minV = Math.Min(minV, v); maxU = Math.Max(maxU, u); maxV = Math.Max(maxV, v); } } }
                // Values print with the invariant culture, U range first and then V range, with
                // the angle in degrees. If no Table was found, the bounds keep their initial
                // MaxValue/MinValue.
                log.AppendLine(string.Format(CultureInfo.InvariantCulture, "    sinBe {0}°  MCS {1} .. {3}, {2} .. {4}", angle * 180 / Math.PI, minU, minV, maxU, maxV));
            }
            log.AppendLine(skipped.Count == 0 ? "  замечаний нет" : "  замечания:\r\n    " + string.Join("\r\n    ", skipped));
            tr.Commit();
        }
        catch (System.Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
        // The file is written as UTF-8 with a BOM and overwrites any earlier report; when TEMP is
        // unset, Path.GetTempPath is used instead.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "Ixdavel_P210_diag.txt"), log.ToString(), new System.Text.UTF8Encoding(true));
        Doc.Editor.WriteMessage("\nДиагностика П-210: TEMP\\Ixdavel_P210_diag.txt\n");
    }

    /// <summary>A value rounded to two decimals for the log.</summary>
    private static string FormatRounded2(double v) => App.Num(Math.Round(v, 2));
}
