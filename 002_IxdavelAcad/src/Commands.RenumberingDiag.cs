/*
 * Three AutoCAD diagnostic commands, each running one scenario against the active drawing. Each
 * one builds a text report in a StringBuilder, collects failed checks in a list and ends with a
 * pass line or a list of failures. P194 strips numbering, then copies and erases a cable line,
 * reporting the numbering tables after each step. P195 builds and places the bill-of-materials and
 * works tables. P196 round-trips the project card and checks the attributes on a placed frame and
 * sheet. An exception inside a scenario is appended to its report rather than thrown, so the
 * report file is still written afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Sheets;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Runs the renumbering scenario in three committed transactions in a fixed order: clear or
        /// seed, copy, erase. Each later report reads the data committed by the step before it.
        /// </summary>
        [CommandMethod("NZ_DIAG_P194")]
        public void DiagP194()
        {
            // BlockSearch is a struct here: it is declared without new, and its fields are
            // assigned one by one. It is passed by ref so that the searches and the table reports
            // can add entries to scope.bad, which decides the final pass line.
            BlockSearch scope;
            scope.db = Doc.Database;
            var sb = new StringBuilder();
            scope.bad = new List<string>();
            try
            {
                var report = new ReportWriter();
                var proj = ProjectSettings.Load(scope.db);
                report.Scale = proj.UnitsPerPaperMm;
                // The joint value comes from the environment variable named by P194JointEnvVar. If
                // that variable is unset, the default joint is used.
                string joint = Environment.GetEnvironmentVariable(StringTable.P194JointEnvVar()) ?? StringTable.P194DefaultJoint();
                // Only a positive integer is accepted. Unset, unparsable, zero or negative values
                // give 5, so "3" gives 3 and "0" or "x" give 5.
                int copies = int.TryParse(Environment.GetEnvironmentVariable(StringTable.P194CopiesEnvVar()), out int cc) && cc > 0 ? cc : 5;
                // LiveLog gathers lines while the scenario runs. They are copied into the report
                // at the end, and the finally block sets it back to null.
                LiveLog = new List<string>();

                List<ObjectId> roots;
                using (var tr = scope.db.TransactionManager.StartTransaction())
                {
                    // Pole entities come first, then cable entities, both found by their DXF kind.
                    roots = FindEntitiesByDxf(tr, StringTable.P194PoleKind(), ref scope).Concat(FindEntitiesByDxf(tr, StringTable.P194CableKind(), ref scope)).ToList();
                    // With no poles or cables there is nothing to unnumber. A journal document is
                    // inserted instead, 50 paper millimetres right of the drawing extents; with a
                    // scale of 2 units per mm, that is 100 units right of Extmax.X.
                    if (roots.Count == 0)
                    {
                        var m0 = scope.db.Extmax;
                        InsertDocument(scope.db, tr, proj, CableLayout.Journal(scope.db, tr, proj), StringTable.P194SeedCategory(),
                            new Point3d(m0.X + 50 * report.Scale, m0.Y, 0), null, joint, 0, null, StringTable.NumbersStoreKey());
                        sb.AppendLine(StringTable.P194SeedCreated());
                    }
                    else
                    {
                        // Each root loses its number and joint keys and is stamped with the
                        // approval value and the chosen joint. UpdateDocuments2 then has to assign
                        // fresh numbers.
                        foreach (var rid in roots)
                        {
                            var dbo = tr.GetObject(rid, OpenMode.ForWrite);
                            var st = NzStore.Read(tr, dbo);
                            st.Remove(StringTable.NumberKey());
                            st.Remove(StringTable.JointKey());
                            st[StringTable.ApprovedByKey()] = StringTable.GetString30();
                            st[StringTable.MarkedWithKey()] = joint;
                            NzStore.Write(tr, dbo, StringTable.NumbersStoreKey(), st, ObjectId.Null);
                        }
                        sb.AppendLine($"{StringTable.P194Unnumbered()}{roots.Count}{StringTable.P194UnnumberedJoint()}{joint}{StringTable.P194UnnumberedUpdated()}{UpdateDocuments2(scope.db, tr, proj)}");
                    }
                    // Committing here lets the table report below see the new numbering.
                    tr.Commit();
                }
                sb.AppendLine(report.BuildTableReport(StringTable.P194RenumberTitle(), ref scope));

                var copied = new List<ObjectId>();
                using (var tr = scope.db.TransactionManager.StartTransaction())
                {
                    // The first line in natural name order is the copy source. With no lines,
                    // First() throws, and the catch writes the exception into the report.
                    KlLineRecord j = CableLayout.AllLines(scope.db, tr).OrderBy(DelegateCache.Instance.LineRecordName, NaturalComparer.Instance).First();
                    var src = (Polyline)tr.GetObject(j.Id, OpenMode.ForRead);
                    var btr = (BlockTableRecord)tr.GetObject(src.OwnerId, OpenMode.ForWrite);
                    for (int cn = 1; cn <= copies; cn++)
                    {
                        var pl = (Polyline)src.Clone();
                        // Copy cn is shifted up by cn times SameAxisM, so the copies sit at
                        // different offsets from the source and from each other.
                        pl.TransformBy(Matrix3d.Displacement(new Vector3d(0, proj.ToUnits(SameAxisM * cn), 0)));
                        var idn = btr.AppendEntity(pl);
                        tr.AddNewlyCreatedDBObject(pl, true);
                        // The source record is read again on every pass, so each copy gets an
                        // unmodified record. Only its Id and Name are changed, with names ending 1
                        // to copies.
                        var lr = CableLayout.ReadLine(tr, j.Id);
                        lr.Id = idn;
                        lr.Name = StringTable.P194CopyName() + cn.ToString();
                        CableLayout.WriteLine(tr, lr);
                        copied.Add(idn);
                    }
                    // Documents are updated inside the same transaction, so the new lines are
                    // counted before the commit.
                    sb.AppendLine($"{StringTable.Text1012()}{copies}{StringTable.P194CopiesOn()}{j.Name}{StringTable.P194CopiesUpdated()}{UpdateDocuments2(scope.db, tr, proj)}");
                    tr.Commit();
                }
                sb.AppendLine(report.BuildTableReport($"{StringTable.P194AfterCopiesTitle()}{copies}", ref scope));
                using (var tr = scope.db.TransactionManager.StartTransaction())
                {
                    // The copies are erased in their own transaction, so the report taken before
                    // this step still shows them.
                    foreach (var id in copied) tr.GetObject(id, OpenMode.ForWrite).Erase();
                    sb.AppendLine($"{StringTable.Text1010()}{copies}{StringTable.P194CopiesErased()}{UpdateDocuments2(scope.db, tr, proj)}");
                    tr.Commit();
                }
                sb.AppendLine(report.BuildTableReport($"{StringTable.P194AfterEraseTitle()}{copies}", ref scope));
                foreach (string line in LiveLog) sb.AppendLine(StringTable.LiveLogPrefix() + line);
                // An empty bad list gives the all-passed line. Otherwise every failure is joined
                // on one line.
                sb.AppendLine(scope.bad.Count == 0 ? StringTable.AllChecksPassed() : StringTable.FailedPrefix() + string.Join(StringTable.ListSeparator(), scope.bad));
            }
            catch (System.Exception e) { sb.AppendLine(StringTable.FailedPrefix() + e); }
            finally { LiveLog = null; }
            // The report goes to the folder in the temp environment variable named by TempEnvVar,
            // or to the system temp path. UTF8Encoding(true) writes a byte-order mark.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.TempEnvVar()) ?? Path.GetTempPath(), StringTable.P194ReportFile()), sb.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(StringTable.P194Done());
        }

        /// <summary>
        /// Builds the bill-of-materials rows and checks the cable rows. It then places the bill of
        /// materials and a works table next to the drawing and lists the works and check rows.
        /// </summary>
        [CommandMethod("NZ_DIAG_P195")]
        public void DiagP195()
        {
            var db = Doc.Database;
            var sb = new StringBuilder();
            var bad = new List<string>();
            try
            {
                var proj = ProjectSettings.Load(db);
                string jm = Environment.GetEnvironmentVariable(StringTable.JointMakerEnvVar());
                // A non-empty joint-maker variable is saved into the project settings before the
                // rows are built, so the rows use it.
                if (!string.IsNullOrEmpty(jm)) { proj.JointMaker = jm; proj.Save(db); sb.AppendLine(StringTable.JointMakerSet() + jm); }
                double k = proj.UnitsPerPaperMm;

                List<BomRow> rows; List<string> fails; string fnam;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Poles are read only when the drawing has data; otherwise an empty list is
                    // passed.
                    List<PoleRecord> poles = HasDrawingData(db) ? Drawing.ReadPoles(db, tr, null) : new List<PoleRecord>();
                    rows = CollectBomRows(db, tr, poles, proj, out fails, out fnam);
                    foreach (string bad1 in fails) sb.AppendLine(StringTable.BomFailPrefix() + bad1);
                    tr.Commit();
                }
                // Null rows mean no bill of materials could be built. The throw ends the scenario
                // through the catch.
                if (rows == null) throw new InvalidOperationException(StringTable.BomMissing());
                // Level 1 rows are group headings and print only a number and a name. All other
                // rows print the full column set.
                foreach (var r in rows)
                    if (r.Level == 1) sb.AppendLine($"{StringTable.BomGroupIndent()}{r.Number}{StringTable.BomGroupGap()}{r.Name}");
                    else
                    {
                        sb.AppendLine($"{StringTable.BomRowIndent()}{r.Number}{StringTable.ColumnGap()}{r.Name}{StringTable.ColumnGap()}{r.Designation.Replace(StringTable.GetString63(), StringTable.DesignationMarkerShown())}{StringTable.ColumnGap()}{r.Unit}{StringTable.ColumnGap()}{App.Qty(r.Qty, r.Unit)}{StringTable.ColumnGap()}{r.Note}");
                        // A cable-prefixed row counts as a failure unless its Rank is 16, or it is
                        // in metres and its designation carries the marker.
                        if (r.Name.StartsWith(StringTable.CableNamePrefix(), StringComparison.Ordinal) && r.Rank != 16 && (r.Unit != StringTable.MetreUnit() || !r.Designation.Contains(StringTable.GetString63()))) bad.Add(StringTable.CableNotFromRoute() + r.Name);
                        if (r.Name.StartsWith(StringTable.BomWatchedPrefix(), StringComparison.Ordinal)) sb.AppendLine(StringTable.BomWatchedNote());
                    }
                Point3d m0 = db.Extmax;
                // The table is placed 60 paper millimetres right of the drawing extents.
                var m = new Point3d(m0.X + 60 * k, m0.Y, 0);
                using (Transaction tr2 = db.TransactionManager.StartTransaction())
                {
                    // InsertPaged returns the created table ids plus the total height and width.
                    // Tables.LastMode, LastMissing and LastSheets are read right after it, before
                    // any other Tables call.
                    List<ObjectId> ids = Tables.InsertPaged(db, tr2, Tables.Bom(db, rows, fnam), m, proj, out double height, out Point3d _, out double width, null, null, 0, StringTable.GetString30(), StringTable.SheetDocumentCode(), 0);
                    sb.AppendLine($"{StringTable.BomPlaced()}{fnam}{StringTable.BomPlacedTables()}{ids.Count}{StringTable.BomPlacedMode()}{Tables.LastMode}{StringTable.BomPlacedMissing()}{Tables.LastMissing}{StringTable.BomPlacedSheets()}{string.Join(StringTable.GetString149(), Tables.LastSheets)}{DescribeFrames(tr2)}");
                    sb.AppendLine($"{StringTable.BomAt()}{App.Num(m.X, StringTable.CoordFormat())}{StringTable.GetString149()}{App.Num(m.Y, StringTable.CoordFormat())}{StringTable.BomWidth()}{App.Num(width / k, StringTable.GetString342())}{StringTable.BomHeight()}{App.Num(height / k, StringTable.GetString342())}{StringTable.MillimetreSuffix()}");
                    // Any missing sheet after paging counts as a failure.
                    if (Tables.LastMissing > 0) bad.Add($"{StringTable.MissingSheetsPrefix()}{Tables.LastMissing}");
                    DocTable works = CrossingMarks.WorksAll(db, tr2, proj);
                    // The works table goes below the bill of materials by its height, but by at
                    // least 297 paper mm, plus an 80 mm gap. With k = 1 and a height of 150, it is
                    // placed 377 units below m.
                    var worksAt = new Point3d(m.X, m.Y - Math.Max(height, 297 * k) - 80 * k, 0);
                    Tables.InsertDoc(db, tr2, works, worksAt, proj, out double worksHeight, null, 0);
                    sb.AppendLine($"{StringTable.WorksPlaced()}{works.Title}{StringTable.Text719()}{works.Document}{StringTable.WorksRows()}{works.Rows.Count}{StringTable.WorksAt()}{App.Num(worksAt.X, StringTable.CoordFormat())}{StringTable.GetString149()}{App.Num(worksAt.Y, StringTable.CoordFormat())}{StringTable.WorksHeight()}{App.Num(worksHeight / k, StringTable.GetString342())}{StringTable.WorksMode()}{Tables.LastMode}{StringTable.WorksSheets()}{string.Join(StringTable.GetString149(), Tables.LastSheets)}{DescribeFrames(tr2)}");
                    foreach (string[] row in works.Rows) sb.AppendLine(StringTable.WorksRowPrefix() + string.Join(StringTable.ColumnGap(), row));
                    // Only the check rows that pass RowHasMarker are listed.
                    foreach (string[] row in CableLayout.Checks(db, tr2, proj).Rows.Where(DelegateCache.Instance.RowHasMarker)) sb.AppendLine(StringTable.CheckRowPrefix() + string.Join(StringTable.ColumnGap(), row));
                    tr2.Commit();
                }
                sb.AppendLine(bad.Count == 0 ? StringTable.AllChecksPassed() : StringTable.FailedPrefix() + string.Join(StringTable.ListSeparator(), bad));
            }
            catch (System.Exception e) { sb.AppendLine(StringTable.FailedPrefix() + e); }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.TempEnvVar()) ?? Path.GetTempPath(), StringTable.P195ReportFile()), sb.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(StringTable.P195Done());
        }

        /// <summary>
        /// Checks the project card round trip and the sheet host dictionary. It then places a frame
        /// and a sheet and verifies that their attributes carry the card values.
        /// </summary>
        [CommandMethod("NZ_DIAG_P196")]
        public void DiagP196()
        {
            var db = Doc.Database;
            var sb = new StringBuilder();
            var bad = new List<string>();
            try
            {
                // The sheet host is configured before the first frame scan and before any
                // SheetHost call.
                App.ConfigureSheetHost();
                int own = SheetDrawing.Scan(db).Count;
                sb.AppendLine($"{StringTable.OwnFramesCount()}{own}");

                var pj = ProjectSettings.Load(db);
                double? u0 = pj.MetersPerUnit;
                // If no metres-per-unit value is set yet, 1.0 is saved so that later sheet
                // placement has a unit.
                if (!u0.HasValue) { pj.MetersPerUnit = 1.0; pj.Save(db); }
                var card = ProjectCard.Load(db);
                sb.AppendLine($"{StringTable.CardSummary()}{card[StringTable.Text907()]}{StringTable.CardFieldSeparator()}{card[StringTable.StageKey()]}{StringTable.ClosingSuffix()}");
                // This checks the card as loaded, before the expected values below overwrite it.
                if (card[StringTable.Text907()] != StringTable.Text908()) bad.Add(StringTable.DesignationNotLoaded());
                var exp = new Dictionary<string, string>
                {
                    [StringTable.CardKey1()] = StringTable.CardValue1(),
                    [StringTable.CardKey2()] = StringTable.CardValue2(),
                    [StringTable.CardKey3()] = StringTable.CardValue3(),
                    [StringTable.StageKey()] = StringTable.StageValue(),
                    [StringTable.Text907()] = StringTable.DesignationValue(),
                    [StringTable.CardKey5()] = StringTable.CardValue5(),
                    [StringTable.CardKey6()] = StringTable.CardValue6(),
                    [StringTable.CardKey7()] = StringTable.CardValue7(),
                    [StringTable.CardKey8()] = StringTable.CardValue8(),
                    [StringTable.CardKey9()] = StringTable.CardValue9(),
                    [StringTable.CardKey10()] = StringTable.CardValue10()
                };
                // The expected values are saved and then loaded again. Every key must read back
                // unchanged.
                ProjectCard.Save(db, exp);
                var back = ProjectCard.Load(db);
                foreach (var kv in exp)
                    if (back[kv.Key] != kv.Value) bad.Add($"{StringTable.CardMismatch()}{kv.Key}{StringTable.CardMismatchValue()}{kv.Value}{StringTable.CardMismatchRead()}{back[kv.Key]}{StringTable.ClosingSuffix()}");
                var hostu = SheetHost.Dictionary(db);
                // The host dictionary must exist and carry the expected stage value.
                if (hostu == null || hostu.GetValueOrDefault(StringTable.StageKey()) != StringTable.StageValue()) bad.Add(StringTable.HostCardMissing());
                sb.AppendLine(StringTable.CardReadBack() + string.Join(StringTable.ListSeparator(), back.Select(DelegateCache.Instance.PairAsText)));
                // s converts millimetres to drawing units. It falls back to 1.0 when the host has
                // no UnitsPerMm delegate.
                double s = SheetHost.UnitsPerMm?.Invoke(db) ?? 1.0;
                // The frame spans 400 by 270 mm from the origin, and the 420 by 297 sheet is
                // placed 400 mm below it.
                PlaceResult dev = SheetFrameBlock.PlaceInModel(db, new Point3d(0, 0, 0), new Point3d(400 * s, 270 * s, 0), StringTable.FramePlaceName());
                if (!dev.Ok) bad.Add(StringTable.FrameNotPlaced());
                PlaceResult a3 = SheetFrameNext.PlaceSheet(db, new Point3d(0, -400 * s, 0), SheetFormats.BySize(420, 297, 1), StringTable.SheetNumberText(), StringTable.SheetDocumentCode(), false, 0);
                if (!a3.Ok) bad.Add(StringTable.SheetNotPlaced());
                using (OpenCloseTransaction letr = db.TransactionManager.StartOpenCloseTransaction())
                {
                    foreach ((ObjectId id, string car) in new[] { (dev.Id, StringTable.FrameLabel()), (a3.Id, StringTable.SheetLabel()) })
                    {
                        // A failed placement leaves a null id. That item is skipped here because
                        // its failure is already recorded.
                        if (id.IsNull) continue;
                        var br = (BlockReference)letr.GetObject(id, OpenMode.ForRead);
                        // Tags are compared without regard to case. A repeated tag keeps the last
                        // value read.
                        var attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (ObjectId ai in br.AttributeCollection)
                        { var at = letr.GetObject(ai, OpenMode.ForRead) as AttributeReference; if (at != null) attrs[at.Tag] = at.TextString; }
                        sb.AppendLine(car + StringTable.LabelSeparator() + string.Join(StringTable.ListSeparator(), attrs.Where(DelegateCache.Instance.HasPairValue).Select(DelegateCache.Instance.PairToText)));
                        // A missing stage attribute falls back to GetString30, so it is reported
                        // as a mismatch against the expected stage.
                        string stage = attrs.TryGetValue(StringTable.StageKey(), out var sv) ? sv : StringTable.GetString30();
                        // The frame must carry the card's stage value, and the sheet must carry
                        // the separate sheet stage value.
                        string want = car == StringTable.FrameLabel() ? StringTable.StageValue() : StringTable.SheetStageValue();
                        if (stage != want) bad.Add($"{car}{StringTable.StageMismatch()}{stage}{StringTable.StageExpected()}{want}{StringTable.ClosingSuffix()}");
                        // Each listed card value must appear as the value of some attribute, under
                        // any tag.
                        foreach (string k in new[] { exp[StringTable.CardKey1()], exp[StringTable.CardKey3()], StringTable.DesignationValue(), StringTable.CardValue6(), StringTable.CardValue7(), StringTable.CardValue8(), StringTable.CardValue9(), StringTable.CardValue10() })
                        {
                            var filter = new NameEqualsFilter { Name4 = k };
                            if (!attrs.Values.Any(filter.NameEquals)) bad.Add(car + StringTable.MissingValue() + filter.Name4 + StringTable.ClosingSuffix());
                        }
                    }
                    letr.Commit();
                }
                // The stamp is read from all frames found by a new scan, so it includes the frame
                // and sheet just placed.
                StampData st = SheetStamps.Read(SheetDrawing.Scan(db).Select(DelegateCache.Instance.FoundSheetFrame).ToList());
                sb.AppendLine($"{StringTable.StampSummary()}{st.Object}{StringTable.CardFieldSeparator()}{st.Code}{StringTable.StampStage()}{st.Stage}{StringTable.StampChief()}{st.ChiefEngineer}{StringTable.StampDesigner()}{st.Designer}{StringTable.ClosingSuffix()}");
                sb.AppendLine(bad.Count == 0 ? StringTable.AllChecksPassed() : StringTable.FailedPrefix() + string.Join(StringTable.ListSeparator(), bad));
            }
            catch (System.Exception e) { sb.AppendLine(StringTable.FailedPrefix() + e); }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.TempEnvVar()) ?? Path.GetTempPath(), StringTable.P196ReportFile()), sb.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(StringTable.P196Done());
        }
    }
}
