/*
 * Two AutoCAD diagnostic commands write UTF-8 text reports to the temp folder. NZ_DIAG_P234 runs
 * EnCalc over the open drawing and dumps per-node inputs and results, then the bill of materials,
 * a cable-table summary, the crossing title and installation rows, all inside one committed
 * transaction. NZ_SELFTEST_P241 starts three grip overrules, then on the open drawing and on three
 * fresh side-database reads of the file named by IXDAVEL_P200 it calls ExtendGroundPolyline and
 * then CheckEntityKinds, which logs P/Q values after each recalculation stage. Every problem found
 * goes into one list that becomes the report's final line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_DIAG_P234")]
    public void DiagP234()
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        var sb = new System.Text.StringBuilder();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (var orch in EnCalc.Calculate(db, tr, s))
            {
                sb.AppendLine($"=== EN ЭТАП 8 ДОМ {orch.Root.Name}  Uф={FormatNumber3(NetCalc.Reference.UPhaseKv * 1000.0)} В; {string.Join("; ", orch.Problems)}");
                // A null Raw means no calculated results for this house, so its nodes are not
                // listed at all.
                if (orch.Raw is not null)
                    foreach (var n in orch.NodesForDiag)
                    {
                        // Nodes that have no result entry still get their input fields; the
                        // current, neutral and ΔU part is appended only when a result exists.
                        var r = orch.Raw.Nodes.TryGetValue(n.Id, out var rr) ? rr : null;
                        sb.AppendLine($"{n.Id} {n.ParentId} {n.Name}; L={FormatNumber3(n.LengthM)} м; R=({FormatNumber3(n.RPhase)},{FormatNumber3(n.RNeutral)}) Ом; X({FormatNumber3(n.X)} Ом);" +
                            $"Р=({FormatNumber3(n.PowerW[0])},{FormatNumber3(n.PowerW[1])},{FormatNumber3(n.PowerW[2])}) Вт; cos={FormatNumber3(n.CosPhi)}" +
                            (r is null ? "" : $"; И=({FormatNumber3(r.CurrentA[0])},{FormatNumber3(r.CurrentA[1])},{FormatNumber3(r.CurrentA[2])}) А; 0={FormatNumber3(r.NeutralA)} А; ΔU=({FormatNumber3(r.DeltaUPercent[0])},{FormatNumber3(r.DeltaUPercent[1])},{FormatNumber3(r.DeltaUPercent[2])}"));
                    }
            }
            sb.AppendLine("=== ВРУ/ВРУ-ЩО ввод L=40 (касание проекта 234) вычислено");
            foreach (var row in BuildBillOfMaterials(db, tr, s))
                sb.AppendLine(string.Join("; ", row));
            var mine = BuildCableTable(db, tr, s);
            // Takes column 7 of the cable table's last row, so the table must have at least one
            // row with eight or more columns.
            sb.AppendLine($"=== акт: {mine.Rows.Last()[7]}; сноски=[{string.Join(" | ", mine.Notes)}] Пр=[{string.Join(" | ", mine.Warnings)}");
            sb.AppendLine($"=== {CrossingMarks.WorksAll(db, tr, s).Title}");
            // Rows of kind AddNoCalc are filtered out of the listing.
            foreach (var r in BuildInstallationRows(PoleLayout.AllPoles(db, tr)).Where(r => r.Kind != InstallKind.AddNoCalc))
                sb.AppendLine($"    {r.Name} | {r.Designation} | {r.MassKg} | {r.Note}");
            tr.Commit();
        }
        // The folder is TEMP if set, otherwise the drawing's folder, otherwise the system temp
        // path.
        var out5 = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? System.IO.Path.GetDirectoryName(db.Filename) ?? Path.GetTempPath(), "ixdavel-diag234.txt");
        // The UTF-8 encoder is created with a byte-order mark, which helps editors read the
        // Cyrillic text correctly.
        File.WriteAllText(out5, sb.ToString(), new System.Text.UTF8Encoding(true));
    }

    [CommandMethod("NZ_SELFTEST_P241")]
    public void SelfTestP241()
    {
        var doc = Doc;
        var db = doc.Database;
        var sb = new System.Text.StringBuilder();
        var problems = new List<string>();
        try
        {
            // The three overrules are started before any check, so the recalculations below run
            // with them active.
            Ixdavel.Acad.KlGripOverrule.Start();
            Ixdavel.Acad.SymbolGrips.Start();
            Ixdavel.Acad.GroundGrips.Start();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                ExtendGroundPolyline(db, tr);
                CheckEntityKinds(db, tr, "входной эталон Б8", true, sb, problems);
                // Aborting discards the vertex and board edits that ExtendGroundPolyline made to
                // the open drawing.
                tr.Abort();
            }
            var src = Environment.GetEnvironmentVariable("IXDAVEL_P200") ?? string.Empty;
            // File.Exists(string.Empty) is false, so an unset IXDAVEL_P200 is reported as a
            // missing reference.
            if (!File.Exists(src))
            {
                problems.Add("эталон чертежа не найден");
            }
            else
            {
                // Holds native object pointers seen in earlier cycles; flaggedTotal counts how
                // many of a cycle's pointers were already seen. If cycles 2 and 3 each returned
                // the same five pointers as cycle 1, the total would be 10, while cycle 1 always
                // adds 0.
                var flagged = new HashSet<nint>();
                int flaggedTotal = 0;
                for (int i = 1; i <= 3; i++)
                {
                    // A side database with no default drawing and no document, read fresh in each
                    // cycle and disposed at the end of the loop body.
                    using var db2 = new Database(false, true);
                    db2.ReadDwgFile(src, FileOpenMode.OpenForReadAndAllShare, true, "");
                    using var tr2 = db2.TransactionManager.StartTransaction();
                    ExtendGroundPolyline(db2, tr2);
                    var objs = CheckEntityKinds(db2, tr2, $"свежая копия входного эталона / цикл {i}", false, sb, problems);
                    // Counting happens before adding, so a pointer is only counted when it came
                    // from an earlier cycle.
                    flaggedTotal += objs.Count(flagged.Contains);
                    foreach (var o in objs)
                    {
                        flagged.Add(o);
                    }
                    tr2.Abort();
                }

                sb.AppendLine($"=== вызовы перегородки Б4, дуги и граней (3 цикла, тот же чертёж без записанных пикетов): всего {flaggedTotal} (файл параллельно открыт не был, схема пуста)");
            }
        }
        catch (System.Exception ex)
        {
            // The full exception text is kept as a problem, and the report is still written below.
            problems.Add("само исключение: " + ex);
        }

        sb.AppendLine(problems.Count == 0 ? "ИТОГ: без исключений" : "ИТОГ: " + string.Join("; ", problems));
        File.WriteAllText(P241Report, sb.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nField Verification ЗУ (P241): " + (problems.Count == 0 ? "ОК" : "ЕСТЬ ПРОБЛЕМЫ") + "\n");
    }

    /// <summary>
    /// Unlike the P234 path, this one never falls back to the drawing's folder.
    /// </summary>
    private static string P241Report => Path.Combine(
        Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel-p241.txt");

    /// <summary>
    /// Sets the first distribution board's EntryGround to "Drawn", writes it back and syncs ground
    /// devices, then finds the model-space ground polyline linked to that board. Throws
    /// InvalidOperationException if there is no board or no such polyline.
    /// </summary>
    private static void ExtendGroundPolyline(Database db, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
    {
        var s = ProjectSettings.Load(db);
        var vru = DistributionBoard.All(db, tr).FirstOrDefault() ?? throw new System.InvalidOperationException("в эталоне нет ВРУ");
        var w = DistributionBoard.Read(tr, vru.Id);
        w.EntryGround = "Drawn";
        DistributionBoard.Write(db, tr, w, s);
        GroundDevice.Sync(db, tr, s);
        var pl = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Where(id => IsGroundDevice(tr, id)).Select(id => tr.GetObject(id, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Polyline).FirstOrDefault(p => p != null && NzStore.ReadLink(tr, p) == vru.Id) ?? throw new System.InvalidOperationException("нет полилинии входа ЗУ");
        // A polyline with fewer than three vertices gets one more, placed ToUnits(5) beyond the
        // last vertex along the first-to-last direction: from (0,0),(10,0) the new point is
        // (10+ToUnits(5),0).
        if (pl.NumberOfVertices < 3)
        {
            var p = pl.GetPoint2dAt(pl.NumberOfVertices - 1);
            // The polyline was opened ForRead, so it must be upgraded to add a vertex and is
            // downgraded afterwards.
            pl.UpgradeOpen();
            pl.AddVertexAt(pl.NumberOfVertices, p + (p - pl.GetPoint2dAt(0)).GetNormal() * s.ToUnits(5), 0, 0, 0);
            pl.DowngradeOpen();
        }
    }

    /// <summary>
    /// Collects non-erased model-space entities that carry NzStore data. For each of the five kinds
    /// it takes the first match, logs P/Q after each stage and returns the matches' native
    /// pointers. A missing kind is recorded as a problem and skipped.
    /// </summary>
    private static List<nint> CheckEntityKinds(Database db, Autodesk.AutoCAD.DatabaseServices.Transaction tr, string where, bool writeBack, System.Text.StringBuilder log, List<string> problems)
    {
        var s = ProjectSettings.Load(db);
        var all = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            .Cast<ObjectId>().Where(id => !id.IsErased && NzStore.Read(tr, id) != null).Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
        var plans = new[] { "RpGrs", "Def", "ShitZu", "Shit", "EntryGr" };
        var out6 = new List<nint>();
        foreach (var k in plans)
        {
            var e = all.FirstOrDefault(x => NzStore.Kind(tr, x) == k);
            if (e is null)
            {
                problems.Add(where + ": нет " + k);
                continue;
            }
            out6.Add(e.UnmanagedObject);
            var steps = new List<string>();
            // Runs the stage first, then recomputes s.P and s.Q from s.B(e) and s.S(e), so each
            // log entry shows the values left after that stage.
            void Log(string stage, System.Action a) { a(); steps.Add(stage + " -> P=" + s.P(s.B(e), s.S(e)) + "/Q=" + s.Q(s.B(e), s.S(e))); }
            if (!writeBack) Log("сырое (entity)", () => { _ = s.B(e); _ = s.S(e); });
            Log("свежее чтение Б4 (tr)", () => { _ = s.B(tr, e); _ = s.S(tr, e); });
            Log("полный пересчёт P8 вкл. первый", () => PrE8(db, tr));
            Log("полный пересчёт P8 вкл. второй", () => PrE8(db, tr));
            // With writeBack the sequence is transaction read, two PrE8 runs, a second transaction
            // read and two Log8 runs. Without it, a raw entity read comes first and a third PrE8
            // run comes last.
            if (writeBack)
            {
                Log("свежее чтение после пересчёта (tr)", () => { _ = s.B(tr, e); _ = s.S(tr, e); });
                Log("ступень А8 проход по особенностям вкл. первый", () => Log8(db, tr));
                Log("ступень А8 проход по особенностям вкл. второй", () => Log8(db, tr));
            }
            if (!writeBack) Log("полный пересчёт P8 вкл. третий", () => PrE8(db, tr));
            log.AppendLine($"{where} | {k} | {e.GetType().Name}: {string.Join(" -> ", steps)}");
        }
        return out6;
    }

    /// <summary>
    /// True only for grips whose type is defined in this plugin's own assembly.
    /// </summary>
    private static bool IsOwnGrip(Autodesk.AutoCAD.DatabaseServices.GripData g) => g.GetType().Assembly == typeof(Commands).Assembly;

    /// <summary>
    /// Polylines give "index:X/Y" per vertex, rounded to whole numbers in invariant culture; block
    /// references give position and rotation to one decimal; any other entity gives an empty
    /// string.
    /// </summary>
    private static string DescribeEntity(Entity e) => e switch
    {
        Autodesk.AutoCAD.DatabaseServices.Polyline pl => string.Join(" ", Enumerable.Range(0, pl.NumberOfVertices).Select(i =>
        {
            var u = pl.GetPoint2dAt(i);
            return i + ":" + u.X.ToString("F0", CultureInfo.InvariantCulture) + "/" + u.Y.ToString("F0", CultureInfo.InvariantCulture);
        })),
        Autodesk.AutoCAD.DatabaseServices.BlockReference br => $"{br.Position} @{br.Rotation:F1}",
        _ => "",
    };
}
