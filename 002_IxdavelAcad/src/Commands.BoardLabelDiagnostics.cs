/*
 * Three diagnostic commands that work on the open drawing. Each writes its report as UTF-8 text to
 * a file in the temp folder, and exceptions are caught and logged there too. SelfTestP171 rebinds
 * one to three feeder lines to the first board, checks the board's label caption and shelf at two
 * label angles, and checks that SignLabels.Fix restores a shortened shelf. It commits only if
 * every check passed. DiagP172 places a row of sections to the right of the drawing, and DiagP173
 * logs ground-grip behaviour on entry ends inside a transaction it always aborts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using AcadTools;
using Ixdavel.Core;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_P171")]
    public void SelfTestP171()
    {
        // Kept in a local so the closing message goes to the same document as the test.
        Document doc = Doc;
        Database db = doc.Database;
        var result = new System.Text.StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            using var tr = db.TransactionManager.StartTransaction();
            // Only the first board is tested; with none, the exception is logged and the summary
            // reports a mismatch.
            VruRecord v = DistributionBoard.All(db, tr).FirstOrDefault() ?? throw new InvalidOperationException("нет ВРУ в чертеже");
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

            var allL = CableLayout.AllLines(db, tr).OrderBy(l => l.Mark, NaturalComparer.Instance).ToList();
            // The original end of every line is saved here so the test lines can be put back
            // afterwards; ToDictionary throws if an Id repeats.
            var ends = allL.ToDictionary(l => l.Id, l => l.EndId);
            // Marks ending in "Ф1-ДПР" come first, then marks ending in "Ф1". The two sets never
            // overlap because the first set ends in "ДПР".
            var order = allL.Where(l => l.Mark.EndsWith("Ф1-ДПР", StringComparison.Ordinal))
                .Concat(allL.Where(l => l.Mark.EndsWith("Ф1", StringComparison.Ordinal)))
                .Take(3).ToList();
            if (order.Count < 3) throw new InvalidOperationException(
                "в чертеже меньше 3 линий Ф1 " + allL.Count);
            var failures = new List<string>();
            // The board's label, found as SignLabels finds the label of an owner: the leader whose
            // shelf the test reads and sets, and which SignLabels.Fix repairs.
            BlockReference FindBlockReference() => (BlockReference)tr.GetObject(SignLabels.Signs(db, tr, null)[v.Id], OpenMode.ForRead);
            // Binds the first ph test lines to the board and the others back to their own ends,
            // then updates the board lines and labels.
            void ResolveLineEnds(int ph)
            {
                // For ph = 2, order[0] and order[1] are bound to the board and order[2] returns to
                // its saved end; a line is written only when its end changes.
                for (int i = 0; i < order.Count; i++)
                {
                    var kl = CableLayout.ReadLine(tr, order[i].Id);
                    var end = i < ph ? v.Id : ends[order[i].Id];
                    if (kl.EndId != end) { kl.EndId = end; CableLayout.WriteLine(tr, kl); }
                }
                // The board lines are synced before the labels are fixed, so the caption reflects
                // the current set of bound lines.
                DistributionBoard.SyncLines(db, tr, s);
                SignLabels.Fix(db, tr, s);
            }
            // The first non-empty attribute text of the block.
            string ReadAttributeText(BlockReference br) => br.AttributeCollection.Cast<ObjectId>()
                .Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<AttributeReference>()
                .Select(a => a.TextString).FirstOrDefault(t => t.Length > 0) ?? "";
            // Angles are in degrees and converted to radians for Refit.
            foreach (var angle in new[] { 0.0, 56.5 })
            {
                var line = FindBlockReference();
                line.UpgradeOpen();
                Labels.Refit(tr, line, angle * Math.PI / 180);
                for (int ph = 1; ph <= 3; ph++)
                {
                    ResolveLineEnds(ph);
                    var lbl = FindBlockReference();
                    var caption = ReadAttributeText(lbl);
                    // The caption must start with "Ф1" and have exactly ph comma-separated parts,
                    // so with ph = 3 it needs three parts.
                    if (caption.Split(',').Length != ph || !caption.StartsWith("Ф1", StringComparison.Ordinal))
                        failures.Add($"{angle}° фаза{ph}: ВРУ {caption}");
                    // An empty string means no shelf conflict was found.
                    var l2 = Labels.DescribeShelfConflict(tr, lbl, 0.2);
                    if (l2.Length > 0) failures.Add($"{angle}° фаза{ph}: этикетка {l2}");
                    result.AppendLine($"{angle}° фаза{ph}: {caption} → {Labels.GetShelfLength(lbl)}мм, подпись {Labels.GetAttributeTextWidth(tr, lbl, "ПОДПИСЬ")}, этикетка {(l2.Length == 0 ? "чиста" : l2)}");
                }
                // The label is looked up again because Fix has run since the last lookup.
                var dp = FindBlockReference();
                dp.UpgradeOpen();
                // A missing shelf length reads as 0.
                double anchor = Labels.GetShelfLength(dp).GetValueOrDefault();
                // The shelf is cut to 60 %, so an anchor of 10 gives 6.
                Labels.SetShelfLength(dp, 0.6 * anchor);
                // The shortened shelf must produce a conflict; an empty result is recorded as a
                // failure below.
                var fixed1 = Labels.DescribeShelfConflict(tr, dp, 0.2);
                SignLabels.Fix(db, tr, s);
                var dpEnt = FindBlockReference();
                var dpMis = Labels.DescribeShelfConflict(tr, dpEnt, 0.2);
                if (fixed1.Length == 0) failures.Add($"{angle}° ДПР-подпись не починена");
                // Fix must restore the shelf within a relative tolerance: for an anchor of 10 the
                // limit is 1e-5, and for anchors under 1 it is 1e-6.
                if (dpMis.Length > 0 || Math.Abs(Labels.GetShelfLength(dpEnt).GetValueOrDefault() - anchor) > 1e-6 * Math.Max(1, anchor))
                    failures.Add($"{angle}° ДПР-линия {Labels.GetShelfLength(dpEnt)} ≠ якорь {anchor}мм, {dpMis}");
                result.AppendLine($"{angle}° ДПР: {0.6 * anchor}мм, подпись {fixed1} → {Labels.GetShelfLength(dpEnt)}мм, {(dpMis.Length == 0 ? "чиста" : dpMis)}");
            }
            // The saved ends are restored even when checks failed, though in that case the throw
            // below skips the commit.
            foreach (var l2 in order)
            {
                var kl = CableLayout.ReadLine(tr, l2.Id);
                if (kl.EndId != ends[l2.Id]) { kl.EndId = ends[l2.Id]; CableLayout.WriteLine(tr, kl); }
            }
            SignLabels.Fix(db, tr, s);
            if (failures.Count > 0) throw new InvalidOperationException(string.Join("\n", failures));
            // Reached only when there are no failures, so a failing run leaves the transaction
            // uncommitted and disposal rolls it back.
            tr.Commit();
            // This marker is what the closing message looks for.
            result.AppendLine("Ок");
        }
        catch (System.Exception ex) { result.AppendLine("✗ " + ex); }
        // TEMP is used if set, otherwise Path.GetTempPath; the file is written with a byte-order
        // mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz_selftest_p171.txt"), result.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nNZ_SELFTEST_P171 → " + (result.ToString().Contains("Ок") ? "" : "НЕ СОШЛОСЬ") + "\n");
    }

    [CommandMethod("NZ_DIAG_P172")]
    public void DiagP172()
    {
        var db = Doc.Database;
        var log = new System.Text.StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            // Drawings without a unit setting are treated as one metre per unit.
            double mpu = s.MetersPerUnit ?? 1.0;
            double h = s.ToUnits(s.TextHeightM);
            // Stored in the shared state as k for every section placement.
            double guard = s.ToUnits(0.001) * KlSection.PlanScale(s) / CoaxialDupM;
            using var tr0 = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr0, s);
            // An empty drawing has Extmax not greater than Extmin, so a 100 × 100 box from the
            // origin is used instead.
            var ext = db.Extmax.X > db.Extmin.X
                ? new Extents3d(db.Extmin, db.Extmax) : new Extents3d(Point3d.Origin, new Point3d(100, 100, 0));
            // The row starts 30 m right of the drawing's right edge, level with its top.
            double x = ext.MaxPoint.X + s.ToUnits(30), y = ext.MaxPoint.Y;
            // A non-empty NZ_P172_RUN overrides the built-in run spec.
            string run = Environment.GetEnvironmentVariable("NZ_P172_RUN") is { Length: > 0 } r ? r : "20260714-022047";
            // Both contexts are passed by ref, so each placement sees the x left by the previous
            // one.
            var report = new DiagLogContext { log = log, db = db };
            var state = new PlanDiagState { plan = plan, tr = tr0, s = s, mpu = mpu, k = guard, h = h, x = x, y = y };
            // Each section is placed right of the previous one (PlaceSectionOnLine moves state.x).
            void PlaceSectionOnLine(string caption, string spec, Action<Ixdavel.Core.Kl.TrenchSection>? change, bool withNeighbours) =>
                Commands.PlaceSectionOnLine(caption, spec, change, withNeighbours, ref report, ref state);
            // These seven sections share the run spec, differ only in their section modifier, and
            // are placed without neighbours.
            PlaceSectionOnLine("План ВРУ-2", run, DelegateCache.Instance.ApplyZeroOffset, false);
            PlaceSectionOnLine("План СИЛ-4", run, DelegateCache.Instance.ApplyHalfOffset, false);
            PlaceSectionOnLine("ВРУ-1 north стык", run, DelegateCache.Instance.ApplyUnitOffset, false);
            PlaceSectionOnLine("ВРУ-1 middle стык", run, DelegateCache.Instance.ApplyHalfOffsetChecked, false);
            PlaceSectionOnLine("СИЛ-2 стык", run, DelegateCache.Instance.ApplyHalfOffsetAndClear, false);
            PlaceSectionOnLine("СИЛ-6 взрыв (basePosition ~250мм до взрыва)", run, DelegateCache.Instance.ApplyZeroOffsetAndClear, false);
            PlaceSectionOnLine("ВРУ-1центр взрыв", run, DelegateCache.Instance.ApplyZeroOffsetAndReset, false);
            // NZ_P172_EXTRA is a semicolon-separated list of drawing specs. The caption drops
            // anything after '*', the folder prefix and ".dwg", and these sections keep their own
            // layout and include neighbours.
            foreach (string f in (Environment.GetEnvironmentVariable("NZ_P172_EXTRA") ?? "..\\prj\\гост\\КЛ Листопадово\\КЛ-14 СИЛ-11-1-1.dwg;..\\prj\\гост\\КЛ Листопадово\\КЛ-3 СИЛ-3-2.dwg").Split(';'))
                PlaceSectionOnLine("ГОСТ " + f.Split('*')[0].Replace("..\\prj\\гост\\", "").Replace(".dwg", ""), f, null, true);
            tr0.Commit();
            // UCS and view twist are reset to world; a failure while changing the view is ignored.
            Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
            try { var v = Doc.Editor.GetCurrentView(); v.ViewTwist = 0; Doc.Editor.SetCurrentView(v); } catch { }
        }
        catch (System.Exception ex) { log.AppendLine("✗ " + ex); }
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz_diag_p172.txt"), log.ToString(), new System.Text.UTF8Encoding(true));
    }

    [CommandMethod("NZ_DIAG_P173")]
    public void DiagP173()
    {
        var db = Doc.Database;
        var log = new System.Text.StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            double mpu = s.MetersPerUnit ?? 1.0;
            // Both angles are in radians; a20 is 20°.
            double a0 = DrawingMath.GetViewAngle(db), a20 = 20 * Math.PI / 180;
            // GroundGrips.Start is called before the transaction opens.
            GroundGrips.Start(); using var tr = db.TransactionManager.StartTransaction();
            int reset = 0;
            // At most four boards with an entry grounding (a ground line to rebuild) get it reset.
            foreach (var id in DistributionBoard.All(db, tr).Where(v => v.EntryGround.Length > 0).Take(4))
            {
                // The entry grounding is overwritten and written back; the running count goes into
                // the log header.
                var v = DistributionBoard.Read(tr, id.Id); v.EntryGround = "ни земли";
                DistributionBoard.Write(db, tr, v, s);
                reset++;
            }
            GroundDevice.Sync(db, tr, s);
            // Polylines are filtered by DXF name before they are opened, then kept only if
            // IsEntryEnd accepts them.
            var ends = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>().Where(id => id.ObjectClass.DxfName == "LWPOLYLINE").Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Autodesk.AutoCAD.DatabaseServices.Polyline>().Where(NzTrenchEnd.IsEntryEnd).ToList();
            log.AppendLine($"платформа={(a0*180/Math.PI):0.0}°, концов {ends.Count}, ВРУ сброшено {reset}");
            // Only the first six entry ends are examined.
            foreach (var pl in ends.Take(6))
            {
                // The board is read through the link stored on the polyline; a null result logs
                // "?" as its caption.
                var ln = DistributionBoard.Read(tr, NzStore.ReadLink(tr, pl));
                var grips = new GripDataCollection();
                pl.GetGripPoints(grips, s.ToUnits(1), 5, Vector3d.ZAxis, GetGripPointsFlags.GripPointsOnly);
                // Counts the grips whose sub-entity marker is 1.
                int chord = grips.Cast<GripData>().Count(g => g.SubEntityMarker == 1);
                var go = GroundGrips.BuildGripState(pl);
                string ang = "чисто";
                if (go != null)
                {
                    // Segment length before the grip move, logged next to the length after it,
                    // both in metres via mpu.
                    double seg = pl.GetPoint2dAt(1).GetDistanceTo(pl.GetPoint2dAt(2));
                    pl.UpgradeOpen();
                    // The grip is set to the view angle plus 20°. The returned angle is taken
                    // relative to the view, normalised and converted to degrees.
                    double gd = DrawingMath.NormalizeAngle(GroundGrips.SetGripAngle(pl, a0 + a20).Item2 - a0) * 180 / Math.PI;
                    ang = $", гэ ТУ{gd:0.0}° пре {(go.Line is { } gl ? $"{DrawingMath.NormalizeAngle(gl - a0) * 180 / Math.PI:0.0}°" : "∅")}, сегм {seg*mpu:0.0}м, эк {pl.GetPoint2dAt(1).GetDistanceTo(pl.GetPoint2dAt(2))*mpu:0.0}м";
                }
                GroundDevice.Sync(db, tr, s);
                // The label is checked at vertex 2, or at the last vertex for shorter polylines.
                var mis = LabelIndex.FindNearestLabel(db, pl.ObjectId, pl.GetPoint3dAt(Math.Min(2, pl.NumberOfVertices - 1))) ?? "чисто";
                log.AppendLine($"{(ln != null ? DistributionBoard.Caption(ln) : "?")}, {pl.NumberOfVertices - 1}×2, тум {grips.Count}, хорд {chord}{ang}, подпись {mis}");
            }
            // Aborting discards the board resets and grip moves, so the command only reports.
            tr.Abort();
        }
        catch (System.Exception ex) { log.AppendLine("✗ " + ex); }
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "nz_diag_p173.txt"), log.ToString(), new System.Text.UTF8Encoding(true));
    }
}
