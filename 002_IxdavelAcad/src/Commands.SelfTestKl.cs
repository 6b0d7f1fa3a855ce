/*
 * Registers an AutoCAD command that runs an end-to-end self-test of the cable-line planning code
 * against the drawing currently open. Inside one transaction it builds the cable plan, checks
 * lengths, trenches, labels, crossings, pipes, sheets and sections against fixed expected values,
 * then changes the crossing reserve, erases and restores a marker polyline and toggles trench
 * sections to check how the plan reacts. Each check throws on mismatch, and progress lines are
 * collected in a shared log. The command ends by timing a cursor callback, committing only if
 * everything passed, writing the log to a file and printing a pass/fail message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Export;
using Ixdavel.Core.Kl;
using Txt = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands {
    /// <summary>
    /// Every step reads and edits through the single transaction tr and the shared settings object
    /// s. Later checks depend on state left by earlier steps: the crossing reserve value, the
    /// TrenchSections flag and the erased or restored polyline. Steps must therefore stay in this
    /// order.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_KL")]
    public void SelfTestKl() {
        var doc = Doc; var db = doc.Database;
        // The log is filled on both success and failure and written to disk after the try block,
        // so a failing run still leaves its partial progress plus the exception text.
        var log = new StringBuilder();
        try {
            // All expected lengths below are in meters and are compared directly, so the drawing
            // must use exactly one unit per meter; any other scale aborts before the transaction
            // starts.
            var s = ProjectSettings.Load(db); if (s.MetersPerUnit != 1.0) throw new InvalidOperationException(Txt.GetString4625());
            // Because of using var, the transaction is disposed when the try block exits. If an
            // exception escapes before Commit, every edit made by the test is rolled back.
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, s);
            // Exactly three lines are required because the code below addresses them as Lines[0],
            // Lines[1] and Lines[2].
            if (plan.Lines.Count != 3) throw new InvalidOperationException($"{Txt.GetString6274()}{plan.Lines.Count}");
            // The third line must carry the expected name, share mark and section with the first
            // line, and measure 81 within 0.05.
            var lyrLine = plan.Lines[2];
            var lyrGeo = plan.Layout[lyrLine.Id];
            if (lyrLine.Name != Txt.GetString6275() || lyrLine.Mark != plan.Lines[0].Mark ||
                lyrLine.Section != plan.Lines[0].Section || Math.Abs(lyrGeo.LengthM - 81.0) > 0.05)
                throw new InvalidOperationException($"{Txt.GetString6276()}{lyrLine.Name}{Txt.GetString223()}{lyrLine.Mark}{Txt.GetString53()}{lyrLine.Section}{Txt.GetString2133()}{lyrGeo.LengthM.ToString(Txt.GetString2051())}{Txt.GetString6277()}");
            // The Beside relation must hold in both directions: each of the two lines lists the
            // other.
            if (!lyrLine.Beside.Contains(plan.Lines[0].Id) || !plan.Lines[0].Beside.Contains(lyrLine.Id))
                throw new InvalidOperationException(Txt.GetString6278());
            var src = plan.Layout[plan.Lines[0].Id].Points;
            // The third line's first point is projected onto the first line's points, and the
            // first tuple item must equal 0.5 within 1e-6.
            var srcOn = RouteGeometry.Closest(src, lyrGeo.Points[0].X, lyrGeo.Points[0].Y);
            if (Math.Abs(srcOn.Item1 - 0.5) > 1e-6)
                throw new InvalidOperationException($"{Txt.GetString6279()}{srcOn.Item1.ToString(Txt.GetString1574())}{Txt.GetString6280()}");
            log.AppendLine($"{Txt.GetString6281()}{lyrLine.Name}{Txt.GetString6282()}{srcOn.Item1.ToString(Txt.GetString1718())}{Txt.GetString5429()}{lyrGeo.LengthM.ToString(Txt.GetString1718())}{Txt.GetString6283()}");
            var ksn = plan.Lines[0]; var ldsn = plan.Lines[1];
            // The first two lines must have their expected names, and the first line must have
            // null StartId and EndId.
            if (ksn.Name != Txt.GetString3556() || ldsn.Name != Txt.GetString6284() || !ksn.StartId.IsNull || !ksn.EndId.IsNull)
                throw new InvalidOperationException($"{Txt.GetString6285()}{ksn.Name}{Txt.GetString223()}{ldsn.Name}{Txt.GetString6286()}");
            // Expected lengths are 80 and 80.25, each within 0.01.
            if (Math.Abs(plan.Layout[ksn.Id].LengthM - 80.0) > 0.01 || Math.Abs(plan.Layout[ldsn.Id].LengthM - 80.25) > 0.01)
                throw new InvalidOperationException($"{Txt.GetString6287()}{plan.Layout[ksn.Id].LengthM.ToString(Txt.GetString2051())}{Txt.GetString1939()}{plan.Layout[ldsn.Id].LengthM.ToString(Txt.GetString2051())}{Txt.GetString6288()}");
            // The second line's route must have points both below Y = -1 and above Y = 1. If it
            // does not, every point is printed in the error.
            var ldPts = plan.Layout[ldsn.Id].Points;
            if (!ldPts.Any(q => q.Y < -1.0) || !ldPts.Any(q => q.Y > 1.0))
                throw new InvalidOperationException(Txt.GetString6289() + string.Join(Txt.GetString53(), ldPts.Select(DelegateCache.Instance.RoutePointText)));
            // The joint trench is the first trench with exactly four members. If none exists, the
            // error lists a summary of every trench.
            var jointTr = plan.Trenches.FirstOrDefault(x => x.Members.Count == 4)
                ?? throw new InvalidOperationException(Txt.GetString6290() + string.Join(Txt.GetString223(), plan.Trenches.Select(DelegateCache.Instance.TrenchSummaryText)));
            var jointSegs = plan.Segments.Where(x => x.TrenchId == jointTr.TrenchId).ToList();
            // uSeg is taken from index 0, so an empty segment list raises an exception here, and
            // the catch block logs it. sumOn and sumM3 total the lengths and dig volumes of the
            // joint trench's segments.
            var uSeg = jointSegs[0]; double sumOn = jointSegs.Sum(x => x.LengthM), sumM3 = jointSegs.Sum(DelegateCache.Instance.SegmentDigVolume);
            // The joint trench must total 40 m and use only ТРС2 segments with empty crossing
            // notes, and its dig volume must be at least 10.8 (with a 1e-6 slack).
            if (Math.Abs(sumOn - 40) > 0.01 || jointSegs.Any(x => x.Type.Name != "ТРС2") ||
                jointSegs.Where(x => x.Type.Name == "ТРС2").Any(x => x.CrossingNote != "") ||
                jointSegs.Where(x => x.Type.Name == "ГРК1").Any(x => x.CrossingNote != "") || sumM3 < 10.8 - 1e-6)
                throw new InvalidOperationException($"{Txt.GetString6291()}{sumOn.ToString(Txt.GetString1718())}{Txt.GetString6292()}{string.Join(Txt.GetString525(), jointSegs.Select(x => x.Type.Name + x.WidthMm))}{Txt.GetString3410()}{sumM3.ToString(Txt.GetString2051())}{Txt.GetString6293()}");
            // Segments are tied to the first line through its handle in their Colors list, and
            // those segments must add up to 40 m.
            double linkedM = plan.Segments.Where(x => x.Colors.Contains(CableLayout.HandleOf(ksn.Id))).Sum(x => x.LengthM);
            if (Math.Abs(linkedM - 40) > 0.01)
                throw new InvalidOperationException($"{Txt.GetString6294()}{linkedM.ToString(Txt.GetString1718())}{Txt.GetString6295()}");
            // A trench with no members must exist. Single also demands that it has exactly one
            // segment, and that segment must carry the given warning text.
            var emptyTr = plan.Trenches.FirstOrDefault(x => x.Members.Count == 0) ?? throw new InvalidOperationException(Txt.GetString6296());
            if (!plan.Segments.Single(x => x.TrenchId == emptyTr.TrenchId).Warnings.Any(w => w.Contains("не подходит")))
                throw new InvalidOperationException(Txt.GetString6297());
            log.AppendLine($"{Txt.GetString6298()}{ksn.Name}{Txt.GetString223()}{ldsn.Name}{Txt.GetString6299()}{jointTr.Name}{Txt.GetString53()}{uSeg.Type.Name}{Txt.GetString53()}{sumOn.ToString(Txt.GetString342())}{Txt.GetString3419()}{sumM3.ToString(Txt.GetString1718())}{Txt.GetString6300()}{emptyTr.Name}");
            // The first line must report a non-empty reason for skipping calculation, and the
            // network calculation must return no results.
            if (CableLayout.NoCalcReason(tr, plan, ksn).Length == 0 || NetCalc.CalculateAll(db, tr, s).Count != 0)
                throw new InvalidOperationException(Txt.GetString6301());
            // Model space is opened once and reused below. Each later Cast enumerates it again, so
            // the counts reflect the edits made in between.
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            // Counts model-space MText whose contents start with "См."; exactly six are expected.
            // On failure, the contents of every MText are listed.
            int nCab = ms.Cast<ObjectId>().Count(id => id.ObjectClass.Name == "AcDbMText" &&
                ((MText)tr.GetObject(id, OpenMode.ForRead)).Contents.StartsWith("См."));
            if (nCab != 6) throw new InvalidOperationException($"{Txt.GetString6302()}{nCab}{Txt.GetString6303()}" +
                string.Join(Txt.GetString1377(), ms.Cast<ObjectId>().Where(id => id.ObjectClass.Name == "AcDbMText")
                .Select(id => ((MText)tr.GetObject(id, OpenMode.ForRead)).Contents)));
            // There must be one crossing mark spanning two lines and two pipe runs, each with a
            // chosen pipe. PipeRuns is recomputed on every call.
            var cr = CrossingMarks.All(db, tr);
            if (cr.Count != 1 || cr[0].Lines.Count != 2 || CableLayout.PipeRuns(plan).Count != 2 ||
                CableLayout.PipeRuns(plan).Any(r => r.Choice.Pipe == null))
                throw new InvalidOperationException($"{Txt.GetString6304()}{cr.Count}{Txt.GetString6305()}{cr.FirstOrDefault()?.Lines.Count}{Txt.GetString6306()}{string.Join(Txt.GetString223(), CableLayout.PipeRuns(plan).Select(DelegateCache.Instance.PipeRunLabel))}");
            log.AppendLine($"{Txt.GetString6307()}{cr[0].Number}{Txt.GetString650()}{cr[0].Title}{Txt.GetString6308()}{cr[0].Lines.Count}{Txt.GetString6309()}{CableLayout.PipeRuns(plan)[0].Choice.Pipe?.Key}{Txt.GetString6310()}{CableLayout.PipeRuns(plan)[0].LengthM.ToString(Txt.GetString2051())}{Txt.GetString1912()}");
            // The sheet set must contain three specific kinds and must not contain a fourth. flat
            // is reused in the error and in the summary log line.
            var sheets = BuildSheets(db, tr, s);
            var flat = string.Join(Txt.GetString223(), sheets.Select(DelegateCache.Instance.SheetName2));
            if (!sheets.Any(DelegateCache.Instance.IsSheetZu) || !sheets.Any(DelegateCache.Instance.IsSheetZw) || !sheets.Any(DelegateCache.Instance.IsSheetZk) || sheets.Any(DelegateCache.Instance.IsSheetZq))
                throw new InvalidOperationException(Txt.GetString6311() + flat);
            // The workbook goes to the folder named by the environment variable, falling back to
            // the temp path; the log file at the end uses the same folder.
            XlsxWriter.Write(Path.Combine(
                Environment.GetEnvironmentVariable(Txt.GetString2088()) ?? Path.GetTempPath(),
                Txt.GetString6312()), sheets, CreateWorkbook(db, s));
            int lblNow = ms.Cast<ObjectId>().Count(id => id.ObjectClass.Name == "AcDbLeader");
            if (lblNow < 4) throw new InvalidOperationException($"{Txt.GetString6313()}{lblNow}{Txt.GetString6314()}");
            // Collects flag values from live named model-space entities. Three are expected: two
            // naming the joint trench, one naming both the joint trench and the first line, and
            // one containing a specific marker.
            var tags = ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsLiveNamed).Select(id => ReadData(tr, id))
                .Where(DelegateCache.Instance.HasFlagValue).Select(DelegateCache.Instance.FlagValueOrEmpty).ToList();
            if (tags.Count != 3 || tags.Count(t => t.Contains(jointTr.Name)) != 2 ||
                !tags.Any(t => t.Contains(jointTr.Name) && t.Contains(ksn.Name)) || !tags.Any(DelegateCache.Instance.ContainsDbgCdb))
                throw new InvalidOperationException(Txt.GetString6315() + string.Join(Txt.GetString1377(), tags));
            string why;
            // Picks the segment at distance CoaxialDupM along the first line. The out parameter
            // why is received but not used afterwards.
            var seg = KlSection.SegmentAt(plan, ksn.Id, CoaxialDupM, out TrenchSettings segSettings, out why)
                ?? throw new InvalidOperationException(Txt.GetString6316());
            // With one reserve pipe set later, the section at the same point is expected to grow
            // from two cables to three.
            var sec = KlSection.Build(tr, plan, seg, segSettings, new Point3d(CoaxialDupM, 0, 0), s, ObjectId.Null);
            // The section must hold two standard-pipe cables and the expected protection text,
            // with the sand top at exactly 600 mm.
            if (sec.Cables.Count != 2 || sec.Cables.Any(DelegateCache.Instance.IsNotStandardPipe) || sec.Protection != Txt.GetString3533() ||
                Math.Abs(sec.SandTopMm - 600) > 1e-9)
                throw new InvalidOperationException($"{Txt.GetString6317()}{sec.Cables.Count}{Txt.GetString6318()}{string.Join(Txt.GetString149(), sec.Cables.Select(c => c.PipeOuterMm))}{Txt.GetString6319()}{string.Join(Txt.GetString149(), sec.Cables.Select(c => c.DiameterMm))}{Txt.GetString6320()}{sec.Protection}{Txt.GetString6321()}{sec.SandTopMm}");
            log.AppendLine($"{Txt.GetString6322()}{string.Join(Txt.GetString525(), tags)}{Txt.GetString6323()}{sec.Cables[0].DiameterMm.ToString(Txt.GetString514())}{Txt.GetString6324()}{sec.Cables[0].PipeOuterMm?.ToString(Txt.GetString342())}{Txt.GetString6325()}");
            log.AppendLine($"{Txt.GetString6326()}{nCab}{Txt.GetString6327()}{lblNow}{Txt.GetString6328()}{flat}");
            var cross = cr[0];
            // JoinChecks is recomputed on each call. Before any reserve is set, its text must
            // contain both expected messages, and no pipe row may match the reserve predicate.
            if (!JoinChecks(db, tr, s).Contains(Txt.GetString6329()) || !JoinChecks(db, tr, s).Contains(Txt.GetString6330()))
                throw new InvalidOperationException(Txt.GetString6331() + JoinChecks(db, tr, s));
            if (CableLayout.Pipes(db, tr, s).Rows.Any(DelegateCache.Instance.SecondPartIsAhw))
                throw new InvalidOperationException(Txt.GetString6332());
            // Each reserve change is written to the crossing mark and then applied to its pipe.
            // The same Write/ApplyPipe pair repeats for reserve 1, 0 and -1 and for the restore
            // step.
            cross.Reserve = 1;
            CrossingMarks.Write(db, tr, cross, s);
            CrossingMarks.ApplyPipe(db, tr, cross, s, false, false);
            var pipes = CableLayout.Pipes(db, tr, s);
            // With reserve 1, a matching pipe row must now exist. Its columns 5 and 6, and column
            // 6 of another row, must hold the expected texts.
            var pipeRow = pipes.Rows.FirstOrDefault(DelegateCache.Instance.SecondPartIsAhwAlt)
                ?? throw new InvalidOperationException(Txt.GetString6333() + string.Join(Txt.GetString3563(), pipes.Rows.Select(DelegateCache.Instance.JoinRowAlt)));
            if (pipeRow[5] != Txt.GetString6334() || pipeRow[6] != Txt.GetString13() || pipes.Rows.First(DelegateCache.Instance.FirstPartIsAha)[6] != Txt.GetString1980())
                throw new InvalidOperationException(Txt.GetString6335() + string.Join(Txt.GetString3563(), pipes.Rows.Select(DelegateCache.Instance.JoinRowOther)));
            // Installation rows from the specification are filtered by name prefix, and at least
            // one must have a matching quantity.
            var specRows = CableLayout.SpecEntry(db, tr, s, null, null, true).Assemblies
                .SelectMany(DelegateCache.Instance.InstallationRows2).Where(DelegateCache.Instance.NameStartsCxr).ToList();
            if (!specRows.Any(DelegateCache.Instance.HasMatchingQty))
                throw new InvalidOperationException(Txt.GetString6336() + string.Join(Txt.GetString3563(), specRows.Select(DelegateCache.Instance.RowSummary)));
            if (!CrossingMarks.Works(db, tr, s, true).Rows.Any(DelegateCache.Instance.AnyTagY))
                throw new InvalidOperationException(Txt.GetString6337());
            // After the reserve is applied, JoinChecks must return an empty string, unlike the
            // check before the change.
            if (JoinChecks(db, tr, s).Length > 0)
                throw new InvalidOperationException(Txt.GetString6338() + JoinChecks(db, tr, s));
            {
                // TrenchSections is switched on the in-memory settings, and the plan is rebuilt
                // with it. The flag is switched back off before plan4 so that plan4 is built
                // without sections.
                s.TrenchSections = true;
                var plan2 = CableLayout.Plan(db, tr, s);
                // The joint trench's segments are split by whether they carry reserve pipes. Both
                // groups must be non-empty, reserved segments must differ in type from the first
                // ordinary one, and their SegmentLengthW total must be 4.11 within 0.25.
                var reserved = plan2.Segments.Where(x => x.TrenchId == jointTr.TrenchId && x.ReservePipes > 0).ToList();
                var usual = plan2.Segments.Where(x => x.TrenchId == jointTr.TrenchId && x.ReservePipes == 0).ToList();
                if (reserved.Count == 0 || usual.Count == 0 || reserved.Any(x => x.Type?.Name == usual[0].Type?.Name) ||
                    Math.Abs(reserved.Sum(DelegateCache.Instance.SegmentLengthW) - 4.11) > 0.25)
                    throw new InvalidOperationException(Txt.GetString6339() + string.Join(Txt.GetString525(),
                        plan2.Segments.Where(x => x.TrenchId == jointTr.TrenchId).Select(DelegateCache.Instance.SegmentDescription)));
                // Reserved and ordinary segments must agree on AtCrossing, so the reserve does not
                // change how the crossing is recognised.
                if (reserved.Any(x => x.AtCrossing != usual[0].AtCrossing))
                    throw new InvalidOperationException(Txt.GetString6340() + string.Join(Txt.GetString525(),
                        plan2.Segments.Where(x => x.TrenchId == jointTr.TrenchId).Select(DelegateCache.Instance.SegmentSectionText)));
                if (!CableLayout.Trenches(db, tr, s).Rows.Any(DelegateCache.Instance.LastPartContainsDia))
                    throw new InvalidOperationException(Txt.GetString6341());
                s.TrenchSections = false;
                log.AppendLine($"{Txt.GetString6342()}{reserved[0].FromM.ToString(Txt.GetString514())}{Txt.GetString2035()}{reserved[0].ToM.ToString(Txt.GetString514())}{Txt.GetString2160()}{reserved[0].Type?.Name}{Txt.GetString223()}{reserved[0].WidthMm}{Txt.GetString6343()}{usual[0].Type?.Name}{Txt.GetString223()}{usual[0].WidthMm}{Txt.GetString2066()}");
                var plan4 = CableLayout.Plan(db, tr, s);
                // At the same point as before, the section must now have three cables with exactly
                // one reserve. Its legend must mention the expected text, and the last cable's
                // pipe outer diameter must be 110.
                var seg2 = KlSection.SegmentAt(plan4, ksn.Id, CoaxialDupM, out TrenchSettings seg2Settings, out why)
                    ?? throw new InvalidOperationException(Txt.GetString6344());
                var sec2 = KlSection.Build(tr, plan4, seg2, seg2Settings, new Point3d(CoaxialDupM, 0, 0), s, ObjectId.Null);
                if (sec2.Cables.Count != 3 || sec2.Cables.Count(DelegateCache.Instance.IsReserveCable) != 1 || !sec2.Legend.Any(DelegateCache.Instance.ContainsDia) ||
                    sec2.Cables.Last().PipeOuterMm != 110)
                    throw new InvalidOperationException($"{Txt.GetString6345()}{sec2.Cables.Count}{Txt.GetString5960()}{sec2.Cables.Count(DelegateCache.Instance.IsReserveCableAlt)}{Txt.GetString6346()}{string.Join(Txt.GetString1377(), sec2.Legend)}");
            }
            // Reserve 0 must produce a different join message (6347 instead of 6329) and no
            // matching pipe row.
            cross.Reserve = 0;
            CrossingMarks.Write(db, tr, cross, s);
            CrossingMarks.ApplyPipe(db, tr, cross, s, false, false);
            if (!JoinChecks(db, tr, s).Contains(Txt.GetString6347()) || !JoinChecks(db, tr, s).Contains(Txt.GetString6330()) ||
                CableLayout.Pipes(db, tr, s).Rows.Any(DelegateCache.Instance.SecondPartIsAhwOther))
                throw new InvalidOperationException(Txt.GetString6348() + JoinChecks(db, tr, s));
            // Reserve -1 is the state the marker-erase block below starts from.
            cross.Reserve = -1;
            CrossingMarks.Write(db, tr, cross, s);
            CrossingMarks.ApplyPipe(db, tr, cross, s, false, false);
            log.AppendLine(Txt.GetString6349());
            {
                // Sync runs first so the Laying entries reflect the crossing's current state
                // before searching for its tag.
                CableLayout.Sync(db, tr, s);
                var tagX = CrossingMarks.MarkTag(cross.Id);
                var lines = CableLayout.AllLines(db, tr).Where(l => l.Laying.Any(m => m.Tag == tagX)).ToList();
                if (lines.Count <= 0) throw new InvalidOperationException(Txt.GetString6350());
                // mk is the first laying mark of the crossing on the first affected line.
                // IsMatchingPolyline uses it to find the drawn polyline.
                var mk = lines[0].Laying.First(m => m.Tag == tagX);
                var markId = ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsNotErased9).FirstOrDefault(id => IsMatchingPolyline(tr, id, mk));
                if (markId.IsNull) throw new InvalidOperationException(Txt.GetString6351());
                var pl = (Polyline)tr.GetObject(markId, OpenMode.ForWrite);
                // The polyline is erased and recorded through NoteErased before Sync. The
                // following Sync must then drop the crossing's pipe and laying marks and report it
                // in its notes.
                pl.Erase();
                KlPlanEdits.NoteErased(db, pl, true);
                var notes = CableLayout.Sync(db, tr, s);
                var back = CrossingMarks.Read(tr, cross.Id) ?? throw new InvalidOperationException(Txt.GetString6352());
                int left = CableLayout.AllLines(db, tr).Sum(l => l.Laying.Count(m => m.Tag == tagX));
                // After the erase, the crossing must have Pipe false, no line may keep the tag, no
                // live matching polyline may remain, and the notes must contain the expected text.
                if (back.Pipe || left > 0 || ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsNotErasedAlt).Any(id => IsMatchingPolyline(tr, id, mk)) ||
                    !notes.Any(DelegateCache.Instance.ContainsDiB))
                    throw new InvalidOperationException($"{Txt.GetString6353()}{back.Pipe}{Txt.GetString6354()}{left}{Txt.GetString6355()}{string.Join(Txt.GetString525(), notes)}");
                log.AppendLine($"{Txt.GetString6356()}{lines.Count}{Txt.GetString525()}{string.Join(Txt.GetString525(), notes)}");
                // Writing and applying the crossing again, then syncing, must redraw a matching
                // polyline.
                CrossingMarks.Write(db, tr, cross, s);
                CrossingMarks.ApplyPipe(db, tr, cross, s, false, false);
                CableLayout.Sync(db, tr, s);
                if (!ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsNotErasedOther).Any(id => IsMatchingPolyline(tr, id, mk)))
                    throw new InvalidOperationException(Txt.GetString6357());
            }
            // TrenchSections stays on through the section checks and the label sync, until it is
            // turned off after ValidatePlan.
            s.TrenchSections = true;
            var plan3 = CableLayout.Plan(db, tr, s);
            string secText = string.Join(Txt.GetString525(), plan3.Sections.Select(DelegateCache.Instance.SectionDescription));
            // There must be at least three sections, every segment must belong to one, and the
            // numbers must run 1..Count in order (four sections must read 1, 2, 3, 4).
            if (plan3.Sections.Count < 3 || plan3.Segments.Any(DelegateCache.Instance.HasNoSection) ||
                !plan3.Sections.Select(DelegateCache.Instance.SectionNumber3).SequenceEqual(Enumerable.Range(1, plan3.Sections.Count)))
                throw new InvalidOperationException(Txt.GetString6358() + secText);
            // Section lengths must add up to the segment lengths within 0.01 m.
            if (Math.Abs(plan3.Sections.Sum(DelegateCache.Instance.SectionLength) - plan3.Segments.Sum(DelegateCache.Instance.SegmentLengthY)) > 0.01)
                throw new InvalidOperationException(Txt.GetString6359() + secText);
            var jointSecs = plan3.Sections.Where(x => x.TrenchId == jointTr.TrenchId).OrderBy(DelegateCache.Instance.SectionFrom).ToList();
            // The joint trench must form one section containing a crossing-noted segment. Its
            // non-crossing segments must share one size label, and no crossing segment may be
            // narrower than the widest non-crossing one. If there are no non-crossing segments,
            // Distinct().Count() is 0, and the || short-circuits before Max can run on an empty
            // list.
            if (jointSecs.Count != 1 || !jointSecs[0].Segments.Any(DelegateCache.Instance.HasCrossingNote) ||
                jointSecs[0].Segments.Where(DelegateCache.Instance.IsNotAtCrossing).Select(TrenchSizeLabel).Distinct().Count() != 1 ||
                jointSecs[0].Segments.Where(DelegateCache.Instance.IsAtCrossing).Any(x => x.WidthMm < jointSecs[0].Segments.Where(DelegateCache.Instance.IsNotAtCrossing).Max(y => y.WidthMm)))
                throw new InvalidOperationException(Txt.GetString6360() + secText);
            // The section name at 0.5 along the first line must equal the label that the crossing
            // table header is then required to contain.
            if (CableLayout.FindTrenchSection(plan3, ksn.Id, 0.5) != Txt.GetString5271())
                throw new InvalidOperationException(Txt.GetString6361() + secText);
            var trenchDoc = CableLayout.Trenches(db, tr, s);
            if (trenchDoc.Rows.Any(DelegateCache.Instance.IsNotAhaNorBvn))
                throw new InvalidOperationException(Txt.GetString6362() + string.Join(Txt.GetString1377(), trenchDoc.Rows.Select(DelegateCache.Instance.FirstPart2)));
            var crossDoc = CrossingMarks.Table(db, tr, s);
            if (!crossDoc.Head.Contains(Txt.GetString5271()) || crossDoc.Head.Any(DelegateCache.Instance.StartsWithAas))
                throw new InvalidOperationException(Txt.GetString6363() + string.Join(Txt.GetString1377(), crossDoc.Head));
            // The first SyncTkLabels call must change exactly steps entries and leave steps model
            // entries. A second call must change nothing.
            int steps = plan3.Sections.Sum(DelegateCache.Instance.SectionSteps);
            int synced = CableLayout.SyncTkLabels(db, tr, s, plan3);
            if (synced != steps || CountModelEntries(tr, ms) != steps || CableLayout.SyncTkLabels(db, tr, s, plan3) != 0)
                throw new InvalidOperationException($"{Txt.GetString6364()}{synced}{Txt.GetString6365()}{CountModelEntries(tr, ms)}{Txt.GetString3133()}{steps}{Txt.GetString6366()}");
            string kskKey = ValidatePlan(db, tr, s, true, true, Txt.GetString6275());
            s.TrenchSections = false;
            // With sections off, the sync must again touch steps entries, this time leaving no
            // model entries.
            if (CableLayout.SyncTkLabels(db, tr, s, CableLayout.Plan(db, tr, s)) != steps || CountModelEntries(tr, ms) != 0)
                throw new InvalidOperationException(Txt.GetString6367());
            // A synthetic table has 3 leading, 27 middle and 1 trailing columns (31 in all). The
            // expected parts match the middle columns being cut into 12, 12 and 3 with the outer
            // columns repeated: 3+12+1 = 16 and 3+3+1 = 7.
            var sample = new DocTable {
                Title = Txt.GetString2384(),
                Head = new[] { Txt.GetString2705(), Txt.Text735(), Txt.GetString2739() }
                    .Concat(Enumerable.Range(1, 27).Select(DelegateCache.Instance.PrefixWithBvn)).Concat(new[] { Txt.Text926() }).ToArray(),
                ColumnSplit = (3, 1, 12),
                PartWidths = DelegateCache.Instance.OneArray,
                Left = new[] { 1, 30 },
                Groups = new List<(string, int)> { (Txt.GetString30(), 3), (Txt.GetString3560(), 27), (Txt.GetString30(), 1) },
            };
            sample.Rows.Add(new[] { Txt.GetString6368(), Txt.GetString6369(), Txt.GetString30() }
                .Concat(Enumerable.Range(1, 27).Select(DelegateCache.Instance.CodeTextTwo)).Concat(new[] { Txt.GetString6370() }).ToArray());
            sample.Rows.Add(new[] { Txt.GetString6371(), Txt.GetString6372(), Txt.GetString30() }
                .Concat(Enumerable.Range(1, 27).Select(DelegateCache.Instance.CodeTextTwentySix)).Concat(new[] { Txt.GetString6370() }).ToArray());
            var parts = sample.Parts();
            // Also expected: the first row lands only in part 0 and the second only in part 2,
            // Left index 30 maps to 6 in the last part, part 1's middle group holds 12 columns,
            // and the real crossing table fits in one part.
            if (parts.Count != 3 || parts[0].Head.Length != 16 || parts[2].Head.Length != 7 || parts[0].Rows.Count != 1 ||
                parts[1].Rows.Count != 0 || parts[2].Rows.Single()[0] != Txt.GetString6371() || parts[2].Head[3] != Txt.GetString6373() ||
                parts[2].Left.Last() != 6 || parts[1].Groups[1].Item2 != 12 || !parts[2].Title.Contains(Txt.GetString6374()) ||
                crossDoc.Parts().Count != 1)
                throw new InvalidOperationException(Txt.GetString6375() + parts.Count + Txt.GetString525() +
                    string.Join(Txt.GetString3563(), parts.Select(DelegateCache.Instance.DocTableSummary)));
            log.AppendLine($"{Txt.GetString6376()}{secText}{Txt.GetString6377()}{steps}{Txt.GetString6378()}{string.Join(Txt.GetString223(), crossDoc.Head.Where(DelegateCache.Instance.StartsWithBvn))}");
            log.AppendLine(Txt.GetString6379() + kskKey);
            // Times one million calls of the cursor callback after 1000 warm-up calls. Example:
            // 250 ms total gives 250 * 1e6 / 1e6 = 250 ns per call; the limits are 1000 ns per
            // call and 1024 bytes allocated.
            Action<Point3d, Database> watch = Ui.CursorWatch.SetLastPoint;
            var pt = new Point3d(1, 2, 0);
            const int N = 1_000_000;
            for (int i = 0; i < 1000; i++) watch(pt, db);
            long m0 = GetAllocatedBytes(); var sw = Stopwatch.StartNew();
            for (int i = 0; i < N; i++) watch(pt, db);
            sw.Stop(); long m1 = GetAllocatedBytes();
            double perCallNs = sw.Elapsed.TotalMilliseconds * 1e6 / N;
            if (perCallNs > 1000 || m1 - m0 > 1024)
                throw new InvalidOperationException($"{Txt.GetString6380()}{perCallNs.ToString(Txt.GetString514())}{Txt.GetString6381()}{m1 - m0}{Txt.GetString6382()}");
            log.AppendLine($"{Txt.GetString6383()}{perCallNs.ToString(Txt.GetString512())}{Txt.GetString6384()}{m1 - m0}{Txt.GetString6382()}");
            // Commit is reached only when every check above has passed; otherwise disposal
            // discards the test's edits.
            tr.Commit();
            // This marker line is what the final message searches for to decide pass or fail.
            log.AppendLine(Txt.GetString2115());
        } catch (System.Exception ex) { log.AppendLine(Txt.GetString2116() + ex); }
        // The log is written as UTF-8 with a byte-order mark, to the same folder chosen for the
        // workbook.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(Txt.GetString2088()) ?? Path.GetTempPath(), Txt.GetString6385()),
            log.ToString(), new UTF8Encoding(true));
        // Pass or fail is decided only by whether the success marker text appears anywhere in the
        // log.
        doc.Editor.WriteMessage(Txt.GetString6386() + (log.ToString().Contains(Txt.GetString2115()) ? Txt.GetString337() : Txt.GetString3787()) + Txt.GetString63());
    }
}
