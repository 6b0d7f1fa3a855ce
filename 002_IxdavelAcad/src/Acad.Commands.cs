/*
 * Runs a scripted self-test of the cable-layout logic against the drawing that is open. It loads
 * the project settings and opens one transaction. It then works through stages: closed-crossing
 * groups, trench segments and sections, pits, extra works, pipe choice, road and street segments,
 * a changed cable, the distribution-board display, moving blocks and labels, and bore profiles.
 * Each stage re-plans the layout, checks its results and throws InvalidOperationException with
 * diagnostic text on a mismatch. A passing stage appends a line to a report, and most stages put
 * back what they changed so later stages start from the same data. The report is always written to
 * a file, and the editor shows a pass or fail message. The outer transaction is committed only
 * after the last stage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Command entry point. Every failure, whether a failed check or an exception thrown by a
    /// called method, is caught and written into the report rather than passed on to AutoCAD. The
    /// report file and the editor message are produced in both cases.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_KL3")]
    public void SelfTestKl3()
    {
        Document doc = Doc;
        var db = doc.Database;
        var report = new StringBuilder();
        try
        {
            // The settings object is loaded once and passed to every later call. Any flag changed
            // on it temporarily affects every call made until it is set again.
            var s = ProjectSettings.Load(db);
            // A single transaction covers every stage. If a check throws before the commit at the
            // end, the transaction is disposed without a commit, so AutoCAD rolls back the edits
            // made through it.
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, s);
            var groups = KlClosed.Groups(tr, plan, s);
            // The test drawing must yield exactly one closed-crossing group. The message carries
            // the count actually found.
            if (groups.Count != 1) throw new InvalidOperationException($"{StringTable.Bla()}{groups.Count}");
            var g = groups[0];
            // The group needs at least two runs and a length within 0.05 m of 10 m. The cable
            // count stored on it must equal the computed count, and its method must match the
            // expected string-table text.
            if (g.Runs.Count < 2 || Math.Abs(g.LengthM - 10.0) > 0.05 || g.Data.Cables != g.Cables || g.Data.Method != StringTable.BlB())
                throw new InvalidOperationException($"{StringTable.Blb()}{g.Runs.Count}{StringTable.BlC()}{g.LengthM.ToString(StringTable.tl())}{StringTable.Blc()}{g.Data.Cables}{StringTable.BFp()}{g.Cables}");
            var line = g.Runs[0].Line;
            var lay = plan.Layout[line.Id];
            // Station in metres halfway along the group's first run, used to find the trench piece
            // under the crossing.
            var mid = (g.Runs[0].FromM + g.Runs[0].ToM) / 2.0;

            // The shared-trench piece of this line that contains the midpoint. If no piece covers
            // it the stage fails with a message instead of a null reference.
            var sh = lay.Shared.FirstOrDefault(c => c.FromM <= mid && mid <= c.ToM) ?? throw new InvalidOperationException(StringTable.BlD());
            // TrenchAt converts the station along the line into a station along the trench,
            // because trench segments are measured in trench metres.
            var tm = sh.TrenchAt(mid);
            // No trench segment may run across the point under the closed crossing. A segment
            // whose start is below that point and whose end is above it means the crossing was dug
            // as trench.
            if (plan.Segments.Any(c => c.TrenchId == sh.Trench.TrenchId && c.FromM < tm && tm < c.ToM))
                throw new InvalidOperationException(StringTable.Bld());
            var precise = plan.Segments.Where(c => c.TrenchId == sh.Trench.TrenchId).Sum(c => c.LengthM);
            // The segments of this trench must total the trench length minus 10 m, within 0.05 m.
            // For example, a 60 m trench must have segments adding up to 50 m.
            if (Math.Abs(precise - (sh.Trench.LengthM - 10.0)) > 0.05)
                throw new InvalidOperationException($"{StringTable.BlE()}{sh.Trench.Name}{StringTable.mW()}{precise.ToString(StringTable.tl())}{StringTable.agR()}{(sh.Trench.LengthM - 10.0).ToString(StringTable.tl())}{StringTable.Ble()}");

            // Single throws if the line has no condition with an ampacity request, or more than
            // one. Either case is reported through the catch.
            var lc = CableLayout.Conditions(plan, line, s).Single(c => c.Request is not null);
            var ab = CableLayout.Reference.Ampacity.Calculate(lc.Request, CableLayout.Reference.Norms);
            // The ampacity request must count as many nearby cables as the group holds. The
            // calculation must return an allowed current, and its basis text must contain the
            // expected wording.
            if (lc.Request.NearbyCount != g.Cables || ab.AllowedA is null || !ab.Basis.Contains(StringTable.BlF()))
                throw new InvalidOperationException($"{StringTable.Blf()}{lc.Request.NearbyCount}{StringTable.aeZ()}{g.Cables}{StringTable.xs()}{ab.Basis}{StringTable.GetString53()}{ab.NoData}");
            report.AppendLine($"{StringTable.BlG()}{g.Title}{StringTable.Blg()}{g.Lines}{StringTable.GetString223()}{g.LengthM.ToString(StringTable.qB())}{StringTable.BlH()}{g.Cables}{StringTable.Blh()}{sh.Trench.Name}{StringTable.mW()}{precise.ToString(StringTable.qB())}{StringTable.BlI()}{sh.Trench.LengthM.ToString(StringTable.qB())}{StringTable.Bli()}{ab.Basis}");

            // Trench sections are switched on only for this second plan. Afterwards the flag is
            // set to false whatever its loaded value was.
            s.TrenchSections = true;
            var plan2 = CableLayout.Plan(db, tr, s);
            s.TrenchSections = false;
            var secs = plan2.Sections.Where(c => c.TrenchId == sh.Trench.TrenchId).OrderBy(c => c.FromM).ToList();
            // Sorted sections must show exactly one gap larger than 0.05 m between neighbours, and
            // their lengths must add up to the trench-segment total. For example, sections 0–20
            // and 30–50 have one 10 m gap. Math.Max keeps the range non-negative when there are no
            // sections.
            if (Enumerable.Range(0, Math.Max(0, secs.Count - 1)).Count(i => secs[i + 1].FromM - secs[i].ToM > 0.05) != 1 || Math.Abs(secs.Sum(c => c.LengthM) - precise) > 0.05)
                throw new InvalidOperationException(StringTable.BlJ() + string.Join(StringTable.Fc(), secs.Select(c => c.Export())));
            report.AppendLine(StringTable.Blj() + string.Join(StringTable.Fc(), secs.Select(c => c.Export())));

            // Closed-crossing profile with a pit at each end, written to every run so that Sync
            // can create the pits.
            var prof = new ClosedCrossing { Method = StringTable.BlB(), DepthM = 1.5, Reserve = 1, Cables = g.Cables, PitStart = new PitSize { LengthM = 2.0, WidthM = 2.0, DepthM = 1.8 }, PitEnd = new PitSize { LengthM = 1.5, WidthM = 1.5, DepthM = 1.8 } };
            // Only in-pipe laying marks of each run's line get the serialized profile. Each line
            // is re-read and written back separately.
            foreach (var r in g.Runs) { var l = CableLayout.ReadLine(tr, r.Line.Id); foreach (var o in l.Laying.Where(c => LayingKinds.InPipe(c.Kind))) o.Closed = prof.Serialize(); CableLayout.WriteLine(tr, l); }
            CableLayout.Sync(db, tr, s);
            int pits = 0;
            // Counts model-space entities with the expected DXF name whose stored kind marks them
            // as pits. Exactly two are expected, one per profile pit.
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                if (id.ObjectClass.DxfName == StringTable.aaj() && NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.BlK()) pits++;
            if (pits != 2) throw new InvalidOperationException($"{StringTable.Blk()}{pits}");
            // A second Sync must report no changes and a pit sync must report zero, so repeated
            // synchronisation has to leave the drawing as it is.
            if (CableLayout.Sync(db, tr, s).Count != 0 || KlClosed.SyncPits(db, tr, s, CableLayout.Plan(db, tr, s)) != 0) throw new InvalidOperationException(StringTable.BlL());

            // Saves three extra-work rows under a key. Reading them back with the same key and
            // number must return two rows, which the next check enforces.
            KlClosed.SaveExtraWorks(db, tr, new[]
            {
                new[] { StringTable.Bll(), StringTable.aSJ(), StringTable.BlM(), StringTable.GetString30(), StringTable.Blm() },
                new[] { StringTable.GetString30(), StringTable.abr(), StringTable.GetString13(), StringTable.GetString30(), StringTable.GetString30() },
                new[] { StringTable.BlN(), StringTable.abr(), StringTable.GY(), StringTable.Bln(), StringTable.GetString30() },
            }, StringTable.BhK(), 5);
            if (KlClosed.ExtraWorks(db, tr, StringTable.BhK(), 5).Count != 2) throw new InvalidOperationException(StringTable.BlO());
            // Works list built after the pits and extra works exist; column 1 holds the row name.
            var works = CrossingMarks.Works(db, tr, s, true);
            var rate = 11.25;
            // FindWork uses First, so a missing row name throws and shows up in the report as an
            // exception rather than as the formatted message.
            string[] FindWork(string name) => works.Rows.First(o => o[1] == name);
            // Checks one row's column 3 and column 5 texts, including one that names the group's
            // cables plus one. A second row's column 3 must match the same text. A third row's
            // column 3 must be the 11.25 rate formatted by App.Num. The saved extra works must end
            // the list in saved order.
            if (FindWork(StringTable.Blo())[3] != StringTable.ayK()
                || !FindWork(StringTable.Blo())[5].Contains($"{StringTable.BlP()}{g.Cables + 1}")
                || !FindWork(StringTable.Blo())[5].Contains(StringTable.Blp())
                || !FindWork(StringTable.Blo())[5].Contains(StringTable.BlQ())
                || FindWork(StringTable.Blq())[3] != StringTable.ayK()
                || FindWork(StringTable.BlR())[3] != App.Num(rate, StringTable.eX())
                || !FindWork(StringTable.BlR())[5].Contains(StringTable.Blr())
                || !FindWork(StringTable.BlR())[5].Contains(StringTable.BlS())
                || !works.Rows.Any(o => o[1] == StringTable.Bll())
                || works.Rows[works.Rows.Count - 1][1] != StringTable.BlN()
                || works.Rows[works.Rows.Count - 2][1] != StringTable.Bll())
                throw new InvalidOperationException(StringTable.Bls() + string.Join(StringTable.aIn(), works.Rows.Select(o => string.Join(StringTable.Nm(), o))));

            var pipes = CableLayout.Pipes(db, tr, s);
            // The pipe list must mention the method, have at least one row with a first column,
            // and leave column 8 empty in every row that has one.
            if (!pipes.Rows.Any(o => o.Any(c => c.Contains(StringTable.BlB()))) || !pipes.Rows.Any(o => o[0].Length > 0) || pipes.Rows.Any(o => o.Length > 8 && o[8].Length > 0))
                throw new InvalidOperationException(StringTable.BlT() + string.Join(StringTable.aIn(), pipes.Rows.Select(o => string.Join(StringTable.Nm(), o))));
            bool IsCableRow(InstallationRow o) => o.Name.Contains(g.Runs[0].Line.Mark);
            // SpecRows rebuilds the specification on every call, so later calls see cable edits
            // made after this point.
            List<InstallationRow> SpecRows() => CableLayout.SpecEntry(db, tr, s, null, null, true).Assemblies.SelectMany(o => o.Rows).ToList();
            var specRows = SpecRows();
            if (!specRows.Any(IsCableRow))
                throw new InvalidOperationException(StringTable.Blt() + string.Join(StringTable.aIn(), specRows.Where(o => o.Name.Length > 0).Select(o => o.Name)));
            report.AppendLine($"{StringTable.BlU()}{pits}{StringTable.Blu()}{rate.ToString(StringTable.aSK())}{StringTable.BlV()}" + string.Join(StringTable.aIn(), works.Rows.Where(o => o[1].Contains(StringTable.Bll()) || o[1].Contains(StringTable.BlN())).Select(o => string.Join(StringTable.Nm(), o))));

            // Fresh plan, since the pits and crossing data written above change the groups.
            var planX = CableLayout.Plan(db, tr, s);
            var groupX = KlClosed.Groups(tr, planX, s).First();
            var runX = groupX.Runs[0];
            var runCount = CableLayout.PipeRuns(planX).Count;
            var groupLength = groupX.LengthM;
            var plX = (Polyline)tr.GetObject(runX.Line.Id, OpenMode.ForRead);
            // Stations are in metres while the polyline works in drawing units, so the station is
            // divided by MetersPerUnit, defaulting to 1. For example, 25 m at 0.001 m per unit is
            // 25000 units.
            var atX = plX.GetPointAtDist((runX.FromM + runX.ToM) / 2.0 / (s.MetersPerUnit ?? 1.0));
            var closedGroup = new CrossingRecord { Position = atX, Number = CrossingMarks.NextNumber(db, tr), VariantKey = StringTable.aIH(), Title = StringTable.Blv(), WidthM = 0.11, Pipe = true };
            // The crossing record is tied to every distinct line of the group, not just the run it
            // sits on.
            closedGroup.Lines.AddRange(groupX.Runs.Select(c => c.Line.Id).Distinct());
            CrossingMarks.Insert(db, tr, closedGroup, s);
            CrossingMarks.ApplyPipe(db, tr, closedGroup, s, false, false);
            // A pipe mark placed inside a closed group must be recognised as inside it. It must
            // also leave no laying mark tagged with its handle on the line.
            if (!CrossingMarks.InClosed(tr, closedGroup) || CableLayout.ReadLine(tr, runX.Line.Id).Laying.Any(o => o.Tag != null && o.Tag.Contains(CableLayout.HandleOf(closedGroup.Id))))
                throw new InvalidOperationException(StringTable.BlW());
            var linePiece = CableLayout.ReadLine(tr, runX.Line.Id);
            // Points 2 m before and after the run midpoint, converted to drawing units, bound a 4
            // m laying mark tagged with the mark's handle.
            var pA = plX.GetPointAtDist(((runX.FromM + runX.ToM) / 2.0 - 2.0) / (s.MetersPerUnit ?? 1.0));
            var pB = plX.GetPointAtDist(((runX.FromM + runX.ToM) / 2.0 + 2.0) / (s.MetersPerUnit ?? 1.0));
            linePiece.Laying.Add(new LayingMark { Start = new Point2d(pA.X, pA.Y), End = new Point2d(pB.X, pB.Y), Kind = StringTable.agV(), Tag = StringTable.Blw() + CableLayout.HandleOf(closedGroup.Id) });
            CableLayout.WriteLine(tr, linePiece);
            var plan0 = CableLayout.Plan(db, tr, s);
            var after = KlClosed.Groups(tr, plan0, s);
            // Adding that tagged mark inside the closed group must not change the group count, its
            // length (within 1e-6) or the number of pipe runs.
            if (after.Count != 1 || Math.Abs(after[0].LengthM - groupLength) > 1e-6 || CableLayout.PipeRuns(plan0).Count != runCount)
                throw new InvalidOperationException($"{StringTable.BlX()}{after.Count}{StringTable.ua()}{after.FirstOrDefault()?.LengthM.ToString(StringTable.tl())}{StringTable.akU()}{groupLength.ToString(StringTable.tl())}{StringTable.Blx()}{CableLayout.PipeRuns(plan0).Count}{StringTable.akU()}{runCount}{StringTable.dd()}");
            linePiece = CableLayout.ReadLine(tr, runX.Line.Id);
            // Cleanup removes only marks whose tag exactly matches the one added, then erases the
            // crossing mark.
            linePiece.Laying.RemoveAll(o => o.Tag == StringTable.Blw() + CableLayout.HandleOf(closedGroup.Id));
            CableLayout.WriteLine(tr, linePiece);
            tr.GetObject(closedGroup.Id, OpenMode.ForWrite).Erase();
            report.AppendLine(StringTable.BlY());

            // Takes the first layout that has pieces, together with its longest piece. If none
            // exists, FirstOrDefault returns a default tuple whose Piece is null, which the next
            // check catches.
            var longest = CableLayout.Plan(db, tr, s).Layout.Values
                .Select(o => (Layout: o, Piece: o.Pieces.OrderByDescending(c => c.ToM - c.FromM).FirstOrDefault()))
                .FirstOrDefault(o => o.Piece is not null);
            if (longest.Piece == null) throw new InvalidOperationException(StringTable.Bly());
            var lineR = longest.Layout.Line;
            var stR = (longest.Piece.FromM + longest.Piece.ToM) / 2.0;
            var plR = (Polyline)tr.GetObject(lineR.Id, OpenMode.ForRead);
            var ppos = plR.GetPointAtDist(stR / (s.MetersPerUnit ?? 1.0));
            // Pipe crossing 6 m wide at the longest piece's midpoint. It covers every line found
            // at that point, and the piece's own line is added if the search missed it.
            var pipeDrawing = new CrossingRecord { Position = ppos, Number = CrossingMarks.NextNumber(db, tr), VariantKey = StringTable.BlZ(), Title = StringTable.Blz(), WidthM = 6, Pipe = true };
            pipeDrawing.Lines.AddRange(CrossingMarks.LinesAt(db, tr, ppos, s));
            if (!pipeDrawing.Lines.Contains(lineR.Id)) pipeDrawing.Lines.Add(lineR.Id);
            CrossingMarks.Insert(db, tr, pipeDrawing, s);
            CrossingMarks.ApplyPipe(db, tr, pipeDrawing, s, false, false);
            // FindFirstRun re-plans on each call, so it reflects whatever settings are active when
            // it is called. First throws if no pipe run covers the station.
            CableLayout.PipeRun FindFirstRun() => CableLayout.PipeRuns(CableLayout.Plan(db, tr, s)).First(o => o.Line.Id == lineR.Id && o.FromM <= stR && stR <= o.ToM);
            var choicePipe = FindFirstRun();
            // With the loaded settings, the chosen pipe must have stiffness 32, be marked as under
            // transport, and carry the expected stiffness and basis texts with no notes.
            if (choicePipe.Choice.Pipe?.StiffnessKn != 32 || !choicePipe.Choice.UnderTransport || !choicePipe.Choice.Stiffness.Contains(StringTable.BMA()) || choicePipe.Choice.Notes.Count > 0 || !choicePipe.Choice.Basis.Contains(StringTable.BMa()))
                throw new InvalidOperationException($"{StringTable.BMB()}{choicePipe.Choice.Pipe?.Key}{StringTable.BMb()}{choicePipe.Choice.Basis}{StringTable.akR()}{choicePipe.Choice.Stiffness}{StringTable.BMC()}{string.Join(StringTable.Nm(), choicePipe.Choice.Notes)}");
            // The compaction setting is changed just for one re-plan, which must then pick a pipe
            // of stiffness 24. It is then set to a string-table value rather than to its loaded
            // value.
            s.PipeCompaction = StringTable.BMc();
            var choicePipeHigh = FindFirstRun();
            s.PipeCompaction = StringTable.GetString30();
            if (choicePipeHigh.Choice.Pipe?.StiffnessKn != 24) throw new InvalidOperationException(StringTable.BMD() + choicePipeHigh.Choice.Pipe?.Key + StringTable.akR() + choicePipeHigh.Choice.Stiffness);
            report.AppendLine($"{StringTable.BMd()}{choicePipe.Choice.Pipe.Key}{StringTable.Text710()}{choicePipe.LengthM.ToString(StringTable.qB())}{StringTable.BME()}{choicePipeHigh.Choice.Pipe.Key}{StringTable.Fc()}{choicePipe.Choice.Stiffness}");

            var roadLine = CableLayout.ReadLine(tr, lineR.Id);
            // Street mark from 7.5 m to 5.5 m before the piece midpoint: 2 m long, so the street
            // segment is expected to be 2.0 m.
            var rA = plR.GetPointAtDist((stR - 7.5) / (s.MetersPerUnit ?? 1.0));
            var rB = plR.GetPointAtDist((stR - 5.5) / (s.MetersPerUnit ?? 1.0));
            roadLine.Laying.Add(new LayingMark { Start = new Point2d(rA.X, rA.Y), End = new Point2d(rB.X, rB.Y), Kind = StringTable.auu(), Street = true });
            CableLayout.WriteLine(tr, roadLine);
            // Writing the line must keep exactly one street mark, so a duplicate or a lost mark
            // fails here.
            if (CableLayout.ReadLine(tr, lineR.Id).Laying.Count(o => o.Street) != 1) throw new InvalidOperationException(StringTable.BMe());
            var planRoad = CableLayout.Plan(db, tr, s);
            // Only segments with a base type count as road or street segments. roadSeg is the one
            // covering the midpoint, and streetSeg is the one whose depth reason mentions the
            // street kind.
            var roadSegs = planRoad.Segments.Where(c => c.BaseType is not null).OrderBy(c => c.FromM).ToList();
            var roadSeg = roadSegs.FirstOrDefault(c => c.FromM <= stR && stR <= c.ToM);
            var streetSeg = roadSegs.FirstOrDefault(c => c.DeepWhy.Contains(StringTable.auu()));
            var sameTrench = planRoad.Segments.Where(c => roadSeg is not null && c != roadSeg && c.TrenchId == roadSeg.TrenchId).ToList();
            var trenchesDoc = CableLayout.Trenches(db, tr, s);
            var checksDoc = CableLayout.Checks(db, tr, s);
            // Road length adds up every base-typed segment with the same depth reason as roadSeg
            // and must come to 10 m. It is 0 if roadSeg is null.
            var roadLen = roadSegs.Where(c => c.DeepWhy == roadSeg?.DeepWhy).Sum(c => c.LengthM);
            if (roadSeg is null || streetSeg is null || Math.Abs(roadLen - 10.0) > 0.05 || Math.Abs(streetSeg.LengthM - 2.0) > 0.05 || roadSeg.DepthM != 1.0 || streetSeg.DepthM != 1.0 || sameTrench.Count == 0
                || roadSeg.TrenchDepthMm != roadSeg.BaseType.DepthMm + (1000 - roadSeg.BaseType.CableDepthMm)
                || roadSeg.SlopeM <= 0 && Math.Abs(roadSeg.DigM3 - roadSeg.WidthMm / 1000.0 * roadSeg.TrenchDepthMm / 1000.0 * roadSeg.LengthM) > 1e-6
                || roadSeg.Section.Length > 0 && (sameTrench.Any(c => c.Section == roadSeg.Section) || streetSeg.Section == roadSeg.Section)
                || !trenchesDoc.Rows.Any(o => o.Length > 1 && o[1].Length > 0) || !trenchesDoc.Rows.Any(o => o[0].Length > 0) || !checksDoc.Rows.Any(o => o.Any(c => c.Contains(StringTable.auu()))))
                throw new InvalidOperationException($"{StringTable.BMF()}{TrenchDescription(roadSeg)}{StringTable.BMf()}{roadLen.ToString(StringTable.qB())}{StringTable.BMG()}{TrenchDescription(streetSeg)}{StringTable.BMg()}{string.Join(StringTable.GetString223(), sameTrench.Select(TrenchDescription))}{StringTable.BMH()}" + string.Join(StringTable.aIn(), trenchesDoc.Rows.Where(o => o[0].Length > 0).Select(o => string.Join(StringTable.Nm(), o))));
            // The trench cross-section drawing data is built from the road segment. Its depth must
            // equal the segment's trench depth, and it must carry at least one note.
            var section = TrenchSectionBuilder.Build(roadSeg, CableLayout.Reference.Norms, KlSection.Rules(roadLine.Own), null, null, null);
            if (!section.Title.Contains(StringTable.BMh()) || section.DepthMm != roadSeg.TrenchDepthMm || !section.Notes.Any(o => o.Length > 0))
                throw new InvalidOperationException($"{StringTable.BMI()}{section.Title}{StringTable.BMi()}{section.DepthMm}{StringTable.Fc()}" + string.Join(StringTable.Nm(), section.Notes));
            report.AppendLine($"{StringTable.BMJ()}{TrenchDescription(roadSeg)}{StringTable.BMj()}{roadLen.ToString(StringTable.qB())}{StringTable.BMK()}{TrenchDescription(streetSeg)}{StringTable.BMk()}{TrenchDescription(sameTrench.First())}{StringTable.BML()}{section.Title}{StringTable.GK()}");
            roadLine = CableLayout.ReadLine(tr, lineR.Id);
            // Removes every street mark on the line, leaving the line as it was before this stage.
            roadLine.Laying.RemoveAll(o => o.Street);
            CableLayout.WriteLine(tr, roadLine);

            var hv = CableLayout.ReadLine(tr, lineR.Id);
            // The original cable mark, cores, section and parallel count are kept in a tuple so
            // the line can be restored after the test.
            var savedCable = (hv.Mark, hv.Cores, hv.Section, hv.Parallel);
            hv.Mark = StringTable.BMl();
            hv.Cores = 3;
            hv.Section = 95;
            hv.Parallel = 1;
            CableLayout.WriteLine(tr, hv);
            _ = CableLayout.Reference;
            var planH = CableLayout.Plan(db, tr, s);
            // Journal column 1 for the row naming the changed line, or a string-table fallback
            // when no row matches.
            string JournalText() => CableLayout.Journal(db, tr, s).Rows.FirstOrDefault(o => o.Contains(hv.Name))?[1] ?? StringTable.GetString30();
            // Local functions capture planH as a variable, not a value, so they use the re-plan
            // made after the core change. DefaultIfEmpty makes the maximum 0 when there are no
            // segments.
            int MaxCableOccupancy() => planH.Segments.Select(c => c.Cables.Count(o => o.LineId == CableLayout.HandleOf(hv.Id))).DefaultIfEmpty().Max();
            double SumCableRows() => SpecRows().Where(IsCableRow).Sum(o => o.Qty ?? 0);
            var journal = JournalText();
            var cableWork = CrossingMarks.Works(db, tr, s, true).Rows.FirstOrDefault(o => o[1].Contains(StringTable.BMl()));
            // For this cable the line must be excluded from calculation, with the expected reason.
            // Its handle must not appear in any calculation node tag, but it must still appear in
            // the checks.
            var reason = CableLayout.NoCalcReason(tr, planH, CableLayout.ReadLine(tr, hv.Id));
            var inCalc = CableLayout.BuildInputs(db, tr, s, planH).Any(o => o.Nodes.Any(c => c.Tag.EndsWith(CableLayout.HandleOf(hv.Id), StringComparison.Ordinal)));
            var inChecks = CableLayout.Checks(db, tr, s).Rows.Any(o => o.Any(c => c.Contains(hv.Name)));
            var cableSum = SumCableRows();
            var occupancy = MaxCableOccupancy();
            // Also expects the works row for the cable to show the expected column 4 text, the
            // line to sit once per segment, and a positive quantity in the specification.
            if (!journal.StartsWith(StringTable.BMM(), StringComparison.Ordinal) || cableWork == null || cableWork[4] != StringTable.BMm() || reason != StringTable.BMN() || inCalc || !inChecks || occupancy != 1 || cableSum <= 0)
                throw new InvalidOperationException($"{StringTable.BMn()}{journal}{StringTable.BMO()}{(cableWork == null ? StringTable.FB() : string.Join(StringTable.Nm(), cableWork))}{StringTable.BMo()}{reason}{StringTable.BMP()}{inCalc}{StringTable.BMp()}{inChecks}{StringTable.aXv()}{occupancy}{StringTable.BMQ()}{cableSum.ToString(StringTable.qB())}");
            hv = CableLayout.ReadLine(tr, hv.Id);
            // With single-core cables the line must occupy segments three times. The specification
            // quantity must triple within 0.15, for example 120 becoming 360, and a journal note
            // must start with the expected text.
            hv.Cores = 1;
            CableLayout.WriteLine(tr, hv);
            planH = CableLayout.Plan(db, tr, s);
            var journal1 = JournalText();
            var cableSum1 = SumCableRows();
            var occupancy1 = MaxCableOccupancy();
            if (!journal1.StartsWith(StringTable.BMq(), StringComparison.Ordinal) || occupancy1 != 3 || Math.Abs(cableSum1 - 3 * cableSum) > 0.15 || !CableLayout.Journal(db, tr, s).Notes.Any(o => o.StartsWith(StringTable.BMq())))
                throw new InvalidOperationException($"{StringTable.BMR()}{journal1}{StringTable.BMr()}{occupancy1}{StringTable.BMQ()}{cableSum1.ToString(StringTable.qB())}{StringTable.BMS()}{cableSum.ToString(StringTable.qB())}{StringTable.dd()}");
            report.AppendLine($"{StringTable.BMs()}{journal}{StringTable.BMT()}{cableWork[1]}{StringTable.mW()}{cableWork[4]}{StringTable.amd()}{reason}{StringTable.BMt()}{journal1}{StringTable.BMQ()}{cableSum.ToString(StringTable.qB())}{StringTable.sf()}{cableSum1.ToString(StringTable.qB())}{StringTable.BMU()}{occupancy}{StringTable.sf()}{occupancy1}");
            // The line is re-read before the saved tuple is written back, so the write uses its
            // current stored state.
            hv = CableLayout.ReadLine(tr, hv.Id);
            hv.Mark = savedCable.Mark;
            hv.Cores = savedCable.Cores;
            hv.Section = savedCable.Section;
            hv.Parallel = savedCable.Parallel;
            CableLayout.WriteLine(tr, hv);

            var planV = CableLayout.Plan(db, tr, s);
            // Takes the first planned line that ends at a block; the block at its end is the
            // distribution board used below.
            var lv = planV.Lines.FirstOrDefault(c => !c.EndId.IsNull) ?? throw new InvalidOperationException(StringTable.BMu());
            var vruId = lv.EndId;
            var entryGround = DistributionBoard.Read(tr, vruId).EntryGround;
            var section0 = lv.Section;
            // A fresh settings object must carry the expected default entry-ground value.
            if (new ProjectSettings().EntryGroundDefault != StringTable.Qr()) throw new InvalidOperationException(StringTable.BMV());
            var groundDefault = s.EntryGroundDefault;
            // Round-trips a changed default through the drawing and reloads it to prove it was
            // stored. The loaded value is then put back and saved again.
            s.EntryGroundDefault = StringTable.BMv();
            s.Save(db);
            var groundSaved = ProjectSettings.Load(db).EntryGroundDefault == StringTable.BMv();
            s.EntryGroundDefault = groundDefault;
            s.Save(db);
            var house = Props.DescribeHouse(vruId);
            // Finds a described row whose value under the key starts with the line's cable text.
            // The following flags record whether any row has a true flag, any value, a text value,
            // or any entries.
            var cableRow = house.FirstOrDefault(o => GetDictionaryValue(o, StringTable.aI()) is string t && t.StartsWith(lv.CableText(CableLayout.Reference), StringComparison.Ordinal));
            var hasFlag = house.Any(o => GetDictionaryValue(o, StringTable.aI()) is true);
            var hasNamed = house.Any(o => GetDictionaryValue(o, StringTable.aI()) is not null);
            var hasText = house.Any(o => GetDictionaryValue(o, StringTable.aI()) is string);
            var hasKind = house.Any(o => o.Count > 0);
            if (cableRow == null || !(GetDictionaryValue(cableRow, StringTable.aI()) as string ?? StringTable.GetString30()).StartsWith(lv.CableText(CableLayout.Reference), StringComparison.Ordinal) || hasFlag || !hasNamed || !hasText || !hasKind || !groundSaved)
                throw new InvalidOperationException($"{StringTable.BMW()}{string.Join(StringTable.Fc(), house.Select(o => string.Join(StringTable.GetString223(), o.Select(kv => kv.Key + "=" + kv.Value))))}{StringTable.BMw()}{groundSaved}");
            var changed = CableLayout.ReadLine(tr, lv.Id);
            // Always picks a section different from the current one: 120 becomes 150, and any
            // other value becomes 120.
            var newSection = section0 == 120 ? 150 : 120;
            changed.Section = newSection;
            CableLayout.WriteLine(tr, changed);
            var shown = GetDictionaryValue(Props.DescribeHouse(vruId).First(o => GetDictionaryValue(o, StringTable.aI()) is string t && t.Contains(lv.Mark)), StringTable.aI()) as string ?? StringTable.GetString30();
            // The board description must show the new section right after the expected prefix,
            // proving it reads the line's current data.
            if (!shown.Contains(StringTable.Pk() + newSection.ToString(CultureInfo.InvariantCulture)))
                throw new InvalidOperationException($"{StringTable.BMX()}{newSection}{StringTable.BMx()}{shown}{StringTable.GK()}");
            changed = CableLayout.ReadLine(tr, lv.Id);
            changed.Section = section0;
            CableLayout.WriteLine(tr, changed);
            (bool, bool, bool) CheckVruStatus(string ground)
            {
                // Writes the entry-ground value, syncs ground devices and describes the board. It
                // returns whether any row has a true flag, whether any row has non-empty text, and
                // whether there are no rows.
                var v = DistributionBoard.Read(tr, vruId);
                v.EntryGround = ground;
                DistributionBoard.Write(db, tr, v, s);
                GroundDevice.Sync(db, tr, s);
                var rows = Props.DescribeHouse(vruId);
                return (rows.Any(o => GetDictionaryValue(o, StringTable.aI()) is true), rows.Any(o => GetDictionaryValue(o, StringTable.aI()) is string t && t.Length > 0), rows.Count == 0);
            }
            var status1 = CheckVruStatus(StringTable.Qr());
            var status2 = CheckVruStatus(StringTable.BMv());
            var status3 = CheckVruStatus(StringTable.GetString30());
            Props.DescribeHouse(vruId);
            // The three values must give three distinct states: the first flag with text, the
            // second with rows but neither flag nor text, and the third with no rows at all.
            if (!status1.Item1 || !status1.Item2 || status1.Item3 || status2.Item1 || status2.Item2 || status2.Item3 || status3.Item1 || status3.Item2 || !status3.Item3)
                throw new InvalidOperationException($"{StringTable.BMY()}{status1}{StringTable.BMy()}{status2}{StringTable.BMZ()}{status3}");
            var selection = Props.DescribeSelection(new[] { vruId });
            if (!selection.StartsWith(StringTable.BMz(), StringComparison.Ordinal) && !selection.StartsWith(StringTable.BmA(), StringComparison.Ordinal))
                throw new InvalidOperationException(StringTable.Bma() + selection);
            // Restores the entry ground read before this stage and syncs ground devices to match.
            var vru = DistributionBoard.Read(tr, vruId);
            vru.EntryGround = entryGround;
            DistributionBoard.Write(db, tr, vru, s);
            GroundDevice.Sync(db, tr, s);
            report.AppendLine($"{StringTable.BmB()}{selection}{StringTable.Fc()}{DescribeChunkState(cableRow)}{StringTable.Xi()}{GetDictionaryValue(cableRow, StringTable.aI())}{StringTable.Bmb()}{newSection}{StringTable.BmC()}{status1}{StringTable.Bmc()}{status2}{StringTable.BmD()}{status3}");

            // Holds only the first failure from the move tests. Each later check runs only while
            // it is empty, and it is thrown after the inner transaction has closed.
            var failure = StringTable.GetString30();
            // Every move below runs in a nested transaction that is always aborted, so the moved
            // blocks and labels never reach the outer transaction.
            using (var t5 = db.TransactionManager.StartTransaction())
            {
                var planT = CableLayout.Plan(db, t5, s);
                var toVru = planT.Lines.FirstOrDefault(c => !c.EndId.IsNull) ?? throw new InvalidOperationException(StringTable.Bmd());
                // The pole line must be a different line from the one ending at the board.
                var fromPole = planT.Lines.FirstOrDefault(c => !c.StartId.IsNull && c.Id != toVru.Id) ?? throw new InvalidOperationException(StringTable.BmE());
                var endBlock = toVru.EndId;
                var startBlock = fromPole.StartId;
                Point2d BlockAt(ObjectId id) { var p = ((BlockReference)t5.GetObject(id, OpenMode.ForRead)).Position; return new Point2d(p.X, p.Y); }
                Point2d VertexAt(ObjectId id, bool end) { var pl = (Polyline)t5.GetObject(id, OpenMode.ForRead); return pl.GetPoint2dAt(end ? pl.NumberOfVertices - 1 : 0); }
                // CableLengthM re-plans within the nested transaction so it measures the geometry
                // as changed so far.
                double CableLengthM(ObjectId id) => CableLayout.RouteLengthM(CableLayout.Plan(db, t5, s), id);
                double BlockRotation(ObjectId id) => ((BlockReference)t5.GetObject(id, OpenMode.ForRead)).Rotation;
                // Moves the block to the given point and adds the angle converted from degrees to
                // radians.
                void RotateBlock(ObjectId id, double degrees, Point2d at)
                {
                    var br = (BlockReference)t5.GetObject(id, OpenMode.ForWrite);
                    br.Position = new Point3d(at.X, at.Y, br.Position.Z);
                    br.Rotation += degrees * Math.PI / 180.0;
                }
                void MoveEntity(ObjectId id, Vector2d by) => ((Entity)t5.GetObject(id, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(new Vector3d(by.X, by.Y, 0)));
                void FixLabels() => CableLayout.Sync(db, t5, s);
                // Finds the first other block reference whose label tip lies close to the owner
                // block's position, or ObjectId.Null if there is none.
                ObjectId FindLinkedBlock(ObjectId ownerId)
                {
                    var at = BlockAt(ownerId);
                    foreach (ObjectId id in (BlockTableRecord)t5.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (id == ownerId || t5.GetObject(id, OpenMode.ForRead) is not BlockReference br) continue;
                        if (Labels.GetTipPoint(br) is { } tip && ArePointsClose(new Point2d(tip.X, tip.Y), at)) return id;
                    }
                    return ObjectId.Null;
                }

                // Labels are synchronised first so that their tips match the current block
                // positions before the search.
                FixLabels();
                var endLabel = FindLinkedBlock(endBlock);
                var startLabel = FindLinkedBlock(startBlock);
                // The board must have a label. The pole label is optional, and later checks skip
                // it when it is null.
                if (endLabel.IsNull) throw new InvalidOperationException(StringTable.Bme());
                var vruAt = BlockAt(endBlock);
                var labelAt = BlockAt(endLabel);
                var endAt = VertexAt(toVru.Id, true);
                var lenBefore = CableLengthM(toVru.Id);
                var rotBefore = BlockRotation(endBlock);
                // Rotates by 30° and moves by (50, −30), a shift of about 58.3 units, well over
                // the 10 required below.
                RotateBlock(endBlock, 30, vruAt + new Vector2d(50, -30));
                FixLabels();
                var vruMoved = BlockAt(endBlock);
                var moved = vruMoved - vruAt;
                var lenAfter = CableLengthM(toVru.Id);
                var tip1 = Labels.GetTipPoint((BlockReference)t5.GetObject(endLabel, OpenMode.ForRead));
                var tipOk = tip1 is { } tipPoint && ArePointsClose(new Point2d(tipPoint.X, tipPoint.Y), vruMoved);
                var manual = DistributionBoard.Read(t5, endBlock).ManualRotation;
                // Comparing the cosine of the angle difference minus π/6 (30°) with 0.999999
                // accepts the turn even when the rotation wraps past 2π.
                var turned = Math.Cos(BlockRotation(endBlock) - rotBefore - 0.5235987755982988) > 0.999999;
                // After the move, the label and the cable's last vertex must shift by the same
                // vector, the label tip must stay on the block, and the cable length must change
                // by more than 0.5. The board must also record a manual rotation.
                if (!(moved.Length > 10 && ArePointsClose(BlockAt(endLabel), labelAt + moved) && tipOk && ArePointsClose(VertexAt(toVru.Id, true), endAt + moved) && Math.Abs(lenAfter - lenBefore) > 0.5 && manual && turned))
                    failure = $"{StringTable.BmF()}{moved.Length.ToString(StringTable.eW())}{StringTable.Bmf()}{BlockAt(endLabel)}{StringTable.aOi()}{labelAt + moved}{StringTable.BmG()}{tipOk}{StringTable.afW()}{VertexAt(toVru.Id, true)}{StringTable.aOi()}{endAt + moved}{StringTable.aNX()}{lenBefore.ToString(StringTable.eW())}{StringTable.sf()}{lenAfter.ToString(StringTable.eW())}{StringTable.Bmg()}{manual}{StringTable.BmH()}{turned}";
                var labelAfter = BlockAt(endLabel);
                var endAfter = VertexAt(toVru.Id, true);
                // A pure rotation of 45° at the current position must leave the block, its label
                // and the cable end where they were.
                RotateBlock(endBlock, 45, vruMoved);
                FixLabels();
                if (failure.Length == 0 && (!ArePointsClose(BlockAt(endBlock), vruMoved) || !ArePointsClose(BlockAt(endLabel), labelAfter) || !ArePointsClose(VertexAt(toVru.Id, true), endAfter)))
                    failure = $"{StringTable.Bmh()}{labelAfter}{StringTable.sf()}{BlockAt(endLabel)}{StringTable.afW()}{endAfter}{StringTable.sf()}{VertexAt(toVru.Id, true)}";
                var shift = new Vector2d(6, 4);
                // Moving the block and its label together by (6, 4) must move the label by exactly
                // that shift and drag the cable end with it.
                MoveEntity(endBlock, shift);
                MoveEntity(endLabel, shift);
                FixLabels();
                if (failure.Length == 0 && (!ArePointsClose(BlockAt(endLabel), labelAfter + shift) || !ArePointsClose(VertexAt(toVru.Id, true), endAfter + shift)))
                    failure = $"{StringTable.BmI()}{BlockAt(endLabel)}{StringTable.aOi()}{labelAfter + shift}{StringTable.Bmi()}{VertexAt(toVru.Id, true)}{StringTable.aOi()}{endAfter + shift}{StringTable.dd()}";
                var startAt = VertexAt(fromPole.Id, false);
                var poleLabelAt = !startLabel.IsNull ? BlockAt(startLabel) : default;
                var startLenBefore = CableLengthM(fromPole.Id);
                var poleShift = new Vector2d(-4, 3);
                // Moving the pole block by (−4, 3), 5 units, must move the pole line's first
                // vertex and any pole label by the same vector. The line's length must change by
                // more than 0.01.
                MoveEntity(startBlock, poleShift);
                FixLabels();
                var startLenAfter = CableLengthM(fromPole.Id);
                if (failure.Length == 0 && (!ArePointsClose(VertexAt(fromPole.Id, false), startAt + poleShift) || !startLabel.IsNull && !ArePointsClose(BlockAt(startLabel), poleLabelAt + poleShift) || !(Math.Abs(startLenAfter - startLenBefore) > 0.01)))
                    failure = $"{StringTable.BmJ()}{fromPole.Name}{StringTable.GetString53()}{VertexAt(fromPole.Id, false)}{StringTable.aOi()}{startAt + poleShift}{StringTable.Bmj()}{(!startLabel.IsNull ? BlockAt(startLabel).ToString() : StringTable.FB())}{StringTable.ua()}{startLenBefore.ToString(StringTable.eW())}{StringTable.sf()}{startLenAfter.ToString(StringTable.eW())}";
                if (failure.Length == 0)
                    report.AppendLine($"{StringTable.BmK()}{moved.Length.ToString(StringTable.qB())}{StringTable.Bmk()}{toVru.Name}{StringTable.BmL()}{App.Num(lenBefore, StringTable.qB())}{StringTable.sf()}{App.Num(lenAfter, StringTable.qB())}{StringTable.Bml()}{fromPole.Name}{StringTable.BmM()}{App.Num(startLenBefore, StringTable.qB())}{StringTable.sf()}{App.Num(startLenAfter, StringTable.qB())}{StringTable.SU()}{(startLabel.IsNull ? StringTable.GetString30() : StringTable.Bmm())}");
                // Aborting discards every move made in this transaction, so the outer drawing
                // keeps its positions.
                t5.Abort();
            }
            if (failure.Length > 0) throw new InvalidOperationException(StringTable.BmN() + failure);
            report.AppendLine(StringTable.Bmn() + ValidatePlan(db, tr, s, false, false, StringTable.GetString30()));
            // Removes the laying marks tagged with the pipe crossing's handle from every line it
            // touched, then erases the crossing mark itself.
            foreach (var o in pipeDrawing.Lines)
            {
                var lp = CableLayout.ReadLine(tr, o);
                lp.Laying.RemoveAll(c => c.Tag != null && c.Tag.Contains(CableLayout.HandleOf(pipeDrawing.Id)));
                CableLayout.WriteLine(tr, lp);
            }
            tr.GetObject(pipeDrawing.Id, OpenMode.ForWrite).Erase();

            var planP = CableLayout.Plan(db, tr, s);
            var gp = KlClosed.Groups(tr, planP, s).First();
            var notes = new List<string>();
            // BuildProfile fills the notes list as it sets each default. The stage expects radius
            // 30, bottom given by a depth of 1.5, the expected soil, entry depth 1.5, a built bore
            // and at least three notes.
            var profile = BuildProfile(db, tr, s, gp, planP, notes);
            var bore = KlProfile.Calc(profile, gp);
            if (!(profile.RadiusM == 30 && profile.BottomDepthM == 1.5 && profile.BottomByDepth && profile.Soil == StringTable.BmO() && profile.EntryDepthM == 1.5 && bore.Built && notes.Count >= 3))
                throw new InvalidOperationException($"{StringTable.Bmo()}{profile.RadiusM}{StringTable.BmP()}{profile.BottomDepthM}{StringTable.Bmp()}{profile.Soil}{StringTable.BmQ()}{profile.EntryDepthM}{StringTable.Bmq()}{bore.Built}{StringTable.Fc()}" + string.Join(StringTable.Fc(), notes.Concat(bore.Errors)));
            report.AppendLine(StringTable.BmR() + string.Join(StringTable.Fc(), notes));

            var run0 = gp.Runs[0];
            var plP = (Polyline)tr.GetObject(run0.Line.Id, OpenMode.ForRead);
            var atP = plP.GetPointAtDist((run0.FromM + run0.ToM) / 2.0 / (s.MetersPerUnit ?? 1.0));
            // Temporary line of 10 drawing units, centred on the first run's midpoint and crossing
            // the route on a named layer, added as an obstacle for detection.
            var obstacle = new Autodesk.AutoCAD.DatabaseServices.Line(atP + new Vector3d(0, -5, 0), atP + new Vector3d(0, 5, 0)) { LayerId = Drawing.EnsureLayer(db, tr, StringTable.avP(), 5) };
            ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite)).AppendEntity(obstacle);
            tr.AddNewlyCreatedDBObject(obstacle, true);
            var probe = new ProfileData();
            // Exactly one obstacle must be found, with the line's layer name, a kind starting with
            // the expected text, unknown status, clearance 0.5, and a station within 0.05 m of
            // half the group length.
            var found = CountLineObstacles(db, tr, s, probe, gp);
            if (!(found == 1 && probe.Obstacles[0].Name == StringTable.avP() && probe.Obstacles[0].Kind.StartsWith(StringTable.Bmr(), StringComparison.Ordinal) && !probe.Obstacles[0].Known && !(Math.Abs(probe.Obstacles[0].StationM - gp.LengthM / 2.0) > 0.05) && probe.Obstacles[0].ClearanceM == 0.5))
                throw new InvalidOperationException($"{StringTable.BmS()}{found}{StringTable.mV()}" + string.Join(StringTable.Fc(), probe.Obstacles.Select(o => o.Name + " " + o.Kind)));
            // Called again with the same probe, the count must be 0, so an obstacle already
            // recorded is not added twice.
            if (CountLineObstacles(db, tr, s, probe, gp) != 0) throw new InvalidOperationException(StringTable.Bms());
            obstacle.Erase();
            // Checks the classifier against four names: expected kinds for two, a surface flag for
            // one, and null for an unknown name.
            if (ClassifyObstacle(StringTable.BmT())?.Kind != StringTable.Bmt() || ClassifyObstacle(StringTable.BmU())?.Kind != StringTable.Bmu() || ClassifyObstacle(StringTable.BmV())?.Surface != true || ClassifyObstacle(StringTable.Bmv()) != null)
                throw new InvalidOperationException(StringTable.BmW());
            var bare = new ProfileData { Shape = StringTable.Bmw() };
            // A profile with only a shape set must not build. ApplyDepthRules must fill an entry
            // depth of 1.5 that lets it build.
            if (KlProfile.Calc(bare, gp).Built) throw new InvalidOperationException(StringTable.BmX());
            ApplyDepthRules(bare, gp, null, false);
            if (bare.EntryDepthM != 1.5 || !KlProfile.Calc(bare, gp).Built) throw new InvalidOperationException($"{StringTable.Bmx()}{bare.EntryDepthM}");
            report.AppendLine(StringTable.BmY() + probe.Obstacles[0].Kind + $"{StringTable.GetString223()}{probe.Obstacles[0].StationM.ToString(StringTable.qB())}{StringTable.Bmy()}");

            // Reuses the profile object under a new id with a steep shape, 35° angles, a 5 m
            // radius and a fixed bottom elevation of 98.
            profile.Id = KlProfile.NewId();
            profile.Shape = StringTable.BmZ();
            profile.EntryAngleDeg = 35;
            profile.ExitAngleDeg = 35;
            profile.RadiusM = 5;
            profile.BottomByDepth = false;
            profile.BottomElevM = 98;
            profile.EntryDepthM = profile.ExitDepthM = 0;
            profile.Ground.Add(new GroundPoint { StationM = 0, ElevM = 100 });
            profile.Ground.Add(new GroundPoint { StationM = gp.LengthM, ElevM = 100.2 });
            // Two obstacles at mid-length and one unknown obstacle at station 2. Exactly two
            // checks must pass and at least one must not.
            profile.Obstacles.Add(new ProfileObstacle { Name = StringTable.Bmz(), Kind = StringTable.BNA(), Surface = true, StationM = gp.LengthM / 2.0, ByDepth = true, Value = 0, ClearanceM = 1, ClearanceSource = StringTable.BNa() });
            profile.Obstacles.Add(new ProfileObstacle { Name = StringTable.ano(), Kind = StringTable.BNB(), StationM = gp.LengthM / 2.0, ByDepth = true, Value = 0.8, Ref = StringTable.BNb(), SizeMm = 200, ClearanceM = 0.5 });
            profile.Obstacles.Add(new ProfileObstacle { Name = StringTable.Bmu(), StationM = 2, Known = false });
            // Binding stores the profile id on the group, and saving writes the profile. The
            // re-planned group must carry that id with the same number of runs.
            KlProfile.Bind(tr, gp, profile.Id);
            KlProfile.Save(db, tr, profile);
            var bound = KlClosed.Groups(tr, CableLayout.Plan(db, tr, s), s).First();
            if (bound.Data.ProfileId != profile.Id || bound.Runs.Count != gp.Runs.Count)
                throw new InvalidOperationException($"{StringTable.BNC()}{bound.Data.ProfileId}{StringTable.BNc()}{bound.Runs.Count}{StringTable.Ft()}{gp.Runs.Count}");
            var loaded = KlProfile.Load(db, tr, profile.Id) ?? throw new InvalidOperationException(StringTable.BND());
            // Loading back must keep the ground points, obstacles, angles, bottom elevation, the
            // unknown obstacle and a surface obstacle's clearance.
            if (!(loaded.Ground.Count == 2 && loaded.Obstacles.Count == profile.Obstacles.Count && loaded.EntryAngleDeg == 35 && loaded.BottomElevM == 98 && loaded.Obstacles.Count(o => !o.Known) >= 1 && loaded.Obstacles.Any(o => o.Surface && o.ClearanceM.HasValue)))
                throw new InvalidOperationException($"{StringTable.BNd()}{loaded.Ground.Count}{StringTable.BNE()}{loaded.Obstacles.Count}{StringTable.BNe()}{loaded.EntryAngleDeg}{StringTable.auJ()}{loaded.BottomElevM}");
            var pr = KlProfile.Calc(loaded, bound);
            // The profile length must exceed the planned group length, since the bore path runs
            // deeper than the plan route. There must be one check per obstacle.
            if (!pr.Built || pr.LengthM <= bound.LengthM || pr.Checks.Count != loaded.Obstacles.Count || pr.Checks.Count(o => o.Ok == true) != 2 || pr.Checks.Count(o => o.Ok != true) < 1)
                throw new InvalidOperationException(StringTable.BNF() + string.Join(StringTable.Fc(), pr.Errors.Concat(pr.Checks.Select(o => o.Text))));
            var profileDrawing = KlProfile.Insert(db, tr, s, loaded, bound, pr, new Point3d(400, -700, 0), bound.Runs[0].FromM);
            // Exactly one drawing must exist for this profile id, and the inserted object must
            // carry the expected stored kind.
            if (KlProfile.Existing(db, tr, profile.Id).Count != 1 || NzStore.Kind(tr, tr.GetObject(profileDrawing, OpenMode.ForRead)) != StringTable.aPh())
                throw new InvalidOperationException(StringTable.BNf());
            // These changes stay in memory only. The next stage loads the profile again from the
            // drawing, so they do not carry over.
            loaded.EntryAngleDeg = loaded.ExitAngleDeg = 10;
            loaded.RadiusM = 40;
            var steep = KlProfile.Calc(loaded, bound);
            // Shallow 10° angles with a 40 m radius must fail to build and give at least one
            // non-empty error.
            if (steep.Built || !steep.Errors.Any(o => o.Length > 0)) throw new InvalidOperationException(StringTable.BNG());
            report.AppendLine($"{StringTable.BNg()}{bound.Title}{StringTable.BNH()}{bound.LengthM.ToString(StringTable.qB())}{StringTable.BNh()}{pr.LengthM.ToString(StringTable.tl())}{StringTable.BNI()}{pr.MaxDepthM.ToString(StringTable.tl())}{StringTable.BMK()}" + string.Join(StringTable.Fc(), pr.Checks.Select(o => o.Text)));

            var pipeProfile = KlProfile.Load(db, tr, profile.Id);
            // The check below expects the pipe length to exceed the profile length by 1.0 m, twice
            // the 0.5 m set here. For example, a 52.3 m profile needs 53.3 m of pipe.
            pipeProfile.PipeEndsM = 0.5;
            pipeProfile.Soil = StringTable.BmO();
            pipeProfile.Transport = StringTable.QN();
            pipeProfile.MinDepthM = 1.0;
            KlProfile.Save(db, tr, pipeProfile);
            var planG = CableLayout.Plan(db, tr, s);
            var gl = KlClosed.Groups(tr, planG, s).First();
            var docLen = App.Num(pr.LengthM, StringTable.qB());
            var pipeLen = App.Num(pr.LengthM + 1.0, StringTable.qB());
            // Document length follows the profile length, the plan length stays as bound, and the
            // first run's pipe length adds the 1.0 m.
            if (Math.Abs(gl.DocLengthM - pr.LengthM) > 1e-6 || Math.Abs(gl.LengthM - bound.LengthM) > 1e-6 || Math.Abs(gl.Runs[0].PipeLengthM - pr.LengthM - 1.0) > 1e-6)
                throw new InvalidOperationException($"{StringTable.BNi()}{gl.DocLengthM.ToString(StringTable.tl())}{StringTable.BNJ()}{pr.LengthM.ToString(StringTable.tl())}{StringTable.BNj()}{gl.Runs[0].PipeLengthM.ToString(StringTable.tl())}{StringTable.SU()}");
            var pipesDoc = CableLayout.Pipes(db, tr, s);
            if (!pipesDoc.Rows.Any(o => o.Contains(pipeLen)) || !pipesDoc.Rows.Any(o => o.Any(c => c.Contains(gl.Title))))
                throw new InvalidOperationException(StringTable.BNK() + pipeLen + StringTable.uO() + string.Join(StringTable.aIn(), pipesDoc.Rows.Select(o => string.Join(StringTable.Nm(), o))));
            var worksP = CrossingMarks.Works(db, tr, s, true);
            if (!worksP.Rows.Any(o => o.Any(c => c.Contains(App.Num(pr.LengthM, StringTable.qB())))))
                throw new InvalidOperationException(StringTable.BNk() + string.Join(StringTable.aIn(), worksP.Rows.Where(o => o.Length > 1).Select(o => string.Join(StringTable.Nm(), o))));
            var profiledLine = gl.Runs[0].Line;
            // The line's route length must exceed its layout length by exactly the difference
            // between the profile length and the plan length.
            if (Math.Abs(CableLayout.RouteLengthM(planG, profiledLine.Id) - planG.Layout[profiledLine.Id].LengthM - (pr.LengthM - bound.LengthM)) > 1e-6)
                throw new InvalidOperationException(StringTable.BNL());
            if (!CableLayout.Journal(db, tr, s).Notes.Any(o => o.Length > 0)) throw new InvalidOperationException(StringTable.BNl());
            var pipeCheck = KlProfile.PipeCheck(pipeProfile, gl, KlProfile.Calc(pipeProfile, gl)) ?? throw new InvalidOperationException(StringTable.BNM());
            // The pipe check must have no errors, a standard value of 48 and a failed stiffness
            // check.
            if (pipeCheck.Errors.Count > 0 || pipeCheck.SnStandard != 48 || pipeCheck.StiffOk)
                throw new InvalidOperationException(StringTable.BNm() + pipeCheck.Text + string.Join(StringTable.Fc(), pipeCheck.Errors));
            var checkLines = CableLayout.Checks(db, tr, s).Rows.Where(o => o.Any(c => c.Contains(gl.Title))).Select(o => o[1] + StringTable.Fc() + o[2]).ToList();
            if (!checkLines.Any(o => o.Length > 0) || !checkLines.Any(o => o.Contains(gl.Title)))
                throw new InvalidOperationException(StringTable.BNN() + string.Join(StringTable.aIn(), checkLines));
            // With profile length switched off, the run must have no profile length and the
            // document length must fall back to the plan length. The flag is then saved as true
            // again before the commit.
            pipeProfile.UseProfileLength = false;
            KlProfile.Save(db, tr, pipeProfile);
            var plainGroup = KlClosed.Groups(tr, CableLayout.Plan(db, tr, s), s).First();
            if (plainGroup.Runs[0].ProfileLengthM.HasValue || Math.Abs(plainGroup.DocLengthM - bound.LengthM) > 1e-6 || !CableLayout.Checks(db, tr, s).Rows.Any(o => o.Length > 0))
                throw new InvalidOperationException(StringTable.BNn());
            pipeProfile.UseProfileLength = true;
            KlProfile.Save(db, tr, pipeProfile);
            report.AppendLine($"{StringTable.BNO()}{docLen}{StringTable.BNo()}{pipeLen}{StringTable.BNP()}{pipeCheck.Text}");
            // Committing happens only here, and the success marker is appended after it. The
            // editor message at the end looks for that marker.
            tr.Commit();
            report.AppendLine(StringTable.Ur());
        }
        catch (System.Exception ex)
        {
            // The full exception text, including the stack trace, goes into the report, so thrown
            // check messages keep their diagnostics.
            report.AppendLine(StringTable.US() + ex?.ToString());
        }
        // The report is written to the folder named by an environment variable, or to the temp
        // folder when it is unset, as UTF-8 with a byte-order mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.BNp()), report.ToString(), new UTF8Encoding(true));
        // Chooses the pass or fail text by whether the report contains the success marker appended
        // after the commit.
        doc.Editor.WriteMessage(StringTable.BNQ() + (report.ToString().Contains(StringTable.Ur()) ? StringTable.GetString337() : StringTable.aKv()) + StringTable.GetString63());
    }
    /// <summary>A trench segment for the self-test's messages: its title, its metres along the trench and the reason for its depth.</summary>
    private static string TrenchDescription(TrenchSegment c) =>
        c == null ? "—" : c.Title + " " + App.Num(c.FromM, "0.##") + "–" + App.Num(c.ToM, "0.##") + (c.DeepWhy.Length > 0 ? " (" + c.DeepWhy + ")" : "");
}
