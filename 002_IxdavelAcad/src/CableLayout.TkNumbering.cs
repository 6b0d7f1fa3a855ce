/*
 * Assigns section numbers along cable trenches and edits the cable rows of lines picked for a
 * given object. FindNearestSections turns a "trench;x;y" location into sections.
 * ApplyPendingLabelNumbers takes numbers from hand-edited MText labels and passes them to
 * ApplyNumbering, which rebuilds the pin list and saves it with WritePinRecords. TpLines reads the
 * rows in one committed transaction, then EvalTpRows fills in results. EvalTpRows always aborts
 * its transaction, so the edits it writes only feed the checks. WriteTpRows is the step that
 * commits row edits to the lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Coordinates and numbers are parsed and formatted with invariant culture, so a decimal comma
    /// in the user's locale cannot break the "trench;x;y" values or the messages.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns empty if the value does not split into exactly three parts or x/y fail to parse.
    /// Each section of that trench is scored by its distance to the point. Every hit within BandTol
    /// of the best is kept. If shown names are given, hits whose Label (or Name) is among them win.
    /// Example: mpu 0.5 and point (10,4) m give (20,8) units; a closest point 6 units along a
    /// section starting at FromM 100 gives station 103 m.
    /// </summary>
    internal static List<TkSection> FindNearestSections(Transaction tr, KlPlan plan, string value, double mpu, string shown = null)
    {
        var p = value.Split(';');
        if (p.Length != 3 || !double.TryParse(p[1], NumberStyles.Float, Inv, out var a)
            || !double.TryParse(p[2], NumberStyles.Float, Inv, out var b))
        {
            return new List<TkSection>();
        }
        var hits = new List<(TkSection s, double dist, double dist0m)>();
        foreach (var s in plan.Sections.Where(s => s.TrenchId == p[0]))
        {
            // The extracted polyline is built in memory, not added to the database, so it is
            // disposed here after each section.
            using var line = ExtractSectionPolyline(tr, plan, s, mpu);
            if (line == null) continue;
            // Using the polyline's own elevation keeps the distance planar.
            var pt = new Point3d(a / mpu, b / mpu, line.Elevation);
            var cp = line.GetClosestPointTo(pt, false);
            // GetDistAtPoint is measured from the start of the extracted piece in drawing units,
            // so multiplying by mpu and adding FromM gives the trench station in meters.
            hits.Add((s, cp.DistanceTo(pt), s.FromM + line.GetDistAtPoint(cp) * mpu));
        }
        if (hits.Count == 0) return new List<TkSection>();
        var best = hits.Min(h => h.dist);
        var band = hits.Where(h => h.dist <= best + KlPlan.BandTol).ToList();
        if (shown is { Length: > 0 })
        {
            // The shown text is split with the same separator ApplyNumbering uses to join section
            // labels.
            var names = shown.Split(new[] { StringTable.GetString222() }, StringSplitOptions.None);
            var onPath = band.Where(h => names.Contains(h.s.Label ?? h.s.Name)).ToList();
            // Filtering only replaces the band when at least one hit matches, so unmatched names
            // fall back to pure distance.
            if (onPath.Count > 0) band = onPath;
        }
        // band[0] is the first qualifying hit in plan order, not necessarily the closest one; its
        // station selects every section sharing that point.
        var result = SectionsAtStation(plan, p[0], band[0].dist0m);
        // The chosen section is added if the station lookup missed it, then the list is re-sorted
        // by Number and Slot.
        if (!result.Contains(band[0].s)) { result.Add(band[0].s); result = result.OrderBy(s => s.Number).ThenBy(s => s.Slot).ToList(); }
        return result;
    }

    /// <summary>
    /// Unpinned sections never own a mark. BuildTkPins is read as one matched section per mark, at
    /// the same index, and the first mark whose match agrees on Number, TrenchId and Slot is
    /// returned. Pins are rebuilt on every call.
    /// </summary>
    private static ExistingTkMark FindMatchingHolder(Transaction tr, KlPlan plan, TkSection s, List<ExistingTkMark> marks, double mpu)
    {
        if (!s.Pinned) return null;
        var matched = BuildTkPins(tr, plan, plan.Sections, mpu, marks);
        for (var i = 0; i < marks.Count; i++)
            if (matched[i].Number == s.Number && matched[i].TrenchId == s.TrenchId && matched[i].Slot == s.Slot) return marks[i];
        return null;
    }

    /// <summary>
    /// Finds sections outside the group that already carry a requested number, ascending, so they
    /// can be renumbered.
    /// </summary>
    internal static List<TkSection> SelectSectionsForNumbers(KlPlan plan, List<TkSection> group, IReadOnlyCollection<int> wanted)
        => plan.Sections.Where(s => !group.Contains(s) && wanted.Contains(s.Number)).OrderBy(s => s.Number).ToList();

    /// <summary>
    /// Marks held by the group are dropped first, so a null numbers list simply unpins the group.
    /// Otherwise other holders of the requested numbers get the group's freed numbers in ascending
    /// order. Holders left without one are reported as orphans and get no mark. Example: group 3,4
    /// renumbered to 5,6 while other sections hold 5 and 6 gives freed [3,4], so those holders
    /// become 3 and 4. Without assignNew, any conflict returns early and nothing is written.
    /// </summary>
    internal static string ApplyNumbering(Database db, Transaction tr, ProjectSettings s, KlPlan plan, List<TkSection> cAx, List<int> numbers, bool assignNew)
    {
        // A missing MetersPerUnit is treated as 1, meaning drawing units are meters.
        var mpu = s.MetersPerUnit ?? 1.0;
        var curAx = ReadTkMarks(db, tr);
        var labeled = string.Join(StringTable.GetString222(), cAx.Select(ax => ax.Label ?? ax.Name));
        foreach (var ax in cAx)
        {
            var cur = FindMatchingHolder(tr, plan, ax, curAx, mpu);
            if (cur != null) curAx.Remove(cur);
        }
        if (numbers == null)
        {
            WritePinRecords(db, tr, curAx);
            return labeled + " — oznaczenia na szambie zapisano.";
        }
        var holders = SelectSectionsForNumbers(plan, cAx, numbers);
        if (holders.Count > 0 && !assignNew) return StringTable.GetString30();
        var freed = cAx.Select(x => x.Number).Where(n => !numbers.Contains(n)).OrderBy(n => n).ToList();
        foreach (var h in holders)
        {
            var cur = FindMatchingHolder(tr, plan, h, curAx, mpu);
            if (cur != null) curAx.Remove(cur);
        }
        // This also clears marks carrying requested or freed numbers that FindMatchingHolder did
        // not tie to a section, so no number ends up pinned twice.
        curAx.RemoveAll(m => numbers.Contains(m.Number) || freed.Contains(m.Number));
        var orphans = new List<string>();
        for (var i = 0; i < holders.Count; i++)
        {
            var h = holders[i];
            // A holder whose SectionPoint is null is reported as an orphan even if a freed number
            // remains.
            if (i < freed.Count && SectionPoint(tr, plan, h, mpu) is { } c) { curAx.Add(new ExistingTkMark { Number = freed[i], TrenchId = h.TrenchId, Slot = h.Slot, X = c.X, Y = c.Y }); orphans.Add(h.Name + " → nr " + freed[i].ToString(Inv)); }
            else orphans.Add(h.Name + " → brak wolnego numeru (osierocony)");
        }
        // Numbers pair with group sections by index; extra numbers are ignored, and a group
        // section without a point gets no mark.
        for (var i = 0; i < cAx.Count && i < numbers.Count; i++)
            if (SectionPoint(tr, plan, cAx[i], mpu) is { } c) curAx.Add(new ExistingTkMark { Number = numbers[i], TrenchId = cAx[i].TrenchId, Slot = cAx[i].Slot, X = c.X, Y = c.Y });
        WritePinRecords(db, tr, curAx);
        return labeled + " — przypięto nr " + string.Join(StringTable.GetString222(), numbers.Take(cAx.Count).Select(n => n.ToString(Inv))) + (orphans.Count > 0 ? "; osierocone: " + string.Join(StringTable.GetString222(), orphans) : StringTable.GetString30());
    }

    /// <summary>
    /// Builds the plan once. SyncTkLabels runs unguarded, so its failure aborts the whole sync.
    /// Each later step has its own try, so one failure is logged and the rest still run. Only
    /// SaveSectionSummary adds a message.
    /// </summary>
    internal static List<string> SyncTkLabels2(Database db, Transaction tr, ProjectSettings s)
    {
        var msgs = new List<string>();
        var plan = Plan(db, tr, s);
        SyncTkLabels(db, tr, s, plan);
        try { SyncTkTicks(db, tr, s, plan); } catch (Exception ex) { ErrorLog.Note(ex, "Kl.plc", "synchronizacja krawędzi Z"); }
        try { var pr = SaveSectionSummary(db, tr, plan); if (pr != null) msgs.Add(pr); } catch (Exception ex) { ErrorLog.Note(ex, "Kl.plc", "synchronizacja krawędzi Z"); }
        try { Commands.AssignKlLines(db, tr, s); } catch (Exception ex) { ErrorLog.Note(ex, "Kl.plc", "synchronizacja krawędzi Z"); }
        try { KlSection.RetitleStale(db, tr, s, plan); } catch (Exception ex) { ErrorLog.Note(ex, "Kl.plc", "synchronizacja krawędzi Z"); }
        return msgs;
    }

    /// <summary>
    /// Records the label's current trimmed text as the manual text and clears the Cf and Nw keys.
    /// Labels without metadata are skipped, and nothing is written when the stored text already
    /// matches.
    /// </summary>
    private static void StoreLabelText(Transaction tr, MText mte, ObjectId id)
    {
        var meta = NzStore.Read(tr, mte);
        if (meta == null) return;
        var text = mte.Text.Trim();
        if (meta.GetValueOrDefault(KlKeys.CfMan) == text) return;
        meta.Remove(KlKeys.Cf);
        meta.Remove(KlKeys.Nw);
        meta[KlKeys.CfMan] = text;
        NzStore.Write(tr, mte, NzStore.Pm, meta, id);
    }

    /// <summary>
    /// Collects model-space MText whose Nw key equals NzStore.Pm and whose stored manual text is
    /// non-empty and differs from the current text. Each label's location key is resolved to
    /// sections, and its digits are read as new numbers. The plan is rebuilt per label because
    /// ApplyNumbering changes the pins used by earlier results.
    /// </summary>
    internal static List<string> ApplyPendingLabelNumbers(Database db, Transaction tr, ProjectSettings s)
    {
        var msgs = new List<string>();
        var mteMan = new List<(MText mtr, string text, string up)>();
        var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in modelSpace)
        {
            // Filtering by DXF name first avoids opening every model-space object.
            if (id.IsErased || id.ObjectClass.DxfName != "MTEXT") continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not MText mtr) continue;
            var meta = NzStore.Read(tr, mtr);
            if (meta?.GetValueOrDefault(KlKeys.Nw) != NzStore.Pm) continue;
            // Labels whose text already equals the stored manual text have nothing pending.
            if (meta.GetValueOrDefault(KlKeys.CfMan) is not ({ Length: > 0 } manText) || mtr.Text.Trim() == manText) continue;
            mteMan.Add((mtr, manText, meta.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30()));
        }
        var mpu = s.MetersPerUnit ?? 1.0;
        foreach (var (mtr, text, up) in mteMan)
        {
            var plan = Plan(db, tr, s);
            var cAx = FindNearestSections(tr, plan, up, mpu, text);
            if (cAx.Count == 0) continue;
            var txt = mtr.Text.Trim();
            var nums = Regex.Matches(txt, @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToList();
            // Accepts text starting with "ST.PW." or "ST.P." (any case) or made only of digits. It
            // needs one number, or one per section, all at least 1 and distinct. An empty text
            // passes the digit test but fails on zero numbers.
            if ((!txt.StartsWith("ST.PW.", StringComparison.OrdinalIgnoreCase) && !txt.StartsWith("ST.P.", StringComparison.OrdinalIgnoreCase)
                    && !txt.All(char.IsDigit))
                || nums.Count == 0 || (nums.Count != 1 && nums.Count != cAx.Count)
                || nums.Any(n => n < 1) || nums.Distinct().Count() != nums.Count)
                msgs.Add("TAK (ręczny opis " + text + ", \"" + txt + "\"): liczba nie pasuje do nartu na szambie"
                    + " (" + text + ", kanalizacja) ani nie odczytuje się jako numery szamba/przepompowni; bez zmian.");
            else
            {
                // A single number n expands to n, n+1, …; for example "ST.P.7" with three sections
                // gives 7, 8, 9.
                var fromAx = nums.Count == 1 ? Enumerable.Range(nums[0], cAx.Count).ToList() : nums;
                // Numbering is applied only when the result differs from the sections' current
                // numbers, with assignNew set so existing holders are moved.
                if (!fromAx.SequenceEqual(cAx.Select(x => x.Number)))
                    msgs.Add("TAK (ręczny opis): przypięta KL ("
                        + ApplyNumbering(db, tr, s, plan, cAx, fromAx, true) + ").");
            }
        }
        return msgs;
    }

    /// <summary>
    /// Merges runs of consecutive values into one prefixed range. Input is expected sorted, because
    /// only a next value equal to the previous plus one joins a run. Example: [1,2,3,5] gives a
    /// range 1 to 3 and a single 5.
    /// </summary>
    internal static string FormatNumberRanges(IReadOnlyList<int> nums)
    {
        var ranges = new List<string>();
        for (var i = 0; i < nums.Count; i++)
        {
            var j = i;
            while (j + 1 < nums.Count && nums[j + 1] == nums[j] + 1) j++;
            ranges.Add(j > i ? StringTable.RangePrefix() + nums[i].ToString(Inv) + StringTable.RangeSeparator() + nums[j].ToString(Inv) : StringTable.RangePrefix() + nums[i].ToString(Inv));
            // Setting i to j makes the loop's increment resume right after the run.
            i = j;
        }
        return string.Join(StringTable.GetString222(), ranges);
    }

    internal static Polyline ExtractSectionPolyline(Transaction tr, KlPlan plan, TkSection s, double mpu)
    {
        var src = FindTrenchPolyline(tr, plan, s.TrenchId);
        if (src == null) return null;
        // The section's meter range is converted to drawing units and clamped to the trench
        // polyline's length. Fewer than two vertices returns null.
        var pts = StretchVerts(src, Math.Max(0, s.FromM / mpu), Math.Min(src.Length, s.ToM / mpu));
        if (pts.Count < 2) return null;
        var pl = new Polyline();
        foreach (var (p, bulge) in pts) pl.AddVertexAt(pl.NumberOfVertices, p, bulge, 0, 0);
        pl.Elevation = src.Elevation;
        return pl;
    }

    /// <summary>
    /// Builds one row per line from PickLines. The Orig* fields snapshot the starting values, and
    /// Feeder is cloned separately for both. Lines over the voltage limit get a Skip text and are
    /// left out of evaluation. A paired feeder is found by the line's reserve id, or else by name
    /// among the picked lines. Rows are sorted by Bus and then by natural name order before
    /// evaluation.
    /// </summary>
    public static List<TpLineRow> TpLines(Database db, ProjectSettings s, ObjectId tpId)
    {
        // chain and context are structs filled field by field and passed by ref, so
        // FollowLineChain can carry state from one line to the next.
        ChainSearchState chain;
        chain.tpId = tpId;
        var rows = new List<TpLineRow>();
        var reference = Reference;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            LinePlanContext context;
            context.plan = Plan(db, tr, s);
            var lines = PickLines(db, tr, s, chain.tpId);
            foreach (var l in lines)
            {
                var p = FollowLineChain(l, ref chain, ref context);
                var row = new TpLineRow
                {
                    LineId = l.Id, Key = HandleOf(l.Id), Name = l.Name, To = TerminalText(tr, l.EndId, l.EndText),
                    Root = HandleOf(p.Id), Bus = p.Bus == 2 ? 2 : 1, Mark = l.Mark, Cores = l.Cores, Section = l.Section,
                    Parallel = Math.Max(1, l.Parallel), Feeder = l.Feeder.Clone(), Locked = l.SectionManual || l.FeederManual,
                    OrigMark = l.Mark, OrigCores = l.Cores, OrigSection = l.Section, OrigParallel = Math.Max(1, l.Parallel),
                    OrigFeeder = l.Feeder.Clone(), OrigLocked = l.SectionManual || l.FeederManual,
                };
                if (l.HighVoltage(reference)) row.Skip = StringTable.HighVoltagePrefix() + l.VoltageKv(reference) + StringTable.HighVoltageSuffix();
                var pair = ResolveFeederName(tr, context.plan, l);
                if (pair.Length > 0 && !l.ReserveId.IsNull)
                {
                    row.PairKey = HandleOf(l.ReserveId);
                    row.PairName = pair;
                }
                else if (pair.Length > 0)
                    if (lines.FirstOrDefault(o => o.Name == pair) is { } reserve)
                    {
                        row.PairKey = HandleOf(reserve.Id);
                        row.PairName = pair;
                    }
                rows.Add(row);
            }
            tr.Commit();
        }
        rows = rows.OrderBy(r => r.Bus).ThenBy(r => r.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
        EvalTpRows(db, s, rows, rows);
        return rows;
    }

    /// <summary>
    /// Only rows in which that have no Skip text are evaluated. The transaction is always aborted
    /// in the finally block, so results come back to the rows while the database stays unchanged.
    /// </summary>
    public static void EvalTpRows(Database db, ProjectSettings s, IReadOnlyList<TpLineRow> all, IEnumerable<TpLineRow> which)
    {
        var eval = which.Where(r => string.IsNullOrEmpty(r.Skip)).ToList();
        if (eval.Count == 0) return;
        using var tr = db.TransactionManager.StartTransaction();
        try
        {
            using var refFrame = BeginSession(db, tr, s);
            foreach (var r in all.Where(x => x.Changed && string.IsNullOrEmpty(x.Skip)))
            { var l = ReadLine(tr, r.LineId); if (l is not null) { l.Mark = r.Mark; l.Cores = r.Cores; l.Section = r.Section; l.Parallel = r.Parallel; l.Feeder = r.Feeder.Clone(); WriteLine(tr, l); } }
            foreach (var r in eval)
            {
                var v = EvaluateLineChecks(db, tr, s, r.LineId);
                r.InCalc = v.InCalc;
                r.CurrentA = v.CurrentA;
                r.AllowA = v.AllowA;
                r.DeltaU = v.DeltaU;
                r.Ik1 = v.Ik1;
                r.Limit = v.Limit;
                r.KzPass = v.KzPass;
                r.KzFail = v.KzFail;
                r.KzOpen = v.KzOpen;
                r.Kz3Fail = v.Kz3Fail;
                r.Kz5Fail = v.Kz5Fail;
                r.Fails = v.Fails.Select(f => FormatCheckLabel(f, r.Name)).ToList();
                r.Open = v.Open.Select(f => FormatCheckLabel(f, r.Name)).ToList();
                // Warn shows the first of the line's own open items or open items carrying the
                // marker; it is blank when there are none.
                var warns = v.OwnOpen.Concat(v.Open.Where(f => f.Contains(StringTable.OpenCheckMarker()))).ToList();
                r.Warn = warns.Count > 0 ? FormatCheckLabel(warns[0], r.Name) : StringTable.GetString30();
            }
        }
        finally { tr.Abort(); }
    }

    /// <summary>
    /// Each of these wrappers passes the matching NetCalc.Reference table to TpLineTools.
    /// </summary>
    public static BreakerInfo SeriesOf(FeederData f) => TpLineTools.SeriesOf(f, NetCalc.Reference.Breakers);

    public static List<double> SeriesRatings(BreakerInfo series) => TpLineTools.Ratings(series, NetCalc.Reference.StandardRatingsA);

    public static List<double> SeriesInstants(BreakerInfo series, double nominal) => TpLineTools.Instants(series, nominal, NetCalc.Reference.InstantOptions);

    public static FeederData MakeFeeder(FeederData was, BreakerInfo series, double nominal, string curve, double? instant) => TpLineTools.MakeFeeder(was, series, nominal, curve, instant);

    /// <summary>
    /// Only rows with a content or lock change are processed. Lines that cannot be read are skipped
    /// silently. Lock flags are written from Locked on every processed row, but only content
    /// changes add a handle to dirty. Everything commits once at the end.
    /// </summary>
    public static (HashSet<string> Dirty, List<string> Msgs) WriteTpRows(Database db, IEnumerable<TpLineRow> rows)
    {
        var dirty = new HashSet<string>();
        var msgs = new List<string>();
        using var tr = db.TransactionManager.StartTransaction();
        foreach (var r in rows.Where(r => r.Changed || r.LockChanged))
        {
            var record = ReadLine(tr, r.LineId);
            if (record is null) continue;
            if (r.Changed)
            {
                record.Mark = r.Mark;
                record.Cores = r.Cores;
                record.Section = r.Section;
                record.Parallel = r.Parallel;
                record.Feeder = r.Feeder.Clone();
                dirty.Add(HandleOf(record.Id));
            }
            record.SectionManual = r.Locked;
            record.FeederManual = r.Locked;
            WriteLine(tr, record);
            msgs.Add(record.Name + ": " + (r.Changed ? record.CableText(Reference) + StringTable.GetString222() + FeederText(record.Feeder) : StringTable.GetString30()) + (r.LockChanged ? (r.Changed ? "; " : StringTable.GetString30()) + (r.Locked ? "blokada wł." : "blokada wył.") : StringTable.GetString30()));
        }
        tr.Commit();
        return (dirty, msgs);
    }
}
