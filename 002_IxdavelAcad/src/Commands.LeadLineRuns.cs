/*
 * Stacks selected cable lines onto a lead line and builds text reports about the result.
 * BuildLeadReport gathers candidate lines through CollectSnapLines, tries each one as the lead
 * with ComputeSplit, and hands the first that works to BuildReserveNote. DescribeLeadRun edits the
 * drawing in several separate transactions in a fixed order. It lays lines onto the lead's axis
 * and measures the shared span, trims a continuing trench, then rebuilds and resets trenches.
 * Finally it reads a fresh plan to report bundle counts and joins the notes gathered along the way
 * with blank lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// On failure this returns an empty string and puts the reason in lengthError, so callers have
    /// to check lengthError and not the returned text.
    /// </summary>
    internal static string BuildLeadReport(Database db, ProjectSettings s,
        List<ObjectId> selection, Point3d? existingLead, int? tagDiaOverride, out string lengthError)
    {
        // Cleared up front so that a successful return leaves it empty.
        lengthError = "";

        List<KlLineRecord> lines;
        List<ObjectId> pick;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Collection only reads, so the transaction is committed at once. The lead that
            // CollectSnapLines picks is discarded here, and every collected line is tried instead.
            lines = CollectSnapLines(db, tr, s, selection, existingLead, out _);
            tr.Commit();
        }

        pick = lines.Where(l => l.IsCable).Select(l => l.Id).ToList();
        // Reached when the selection yields no cable lines, or when CollectSnapLines returned an
        // empty list because it found no lead polyline.
        if (pick.Count == 0)
        {
            lengthError = L.Pick("Ни одна из выбранных линий не распознана как линия кабеля.",
                "None of the selected lines is recognised as a cable line.");
            return "";
        }

        // пробуем вариант за вариантом, пока один из них не встанет целиком
        foreach (var lead in pick)
        {
            bool ok;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Each trial runs in its own transaction. The first candidate in collection order
                // whose split is non-null wins, and BuildReserveNote then runs outside any
                // transaction opened here.
                ok = ComputeSplit(db, tr, s, new[] { lead }, 1.0) != null;
                tr.Commit();
            }
            if (!ok) continue;
            return BuildReserveNote(db, s, new[] { lead }, tagDiaOverride);
        }

        // Every candidate failed to split, so no report is produced.
        lengthError = L.Pick(
            $"Не удалось расставить выбранные линии по длине: они не стыкуются в одну непрерывную очередь.",
            $"Failed to stack the selected lines: they do not connect into one continuous chain.");
        return "";
    }

    /** Какая линия из выбранных идёт первой. */
    internal static List<KlLineRecord> CollectSnapLines(Database db, Transaction tr, ProjectSettings s,
        List<ObjectId> selection, Point3d? existingLead, out KlLineRecord? lead)
    {
        // Builds the set of lines that belong to the run and picks its lead, using the plan read
        // here for lookups by id.
        var plan = CableLayout.Plan(db, tr, s);

        lead = null;

        var lines = selection.Select(plan.Line).Where(l => l != null && l.IsCable).Cast<KlLineRecord>().Distinct().ToList();
        var existing = selection.Select(plan.Trench).Where(t => t != null && t!.IsKl).Cast<TrenchRecord>().ToList();

        // With at least two cable lines and no trench selected, no search is done: the first
        // selected line becomes the lead.
        if (lines.Count >= 2 && existing.Count == 0) { lead = lines[0]; return lines; }

        // не сказано, с какой стартовать, берём первую из выбранных
        var leadId = lines.FirstOrDefault()?.Id ?? existing.FirstOrDefault()?.Id ?? ObjectId.Null;
        var leadPl = tr.Kl().Polyline(leadId);
        if (leadPl == null) return new List<KlLineRecord>();

        var set = new List<KlLineRecord>(lines);

        // Members of selected trenches join the set once each, checked by id.
        foreach (var t in existing)
            foreach (var id in t.Members)
            {
                var l = plan.Line(id);
                if (l != null && set.All(m => m.Id != id)) set.Add(l);
            }

        foreach (var l in plan.Lines)
        {
            if (set.Any(e => e.Id == l.Id)) continue;
            var pl = tr.Kl().Polyline(l.Id);
            if (pl == null) continue;
            // Without a given lead point, a line joins when KlStack.Near finds at least one
            // stretch where it runs beside the lead polyline. With a point, it joins when its
            // closest point to that point, taken at the line's own elevation, lies within
            // ToUnits(2) plus a 1e-9 tolerance.
            var onMain = existingLead == null
                         ? KlStack.Near(leadPl, pl, s.ToUnits(2), s.ToUnits(0.5), s.ToUnits(5), s.ToUnits(5)).Count > 0
                         : pl.GetClosestPointTo(new Point3d(existingLead.Value.X, existingLead.Value.Y, pl.Elevation), false)
                             .DistanceTo(new Point3d(existingLead.Value.X, existingLead.Value.Y, pl.Elevation)) <= s.ToUnits(2) + 1e-9;
            if (onMain) set.Add(l);
        }

        // Each score is the match measure times the line's length in metres, with MetersPerUnit
        // falling back to 1. For example, a match of 0.5 on a 200-unit line at 0.5 m per unit
        // scores 0.5 × 200 × 0.5 = 50.
        var mpu = s.MetersPerUnit ?? 1.0;
        var score = set.ToDictionary(l => l.Id, l =>
        {
            var pl = tr.Kl().Polyline(l.Id);
            return pl == null ? 0 : CableLayout.ExtentMatches(leadPl, pl, s) * pl.Length * mpu;
        });

        // DefaultIfEmpty keeps Max from failing on an empty set. Lines within 1e-6 of the top
        // score tie, and phase order, then score, then name order decide among them.
        var best = score.Values.DefaultIfEmpty(0).Max();
        lead = set.Where(l => Math.Abs(score[l.Id] - best) < 1e-6)
                  .OrderBy(l => CableLayout.PhaseOrder(l))
                  .ThenByDescending(l => score[l.Id])
                  .ThenBy(l => l.Name, NaturalComparer.Instance)
                  .FirstOrDefault();

        return set;
    }

    internal static string DescribeLeadRun(Database db, ProjectSettings s, List<ObjectId> sel, ObjectId leadId)
    {
        // Turns lengths in drawing units into metres, defaulting to 1.
        var meters = s.MetersPerUnit ?? 1.0;

        var klLow = new List<KlLineRecord>();
        var badAxis = new List<string>();
        var fixes = new List<string>();
        KlLineRecord? lead = null;
        TrenchRecord? continuation = null;

        // Starts inverted so the first interval found sets both ends. If no interval is found, the
        // span stays negative and the check below rejects the run.
        double yMin = double.MaxValue, yMax = double.MinValue;
        int tagsPunched = 0;
        var mergedLines = new List<string>();
        int mergedWithWork = 0;

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var leading = CableLayout.ReadLine(tr, leadId);
            // A missing record or a lead that is not a polyline ends the command before anything
            // is edited.
            if (leading == null || tr.GetObject(leadId, OpenMode.ForRead) is not Polyline leadPl)
            {
                tr.Commit();
                return L.Pick("отменено", "cancelled");
            }

            lead = leading;
            klLow.Add(lead);

            // сводим выбранные линии на ось ведущей
            foreach (var id in sel.Where(e => e != leadId).Distinct())
            {
                // Ids that are not readable polylines are skipped without a note.
                var l = CableLayout.ReadLine(tr, id);
                if (l == null || tr.GetObject(id, OpenMode.ForRead) is not Polyline) continue;

                // A line that cannot be laid on the lead's axis is only named in the report. It
                // never enters klLow, so it takes no part in the span or the trenches.
                if (!CableLayout.LayOnAxis(tr, id, leadId, s, 2, true)) { badAxis.Add(l.Name); continue; }

                // A non-null snap means the line was merged onto the lead. Merges that inserted
                // vertices are counted separately for the report.
                var snap = CableLayout.SnapToLead(tr, id, leadId, s);
                if (snap != null)
                {
                    mergedLines.Add(l.Name);
                    if (snap.Inserted > 0) mergedWithWork++;
                }

                tagsPunched += CableLayout.SnapLineEnds(tr, id);
                // Read again after the edits so later steps see the snapped geometry, keeping the
                // old record if the reread gives null.
                klLow.Add(CableLayout.ReadLine(tr, id) ?? l);
            }

            // диапазон по оси ведущей, где рядом с ней идут остальные линии
            foreach (var l in klLow.Skip(1))
                foreach (var (lo, hi) in KlStack.Near(leadPl, (Polyline)tr.GetObject(l.Id, OpenMode.ForRead), s.ToUnits(0.15), s.ToUnits(0.25), s.ToUnits(1), 0))
                {
                    // The span covers every stretch, across all non-lead lines, where a line runs
                    // near the lead. For example, stretches 10–40 and 30–70 give yMin 10 and yMax
                    // 70.
                    yMin = Math.Min(yMin, lo);
                    yMax = Math.Max(yMax, hi);
                }

            // Abort rolls back the axis moves and snaps made above. A run needs a second line and
            // a span of at least ToUnits(1).
            if (klLow.Count < 2 || yMax - yMin < s.ToUnits(1))
            {
                tr.Abort();
                return L.Pick(
                    $"{lead.Name} = {App.Num(2)} кабельных линий проверено. " +
                    $"Недостаточно для стекинга, Error 2\r\nОстались линии без оси: {string.Join(Cs.S, badAxis)}",
                    $"{lead.Name} = {App.Num(2)} cable lines checked. " +
                    $"Not enough for stacking, Error 2\r\nLines without an axis: {string.Join(Cs.S, badAxis)}");
            }

            var ids = new HashSet<ObjectId>(klLow.Select(l => l.Id));

            var trenches = CableLayout.AllTrenches(db, tr, s).Where(t => t.IsKl).ToList();
            var under = trenches.Where(t => t.Shares(ids)).ToList();
            var wholeUnder = trenches.Any(t => t.Covers(ids));

            // A trench holding the lead is preferred. Otherwise none is continued if some trench
            // already covers all the lines; failing that, the sharing trench with the most
            // members, then the greatest length, is taken.
            var asked = under.FirstOrDefault(t => t.Members.Contains(leadId));
            continuation = asked
                ?? (wholeUnder ? null : under.OrderByDescending(t => t.Count).ThenByDescending(t => t.LengthM).FirstOrDefault());

            // Read before the trench is edited; it names the trench in the length-change note.
            var plan0 = CableLayout.Plan(db, tr, s);

            if (continuation != null)
            {
                var ke = (Polyline)tr.GetObject(leadId, OpenMode.ForWrite);
                var shiftData = new List<string>();
                var shiftWhy = new List<string>();
                var vtx = SplitLinesAlongTrenches(db, tr, s,
                    klLow, ke, yMin, yMax, CorridorGapM,
                    true, false, shiftData, shiftWhy);
                // Item1 and Item2 bound a stretch along the lead, and the longest stretch is kept.
                // If none reaches ToUnits(1), the continuation is dropped and its trench is not
                // edited.
                var best = vtx.OrderByDescending(v => v.Item2 - v.Item1).FirstOrDefault();
                if (shiftData.Count > 0) fixes.Add(
                    $"{lead.Name}: {string.Join(Cs.S, shiftData)} не вставлены: может, связки КЛ перепутаны местами. "
                    + (shiftWhy.Count > 0 ? $"Причины, дающие такой сбой: {string.Join(Cs.S, shiftWhy)}." : ""));

                if (vtx.Count == 0 || best.Item2 - best.Item1 < s.ToUnits(1)) continuation = null;
                else
                {
                    // Both ends become vertices of the lead so the stretch between them can be
                    // copied.
                    CableLayout.InsertVertex(ke, best.Item2);
                    CableLayout.InsertVertex(ke, best.Item1);

                    // Scratch polyline that is never added to the database; it only carries the
                    // stretch's vertices and bulges to CopyVertices.
                    using var keep = new Polyline();
                    foreach (var (p, b) in CableLayout.StretchVerts(ke, best.Item1, best.Item2))
                        keep.AddVertexAt(keep.NumberOfVertices, p, b, 0, 0);

                    CableLayout.CopyVertices((Polyline)tr.GetObject(continuation.Id, OpenMode.ForWrite), keep);
                    // The note goes first in fixes with old and new lengths in metres; for
                    // example, a 120-unit stretch at 0.5 m per unit gives 60 m.
                    fixes.Insert(0, $"{CableLayout.TrenchShown(plan0, continuation)} {App.Num(continuation.LengthM)}->{App.Num((best.Item2 - best.Item1) * meters)} м");
                    continuation.LengthM = (best.Item2 - best.Item1) * meters;
                }
            }

            tr.Commit();
        }

        TrenchRecord? existing = null;
        if (continuation != null)
        {
            using var tr = db.TransactionManager.StartTransaction();
            // The trench is read again in a fresh transaction after the commit and given the new
            // length computed above.
            existing = CableLayout.ReadTrench(tr, continuation.Id);
            if (existing != null) existing.LengthM = continuation.LengthM;
            tr.Commit();
        }

        // Lines already in the continued trench are left out of the layout description. Without a
        // continuation, every line is described and the lead goes first.
        var disposed = existing != null
            ? klLow.Where(l => !existing.Members.Contains(l.Id)).ToList()
            : klLow;

        var summary = disposed.Count == 0 ? ""
            : DescribeLayout(db, s, disposed, existing != null ? disposed[0] : lead!, yMin, yMax, (yMax - yMin) * meters,
                true, existing, out _, CorridorGapM, null, null, false, true);

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var rebuilt = CableLayout.RebuildTrenches(db, tr, s, new HashSet<ObjectId>(klLow.Select(l => l.Id)));
            // Rebuilt trench names follow the summary after a blank line, or stand alone when
            // there is no summary.
            if (rebuilt.Count > 0)
                summary = summary + (summary.Length > 0 ? "\r\n\r\n" : "")
                        + CapitalizeFirst2(string.Join(Cs.CommaSep, rebuilt)) + ".";

            tr.Commit();
        }

        var burefs = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ids = new HashSet<ObjectId>(klLow.Select(l => l.Id));
            // Trench work is reset before a fresh plan is read, so the counts below reflect the
            // rebuilt trenches. Only trenches holding at least two of the run's lines are listed.
            CableLayout.ResetTrenchWork(db, tr, s, ids);

            var afPlan = CableLayout.Plan(db, tr, s);
            foreach (var t in afPlan.Trenches.Where(t => t.Members.Count(ids.Contains) >= 2))
                if (afPlan.Layouts.TryGetValue(CableLayout.HandleOf(t.Id), out var lo))
                    burefs.Add(lo.Count <= 1
                        ? $"{CableLayout.TrenchShown(afPlan, t)}: - "
                        : $"{CableLayout.TrenchShown(afPlan, t)}: {lo.Count} in a row, bundle (max: {CableLayout.Reference.Norms.MaxCablesInTrench})");

            tr.Commit();
        }

        var s2 = new List<string>();
        // The report runs: stacking header, merged lines, added tags, fixes, layout summary, lines
        // without an axis, then bundle counts, each separated by a blank line.
        s2.Add(L.Pick($"{lead!.Name} stacked with {string.Join(Cs.S, klLow.Select(l => l.Name))} {klLow.Count} cable lines to" +
            $"{App.Num((yMax - yMin) * meters)} m from {App.Num(yMin * meters, Cs.W)} to {App.Num(yMax * meters, Cs.W)}: line axis " + lead.Name + ")",
            $"{lead!.Name} stacked with {string.Join(Cs.S, klLow.Select(l => l.Name))} {klLow.Count} cable lines " +
            $"to {App.Num((yMax - yMin) * meters)} m from {App.Num(yMin * meters, Cs.W)} to {App.Num(yMax * meters, Cs.W)}: line {lead.Name} becomes the axis"));

        if (mergedLines.Count > 0)
        {
            // The vertex remark appears only when at least one merge inserted vertices.
            var where = L.Pick(mergedWithWork > 0 ? $"; vertices inserted on {mergedWithWork}" : "",
                               mergedWithWork > 0 ? $"; vertices inserted on {mergedWithWork} lines" : "");
            s2.Add(L.Pick($"{lead.Name} lays over {string.Join(Cs.S, mergedLines)}: brought onto one axis, up to {App.Num(10, Cs.W)}" +
                              $" m{where}",
                          $"{lead.Name} lays over {string.Join(Cs.S, mergedLines)}: brought onto one axis, shift up to " +
                          $"{App.Num(10, Cs.W)} m{where}"));
        }

        if (tagsPunched > 0) s2.Add(L.Pick($"компасы на линии отформатированы, добавлено: {tagsPunched}.", $"alignment lines tagged, added: {tagsPunched}."));
        if (fixes.Count > 0) s2.Add(CapitalizeFirst2(string.Join(Cs.CommaSep, fixes)) + ".");
        if (summary.Length > 0) s2.Add(summary);
        if (badAxis.Count > 0) s2.Add(L.Pick($"без бирки: {string.Join(Cs.S, badAxis)} ответка за Trenches других кабелей, не у этой очереди {lead.Name} = {App.Num(2)}",
                                              $"without a tag: {string.Join(Cs.S, badAxis)}: answer over Trenches of other cables, not at this run {lead.Name} = {App.Num(2)}"));
        if (burefs.Count > 0) s2.Add(Cs.LA + string.Join(Cs.CommaSep, burefs) + Cs.RA);

        return string.Join("\r\n\r\n", s2);
    }
}
