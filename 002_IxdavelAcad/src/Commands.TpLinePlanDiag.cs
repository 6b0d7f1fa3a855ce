/*
 * Three diagnostic AutoCAD commands write text reports to the temp directory. NZ_DIAG_P211
 * alternates between two modes, keyed on whether a saved plan file exists. The first run writes
 * the TP line rows to that file, edits chosen rows, recalculates, writes them to the drawing and
 * re-reads them to check they stuck. The next run compares fresh rows with the saved file and
 * deletes it. The P212 commands count hatches inside a fixed block-local rectangle of one block,
 * using CountHatches: one on a freshly inserted test copy, the other across existing inserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadTools;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_DIAG_P211")]
    public void DiagP211()
    {
        Database db = Doc.Database;
        var report = new StringBuilder();
        var problems = new List<string>();
        // TMP is preferred over the system temp path; the same directory holds the plan file and
        // every report.
        string temp = Environment.GetEnvironmentVariable("TMP") ?? Path.GetTempPath();
        // The mode depends only on the plan file existing: present means compare, absent means
        // write it and run the edit checks.
        string src = File.Exists(Path.Combine(temp, OpusStructureExact.RegressionPlan))
            ? OpusStructureExact.AutoPlanRow.Name
            : OpusStructureExact.DefaultTpRow.Name;
        try
        {
            var p = ProjectSettings.Load(db);
            ObjectId tpId;
            // Only the first entry from FeedChecks.All is used; with none, First throws and the
            // catch turns it into an ERROR line in the report.
            using (var tr = db.TransactionManager.StartTransaction())
            { tpId = FeedChecks.All(db, tr).First().Id; tr.Commit(); }

            // The stopwatch times only the TpLines call; it is restarted before the recalculation.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var rows = CableLayout.TpLines(db, p, tpId);
            report.AppendLine($"engine default ({src} в†’ РўРџ2): {rows.Count} TP lines, recalc={sw.ElapsedMilliseconds}ms");
            string plan = Path.Combine(temp, OpusStructureExact.RegressionPlan);
            if (src.StartsWith(OpusStructureExact.AutoPlanRow.Name, StringComparison.Ordinal))
            {
                var now = File.ReadAllLines(plan).ToList();
                var want = rows.Select(SummarizeLineRow).ToList();
                // Only one direction is checked: saved lines missing from the current summaries
                // count as deviations, while new current rows absent from the file do not.
                var dev = now.Where(l => !want.Contains(l)).ToList();
                report.AppendLine(dev.Count == 0 ? "автоплан default: збігається з поточною моделлю" : "автоплан default РВРћР—РҐРћР”РРўР¬ РЎР’:\n" + string.Join("\n", dev));
                if (dev.Count > 0)
                {
                    problems.Add("автоплан default відрізняється від поточної моделі");
                }
            }
            else
            {
                // The summaries saved here become the baseline the next run compares against.
                File.WriteAllLines(plan, rows.Select(SummarizeLineRow));
                foreach (var r in rows) report.AppendLine(DescribeLineRow(r));

                // A row whose name holds both fragments is recorded as a problem at once.
                var firstRed = rows.FirstOrDefault(x =>
                    x.Name.Contains("Р»С–РЅС–С— 1", StringComparison.OrdinalIgnoreCase)
                    && x.Name.Contains("С–РЅРІРµСЂС‚РѕСЂ", StringComparison.OrdinalIgnoreCase));
                if (firstRed != null)
                {
                    problems.Add(firstRed.Name + ": РІРµСЂР»С–РѕРє Р· С–РЅРІРµСЂС‚РѕСЂРѕРј РЅРµ РјР°С” РїР°СЂРЅРѕРіРѕ РЅРѕРјРµРЅРєР»Р°С‚СѓСЂРЅРѕРіРѕ РІРµСЂР»РµРЅРЅСЏ");
                }

                // Up to three rows are taken in row order; the third is used below, so its
                // position matters.
                var prediction =
                    rows.Where(x => x.Name.Contains("3", StringComparison.Ordinal)
                                    && (x.Name.Contains("РњРќР›-С‚Р°СЂРµСЂ", StringComparison.OrdinalIgnoreCase)
                                        || x.Name.Contains("РµР»РµРєС‚СЂРї", StringComparison.OrdinalIgnoreCase)))
                        .Take(3)
                        .ToList();
                var paired = rows.FirstOrDefault(x =>
                    x.Name.Contains("РњРќР›-120/10", StringComparison.OrdinalIgnoreCase));
                // Entries are tried in ascending order and the first one whose text appears in the
                // curve wins.
                int[] sections = { 16, 25, 35, 50, 70, 95, 120, 150, 185, 240 };
                foreach (var r in prediction)
                {
                    // The lookbehind stops "125/" from matching 25; for a curve "x 50/5" the tries
                    // 16, 25 and 35 fail and 50 matches. With no match FirstOrDefault gives 0 and
                    // the old Section is kept.
                    int next = sections.FirstOrDefault(s => System.Text.RegularExpressions.Regex.IsMatch(r.Feeder.Curve, $@"(?<!\d){s}/"));
                    r.Section = next > 0 ? next : r.Section;
                    // Edited rows are marked Locked; the post-write check treats a row that is not
                    // Locked as a problem.
                    r.Locked = true;
                }

                // The feeder swap runs only when exactly three rows were found, and only on the
                // third.
                if (prediction.Count == 3)
                {
                    var series = CableLayout.SeriesOf(prediction[2].Feeder);
                    if (series != null)
                    {
                        // The first rating of at least 500 in the series' own order is taken; 0
                        // means none and the feeder is left unchanged.
                        double rating = CableLayout.SeriesRatings(series).FirstOrDefault(x => x >= 500);
                        if (rating > 0)
                        {
                            prediction[2].Feeder = CableLayout.MakeFeeder(
                                prediction[2].Feeder,
                                series,
                                rating,
                                prediction[2].Feeder.Curve,
                                CableLayout.SeriesInstants(series, rating).FirstOrDefault() is > 0 and var instant ? instant : null);
                        }
                    }
                }
                CableLayout.TpLineRow pair = null;
                if (paired != null)
                {
                    int next = sections.FirstOrDefault(s => System.Text.RegularExpressions.Regex.IsMatch(paired.Feeder.Curve, $@"(?<!\d){s}/"));
                    paired.Section = next > 0 ? next : paired.Section;
                    paired.Locked = true;
                    // The partner is the first row whose Mark ends with the suffix. It is read
                    // before paired.Mark is copied into it, so the copy does not change this
                    // lookup.
                    pair = rows.FirstOrDefault(x => x.Mark.EndsWith("(РїР°СЂ)", StringComparison.Ordinal));
                    if (pair != null)
                    {
                        pair.Mark = paired.Mark;
                        pair.Cores = paired.Cores;
                        pair.Section = paired.Section;
                        pair.Parallel = paired.Parallel;
                        // The partner gets a clone of the feeder but keeps its own Name, UnzA and
                        // Bus, so only the cable and breaker data are shared.
                        var f = paired.Feeder.Clone();
                        f.Name = pair.Feeder.Name;
                        f.UnzA = pair.Feeder.UnzA;
                        f.Bus = pair.Feeder.Bus;
                        pair.Feeder = f;
                        pair.Locked = true;
                    }
                }
                // paired and pair are added only when found. A row that is both in prediction and
                // paired appears twice, but the name set below removes the duplicate.
                var changed = prediction
                    .Concat(new[] { paired, pair }.Where(x => x != null).Select(x => x!))
                    .ToList();
                var roots = new HashSet<string>(changed.Select(x => x.Name));
                sw.Restart();
                // Only rows whose names are in roots are passed as the changed set; the full list
                // is passed too so the recalculation can see the other rows.
                CableLayout.EvalTpRows(db, p, rows, rows.Where(x => roots.Contains(x.Name)).ToList());
                report.AppendLine($"prediction+automатic feeders {changed.Count} ({string.Join(", ", changed.Select(x => x.Name))}): recalc={sw.ElapsedMilliseconds}ms");
                foreach (var r in rows.Where(x => roots.Contains(x.Name)))
                    report.AppendLine(DescribeLineRow(r));
                if (changed.Any(x => FeederBreaker(x.Feeder)?.Key == KiskiiSeriesKey))
                    problems.Add("kIskII ділиться і на 20/0.630 А");
                // This re-read happens before WriteTpRows, so it reflects the drawing as it was,
                // while the changed rows carry the in-memory edits.
                var check = CableLayout.TpLines(db, p, tpId);
                if (check.Any(x => FeederBreaker(x.Feeder) != null && FeederBreaker(x.Feeder).Name.Contains("VA57-126"))
                    || changed.Any(x => FeederBreaker(x.Feeder) != null && FeederBreaker(x.Feeder).Name.Contains("VA57-126")))
                    problems.Add("стежки з MVTK52 показують VA57-*");
                // Item2 holds the names reported as updated; Item1 is not used.
                var updated = CableLayout.WriteTpRows(db, rows).Item2;
                SyncDrawingLayers(db, p);
                report.AppendLine("updated: " + string.Join(", ", updated));
                // Rows are read back from the drawing after writing. Each changed row must match
                // its in-memory cable text and feeder and still be Locked. First throws if a name
                // vanished, which ends in the ERROR branch.
                var after = CableLayout.TpLines(db, p, tpId);
                foreach (var t in changed)
                {
                    var actual = after.First(x => x.Name == t.Name);
                    if (actual.CableText != t.CableText
                        || !CableLayout.SameFeeder(actual.Feeder, t.Feeder)
                        || !actual.Locked)
                        problems.Add(t.Name + ": " + actual.CableText + " / " + CableLayout.FeederText(actual.Feeder) + " Locked=" + actual.Locked);
                }
                report.AppendLine("after edit: " + string.Join(", ", changed.Select(x => x.Name)));
                // pair being non-null implies paired was found, so both lookups have a row name to
                // match.
                if (pair != null && after.First(x => x.Name == pair.Name).CableText
                    != after.First(x => x.Name == paired.Name).CableText)
                    problems.Add("МНЛ-120/10 і його pair розійшлися кабелем");
            }
            // Exact equality is used here, while the mode test above uses StartsWith.
            if (src == OpusStructureExact.AutoPlanRow.Name)
            {
                File.Delete(Path.Combine(temp, OpusStructureExact.RegressionPlan));
            }
            // The verdict is OK only when no problem was recorded in either mode.
            report.AppendLine(problems.Count == 0 ? "OK" : "R-28 VIOLATION:\n" + string.Join("\n", problems));
        }
        catch (System.Exception ex)
        {
            report.AppendLine("ERROR " + ex);
        }
        // The report is appended with a UTF-8 byte order mark, so successive runs accumulate in
        // one file; this runs even after an exception.
        File.AppendAllText(Path.Combine(temp, "ixdavel_diag.txt"), report.ToString(), new System.Text.UTF8Encoding(true));
        Doc.Editor.WriteMessage("\n[РЅР°СЂСѓР·РєР°] РґС–Р°РіРЅРѕСЃС‚РёРєР° Р....P-28 Р·РјС–СЂР»Р°");
    }

    /// <summary>
    /// Explode yields in-memory copies, not database objects. Each copy is disposed after counting.
    /// A hatch counts once if any boundary loop's bounding-box center, mapped back into block
    /// coordinates by the inverse transform, falls in X 340–360 and Y 1300–1750.
    /// </summary>
    static int CountHatches(BlockReference r)
    {
        var parts = new DBObjectCollection();
        r.Explode(parts);
        var inv = r.BlockTransform.Inverse();
        bool In(Point3d p)
        {
            Point3d ap = p.TransformBy(inv);
            return ap.X >= 340 && ap.X <= 360 && ap.Y >= 1300 && ap.Y <= 1750;
        }
        // Any short-circuits, so a hatch with several qualifying loops is still counted once.
        int n = parts.OfType<Autodesk.AutoCAD.DatabaseServices.Hatch>()
            .Count(h => Enumerable.Range(0, h.NumberOfLoops).Any(i => In(h.GetBoundaryLoop(i).BoundingBox.CenterPoint)));
        foreach (DBObject p in parts) p.Dispose();
        return n;
    }

    [CommandMethod("NZ_DIAG_P212F")]
    public void DiagP212Fresh()
    {
        Database db = Doc.Database;
        var report = new StringBuilder();
        try
        {
            ObjectId temp;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Tpl.Banner is used when the drawing defines it; otherwise Tpl.Legacy is assumed
                // to exist, and the indexer throws if it does not.
                string name = bt.Has(Tpl.Banner) ? Tpl.Banner : Tpl.Legacy;
                var ms = (BlockTableRecord)tr.GetObject(
                    SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                // The copy is placed far from the origin at scale 1; all later tests work in block
                // coordinates, so position does not affect the counts.
                var r = BlockTools.InsertBlockWithAttributes(tr, ms, bt[name], new Point3d(-1000000, -1000000, 0), 1);
                report.AppendLine(name + " fresh leaders=" + CountHatches(r));
                // Hatches are counted before and after the two dynamic property changes to show
                // their effect on the same insert.
                BlockTools.SetDynamicProperty(r, "ArrowLeft", "_ClosedFilled", out _);
                BlockTools.SetDynamicProperty(r, "ВлучанняЗнімка", "ВЛУЧАНЯ#ЗНІМКА", out _);
                report.AppendLine("modified count=" + CountHatches(r));
                var parts = new DBObjectCollection();
                r.Explode(parts);
                var inv = r.BlockTransform.Inverse();
                var facts = new List<string>();
                foreach (var c in parts.OfType<Curve>().Where(x => x is Line or Arc or Polyline or Spline))
                {
                    Extents3d e = c.GeometricExtents;
                    Point3d a = e.MinPoint.TransformBy(inv), b = e.MaxPoint.TransformBy(inv);
                    // A curve is skipped only when its transformed extents lie entirely outside
                    // the rectangle, so partial overlaps are listed.
                    if (a.X > 360 || b.X < 340 || b.Y < 1300 || a.Y > 1750) continue;
                    facts.Add($"{c.GetType().Name} {a.X:0}:{b.X:0}x{a.Y:0}:{b.Y:0}");
                }
                foreach (DBObject p in parts) p.Dispose();
                // Entries are sorted so runs can be compared line by line.
                report.AppendLine("layer shapes: " + string.Join(";", facts.OrderBy(x => x)));
                temp = r.ObjectId;
                tr.Commit();
            }
            // A second transaction reopens the committed insert to check that the count survives
            // the commit.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var r = (BlockReference)tr.GetObject(temp, OpenMode.ForWrite);
                report.AppendLine("reopened leaders=" + CountHatches(r));
                // The test insert is erased unless IXDAVEL_DIAG_KEEP is "1".
                if (Environment.GetEnvironmentVariable("IXDAVEL_DIAG_KEEP") != "1") r.Erase();
                tr.Commit();
            }
        }
        catch (System.Exception ex) { report.AppendLine("ERROR " + ex); }
        // Unlike NZ_DIAG_P211, this report overwrites its file on each run.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TMP") ?? Path.GetTempPath(),
            "ixdavel_diag_p212fresh.txt"), report.ToString(), new System.Text.UTF8Encoding(true));
        Doc.Editor.WriteMessage("\n[ixdavel] fresh skeleton diagnostic ready");
    }

    [CommandMethod("NZ_DIAG_P212")]
    public void DiagP212()
    {
        Database db = Doc.Database;
        var report = new StringBuilder();
        try
        {
            report.AppendLine($"PDMODE={db.Pdmode} PDSIZE={FormatLevel(db.Pdsize)}");
            using var tr = db.TransactionManager.StartTransaction();
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            int underlay = 0, current = 0;
            foreach (ObjectId id in ms)
            {
                // Checking the DXF class name first avoids opening objects that are not inserts.
                if (id.ObjectClass.DxfName != "INSERT") continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference r || !r.IsDynamicBlock) continue;
                // DynamicBlockTableRecord gives the defining block's name even when the insert
                // references an anonymous variant.
                string n = ((BlockTableRecord)tr.GetObject(r.DynamicBlockTableRecord, OpenMode.ForRead)).Name;
                if (n != Tpl.Legacy && n != Tpl.Banner) continue;
                int count = CountHatches(r);
                // The post-increment compares the old value, so extents are printed only for the
                // second matching insert.
                if (current++ == 1)
                {
                    Extents3d e = r.GeometricExtents;
                    report.AppendLine($"{r.Handle} min=({FormatLevel(e.MinPoint.X)},{FormatLevel(e.MinPoint.Y)}) max=({FormatLevel(e.MaxPoint.X)},{FormatLevel(e.MaxPoint.Y)}");
                }
                underlay += count;
            }
            report.AppendLine($"current={current} underlay={underlay}");
            // OK requires at least one matching insert and a total of zero hatches in the
            // rectangle across all of them.
            report.AppendLine(current > 0 && underlay == 0 ? "OK" : "L-38 VIOLATION");
            tr.Commit();
        }
        catch (System.Exception ex) { report.AppendLine("ERROR " + ex); }
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TMP") ?? Path.GetTempPath(), "ixdavel_diag_p212.txt"),
            report.ToString(), new System.Text.UTF8Encoding(true));
        Doc.Editor.WriteMessage("\n[ixdavel] PDMODE diagnostic ready");
    }

    /// <summary>A coordinate or size for the report.</summary>
    private static string FormatLevel(double v) => App.Num(v);
}
