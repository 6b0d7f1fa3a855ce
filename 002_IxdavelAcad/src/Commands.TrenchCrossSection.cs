/*
 * Builds and places a trench cross-section for a chosen point on a cable line, and lists lines
 * running alongside a given line. CreateSection first resolves a trench segment, either from a
 * preselected empty trench or from a picked point on a line. Along the way it may offer to add
 * reserve lines, shift the point to a parallel station, or repair a main/reserve pair. The plan
 * and section are rebuilt after each of these steps. Each database read or write runs in its own
 * short transaction that is committed before any dialog, message or jig runs. CollectNearbyLines
 * opens its own transaction and returns proximity spans in metres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

// Построение поперечника траншеи в выбранной точке кабельной линии.

public partial class Commands
{
    private void CreateSection() {
        var doc = Doc; var ed = doc.Editor; var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(settings)) return;
        Ixdavel.Core.Kl.TrenchSegment? seg = null;
        TrenchSettings chosen = new TrenchSettings();
        Point3d? linePoint = null;  // точка выбора линии
        ObjectId lineId = ObjectId.Null;  // выбранная линия

        // An implied selection is used only when it holds exactly one object that is a trench with
        // zero members; in that case the trench's own settings replace the defaults and no point
        // or line is recorded.
        var sel = ed.SelectImplied();
        KlPlan plan;
        using (var implied = db.TransactionManager.StartTransaction())
        {
            plan = CableLayout.Plan(db, implied, settings);
            if (sel.Status == PromptStatus.OK && sel.Value.Count == 1)
            {
                var empty = plan.Trenches.FirstOrDefault(t => t.Id == sel.Value[0].ObjectId);
                if (empty != null && empty.Members is { Count: 0 })
                {
                    seg = plan.Segments.FirstOrDefault(s => s.TrenchId == CableLayout.HandleOf(empty.Id));
                    chosen = empty.Settings;
                }
            }
            implied.Commit();
        }

        if (seg == null)
        {
            // With no cable lines in the plan there is nothing to pick, so the command stops
            // before starting the jig.
            if (plan.Lines.Count == 0) { Report(StringTable.SectionNoLines()); return; }
            var (status, id, point, dist) = PickLineWithJig(doc, settings,
                StringTable.SectionPickLinePrompt(), StringTable.SectionPickLineHint(), null, false, null);
            if (status != PromptStatus.OK) return;
            seg = KlSection.SegmentAt(plan, id, dist, out chosen, out var msg);
            if (seg == null) { Report(StringTable.SectionNoSegmentPrefix() + msg + StringTable.GetString203()); return; }
            // Keeping the point and line lets the later steps (main-line swap, pairing, parallel
            // shift, siblings) run; the preselected-trench path leaves them empty and skips all of
            // those steps.
            linePoint = point; lineId = id;
            List<KlLineRecord> created;
            using (var lt = db.TransactionManager.StartTransaction())
            { created = CreateReserveLines(
                lt, plan, id, point, seg, settings); lt.Commit(); }
            // The question is shown only in the interactive UI when reserve lines were actually
            // created; a null answer (dialog dismissed) aborts the whole command.
            if (created.Count > 0 && !App.IsConsole)
            {
                var lineName = plan.Line(id)?.Name ?? StringTable.GetString30();
                var answer = ChooseOption(StringTable.ReserveQuestionTitle(),
                    StringTable.ReserveQuestionLead() + lineName + StringTable.ReserveQuestionMiddle() +
                    string.Join(StringTable.GetString223(), created.Select(r => r.Name)) +
                    StringTable.ReserveQuestionTail() + StringTable.ReserveQuestionEnd(),
                    StringTable.QuestionHint(),
                    new List<(string, int)> { (StringTable.ReserveAnswerAdd(), 1), (StringTable.ReserveAnswerSkip() + lineName, 0) },
                    null);
                if (answer == null) return;
                if (answer == 1)
                {
                    App.Message(DescribeJoinedTrench(db, settings, id, point,
                        created.Select(r => r.Id).ToList()));
                    // The plan is rebuilt because the added reserve lines change trench
                    // membership, so the earlier segment is stale.
                    using (var lt = db.TransactionManager.StartTransaction())
                    { plan = CableLayout.Plan(db, lt, settings); lt.Commit(); }
                    // DistAt gives a length in drawing units, the same units GetPointAtDist uses.
                    // It is scaled by MetersPerUnit (1 when unset) before the segment lookup.
                    double dist2;
                    using (var lt = db.TransactionManager.StartTransaction())
                    { dist2 = CableLayout.DistAt(
                        (Polyline)lt.GetObject(id, OpenMode.ForRead),
                        new Point2d(point.X, point.Y)); lt.Commit(); }
                    seg = KlSection.SegmentAt(plan, id,
                        dist2 * (settings.MetersPerUnit ?? 1.0), out chosen, out msg);
                    if (seg == null)
                    { Report(StringTable.SectionNoSegmentPrefix() + msg + StringTable.GetString203()); return; }
                }
            }
        }

        // A segment with no positive width or depth cannot be drawn as a section, so it is handed
        // to ApplyTrenchSegment and the command ends.
        if (seg.WidthMm <= 0 || seg.TrenchDepthMm <= 0)
        { ApplyTrenchSegment(db, settings, plan, seg); return; }

        // These defaults (section scale 20, notes on) are what console runs use; the window
        // overrides them and cancelling it ends the command.
        int scale = KlSection.PlanScale(settings), sectionScale = 20;
        bool notes = true;
        var title = seg.Title +
            (seg.Type != null ? StringTable.GetString223() + seg.Type.Name : StringTable.GetString30());
        if (!App.IsConsole)
        {
            var win = new Ui.SectionWindow(
                title, scale, sectionScale,
                Ixdavel.Core.Kl.SlopeNorms.Text(seg.SlopeM) +
                (seg.SlopeM > 0
                    ? StringTable.SlopeTopWidthPrefix() + App.Num(seg.TopWidthMm, StringTable.GetString342()) + StringTable.TopWidthSuffix()
                    : StringTable.GetString30()));
            if (Modal.Show(win) != true) return;
            scale = win.PlanScale; sectionScale = win.SectionScale;
            notes = win.Notes;
        }

        // When the picked line has no reserve of its own, the section is anchored on a main line
        // whose reserve also lies in this segment. The first such line in natural name order is
        // chosen, so a choice among several is deterministic.
        if (!lineId.IsNull)
        {
            var line = plan.Line(lineId);
            if (line is { ReserveId.IsNull: true })
            {
                var pairedMain = seg.Cables
                    .Select(c => plan.Lines.FirstOrDefault(l => CableLayout.HandleOf(l.Id) == c.LineId))
                    .Where(r => r != null && !r.ReserveId.IsNull
                                && seg!.Cables.Any(c => c.LineId == CableLayout.HandleOf(r.ReserveId)))
                    .OrderBy(r => r!.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)
                    .FirstOrDefault();
                if (pairedMain != null) lineId = pairedMain.Id;
            }
        }

        KlSection.Pair? pair = null;

        Ixdavel.Core.Kl.TrenchSection secOut;
        using (var lt = db.TransactionManager.StartTransaction())
        {
            secOut = KlSection.Build(lt, plan, seg, chosen, linePoint, settings, lineId);
            if (linePoint != null && !lineId.IsNull)
            {
                // Pairing needs both a point and a line; any note it returns joins the section
                // warnings rather than stopping the command.
                pair = KlSection.PairAt(lt, plan, lineId, linePoint.Value, seg, settings, 3, out var note);
                if (note.Length > 0) { secOut.Warnings.Add(note); }
            }
            lt.Commit();
        }

        var jigNote = StringTable.GetString30();
        if (linePoint != null)
        {
            var lp = linePoint.Value;
            // If ParallelStation returns a station on the line where the reserve runs parallel,
            // and the segment there has positive width, the whole section and pair are rebuilt at
            // that point. For example, d0 = 100 and dq = 120 units with MetersPerUnit 0.5 report a
            // 10 m shift.
            if (!lineId.IsNull && pair != null)
            {
                using var at = db.TransactionManager.StartTransaction();
                var pline = (Polyline)at.GetObject(lineId, OpenMode.ForRead);
                var line = plan.Line(lineId);
                if (line != null && at.GetObject(line.ReserveId, OpenMode.ForRead) is Polyline rsv)
                {
                    var d0 = CableLayout.DistAt(pline, new Point2d(lp.X, lp.Y));
                    var station = KlSection.ParallelStation(pline, rsv, d0, settings);
                    if (station != null)
                    {
                        var dq = station.Value;
                        var pq = pline.GetPointAtDist(dq);
                        var seg2 = KlSection.SegmentAt(plan, lineId, dq *
                            (settings.MetersPerUnit ?? 1.0), out var chosen2, out var msg2);
                        if (seg2 != null && seg2.WidthMm > 0)
                        {
                            seg = seg2; chosen = chosen2; linePoint = pq;
                            secOut = KlSection.Build(at, plan, seg, chosen,
                                pq, settings, lineId);
                            pair = KlSection.PairAt(at, plan, lineId, pq, seg,
                                settings, 3, out var note2);
                            if (note2.Length > 0) { secOut.Warnings.Add(note2); }
                            jigNote = StringTable.ParallelShiftPrefix() + App.Num(
                                Math.Abs(dq - d0) * (settings.MetersPerUnit ?? 1.0), StringTable.DistanceFormat()) +
                                StringTable.ParallelShiftSuffix();
                        }
                    }
                }
                at.Commit();
            }
        }

        if (!App.IsConsole && linePoint != null)
        {
            var lp2 = linePoint.Value;
            // The reserve check fires when the pair's axis spacing is below the cramped norm in
            // millimetres minus 1 mm, or when a warning carries the reserve marker. For example, a
            // 2 m norm gives a 1999 mm limit.
            if (!lineId.IsNull &&
                ((pair is { } pa && pa.AxisMm < CableLayout.Reference.Norms.ReserveBetweenTrenchesCrampedM * 1000 - 1) ||
                 secOut.Warnings.Any(w => w.Contains(StringTable.ReserveWarningMarker()))))
            {
                bool reserveMissing;
                using (var lt = db.TransactionManager.StartTransaction())
                {
                    var line = CableLayout.ReadLine(lt, lineId);
                    reserveMissing = line != null &&
                        ResolveReservePair(db, lt, line, settings, null);
                    lt.Commit();
                }
                // When ResolveReservePair returns true, layers are synced and the plan, segment,
                // section and pair are recomputed at the same point. The old objects no longer
                // match the drawing.
                if (reserveMissing)
                {
                    SyncDrawingLayers(db, settings);
                    using (var lt = db.TransactionManager.StartTransaction())
                    {
                        plan = CableLayout.Plan(db, lt, settings);
                        var d0 = CableLayout.DistAt(
                            (Polyline)lt.GetObject(lineId, OpenMode.ForRead),
                            new Point2d(lp2.X, lp2.Y));
                        seg = KlSection.SegmentAt(plan, lineId, d0 *
                            (settings.MetersPerUnit ?? 1.0), out chosen, out var msg2);
                        if (seg == null)
                        { lt.Commit(); Report(StringTable.SectionNoSegmentPrefix() + msg2 + StringTable.GetString203()); return; }
                        secOut = KlSection.Build(lt, plan, seg, chosen,
                            lp2, settings, lineId);
                        pair = KlSection.PairAt(lt, plan, lineId, lp2, seg,
                            settings, 3, out var note2);
                        if (note2.Length > 0) { secOut.Warnings.Add(note2); }
                        lt.Commit();
                    }
                }
            }
        }

        // Siblings come from the layout and from neighbours near the point. Both calls append
        // their warnings to the section, so the final report includes them.
        var siblings = new List<KlSection.Pair>();
        if (linePoint != null && !lineId.IsNull)
        {
            using var lt = db.TransactionManager.StartTransaction();
            siblings = KlSection.LayoutSiblings(
                lt, plan, lineId, linePoint.Value, seg, settings, secOut.Warnings);
            siblings.AddRange(KlSection.NeighboursAt(
                lt, plan, lineId, linePoint.Value, seg, settings, 3, pair, secOut.Warnings));
            lt.Commit();
        }

        // One millimetre (0.001 m) is converted by ToUnits and multiplied by the plan-to-section
        // scale ratio. For example, with ToUnits giving 0.001, a plan scale of 500 and a section
        // scale of 20 give 0.025 drawing units per section millimetre.
        double scaleMm = settings.ToUnits(0.001) * scale / sectionScale;
        double namesMm = settings.ToUnits(settings.TextHeightM);
        var jig = new KlSectionJig(secOut, scaleMm, namesMm,
            $"{secOut.Title}{StringTable.JigScalePrefix()}{sectionScale}{StringTable.JigTitleSuffix()}");
        // Cancelling the drag leaves the drawing untouched, because nothing has been inserted yet.
        if (ed.Drag(jig).Status != PromptStatus.OK) return;

        using (var lt = db.TransactionManager.StartTransaction())
        {
            // Insertion happens at the point chosen in the jig, with the same scale factor that
            // the preview used.
            KlSection.Insert(db, lt, secOut, jig.Target, scaleMm, sectionScale,
                settings, seg.TrenchId, notes, pair, linePoint, lineId, siblings);
            lt.Commit();
        }
        // The summary always names both scales and the cable count; the pair, siblings,
        // parallel-shift note and warnings are added only when present.
        Report(secOut.Title + StringTable.SectionDoneScale() + sectionScale + StringTable.SectionDonePlanScale() + scale +
            StringTable.SectionDoneCables() + secOut.Cables.Count + StringTable.SectionDoneCablesSuffix() +
            (pair != null ? StringTable.SectionDonePairPrefix() + pair.Caption : StringTable.GetString30()) +
            (siblings.Count > 0 ? StringTable.SectionDoneSiblingsPrefix() +
                string.Join(StringTable.ListSeparator(), siblings.Select(s => s.Caption)) + StringTable.GetString203() : StringTable.GetString30()) +
            jigNote + (secOut.Warnings.Count > 0 ? StringTable.SectionDoneWarningsPrefix() +
                string.Join(StringTable.ListSeparator(), secOut.Warnings) + StringTable.GetString203() : StringTable.GetString30()) +
            StringTable.SectionDoneEnd());
    }

    // Линии, идущие рядом с заданной: общая длина сближения, начало и конец (м).
    internal static List<(KlLineRecord, double, double, double)> CollectNearbyLines(
        Database db, ProjectSettings settings, ObjectId lineId,
        out KlLineRecord? line, out TrenchRecord? existing, out KlPlan plan)
    {
        // Each tuple holds the other line, the total length of its close spans, and the lowest
        // start and highest end of those spans. All three are converted to metres.
        var result = new List<(KlLineRecord, double, double, double)>();
        existing = null;
        double mpu = settings.MetersPerUnit ?? 1.0;
        using var tr = db.TransactionManager.StartTransaction();
        plan = CableLayout.Plan(db, tr, settings);
        line = plan.Line(lineId);
        // If the line is not in the plan or is not a polyline, the result is empty and existing
        // stays null, but the plan is still returned.
        if (line == null || tr.GetObject(lineId, OpenMode.ForRead) is not Polyline pl)
        {
            tr.Commit();
            return result;
        }
        foreach (var other in plan.Lines)
        {
            // Lines skipped here are the line itself, its reserve partner in either direction, and
            // lines marked as beside in either list. A line whose reserve partner was already
            // collected is also skipped, so a main/reserve pair appears only once.
            if (other.Id == lineId || other.Id == line.ReserveId || other.ReserveId == lineId
                || line.Beside.Contains(other.Id) || other.Beside.Contains(lineId)
                || result.Any(r => r.Item1.ReserveId == other.Id || r.Item1.Id == other.ReserveId))
                continue;
            if (tr.GetObject(other.Id, OpenMode.ForRead) is not Polyline op) continue;
            // Span ends are distances along the selected polyline (drawing units), as the midpoint
            // lookup below relies on.
            var spans = KlStack.Near(pl, op, settings.ToUnits(1), settings.ToUnits(0.25), settings.ToUnits(5), settings.ToUnits(5));
            if (spans.Count == 0) continue;
            // For example, spans (10, 30) and (50, 60) with MetersPerUnit 1 give a total of 30, a
            // start of 10 and an end of 60.
            result.Add((other,
                spans.Sum(s => s.Item2 - s.Item1) * mpu,
                spans.Min(s => s.Item1) * mpu,
                spans.Max(s => s.Item2) * mpu));
            // Only the first nearby line that has a layout piece with a shared trench covering the
            // midpoint of its first span sets existing. Until one does, later lines are still
            // tried.
            if (existing == null && plan.Layout.TryGetValue(other.Id, out var layout))
            {
                var mid = pl.GetPointAtDist((spans[0].Item1 + spans[0].Item2) / 2);
                // The midpoint is re-measured along the other line, because layout pieces are
                // expressed in that line's metres.
                double meter = CableLayout.DistAt(op, new Point2d(mid.X, mid.Y)) * mpu;
                existing = layout.Pieces
                    .FirstOrDefault(p => p.FromM <= meter && meter <= p.ToM)?.Shared?.Trench;
            }
        }
        tr.Commit();
        return result;
    }
}
