/*
 * Decides how cable lines that share a trench are handled, and applies follow-up trench changes.
 * ChooseTogetherOption reads a fresh plan, writes a prompt explaining why the lines sit in one or
 * several slots, and takes the answer from a forced value, a button dialog or the console default.
 * It then applies the layout or opens the layout window. MergeClosedGroups aligns the closed
 * groups touching the given lines, then offers to merge each pair on the same axis with a reserve
 * count. SplitLinesAlongTrenches lays lines into other trenches that run along the route and
 * returns the station ranges those trenches leave uncovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;
using Txt = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Returns the chosen delta (1, 2 or 3), or null when nothing valid was chosen. The plan
    /// transaction is committed before any dialog opens.
    /// </summary>
    internal static int? ChooseTogetherOption(Database db, ProjectSettings settings, TrenchRecord requested,
        List<KlLineRecord> lines, bool allowSkip, int? forced)
    {
        KlPlan plan;
        using (var tx = db.TransactionManager.StartTransaction())
        { plan = CableLayout.Plan(db, tx, settings); tx.Commit(); }
        // Falls back to the passed record when the plan has no trench with this id.
        var trench = plan.Trenches.FirstOrDefault(t => t.Id == requested.Id) ?? requested;
        var tid = CableLayout.HandleOf(trench.Id);
        var where = CableLayout.TrenchShown(plan, trench);
        var names = lines.Select(l => l.Name).OrderBy(n => n, NaturalComparer.Instance).ToList();
        // For names K1, K2, K3 this gives K1 and K2 joined by GetString223, then NameJoiner, then
        // K3; zero or one name is joined plainly.
        string list = names.Count <= 1 ? string.Join(Txt.GetString30(), names)
            : string.Join(Txt.GetString223(), names.Take(names.Count - 1)) + Txt.NameJoiner() + names[^1];
        // Without a layout entry for this handle, the cell count defaults to 1.
        int cells = plan.Layouts.TryGetValue(tid, out var layout) ? layout.Count : 1;
        // True when the lines occupy more than one distinct slot in the plan.
        bool together = lines.Select(l => CableLayout.GetLineSlot(plan, l)).Distinct().Count() > 1;
        var why = new List<string>();
        bool paired = false;
        string JoinReasons() => string.Join(Txt.ListSeparator(), why);
        foreach (var line in lines)
        {
            var partner = plan.Line(line.ReserveId);
            // Each pair is reported once, from the line whose handle sorts ordinally first;
            // partners outside the selection are ignored.
            if (partner == null || lines.All(x => x.Id != partner.Id)
                || string.CompareOrdinal(CableLayout.HandleOf(line.Id), CableLayout.HandleOf(partner.Id)) > 0) continue;
            bool cat = CableLayout.PairCatI(line, partner);
            paired |= cat;
            var punch = CableLayout.BuildSlotLabel(plan, trench, line, partner) != null;
            // Category pairs get a note passed through Norms385.L. Other pairs are described by
            // whether a slot label can be built for them and, if so, whether the trench has pins.
            why.Add(!cat
                ? punch ? trench.Pins.Count > 0
                    ? $"{Txt.PairNotePrefix()}{line.Name}{Txt.NameJoiner()}{partner.Name}{Txt.PunchPairPinnedNote()}"
                    : $"{Txt.PairNotePrefix()}{line.Name}{Txt.NameJoiner()}{partner.Name}{Txt.PunchPairNote()}"
                    : $"{Txt.PairNotePrefix()}{line.Name}{Txt.NameJoiner()}{partner.Name}{Txt.UnpairedNote()}"
                : Ixdavel.Core.Reference.Norms385.L($"{Txt.PairNotePrefix()}{line.Name}{Txt.NameJoiner()}{partner.Name}{Txt.PairCategoryNote()}"));
        }
        // When the lines are split into slots but no pair explains it, the reason is the layout's
        // warnings, else the pinned-trench note, else the cable limit from the norms.
        if (together && why.Count == 0) why.Add(layout is not { Warnings.Count: > 0 }
            ? (trench.Pins.Count > 0 ? Txt.PinnedTrenchNote()
                : $"{Txt.TooManyCablesPrefix()}{CableLayout.Reference.Norms.MaxCablesInTrench}{Txt.TooManyCablesMiddle()}{CableLayout.Reference.Norms.Document}{Txt.TooManyCablesSuffix()}")
            : string.Join(Txt.ListSeparator(), layout.Warnings));
        string head;
        if (!together)
        {
            // With no reasons, nothing follows the head; otherwise the joined reasons get a
            // capital first letter and a closing period.
            string reasons = why.Count <= 0 ? Txt.GetString30()
                : " " + char.ToUpper(JoinReasons()[0]) + JoinReasons().Substring(1) + ".";
            head = list + Txt.SeparateHeadMiddle() + where + Txt.SeparateHeadTail() + reasons;
        }
        else
        {
            // Counts 2 to 4 take the "few" plural form; 1 or 5 and above take the "many" form.
            head = $"{list}{Txt.TogetherHeadMiddle()}{where}{Txt.TogetherHeadCells()}{cells}{Txt.GetString53()}" +
                $"{(cells >= 2 && cells <= 4 ? Txt.CablesPluralFew() : Txt.CablesPluralMany())}{Txt.TogetherHeadReasons()}{JoinReasons()}{Txt.TogetherHeadTail()}" +
                (paired ? Txt.PairCategoryHint() : Txt.GetString30());
        }
        var opts = new List<(string Text, int Delta)>();
        // Option 1 is offered only for split lines with no category pair; option 3 only when
        // skipping is allowed.
        if (together && !paired) opts.Add((Txt.TogetherOption1(), 1));
        opts.Add((Txt.TogetherOption2(), 2));
        if (allowSkip) opts.Add((Txt.TogetherOption3(), 3));
        // A forced value counts only if it matches an offered delta. Without one, the console
        // yields null and the GUI shows buttons.
        int? add = forced.HasValue ? (opts.Any(o => o.Delta == forced) ? forced : null)
            : (!App.IsConsole ? Ui.Dialogs.Buttons(Txt.TogetherDialogTitle(), head, opts) : null);
        // Records the prompt and the offered option texts whatever the outcome.
        LastTogetherNote = head + Txt.TogetherNoteOptionsPrefix() + string.Join(Txt.OrSeparator(), opts.Select(x => x.Text)) + Txt.TogetherNoteEnd();
        if (App.IsConsole && forced == null) App.Message(Txt.ConsolePrefix() + head);
        if (add == 1)
        {
            // Option 1 applies the trench layout with an empty ordinal dictionary, then appends
            // the returned steps to the note and reports them.
            var steps = ApplyTrenchLayout(db, settings, trench.Id, true, new Dictionary<string, int>(StringComparer.Ordinal));
            LastTogetherNote += Txt.GetString63() + steps;
            Report(steps);
        }
        else if (add == 2 && !App.IsConsole)
        {
            // In the console, option 2 opens nothing but is still returned.
            ShowLayoutWindow(db, settings, trench.Id, Point3d.Origin);
        }
        return add;
    }

    /// <summary>
    /// Returns the merge notes joined by GetString63, or an empty join when nothing merged.
    /// </summary>
    private static string MergeClosedGroups(Database db, ProjectSettings settings, ICollection<ObjectId> lineIds, int? forced = default)
    {
        // A group qualifies when any of its runs belongs to one of the given lines.
        bool HasLineRun(ClosedGroup g) => g.Runs.Any(r => lineIds.Contains(r.Line.Id));
        var notes = new List<string>();
        var merged = new HashSet<string>(StringComparer.Ordinal);
        List<(ClosedGroup, ClosedGroup)> pairs;
        using (var tx = db.TransactionManager.StartTransaction())
        {
            foreach (var group in KlClosed.Groups(tx, CableLayout.Plan(db, tx, settings), settings).Where(HasLineRun))
                KlClosed.Align(tx, group, settings);
            // The plan is rebuilt after alignment so that same-axis pairs reflect the aligned
            // geometry.
            pairs = KlClosed.OnSameAxis(tx, CableLayout.Plan(db, tx, settings), settings)
                .Where(p => HasLineRun(p.Item1) || HasLineRun(p.Item2)).ToList();
            tx.Commit();
        }
        var pipes = CableLayout.Reference.Pipes;
        foreach (var (first, second) in pairs)
        {
            // A group already dropped by an earlier merge is not merged again.
            if (merged.Contains(first.Key) || merged.Contains(second.Key)) continue;
            ClosedGroup keep, drop;
            // The second group is kept only when it has a profile and the first does not; in every
            // other case the first is kept.
            if (second.Data.ProfileId.Length <= 0 || first.Data.ProfileId.Length != 0) { keep = first; drop = second; }
            else { keep = second; drop = first; }
            int cables = first.Cables + second.Cables;
            int reserve = Math.Max(first.Data.Reserve, second.Data.Reserve);
            // The suggested reserve comes from the pipe table when one exists; otherwise it equals
            // the larger existing reserve and no separate option is added.
            int suggested = pipes?.ReserveFor(cables) ?? reserve;
            var options = new List<(string, int)> { ($"{Txt.KeepReserveOption()}{reserve}", reserve) };
            if (suggested != reserve) options.Add(($"{Txt.SuggestedReserveOption()}{suggested}", suggested));
            options.Add((Txt.SkipMergeOption(), -1));
            int? picked;
            // A forced value indexes the option list. With options [keep, skip], a forced 1 picks
            // skip (-1) and a forced 5 is out of range, also -1. The console without a forced
            // value always skips.
            if (forced.HasValue)
                picked = forced.Value < options.Count ? options[forced.Value].Item2 : -1;
            else if (App.IsConsole)
                picked = -1;
            else
            {
                string question = $"{Txt.MergeQuestionPrefix()}{first.Title}{Txt.Text710()}{first.Lines}{Txt.MergeQuestionAnd()}" +
                    $"{second.Title}{Txt.Text710()}{second.Lines}{Txt.MergeQuestionLinesEnd()}{Txt.MergeQuestionCables()}{cables}";
                string rule = pipes != null && !string.IsNullOrEmpty(pipes.ReserveRule)
                    ? $"{Txt.ListSeparator()}{pipes.ReserveRule}{Txt.ReserveRuleSuffix()}{suggested}{Txt.GetString203()}"
                    : Txt.GetString203();
                picked = ChooseOption(Txt.MergeDialogTitle(), question + rule, Txt.MergeDialogHint(), options, null);
            }
            // Null or negative means skip; a count of 0 still merges, just without a reserve note.
            if (picked is not int count || count < 0) continue;
            using (var tx = db.TransactionManager.StartTransaction())
            {
                KlClosed.Merge(tx, keep, drop, count, settings);
                tx.Commit();
            }
            merged.Add(drop.Key);
            // Run names from both groups, with duplicates removed.
            string runs = string.Join(Txt.GetString223(), first.Runs.Concat(second.Runs).Select(r => r.Line.Name).Distinct());
            string note = $"{Txt.MergedPrefix()}{first.Title}{Txt.NameJoiner()}{second.Title}{Txt.MergedRunsPrefix()}{runs}{Txt.MergedCables()}{cables}";
            notes.Add(note + (count <= 0 ? Txt.GetString30() : $"{Txt.MergedReserve()}{count}") + Txt.GetString203()
                + (keep.Data.ProfileId.Length > 0 ? Txt.MergedProfileNote() : Txt.GetString30()));
        }
        return string.Join(Txt.GetString63(), notes);
    }

    private static string DescribeLayout(Database db, ProjectSettings settings, List<KlLineRecord> lines, KlLineRecord line,
        double station, double lo, double hi, bool verify,
        TrenchRecord existing,
        out bool changed, double reachM = 5d, ICollection<ObjectId> fresh = null,
        int? option = default, bool layAll = false, bool checkPairs = false)
    {
        string result = DescribeLayoutCore(db, settings, lines, line, station, lo, hi, verify, existing,
            out changed, reachM, fresh, option, layAll, checkPairs);
        // Without verification the core text is returned as is. Otherwise trenches for all listed
        // lines are rebuilt and any issues are appended.
        if (!verify) return result;
        List<string> issues;
        using (var tx = db.TransactionManager.StartTransaction())
        {
            issues = CableLayout.RebuildTrenches(db, tx, settings, new HashSet<ObjectId>(lines.Select(l => l.Id)));
            tx.Commit();
        }
        if (issues.Count > 0) return result + Txt.GetString53() + CapitalizeFirst2(string.Join(Txt.ListSeparator(), issues)) + Txt.GetString203();
        return result;
    }

    internal static List<(double lo, double hi)> SplitLinesAlongTrenches(Database db, Transaction tx, ProjectSettings settings,
        List<KlLineRecord> lines, Polyline route, double lo, double hi, double offset, bool layAll, bool checkPairs,
        List<string> shown, List<string> laid)
    {
        // Removes a cut from a range. (0,10) cut by (3,5) gives (0,3) and (5,10); cut by (-1,4)
        // gives (4,10); a cut that does not overlap returns the range unchanged.
        static IEnumerable<(double lo, double hi)> Subtract((double lo, double hi) seg, double cutLo, double cutHi)
        {
            if (cutHi <= seg.lo || cutLo >= seg.hi) { yield return seg; yield break; }
            if (cutLo > seg.lo) yield return (seg.lo, cutLo);
            if (cutHi < seg.hi) yield return (cutHi, seg.hi);
        }
        var ids = new HashSet<ObjectId>(lines.Select(l => l.Id));
        // Only trenches whose id is not one of the lines' ids are considered.
        var others = CableLayout.AllTrenches(db, tx, settings).Where(t => !ids.Contains(t.Id)).ToList();
        var avoid = new List<(double lo, double hi)> { (lo, hi) };
        foreach (var t in others)
        {
            // Finds stretches where the route runs near this trench, with tolerances converted
            // from metres. Only stretches overlapping lo..hi are kept.
            var along = KlStack.Near(route, (Polyline)tx.GetObject(t.Id, OpenMode.ForRead),
                settings.ToUnits(0.15000000000000002), settings.ToUnits(0.25), settings.ToUnits(1d), 0d)
                .Where(r => r.Item2 > lo && r.Item1 < hi).ToList();
            if (along.Count == 0) continue;
            foreach (var (cutLo, cutHi) in along)
                avoid = avoid.SelectMany(seg => Subtract(seg, cutLo, cutHi))
                             .Where(s => s.hi > s.lo).ToList();
            // An overlap shorter than 5 m only trims the uncovered ranges; no line is laid into
            // that trench.
            if (along.Sum(s => s.Item2 - s.Item1) < settings.ToUnits(5d)) continue;
            var rec = CableLayout.ReadTrench(tx, t.Id);
            var where = CableLayout.TrenchShown(db, tx, settings, rec);
            shown.Add(where);
            foreach (var l in lines.Where(l => !rec.Members.Contains(l.Id)))
            {
                // Unless layAll is set, a line whose reserve partner is already in the trench is
                // skipped. With checkPairs it is skipped only for a category pair; a partner
                // missing from the list is replaced by the line itself.
                if (!layAll && !l.ReserveId.IsNull && rec.Members.Contains(l.ReserveId)
                    && (!checkPairs || CableLayout.PairCatI(l, lines.FirstOrDefault(x => x.Id == l.ReserveId) ?? l)))
                    continue;
                // Only a successful lay adds the line to the members and the laid list.
                if (CableLayout.LayOnAxis(tx, l.Id, t.Id, settings, offset, false))
                { rec.Members.Add(l.Id); laid.Add(l.Name + Txt.LaidInto() + where); }
            }
            // The trench record is written once, after all of its lines have been tried.
            CableLayout.WriteTrench(tx, rec, false);
        }
        // What remains are the parts of lo..hi that no nearby trench covers.
        return avoid;
    }

    /// <summary>
    /// Uppercases the first character with the App.Ru culture; an empty string is returned
    /// unchanged.
    /// </summary>
    private static string CapitalizeFirst2(string text) => text.Length == 0 ? text : char.ToUpper(text[0], App.Ru) + text[1..];
}
