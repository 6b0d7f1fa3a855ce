/*
 * Builds a self-check report around project synchronisation. It records pole metrics, inserts two
 * lamp records at the first two anchored poles and runs SyncProject. It then reopens the drawing
 * to verify that pole figures are unchanged and that lamp placement, labels, the EN works block,
 * cable length and remarks agree. Each result goes to the caller's check callback with a
 * diagnostic message, and summary lines go to the StringBuilder. The three transactions must run
 * in this order, since the last one reads what the second inserted and what the sync produced.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Reference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Ixdavel.Acad;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad;

public partial class Commands
{

    internal static void BuildReport(Database db, StringBuilder sb, Action<bool, string> check)
    {
        var link = new LampLink();
        ProjectSettings ps = ProjectSettings.Load(db);
        int eoAll, eoRows;
        double riseTotal, eoLen;
        EnPoleRecord firstPole;
        ObjectId twinId;
        double rot;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Poles with RiseInstall equal to 1, in natural number order (so 2 sorts before 10).
            // At least two must exist, otherwise the anchored[1] index throws.
            var anchored = PoleLayout.AllPoles(db, tr).Where(p => p.RiseInstall == 1).OrderBy(p => p.Number, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
            firstPole = anchored[0];
            link.Pole7 = anchored[1];
            // Baseline figures taken before any insert; the third transaction compares against
            // them to show the sync left the poles untouched.
            eoAll = PoleLayout.AllPoles(db, tr).Count;
            eoRows = BuildPoleTable(db, tr, ps).Rows.Count;
            eoLen = BuildInstallationRows(PoleLayout.AllPoles(db, tr)).Where(row => row.Kind == "опора").Sum(row => row.MeasureLength);
            riseTotal = PoleLayout.AllPoles(db, tr).Sum(p => p.RiseInstall ?? 0);
            tr.Commit();
        }
        // the lamp column stands beside the first pole, the line arm on the second
        rot = 0;
        EnOutLampRecord outRec, lineArm;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Existing-source lamp offset by CoaxialDupM along Y from the first pole, 6 m high
            // with a 0.5 arm and 10° tilt; the placement and label checks below expect exactly
            // these values.
            outRec = new EnOutLampRecord { Position = firstPole.Position + new Vector3d(0, CoaxialDupM, 0), Rotation = -Math.PI / 2, Lamp = ps.Lamps[0].Key, Source = EnOut.SourceExisting, HeightM = 6.0, ArmM = 0.5, TiltDeg = 10 };
            link.EntityId = EnOut.Insert(db, tr, outRec, ps);
            // Second record at the second anchored pole, with source SourceEo and zero height; its
            // id is kept so its label can be checked later.
            lineArm = new EnOutLampRecord { Position = link.Pole7.Position, Rotation = rot, Lamp = ps.Lamps[0].Key, Source = EnOut.SourceEo, HeightM = 0 };
            twinId = EnOut.Insert(db, tr, lineArm, ps);
            tr.Commit();
        }
        // The sync runs after the inserts are committed and before the verifying transaction, so
        // the checks see its result.
        SyncProject(db, ps);

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var match = new PoleLinkMatch { Parent = link, Transaction = tr };
            var sums = new EnRowsSum();
            var poles = PoleLayout.AllPoles(db, tr);
            double eLen = BuildInstallationRows(poles).Where(row => row.Kind == "опора").Sum(row => row.MeasureLength);
            // Counts must match exactly, while lengths and rise sums are compared with a 1e-9
            // tolerance.
            check(poles.Count == eoAll && BuildPoleTable(db, tr, ps).Rows.Count == eoRows
                && Math.Abs(eLen - eoLen) < 1e-9
                && Math.Abs(poles.Sum(p => p.RiseInstall ?? 0) - riseTotal) < 1e-9,
              $"poles {poles.Count}/{eoAll}, L07 {eLen}/{eoLen}, SUMIF {poles.Sum(p => p.RiseInstall ?? 0)}/{riseTotal}");

            check(Props.KindOf(tr, link.EntityId) == EnOut.Kind, $"kind {Props.KindOf(tr, link.EntityId)}");
            var works = new List<string>(); var ints = new List<string>();
            var cells = EnOut.Places(db, tr, ps, works, ints).ToList();
            var ppu = ps.MetersPerUnit ?? 1;
            // Exactly one placement cell is accepted even though two records were inserted.
            // Coordinates are scaled by MetersPerUnit, or 1 when it is unset. The expected Y lies
            // 0.5 below the scaled insert point: pole Y 100, offset d and ppu 1 give 100 + d -
            // 0.5.
            bool cellOk = cells.Count == 1 && cells[0].Source == EnOut.SourceExisting && Math.Abs(cells[0].Z - 6) < 1e-9
                && Math.Abs(cells[0].TiltDeg - 10) < 1e-9
                && Math.Abs(cells[0].X - firstPole.Position.X * ppu) < 1e-6
                && Math.Abs(cells[0].Y - (firstPole.Position.Y + CoaxialDupM) * ppu + 0.5) < 1e-6
                && cells[0].Photo is not null && works.Any(w => w.StartsWith("Не запитанные цоколи"));
            check(cellOk, $"lamp col {cells.Count}: {string.Join(";", cells.Select(c => $"{c.Source} z={c.Z} tilt={c.TiltDeg} d=({c.X},{c.Y})"))} / unfed: {string.Join(",", works)}");

            var labels = Kl.LabelCatalog(db, tr, ps);
            Kl.LabelItem tw, clone;

            check(labels.TryGetValue(link.EntityId, out tw) && tw.Top == "кл.0,4" && tw.Bottom == "6м-10° Я2-82"
                && labels.TryGetValue(twinId, out clone) && clone.Top == "Л = 1212м",
              $"clone header {(labels.TryGetValue(link.EntityId, out var t) ? t.Top : "-")}");

            // Passes if any model-space entity is linked to the pole and lamp held in link, or if
            // the label block is not available in the drawing at all.
            bool used = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>().Any(match.IsLinkedEntity);
            check(used || !Labels.BlockAvailable(db, tr), "koshtorys block or its labels are missing");

            var doc = CrossingMarks.WorksAll(db, tr, ps);
            // EN rows are those strictly between the marker row and the next section start, or the
            // table end. For example, a marker at 4 and a next section at 9 gives Take(9-4-1),
            // which is rows 5 to 8. Without a marker, StartIndex is -1 and the row list is empty.
            sums.StartIndex = doc.Rows.FindIndex(r => r[0] == SyncMarkers.EnBerth);
            int sections = sums.StartIndex < 0 ? 0 : doc.Sections.Where(sums.IsAfterStart).DefaultIfEmpty(doc.Rows.Count).Min();
            sums.enRows = sums.StartIndex < 0 ? [] : doc.Rows.Skip(sums.StartIndex + 1).Take(sections - sums.StartIndex - 1).ToList();
            sums.spec = BuildInstallationRows(poles);
            // Cable length is the eighth column of the last row, parsed with App.Ru. For each line
            // leaving a known pole whose first segment has no From, that line's RiseStartM is
            // subtracted.
            double cableM = double.Parse(BuildCableTable(db, tr, ps).Rows.Last()[7], App.Ru);
            foreach (var line in PoleLayout.AllLines(db, tr).Where(l => PoleLayout.Data(l).FromPole.Length > 0 && poles.Any(p => CableLayout.HandleOf(p.Id) == PoleLayout.Data(l).FromPole)))
            {
                var ls = PoleLayout.Segments(tr, line, poles, ps).FirstOrDefault();
                if (ls is not null && ls.From == null) cableM -= PoleLayout.Data(line).RiseStartM;
            }
            // Each row sum is compared exactly against its paired prefix sum. Only the cable
            // geometry uses a 0.05 tolerance, and it must also be positive.
            check(sums.StartIndex >= 0
                && sums.SumRowsFrom(StringTable.aSN()) == eoLen
                && sums.SumRowsFrom(StringTable.aSN()) == sums.SumByPrefix(StringTable.aFu())
                && sums.SumRowsFrom(StringTable.bGX()) == sums.SumByPrefix(StringTable.bGx())
                && sums.SumRowsFrom(StringTable.bGY()) == sums.SumByPrefix(StringTable.arL())
                && sums.SumRowsFrom(StringTable.bGy()) == sums.SumByPrefix(StringTable.bGb())
                && sums.SumRowsFrom(StringTable.bGZ()) == sums.SumByPrefix(StringTable.aSF())
                && Math.Abs(sums.SumRowsFrom(StringTable.bGz()) - cableM) < 0.05 && cableM > 0,
              $"{(sums.StartIndex >= 0 ? "EN block" : "EN missing")} levels {sums.SumRowsFrom(StringTable.aSN())}/{sums.SumByPrefix(StringTable.aFu())}/{eoLen}"
              + $", ends {sums.SumRowsFrom(StringTable.bGX())}/{sums.SumByPrefix(StringTable.bGx())}"
              + $", attach {sums.SumRowsFrom(StringTable.bGY())}/{sums.SumByPrefix(StringTable.arL())}"
              + $", {sums.SumRowsFrom(StringTable.bGy())}/{sums.SumByPrefix(StringTable.bGb())}"
              + $", {sums.SumRowsFrom(StringTable.bGZ())}/{sums.SumByPrefix(StringTable.aSF())}"
              + $", geometry {sums.SumRowsFrom(StringTable.bGz())}/{cableM}");
            sb.AppendLine($"Вуличне освітлення: {sums.SumRowsFrom(StringTable.aSN())}; {sums.SumRowsFrom(StringTable.bGX())}/{sums.SumRowsFrom(StringTable.bGY())}/{sums.SumRowsFrom(StringTable.bGy())}/{sums.SumRowsFrom(StringTable.bGZ())}; Л = {App.Num(cableM, StringTable.eX())} м");
            var remarks = EnOut.Remarks(db, tr, ps, poles);
            // Remarks must mention the clip marker and the pole number, but never the lamp
            // entity's handle.
            check(remarks.Any(p => p.Contains(SyncMarkers.Q1ClipRu)) && remarks.Any(link.ContainsPoleNumber) && !remarks.Any(link.ContainsEntityHandle),
              "remark: " + string.Join("; ", remarks));
            tr.Commit();
        }
        // Appended after the last commit, naming the second anchored pole.
        sb.AppendLine($"{link.Pole7.Number}: таблиця кошторису");
    }
}
