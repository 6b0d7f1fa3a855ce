using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Runs a chain of checks on the drawing and reports each one through add(passed, message). The
    /// transactions run in order, and later checks rely on earlier writes: the spigot limits saved
    /// from the first lamp, the lamp list extended with "CAT-0", and the chosen pole reassigned.
    /// jmax is used only for its directory, which is where the upward file search starts.
    /// </summary>
    private static void AssignLampsAndReport(Database db, StringBuilder data, Action<bool, string> add, string jmax)
    {
        // pole carries the project's first lamp and, later, the chosen pole number; its Matches*
        // predicates compare rows against these.
        LampMarkMatch pole = new LampMarkMatch();
        ProjectSettings project = ProjectSettings.Load(db);
        // The project must hold at least one lamp, because the first entry is read here and
        // changed again after the read transaction.
        pole.Lamp = project.Lamps[0];
        ObjectId poleId;
        ObjectId markerId;
        using (Transaction readTransaction = db.TransactionManager.StartTransaction())
        {
            // The first check needs at least two standard poles, and each of them must have a lamp
            // key.
            List<EnPoleRecord> standardPoles = PoleLayout.AllPoles(db, readTransaction).Where(DelegateCache.Instance.IsStandardPole).ToList();
            add(standardPoles.Count >= 2 && standardPoles.All(DelegateCache.Instance.HasLampKey), $"{StringTable.bfZ()}{standardPoles.Count}");
            List<EnPoleRecord> poles = PoleLayout.AllPoles(db, readTransaction);
            List<InstallationRow> rows = BuildInstallationRows(poles);
            InstallationRow lampRow = rows.FirstOrDefault(pole.MatchesInstallation);
            InstallationRow prefixedRow = rows.FirstOrDefault(DelegateCache.Instance.DesignationHasPrefix);
            InstallationRow rowA = rows.FirstOrDefault(DelegateCache.Instance.IsDesignationA);
            InstallationRow rowB = rows.FirstOrDefault(DelegateCache.Instance.IsDesignationB);
            InstallationRow rowC = rows.FirstOrDefault(DelegateCache.Instance.IsDesignationC);
            // Standard-bracket poles count two lamps each, and the other poles add their own lamp
            // counts. For example, 3 standard poles plus other poles with counts 1 and 4 give 3*2
            // + 1 + 4 = 11.
            int lampCount = poles.Count(DelegateCache.Instance.IsLampOnStandardBracket) * 2 + poles.Where(DelegateCache.Instance.IsLampOnOtherBracket).Sum(DelegateCache.Instance.LampCount);
            // The lamp row passes only if its quantity equals the computed count exactly and its
            // supplier equals the first lamp's maker.
            bool lampRowOk = lampRow != null && lampRow.Qty == lampCount && lampRow.Supplier == pole.Lamp.Maker && lampRow.Unit == StringTable.abr();
            add(lampRowOk, $"{StringTable.bfz()}{pole.Lamp.Mark}{StringTable.Gn()}{lampRow?.Qty}{StringTable.bGA()}{lampCount}{StringTable.bGa()}{lampRow?.Supplier}{StringTable.GK()}");
            // The masses are compared with exact double equality, so each stored mass must equal
            // the literal bit for bit.
            bool bracketRowsOk = prefixedRow != null && prefixedRow.Supplier == StringTable.bGB() && prefixedRow.MassKg == 116.3
                && rowA != null && rowA.MassKg == 15.2 && rowA.Qty == poles.Count(DelegateCache.Instance.HasStandardBracket)
                && rowB != null && rowB.Name == StringTable.aSF()
                && rowC != null && rowC.Name.StartsWith(StringTable.bGb(), StringComparison.Ordinal);
            add(bracketRowsOk, $"{StringTable.bGC()}{prefixedRow?.Designation}{StringTable.GetString53()}{prefixedRow?.MassKg}{StringTable.bGc()}{prefixedRow?.Supplier}{StringTable.bGD()}{rowA?.Qty}{StringTable.bGd()}{rowA?.MassKg}{StringTable.bGE()}{rowB?.Name}{StringTable.bGe()}{rowC?.Name}{StringTable.GK()}");
            List<BomRow> bom = SpecBuilder.Bom(new PoleEntry[] { GetPoleSpec(db, readTransaction, project) }, App.Reference, out List<string> bomNotes, false);
            add(bom.Any(pole.MatchesBom) && bom.Any(DelegateCache.Instance.IsPrefixedBySupplier), StringTable.bGF());
            DocTable table = BuildPoleTable(db, readTransaction, project);
            int rowIndex = table.Rows.FindIndex(pole.MatchesRowEnd);
            // The width limit carries a tiny margin for floating-point rounding. Widths summing to
            // 185.0000000000003 still pass, while 185.01 fails.
            bool tableOk = table.Head[4] == StringTable.aFu() && rowIndex >= 0 && table.Rows[rowIndex][4] == StringTable.bGf() + pole.Lamp.Mark && table.Widths.Sum() <= 185.000000001;
            // When no row matches, a fixed string is shown in place of the cell, so the report
            // never indexes row -1.
            add(tableOk, $"{StringTable.bGG()}{table.Head[4]}{StringTable.aga()}{(rowIndex >= 0 ? table.Rows[rowIndex][4] : StringTable.GetString30())}{StringTable.bGg()}{table.Widths.Sum()}{StringTable.bGH()}{pole.Lamp.Mark}{StringTable.bGh()}");
            readTransaction.Commit();
        }
        // Setting min and max to the same value narrows the first lamp's spigot range to exactly
        // 60 mm. This is saved in its own transaction before the remarks are read, so the remark
        // pass sees the new range.
        project.Lamps[0].SpigotMinMm = 60.0;
        project.Lamps[0].SpigotMaxMm = 60.0;
        using (Transaction saveTransaction = db.TransactionManager.StartTransaction())
        {
            LampList.Save(db, saveTransaction, project.Lamps);
            saveTransaction.Commit();
        }
        using (Transaction remarkTransaction = db.TransactionManager.StartTransaction())
        {
            // Poles are read again inside this transaction, so the remarks reflect the saved lamp
            // list.
            List<string> remarks = PoleLayout.LampRemarks(db, remarkTransaction, PoleLayout.AllPoles(db, remarkTransaction));
            add(remarks.Any(DelegateCache.Instance.ContainsBothMarkers2), StringTable.bGI() + string.Join(";", remarks));
            remarkTransaction.Commit();
        }
        string path = null;
        // Climbs from jmax's directory toward the root and stops at the first ancestor that holds
        // the relative file. The loop ends when Parent returns null past the root.
        for (DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(jmax)); directoryInfo != null && path == null; directoryInfo = directoryInfo.Parent)
        {
            if (File.Exists(Path.Combine(directoryInfo.FullName, StringTable.bGi(), StringTable.bGJ(), StringTable.bGj(), StringTable.bGK(), StringTable.bGk())))
            {
                path = Path.Combine(directoryInfo.FullName, StringTable.bGi(), StringTable.bGJ(), StringTable.bGj(), StringTable.bGK(), StringTable.bGk());
            }
        }
        add(path != null, "L: required sample items exist");
        string[] sampleLines = LampList.ReadLines(path);
        // The lamp is built from the parsed photometry plus the raw lines, and is keyed "CAT-0",
        // the key assigned to the pole below.
        LampMark lamp = LampCatalog.FromFile(Photometry.Parse(sampleLines), sampleLines, path, "CAT-0");
        project.Lamps.Add(lamp);
        List<string> parameters = new List<string>();
        StringBuilder log;
        using (Transaction transaction = db.TransactionManager.StartTransaction())
        {
            MarkerBuilder marker = new MarkerBuilder();
            // The extended lamp list is saved first so that reading poles with project.Lamps can
            // resolve the new key.
            LampList.Save(db, transaction, project.Lamps);
            // Picks the first pole by natural number order, so "2" comes before "10". First throws
            // if no pole passes the filter.
            EnPoleRecord enPoleRecord = PoleLayout.AllPoles(db, transaction, project.Lamps).Where(DelegateCache.Instance.PoleHasLine).OrderBy(DelegateCache.Instance.PoleNumber3, NaturalComparer.Instance).First();
            poleId = enPoleRecord.Id;
            pole.poleNo = enPoleRecord.Number;
            enPoleRecord.Lamp = "CAT-0";
            // Both manual flags are cleared before Resolve runs against the updated lamp list.
            enPoleRecord.LampWManual = false;
            enPoleRecord.CosManual = false;
            PoleLayout.Resolve(enPoleRecord, project.Lamps);
            PoleLayout.Update(db, transaction, enPoleRecord);
            BlockTableRecord modelSpace = (BlockTableRecord)transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // A closed 30 x 30 square is drawn centred on the pole, with corners listed
            // counter-clockwise from the lower left. A pole at (100,200) gives (85,185),
            // (115,185), (115,215) and (85,215).
            marker.Line50 = new Polyline
            {
                Closed = true
            };
            Point3d position = enPoleRecord.Position;
            marker.Line50.AddVertexAt(0, new Point2d(position.X - 15.0, position.Y - 15.0), 0.0, 0.0, 0.0);
            marker.Line50.AddVertexAt(1, new Point2d(position.X + 15.0, position.Y - 15.0), 0.0, 0.0, 0.0);
            marker.Line50.AddVertexAt(2, new Point2d(position.X + 15.0, position.Y + 15.0), 0.0, 0.0, 0.0);
            marker.Line50.AddVertexAt(3, new Point2d(position.X - 15.0, position.Y + 15.0), 0.0, 0.0, 0.0);
            markerId = modelSpace.AppendEntity(marker.Line50);
            transaction.AddNewlyCreatedDBObject(marker.Line50, true);
            // The marker supplies one point for each of the four vertex indices 0 to 3.
            List<Point3d> points = Enumerable.Range(0, 4).Select(marker.GetPoint).ToList();
            int lampTotal;
            Photometry photometry;
            // Settings are reloaded from the database instead of reusing project, so the
            // calculation works from what was saved.
            RoadLightResult roadLightResult = CalculateRoadLighting(db, transaction, ProjectSettings.Load(db), points, out photometry, out lampTotal, parameters);
            add(roadLightResult != null && roadLightResult.EAvg > 0.0 && parameters.Any(DelegateCache.Instance.IsFirstPrefixMatch), "D: light calculated result=" + ((roadLightResult == null) ? "none" : App.Num(roadLightResult.EAvg, StringTable.qB()) + ":lx") + StringTable.Fc() + string.Join(";", parameters));
            // The result labels are tied to the marker square through its id.
            WriteResultLabels(db, transaction, project, markerId, roadLightResult);
            // This check passes only when no remark matches the filter after the new lamp has been
            // assigned.
            add(!PoleLayout.LampRemarks(db, transaction, PoleLayout.AllPoles(db, transaction)).Any(DelegateCache.Instance.IsSecondPrefixMatch), "F: side remark prevented");
            transaction.Commit();
        }
        using (Transaction editTransaction = db.TransactionManager.StartTransaction())
        {
            // The pole is reopened by the id kept from the previous transaction, since the earlier
            // record belonged to a committed transaction.
            EnPoleRecord editedPole = PoleLayout.ReadPole(editTransaction, poleId);
            editedPole.Lamp = "1";
            PoleLayout.Resolve(editedPole, project.Lamps);
            PoleLayout.Update(db, editTransaction, editedPole);
            List<string> remarks = PoleLayout.LampRemarks(db, editTransaction, PoleLayout.AllPoles(db, editTransaction));
            // After the manual reassignment, a remark must refer to the chosen pole's number.
            add(remarks.Any(pole.MatchesPoleRef), "G: manual edit prevented control:" + pole.poleNo + StringTable.bGO() + string.Join(";", remarks));
            editTransaction.Commit();
        }
        log = data;
        // The summary is appended last and lists only the calculation parameters that pass the
        // filter, together with the chosen pole number.
        log.AppendLine("E: installed remark=" + string.Join(StringTable.Fc(), parameters.Where(DelegateCache.Instance.IsThirdPrefixMatch)) + ";Pole No=" + pole.poleNo + StringTable.bGp());
    }
}
