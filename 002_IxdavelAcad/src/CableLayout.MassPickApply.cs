/*
 * Picks cable sections for whole feeder branches during mass pick. For each line leaving a source
 * point, it tries each allowed head section in a trial transaction, re-picks the head and its
 * tails for that section, and keeps the design with the least conductor metal, preferring designs
 * with no open checks. ApplyMassPickPlan first stores the database, transaction, settings and plan
 * in the static branch field; Metal, both ConductorSizeKa overloads and ApplyBranch read that
 * field, so they work only after this assignment. Lines are grouped into branches by FeederTag,
 * which walks up to the head line, and PickLines uses the same tags to collect the lines fed from
 * one source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Two feeders are the same only when all eight device fields are equal: apparatus type,
    /// catalog key, nominal, trip, curve, instantaneous current, trip time and fuse.
    /// </summary>
    public static bool SameFeeder(FeederData a, FeederData b) =>
        a.ApparatusType == b.ApparatusType && a.CatalogKey == b.CatalogKey && a.NominalA == b.NominalA
        && a.TripA == b.TripA && a.Curve == b.Curve && a.InstantaneousA == b.InstantaneousA
        && a.TripTimeS == b.TripTimeS && a.Fuse == b.Fuse;

    /// <summary>
    /// Rewrites rows in place for each branch whose head starts at tpId. The chosen design replaces
    /// the rows of the head and tails, and the head row's reasons collect every rejected section
    /// and a closing summary line.
    /// </summary>
    private static void ApplyMassPickPlan(
        Database db,
        Transaction tr,
        ProjectSettings s,
        KlPlan plan,
        ObjectId tpId,
        List<KlLineRecord> order,
        Dictionary<ObjectId, MassPickRow> rows,
        MassPickOptions massPickOptions)
    {
        var mpu = s.MetersPerUnit ?? 1;
        // This must come before the first call to Metal, ConductorSizeKa or ApplyBranch, because
        // all of them read the transaction and plan from this field.
        branch = (db, tr, s, plan);
        foreach (var head in order.Where(l => l.StartId == tpId).ToList())
        {
            // Tails are all other lines with the head's feeder tag, so a head without downstream
            // lines is left as it is.
            var tails = order.Where(l => l.Id != head.Id && FeederTag(plan, l) == FeederTag(plan, head)).ToList();
            if (tails.Count == 0 || !rows.TryGetValue(head.Id, out var ownRow) || ownRow.Skipped) continue;
            // A failing head is still tried when one specific reason text is among its reasons.
            // Any other failure skips the branch.
            if (!ownRow.Passes && !ownRow.Why.Any(i => i == "Круг замкнут.")) continue;

            var branch = new List<KlLineRecord> { head };
            branch.AddRange(tails);
            var brRows = branch.Where(l => rows.ContainsKey(l.Id)).ToDictionary(l => l.Id, l => rows[l.Id]);
            // Each candidate holds its total metal, whether the head kept an open check, the rows
            // per line and the design text.
            var cand = new List<(double m, bool hasOpen, Dictionary<ObjectId, MassPickRow> r, string text)>();
            var tailMsgs = new List<string>();
            var headForPath = plan.Line(head.Id);

            // A locked head section leaves only the current section to try. Otherwise the options'
            // mark and cores override the head's own.
            var secs = !ownRow.SectionLocked
                ? GetAllowedCableSizes(massPickOptions.Mark ?? headForPath.Mark, massPickOptions.Cores ?? headForPath.Cores, massPickOptions)
                : new List<int> { headForPath.Section };

            var hasOk = false;
            foreach (var k in secs)
            {
                // This is the head's own metal for section k. For example, 200 m, 4 cores, 95 mm²
                // and one run give 0.2·4·95·1/1000 = 0.076 m³.
                var metal = Metal(head.Id) * k * Math.Max(1, headForPath.Parallel) / 1000;
                // Once a candidate with no open check is no heavier than section k, at most one
                // more such section is tried. The second time this holds, or when two or more
                // clean candidates already exist, the loop stops.
                if (cand.Any(c => !c.hasOpen && c.m <= metal))
                {
                    if (hasOk) break;
                    if (cand.Count(c => !c.hasOpen) > 1) break;
                    hasOk = true;
                }
                // The branch is put back to its incoming rows before each trial, so an earlier
                // section cannot leak into this one.
                ApplyBranch(head.Id, tails, brRows);
                var o = new MassPickOptions { Maker = massPickOptions.Maker, MinSection = k, MaxSection = k, Mark = massPickOptions.Mark, Cores = massPickOptions.Cores, Unlocked = massPickOptions.Unlocked, UnlockedCable = massPickOptions.UnlockedCable, UnlockedFeeder = massPickOptions.UnlockedFeeder, UnlockAllCable = massPickOptions.UnlockAllCable, UnlockAllFeeder = massPickOptions.UnlockAllFeeder, WithUnz = massPickOptions.WithUnz };
                // The first head pick is fixed to section k and passes ContainsYjOrDvvIgnoreCase
                // as its filter.
                var hr = PickBestFeederRow(db, tr, s, head.Id, o, false, ContainsYjOrDvvIgnoreCase);
                var lbl = $"{headForPath.Cores}{StringTable.GetString343()}{k}";
                if (!hr.Passes)
                {
                    tailMsgs.Add(StringTable.OptionPrefix() + lbl + StringTable.ReasonSeparator() + (hr.Reason.Length > 0 ? hr.Reason : StringTable.NotPassing()));
                    continue;
                }
                var believes = new Dictionary<ObjectId, MassPickRow>();
                MassPickRow fail = null;
                // Tails are picked with the caller's options, not section k. The first tail that
                // fails without being skipped rejects the section.
                foreach (var l in tails)
                {
                    var tr2 = PickBestFeederRow(db, tr, s, l.Id, massPickOptions, false, n => n.Contains(l.Name));
                    believes[l.Id] = tr2;
                    if (!tr2.Passes && !tr2.Skipped) { fail = tr2; break; }
                }
                if (fail is not null) { tailMsgs.Add(StringTable.OptionPrefix() + lbl + StringTable.TailSeparator() + fail.Name + StringTable.TailReasonSeparator() + (fail.Reason.Length > 0 ? fail.Reason : StringTable.NotPassing())); continue; }
                // The head is picked again without a filter, now that the tails have been written.
                var full = PickBestFeederRow(db, tr, s, head.Id, o, false, null);
                if (!full.Passes)
                {
                    tailMsgs.Add(StringTable.OptionPrefix() + lbl + StringTable.ReasonSeparator() + (full.Reason.Length > 0 ? full.Reason : StringTable.NotPassing()));
                    continue;
                }
                believes[head.Id] = full;
                // Only passing tails are checked. The first one whose checks report any failure
                // rejects the section.
                var bad = tails
                    .Where(l => believes[l.Id].Passes)
                    .Select(l => (l, c: ConductorSizeKa(l)))
                    .FirstOrDefault(v => v.c.Fails.Count > 0);
                if (bad.l is not null) { tailMsgs.Add(StringTable.OptionPrefix() + lbl + StringTable.TailSeparator() + bad.l.Name + StringTable.TailAmpacitySeparator() + TrimDisplayName(bad.c.Fails[0], bad.l.Name)); continue; }
                // An open check on the head does not reject the section. It is only noted, and the
                // candidate is marked as having it.
                var open = EvaluateLineChecks(db, tr, s, head.Id).Open.FirstOrDefault(n => n.Contains(head.Name));
                if (open is not null)
                    tailMsgs.Add(StringTable.OptionPrefix() + lbl + StringTable.OpenCheckSeparator() + (full.Why.FirstOrDefault(i => i.StartsWith("Присоединительная"))?.Replace(StringTable.CheckPrefix(), StringTable.GetString30()) ?? TrimDisplayName(open, head.Name)));
                // The head is moved to the front, so ApplyBranch and the design text list it
                // first.
                believes = new[] { head.Id }.Concat(believes.Keys.Where(id => id != head.Id)).ToDictionary(id => id, id => believes[id]);
                cand.Add((ConductorSizeKa(believes).Operating, open is not null, believes, ConductorSizeKa(believes).Text));
            }
            // The trial is undone after the last section too, before the outcome is written.
            ApplyBranch(head.Id, tails, brRows);

            // With no candidate, the branch's incoming rows are written back unchanged.
            if (cand.Count == 0) ApplyBranch(head.Id, brRows);
            else
            {
                // Designs without an open check win. Among equals, the lightest design wins.
                var best = cand.OrderBy(c => c.hasOpen).ThenBy(c => c.m).First();
                string limitText = null; var sm = 0d;
                var allPass = brRows.Values.Where(v => !v.Skipped).All(v => v.Passes);
                var hard = allPass ? ConductorSizeKa(brRows).Text : null;
                // When the incoming design already passes and differs from the best, it is
                // reported as the limit. Otherwise the lightest design that has an open check is
                // used, if there is one.
                if (allPass && hard != best.text)
                {
                    limitText = hard;
                    sm = ConductorSizeKa(brRows).Operating;
                }
                else
                {
                    var any = cand.Where(c => c.hasOpen).OrderBy(c => c.m).FirstOrDefault();
                    if (any.r is not null) { limitText = any.text; sm = any.m; }
                }

                ApplyBranch(head.Id, best.r);
                foreach (var (lid, rw) in best.r)
                {
                    // The new row keeps the previous row's Would value.
                    if (rows.TryGetValue(lid, out var prev)) rw.Would = prev.Would;
                    rows[lid] = rw;
                }
                // This list is the best head row's own reasons, so inserting into it changes the
                // row stored in rows.
                var final = best.r[head.Id].Why;
                final.InsertRange(0, tailMsgs);
                // When the best design is clean, the lightest design with an open check is
                // mentioned as a cheaper alternative.
                var cheaper = best.hasOpen ? default : cand.Where(c => c.hasOpen).OrderBy(c => c.m).FirstOrDefault();
                final.Add(StringTable.ChosenPrefix() + best.text + StringTable.ChosenMetalPrefix() + App.Num(best.m, StringTable.NumberFormat()) + StringTable.ChosenSuffix()
                    + (limitText is null ? StringTable.GetString30() : StringTable.BranchLimitPrefix() + limitText + StringTable.Text710() + App.Num(sm, StringTable.NumberFormat()) + StringTable.BranchLimitSuffix())
                    + (best.hasOpen ? StringTable.OpenCheckNote() : StringTable.GetString30())
                    + (!best.hasOpen && cheaper.r is not null ? StringTable.CheaperPrefix() + cheaper.text + StringTable.Text710() + App.Num(cheaper.m, StringTable.NumberFormat()) + StringTable.CheaperSuffix() : StringTable.GetString30()));
            }
        }
    }

    /// <summary>
    /// Collects the tags of all input nodes fed from the source's handle, then returns the plan
    /// lines whose feeder tag is among them.
    /// </summary>
    public static List<KlLineRecord> PickLines(Database db, Transaction tr, ProjectSettings s, ObjectId tpId)
    {
        var plan = Plan(db, tr, s);
        var source = HandleOf(tpId);
        var tags = new HashSet<string>(BuildInputs(db, tr, s, plan).Where(i => i.Source == source)
            .SelectMany(i => i.Nodes)
            .Select(n => n.Tag)
            .Where(t => !string.IsNullOrEmpty(t)));
        return plan.Lines.Where(l => tags.Contains(FeederTag(plan, l))).ToList();
    }

    /// <summary>The trial transaction and plan of the branch pass in <see cref="ApplyMassPickPlan"/>.</summary>
    private static (Database Db, Transaction Tr, ProjectSettings S, KlPlan Plan) branch;

    /// <summary>
    /// Tag of the feeder a line belongs to: the calculation tag of the line at its head, found by
    /// walking up through the lines that end where the line starts.
    /// </summary>
    private static string FeederTag(KlPlan plan, KlLineRecord line)
    {
        var head = line;
        var seen = new HashSet<ObjectId> { line.Id };
        // The seen set stops the walk on a loop of lines. The head is the first line with a null
        // start, or the first with no unvisited line ending at its start.
        while (!head.StartId.IsNull && plan.Lines.FirstOrDefault(x => x.EndId == head.StartId && !seen.Contains(x.Id)) is { } up)
        {
            seen.Add(up.Id);
            head = up;
        }
        return "КЛ:" + HandleOf(head.Id);
    }

    /// <summary>Conductor metal of a line per square millimetre of section: route kilometres times cores.</summary>
    private static double Metal(ObjectId lineId)
    {
        var line = branch.Plan.Line(lineId);
        // A line missing from the layout counts as zero length, and a missing line counts as zero
        // cores, so its metal is 0.
        double km = branch.Plan.Layout.TryGetValue(lineId, out var lay) ? lay.LengthM / 1000 : 0;
        return km * (line?.Cores ?? 0);
    }

    /// <summary>Checks of one line with its cable as now written.</summary>
    private static AmpacityEvaluation ConductorSizeKa(KlLineRecord line) =>
        EvaluateLineChecks(branch.Db, branch.Tr, branch.S, line.Id);

    /// <summary>Conductor metal of a branch design (see <see cref="Metal"/>) and its text, line by line.</summary>
    private static (double Operating, string Text) ConductorSizeKa(Dictionary<ObjectId, MassPickRow> rows) =>
        (rows.Sum(r => Metal(r.Key) * r.Value.Section * Math.Max(1, r.Value.Parallel) / 1000),
         string.Join(StringTable.GetString223(), rows.Select(r => r.Value.Name + " " + FormatPairLabel(r.Value.Cores, r.Value.Section) + (r.Value.Parallel > 1 ? "×" + r.Value.Parallel : ""))));

    /// <summary>Writes the designs of the head and the given tails from the rows.</summary>
    private static void ApplyBranch(ObjectId headId, List<KlLineRecord> tails, Dictionary<ObjectId, MassPickRow> rows) =>
        ApplyBranch(headId, new[] { headId }.Concat(tails.Select(t => t.Id)).Where(rows.ContainsKey).ToDictionary(id => id, id => rows[id]));

    /// <summary>
    /// Writes the rows' designs to their lines in the trial transaction, the head first; a row
    /// without a design (no section picked) puts back the line's cable and device from the plan.
    /// </summary>
    private static void ApplyBranch(ObjectId headId, Dictionary<ObjectId, MassPickRow> rows)
    {
        foreach (var id in new[] { headId }.Where(rows.ContainsKey).Concat(rows.Keys.Where(k => k != headId)))
        {
            var r = rows[id];
            var li = ReadLine(branch.Tr, id);
            // A line that cannot be read from the trial transaction is skipped.
            if (li == null) continue;
            // A row with no section picked takes every value from the plan line, so that line is
            // restored rather than changed.
            var from = r.Section > 0 ? null : branch.Plan.Line(id);
            li.Mark = from?.Mark ?? r.Mark;
            li.Cores = from?.Cores ?? r.Cores;
            li.Section = from?.Section ?? r.Section;
            // A run count below one is written as one.
            li.Parallel = Math.Max(1, from?.Parallel ?? r.Parallel);
            // A null feeder leaves the line's device as it is. Otherwise a clone is written.
            if ((from?.Feeder ?? r.Feeder) is { } f) li.Feeder = f.Clone();
            WriteLine(branch.Tr, li);
        }
    }

    /// <summary>Failure texts naming a YJ or DVV cable, whatever the case; the head's first pick leaves them for later.</summary>
    private static bool ContainsYjOrDvvIgnoreCase(string text) =>
        text.IndexOf("YJ", StringComparison.OrdinalIgnoreCase) >= 0 || text.IndexOf("DVV", StringComparison.OrdinalIgnoreCase) >= 0;
}
