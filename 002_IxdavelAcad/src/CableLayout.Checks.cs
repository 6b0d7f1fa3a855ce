/*
 * Builds the «Проверки» table for a cable layout held in an AutoCAD drawing database: it computes
 * the layout plan once with Plan, then runs a fixed series of checks over its lines, trenches,
 * segments, pipe runs, closed crossings and distribution boards. Each check appends rows through
 * the local AddRow, which numbers them in call order and stores where, status and text. The
 * transaction passed in must stay open for the whole call, since polylines, boards and profiles
 * are read through it. Besides the table and the counter, the joint-limit flags are shared by all
 * lines. The table always returns with at least one row.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

#pragma warning disable CA1416

public static partial class CableLayout
{
    /// <summary>Проверки общего плана — вкладка «Проверки».</summary>
    public static DocTable Checks(Database db, Transaction tr, ProjectSettings s)
    {
        // Cached once because the reserve, parallel-trench and joint-clearance checks further down
        // all read their distances and sources from it.
        var norms = Reference.Norms;
        // Head and Widths both hold four entries, one per column written by AddRow: number, where,
        // status, text.
        var t = new DocTable();
        t.Title = StringTable.CtR();
        t.Head = new[] { StringTable.aAr(), StringTable.aAi(), StringTable.Ctr(), StringTable.CtS() };
        t.Widths = new[] { 10.0, 36, 28, 190 };
        t.Left = new[] { 1, 2, 3 };
        t.HeaderHeight = 10;
        // Every check below reads this single plan; nothing rebuilds it, so all rows describe the
        // same snapshot of lines, trenches and segments.
        var plan = Plan(db, tr, s);
        // Row counter; AddRow increments it before use, so the first row is numbered 1 and numbers
        // follow the order in which checks run.
        var k = 0;
        // Both this flag and limitSource are written by ref in JointsPerKmLimit; limitSource is
        // only read after that call has run for the current line.
        var assumption = false;
        string limitSource = null!;

        // Distinct keeps identical warning strings from the plan to one row each; the dropped
        // entries below are handled the same way.
        foreach (var w in plan.Warnings.Distinct())
            AddRow(StringTable.BFf(), StringTable.aXS(), w);
        foreach (var d in plan.TkDropped.Distinct())
            AddRow(StringTable.Cts(), StringTable.aXr(), d + StringTable.CtT());

        // The gap check runs only when the plan is built by sections and at least one section is
        // pinned; otherwise there is nothing fixed to leave gaps between.
        if (plan.BySections && plan.Sections.Any(z => z.Pinned))
        {
            var gap = TrenchPlanner.TkGaps(plan.Sections);
            // The property pattern rejects both a null and an empty result; the pinned section
            // names are listed in number order after the formatted ranges.
            if (gap is { Count: > 0 })
                AddRow(StringTable.Cts(), StringTable.aXr(),
                    $"{StringTable.Ctt()}{FormatNumberRanges(gap)}{StringTable.CtU()}{string.Join(StringTable.GetString223(), plan.Sections.Where(z => z.Pinned).OrderBy(z => z.Number).Select(z => z.Name))}{StringTable.Ctu()}");
        }

        // Each entry pairs a line id with a trench id. Pairs whose trench is not needed at all are
        // skipped here, because such trenches get their own row in the next loop; Distinct drops
        // repeated pairs.
        foreach (var ids in plan.Unused.Where(u => !plan.Trenches.Any(x => x.Id == u.Item2 && !x.Needed)).Distinct())
        {
            var line = plan.Line(ids.Item1);
            // A line id the plan no longer resolves yields no row, and neither does a trench id
            // with no matching trench.
            if (line == null)
                continue;
            var trench = plan.Trenches.FirstOrDefault(x => x.Id == ids.Item2);
            if (trench != null)
                AddRow(TrenchShown(plan, trench), StringTable.aXS(),
                    $"{StringTable.Ta()}{line.Name}{StringTable.CtV()}");
        }
        // One row per trench the plan marks as not needed, whatever lines it holds.
        foreach (var trench in plan.Trenches.Where(x => !x.Needed))
            AddRow(TrenchShown(plan, trench), StringTable.aXS(), StringTable.Ctv());

        // Null until the first pole line is met, so the network calculation runs at most once per
        // call and only when a pole line exists.
        List<EnNetCalc>? networkCalcs = null;
        foreach (var c in plan.Lines)
        {
            var why = NoCalcReason(tr, plan, c);
            var isPoleLine = PoleLayout.IsLine(c);
            if (isPoleLine)
            {
                try
                {
                    // The ??= keeps later pole lines from recomputing; the supply is taken from
                    // EnCalc.SupplyFromLast.
                    networkCalcs ??= EnCalc.Calculate(db, tr, s, EnCalc.SupplyFromLast(tr));
                }
                catch (Exception ex)
                {
                    ErrorLog.Note(ex, StringTable.CtW(), StringTable.CqV());
                    // After a failure the list is empty rather than null, so later pole lines do
                    // not retry the calculation; each of them then finds no calc and gets the
                    // no-calculation row.
                    networkCalcs = new List<EnNetCalc>();
                }
                // Picks the first network whose line list contains this line's id.
                var calc = networkCalcs.FirstOrDefault(x => x.Lines.Any(y => y.Id == c.Id));
                // First cannot throw here: calc was found by the same Id test, so a match is known
                // to exist whenever calc is not null.
                var calcLine = calc?.Lines.First(y => y.Id == c.Id);
                if (calc == null || calcLine == null)
                    AddRow(c.Name, StringTable.bjM(), StringTable.Ctw());
                else if (calc.Problems.Count > 0)
                    AddRow(c.Name, StringTable.aMW(),
                        $"{StringTable.CtX()}{string.Join(StringTable.Fc(), calc.Problems)}");
                else
                {
                    // Row with the largest voltage drop from the start of the line; when there are
                    // no rows, peak is null, the text takes the alternative wording and the drop
                    // is shown as 0.
                    var peak = calcLine.Rows.OrderByDescending(r => r.DeltaUFromStartPercent).FirstOrDefault();
                    // The message ends with the end-of-line Ik1 value when the calculation gave
                    // one, and otherwise with the source of the supply's Ik value.
                    AddRow(c.Name, StringTable.BgN(),
                        StringTable.Ctx() + calc.SupplyName +
                        StringTable.CjD() + (peak != null ? StringTable.CtY() + peak.Pole.Number : StringTable.CLk()) +
                        StringTable.mW() + App.Num(peak?.DeltaUFromStartPercent ?? 0, StringTable.tl()) +
                        StringTable.Cty() + App.Num(calc.LimitPercent, StringTable.eW()) +
                        StringTable.Text1024() +
                        (calcLine.EndIk1A is { } ik ? StringTable.Ctz() + App.Num(ik, StringTable.GetString342()) + StringTable.vF()
                                      : StringTable.CtZ() + calc.SupplyIkSource + StringTable.dd()));
                }
            }
            else if (c.HighVoltage(Reference))
                AddRow(c.Name, StringTable.bjM(),
                    $"{why}{StringTable.CUA()}{c.CableOne(Reference)}{StringTable.mW()}{Reference.Cable(c.Mark).Standard}{StringTable.CUa()}");
            else if (why.Length > 0)
                AddRow(c.Name, StringTable.bjM(), StringTable.CUB() + why);
            else
            {
                // Ampacity is checked only for low-voltage, non-pole lines with no stated reason;
                // a row appears when a result exists but its worst case has no allowed current.
                var amp = Ampacity(plan, c, s);
                if (amp is not null && amp.Worst?.AllowedA is null)
                    AddRow(c.Name, StringTable.aMW(), StringTable.CUb() + (amp.Worst?.NoData ?? StringTable.Cro()));
            }
            // The cable-reference checks below apply only to cable lines, not pole lines.
            if (!isPoleLine)
            {
                var cab = Reference.Cable(c.Mark);
                // Flags a catalogue cable that is neither high-voltage nor carries electrical
                // data.
                if (cab is not null && !cab.HasElectrical && !cab.HighVoltage)
                    AddRow(c.Name, StringTable.aMW(), StringTable.xA() + cab.Mark + StringTable.CTa());
                var cable = Reference.Cable(c.Mark);
                if (cable is not null)
                {
                    // When the configured joint maker is not in the catalogue, the raw setting
                    // value is shown as its name.
                    var makerName = Reference.JointMakers.TryGetValue(s.JointMaker, out var maker) ? maker.Name : s.JointMaker;
                    // Three fixed (group, item) pairs; each price key is group + separator + item,
                    // and the items whose key is absent from MakerPrices are collected for one
                    // combined row.
                    var miss = new[]
                        {
                            (StringTable.aSv(), StringTable.CUC()),
                            (StringTable.aSv(), StringTable.bhr()),
                            (StringTable.aSu(), StringTable.GetString30()),
                        }.Where(m => !Reference.MakerPrices.ContainsKey(m.Item1 + StringTable.bgw() + m.Item2))
                        .Select(m => m.Item2).ToList();
                    if (miss.Count > 0)
                        AddRow(c.Name, StringTable.aMW(),
                            $"{StringTable.CUc()}{c.CableOne(Reference)}{StringTable.CUD()}{makerName}{StringTable.CUd()}{string.Join(StringTable.GetString223(), miss)}{StringTable.CUE()}");
                    // The size entry supplies the construction length quoted in the joint-density
                    // message.
                    var size = cable.Size(c.Section, c.Cores);
                    var jointCount = JointsOf(plan, c).Count;
                    // Route length in kilometres; for a 400 m route this is 0.4, which the limit
                    // below raises to 1.
                    var kmL = RouteLengthM(plan, c.Id) / 1000.0;
                    // assumption and limitSource are passed by ref and keep whatever the last call left in them,
                    // so the text below reflects the latest cable checked, not a fresh state per
                    // line. The limit is scaled by at least one kilometre, so a 400 m line with a
                    // limit of 2 per km may carry 2 joints; the 1e-9 keeps a count exactly on the
                    // limit from being flagged by rounding.
                    if (jointCount > 0 && KlReference.JointsPerKmLimit(cable, c.Cores, c.Section, ref assumption, ref limitSource) is { } lim
                        && jointCount > lim * Math.Max(1.0, kmL) + 1e-9)
                        AddRow(c.Name, StringTable.aXr(),
                            $"{StringTable.CUe()}{jointCount}{StringTable.aBq()}{App.Num(kmL * 1000, StringTable.GetString342())}{StringTable.tq()}{App.Num(jointCount / Math.Max(kmL, 1), StringTable.eX())}{StringTable.CUF()}{lim}{StringTable.CUf()}{limitSource}{(assumption ? StringTable.CUG() + c.Cores + StringTable.CUg() : StringTable.GetString30())}{StringTable.CUH()}{App.Num(size.ConstructionLengthM!.Value, StringTable.GetString342())}{StringTable.uO()}{cable.ConstructionLengthSource}{StringTable.CUh()}");
                }
            }
        }

        // Each line's start and end are tested separately; EndGapM returns null when there is no
        // gap to report, and that end then gets no row.
        foreach (var line in plan.Lines)
        {
            // The line id must refer to a Polyline; any other entity type makes this cast throw
            // InvalidCastException.
            var pline = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
            if (EndGapM(db, tr, pline, line.StartId, true, s) is { } startGap)
                AddRow(line.Name, StringTable.aXr(),
                    $"{StringTable.BDY()}{App.Num(startGap, StringTable.qB())}{StringTable.BDy()}{TerminalText(tr, line.StartId, StringTable.GetString30())}{StringTable.CUI()}");
            if (EndGapM(db, tr, pline, line.EndId, false, s) is { } endGap)
                AddRow(line.Name, StringTable.aXr(),
                    $"{StringTable.BDZ()}{App.Num(endGap, StringTable.qB())}{StringTable.BDy()}{TerminalText(tr, line.EndId, StringTable.GetString30())}{StringTable.CUi()}");
        }

        // Lines are grouped by exact name; one row per name used more than once, with the count.
        foreach (var dup in plan.Lines.GroupBy(l => l.Name).Where(x => x.Count() > 1))
            AddRow(dup.Key, StringTable.aXS(),
                $"{StringTable.CUJ()}{dup.Key}{StringTable.Gn()}{dup.Count()}{StringTable.CUj()}");

        // Lines with no end object are left out; the rest are grouped by the object they end at.
        foreach (var end in plan.Lines.Where(l => !l.EndId.IsNull).GroupBy(l => l.EndId).Where(x => x.Count() > 1))
        {
            var lines = end.ToList();
            // No row when every line at the shared end has its reserve partner in the same group.
            // Example: A and B reserve each other and end at one board, so no row; add a third
            // line C there and the group is flagged.
            if (!lines.All(l => lines.Any(x => x.Id == l.ReserveId)))
                AddRow(string.Join(StringTable.GetString223(), lines.Select(l => l.Name)), StringTable.aXr(),
                    Ixdavel.Core.Reference.Norms385.L(
                        $"{StringTable.Bpd()}{TerminalText(tr, end.Key, StringTable.GetString30())}{StringTable.CUK()}{FirstLineAtVru(plan, end.Key)?.Name ?? lines[0].Name}{StringTable.CUk()}"));
        }

        // Each tuple gives the board, the value it has, the value needed and what the figure
        // refers to.
        foreach (var (vru, have, need, what) in LoadScopeQuestions(tr, plan, s))
            AddRow(DistributionBoard.Title(vru), StringTable.aXr(),
                $"{StringTable.bNq()}{DistributionBoard.Title(vru)}{StringTable.Text710()}{App.Num(have, StringTable.eX())}{StringTable.CUL()}{what}{StringTable.mV()}{App.Num(need, StringTable.eX())}{StringTable.CUl()}");

        // Distinct valid end ids, so each board is checked once however many lines end at it; ids
        // that do not read as a distribution board are skipped.
        foreach (var vid in plan.Lines.Select(l => l.EndId).Where(id => id.IsValid).Distinct())
        {
            var board = DistributionBoard.Read(tr, vid);
            if (board == null)
                continue;
            // Lines arriving at this board; the input-sharing, emergency and split checks need at
            // least two of them.
            var ins = GetLinesAtVru(plan, vid);
            var title = DistributionBoard.Title(board);
            if (ins.Count >= 2)
            {
                // Two or more incoming lines on the same input of the board produce one row per
                // input.
                foreach (var same in ins.GroupBy(l => l.VruInput).Where(x => x.Count() > 1))
                    AddRow(string.Join(StringTable.GetString223(), same.Select(l => l.Name)), StringTable.aXr(),
                        $"{title}{StringTable.BgA()}{string.Join(StringTable.GetString223(), same.Select(l => l.Name))}{StringTable.CUM()}{same.Key}{StringTable.CUm()}");
                if (board.BySections && !board.HasEm)
                    AddRow(title, StringTable.aXr(),
                        $"{title}{StringTable.CUN()}{DistributionBoard.EmSentence(DistributionBoard.EmGap(board))}{StringTable.CUn()}{(board.Split ? StringTable.GetString30() : StringTable.CUO())}{StringTable.CUo()}");
                if (board.BySections)
                {
                    // The total emergency load is passed only for a non-split board, and the last
                    // argument is true exactly in that case.
                    var problem = DistributionBoard.EmProblem(board.Em1Kw, board.Em2Kw, board.Split ? null : board.EmTotalKw, !board.Split);
                    if (problem != null)
                        AddRow(title, StringTable.aXr(), title + StringTable.mV() + problem + StringTable.CUP());
                }
                if (board.Split)
                {
                    var catI = ins.Where(l => l.CategoryI).Select(l => l.Name).ToList();
                    AddRow(title, catI.Count > 0 ? StringTable.aXr() : StringTable.bjM(),
                        title + StringTable.CUp() + (catI.Count > 0 ? StringTable.VL() + string.Join(StringTable.GetString223(), catI) + StringTable.CUQ() : StringTable.GetString30()));
                    // Incoming lines whose reserve partner also arrives at this board; the x.Id !=
                    // l.Id test keeps a line listed as its own reserve out. Names are sorted
                    // naturally.
                    var paired = ins.Where(l => ins.Any(x => x.Id != l.Id && x.Id == l.ReserveId))
                        .Select(l => l.Name).OrderBy(n => n, NaturalComparer.Instance).ToList();
                    if (paired.Count > 0)
                        AddRow(string.Join(StringTable.GetString223(), paired), StringTable.aXr(),
                            $"{StringTable.tt()}{string.Join(StringTable.GetString223(), paired)}{StringTable.CUq()}{title}{StringTable.CUR()}");
                }
            }
            // Outgoing lines whose VruFrom has more than two characters; its first two characters
            // are dropped and the rest must match the name of an incoming line. For a
            // five-character value, its last three are compared.
            foreach (var o in plan.Lines.Where(l => l.StartId == vid && l.VruFrom is { Length: > 2 }))
                if (!ins.Any(x => x.Name == o.VruFrom.Substring(2)))
                    AddRow(o.Name, StringTable.aXr(),
                        $"{o.Name}{StringTable.CUr()}{title}{StringTable.CUS()}{o.VruFrom.Substring(2)}{StringTable.CUs()}");
        }

        // Reserve-pair checks; lines with no reserve are skipped.
        foreach (var line in plan.Lines)
        {
            if (line.ReserveId.IsNull)
                continue;
            var pair = plan.Line(line.ReserveId);
            // A pair is handled once, from the line whose handle sorts first by ordinal string
            // order; a missing partner skips the line.
            if (pair == null || string.CompareOrdinal(HandleOf(line.Id), HandleOf(pair.Id)) > 0)
                continue;
            var names = line.Name + StringTable.GetString223() + pair.Name;
            var catI = PairCatI(line, pair);
            if (line.CategoryI != pair.CategoryI)
                AddRow(names, StringTable.aXr(),
                    $"{StringTable.CUT()}{(line.CategoryI ? line.Name : pair.Name)}{StringTable.CUt()}{(line.CategoryI ? pair.Name : line.Name)}{StringTable.CUU()}");
            foreach (var trench in plan.Trenches.Where(x => x.Members.Contains(line.Id) && x.Members.Contains(pair.Id)))
            {
                var slot = BuildSlotLabel(plan, trench, line, pair);
                if (slot != null)
                    AddRow(names, StringTable.bjM(),
                        $"{StringTable.CUu()}{line.Name}{StringTable.sh()}{pair.Name}{StringTable.CUV()}{TrenchShown(plan, trench)}{StringTable.CUv()}{slot}{StringTable.CUW()}{App.Num(norms.ReserveBetweenTrenchesM, StringTable.eW())}{StringTable.BMK()}{ReserveBasis(catI)}");
                else
                    AddRow(names, catI ? StringTable.aXS() : StringTable.bjM(),
                        catI
                            ? $"{StringTable.CUu()}{line.Name}{StringTable.sh()}{pair.Name}{StringTable.CUX()}{TrenchShown(plan, trench)}{StringTable.CUx()}{ReserveBasis(true)}{StringTable.CUY()}"
                            : $"{StringTable.CUu()}{line.Name}{StringTable.sh()}{pair.Name}{StringTable.CUw()}{TrenchShown(plan, trench)}{StringTable.mV()}{ReserveBasis(false)}");
            }
            // Only pairs that never share a trench and are both polylines are searched for close
            // parallel stretches.
            if (!plan.Trenches.Any(x => x.Members.Contains(line.Id) && x.Members.Contains(pair.Id))
                && tr.GetObject(line.Id, OpenMode.ForRead) is Polyline p1
                && tr.GetObject(pair.Id, OpenMode.ForRead) is Polyline p2)
            {
                // Tolerances are given in metres and converted to drawing units by s.ToUnits
                // before the search.
                var near = KlStack.Near(p1, p2, s.ToUnits(AxisTolM), s.ToUnits(0.5), s.ToUnits(5), s.ToUnits(5));
                if (near != null && near.Count > 0)
                    AddRow(names, catI ? StringTable.aXS() : StringTable.aXr(),
                        $"{StringTable.CUy()}{line.Name}{StringTable.sh()}{pair.Name}{StringTable.CUZ()}{App.Num(near.Sum(x => x.Item2 - x.Item1) * (s.MetersPerUnit ?? 1), StringTable.GetString342())}{StringTable.CUz()}"
                        + (catI ? Ixdavel.Core.Reference.Norms385.L(StringTable.Cua()) : StringTable.CuA()));
            }
            // Each route is split into segments; the predicate marks pieces lying in a shared
            // trench that also holds the partner line.
            var own = SplitRouteSegments(plan.Layout[line.Id], true, x => x.Shared?.Trench.Members.Contains(pair.Id) == true);
            var other = SplitRouteSegments(plan.Layout[pair.Id], false, x => x.Shared?.Trench.Members.Contains(line.Id) == true);
            var gaps = KlChecks.ReserveDistance(line.Name, pair.Name, own, other, norms);
            foreach (var gapText in gaps)
            {
                var text = !catI
                    ? gapText.Replace(StringTable.Cub(), StringTable.GetString30()).Replace(StringTable.CuC(), StringTable.GetString30())
                        .Replace(StringTable.afK() + norms.ReserveSource + StringTable.dd(), StringTable.afK() + ReserveBasis(false) + StringTable.dd())
                    : gapText.Replace($"{StringTable.Cuc()}{App.Num(norms.ReserveBetweenTrenchesM, StringTable.eW())}{StringTable.LoadString11214()}{App.Num(norms.ReserveBetweenTrenchesCrampedM, StringTable.eW())}{StringTable.tq()}{norms.ReserveSource}{StringTable.dd()}", ReserveBasis(true))
                        .Replace(norms.ReserveSource, ReserveBasis(true));
                AddRow(names,
                    !catI ? StringTable.bjM() : gapText.Contains(StringTable.CuB()) ? StringTable.aXS() : StringTable.aXr(),
                    text + StringTable.CuD() + App.Num(5, StringTable.eW()) + StringTable.Cud());
            }
            // When the distance check reports nothing, a row confirms the pair meets the reserve
            // distance.
            if (gaps.Count == 0)
                AddRow(names, StringTable.bjM(),
                    $"{StringTable.CuE()}{App.Num(norms.ReserveBetweenTrenchesM, StringTable.eW())}{StringTable.tq()}{ReserveBasis(catI)}{StringTable.Cue()}");
        }

        foreach (var line in plan.Lines.Where(l => l.CategoryI && plan.Line(l.ReserveId) == null))
            AddRow(line.Name, StringTable.aXr(),
                StringTable.CuF()
                + (line.Parallel <= 1 ? StringTable.GetString30() : $"{StringTable.Cuf()}{line.Parallel}{StringTable.CuG()}")
                + StringTable.Cug() + Ixdavel.Core.Reference.Norms385.L(StringTable.CuH()) + StringTable.Cuh());

        // Shared across the outer loop, so each connected group of side-by-side lines is reported
        // once.
        var seenBeside = new HashSet<ObjectId>();
        // Breadth-first search; a link counts if either line lists the other in Beside. Example: A
        // lists B and C lists B, so A, B and C form one group.
        foreach (var first in plan.Lines.Where(l => l.Beside.Any(id => plan.Line(id) != null)))
        {
            if (seenBeside.Contains(first.Id)) continue;
            var group = new List<KlLineRecord>();
            var queue = new Queue<KlLineRecord>();
            queue.Enqueue(first); seenBeside.Add(first.Id);
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                group.Add(cur);
                // seenBeside.Add both filters out lines already visited and marks new ones, so no
                // line is queued twice.
                foreach (var next in plan.Lines.Where(y => (cur.Beside.Contains(y.Id) || y.Beside.Contains(cur.Id)) && seenBeside.Add(y.Id)))
                    queue.Enqueue(next);
            }
            // One informational row per group of two or more, names in natural order.
            if (group.Count >= 2)
                AddRow(string.Join(StringTable.GetString223(), group.Select(l => l.Name).OrderBy(n => n, NaturalComparer.Instance)),
                    StringTable.bjM(),
                    $"{StringTable.CuI()}{group.Count}{StringTable.Cui()}{App.Num(norms.BetweenParallelTrenchesM, StringTable.eW())}{StringTable.Ben()}{norms.Document}{StringTable.CuJ()}");
        }

        foreach (var line in plan.Lines)
        {
            var cable = Reference.Cable(line.Mark);
            var size = cable?.Size(line.Section, line.Cores);
            var layout = plan.Layout[line.Id];
            // Each cable note gets the stronger status when it contains the marker text, otherwise
            // the informational one.
            foreach (var note in CableNotes(tr, line, cable, s))
                AddRow(line.Name, note.Contains(StringTable.Cuj()) ? StringTable.aXr() : StringTable.bjM(), note);
            var joints = JointsOf(plan, line);
            // Lines without stored joint notes iterate an empty list.
            foreach (var jointNote in plan.JointNotes.TryGetValue(line.Id, out var jointNotes) ? jointNotes : new List<string>())
                AddRow(line.Name, StringTable.aXr(), jointNote);
            // Density check against the norms using the layout length; a null result means no row.
            var perKm = CableLinePlanner.JointsPerKmCheck(norms, joints.Count, layout.LengthM, line.Cores, line.Section);
            if (perKm != null)
                AddRow(line.Name, StringTable.aXr(), perKm);
            // The joint summary is written only for cable lines that have joints.
            if (joints.Count == 0 || PoleLayout.IsLine(line))
                continue;
            AddRow(line.Name, StringTable.bjM(),
                StringTable.CuK() + joints.Count +
                    $"{StringTable.BoN()}" +
                    string.Join(StringTable.GetString223(), joints.Select(j => App.Num(j.AtM, StringTable.GetString342()))) + StringTable.Cuk() +
                    $"{App.Num(size!.ConstructionLengthM!.Value, StringTable.GetString342())}{StringTable.tq()}{cable!.ConstructionLengthSource}{StringTable.CuL()}"
                    + App.Num(CableLengthM(plan, line, s), StringTable.GetString342()) + StringTable.Cul());
            // Runs only when both clearances are positive and the cable minimum is below the joint
            // clearance in millimetres. Example: JointClearanceM 0.25 gives 250 mm, so a
            // CableClearMinMm of 100 is checked.
            if (norms.JointClearanceM > 0 && norms.CableClearMinMm > 0 && norms.CableClearMinMm < norms.JointClearanceM * 1000)
                foreach (var jt in joints)
                {
                    // Inclusive bounds, so a joint exactly on a boundary belongs to the earlier
                    // piece; joints outside every piece are skipped.
                    var piece = layout.Pieces.FirstOrDefault(x => x.FromM <= jt.AtM && jt.AtM <= x.ToM);
                    if (piece?.Laying is null || piece.Laying.Kind != StringTable.auu())
                        continue;
                    // Key built in the same form as Segment.TrenchId: the shared trench handle, or
                    // a prefix plus the line's own handle for its own trench.
                    var tid = piece.Shared is { } sh ? HandleOf(sh.Trench.Id)
                                                 : StringTable.Cfi() + HandleOf(line.Id);
                    // For a shared trench the joint position is converted to that trench's
                    // chainage before the segment lookup.
                    var at = piece.Shared?.TrenchAt(jt.AtM) ?? jt.AtM;
                    var seg = plan.Segments.FirstOrDefault(z => z.TrenchId == tid && z.FromM <= at && at <= z.ToM);
                    // A joint is only flagged where at least one other cable lies in the same
                    // segment; the row cites CableCount - 1 neighbours.
                    if (seg is null || seg.CableCount < 2)
                        continue;
                    AddRow(line.Name, StringTable.aXr(),
                        $"{StringTable.CTe()}{App.Num(jt.AtM, StringTable.GetString342())}{StringTable.CuM()}{seg.Title}{StringTable.Cum()}{seg.CableCount - 1}{StringTable.CuN()}{norms.CableClearMinMm}{StringTable.Cun()}{App.Num(norms.JointClearanceM * 1000, StringTable.GetString342())}{StringTable.CuO()}");
                }
        }

        foreach (var r in PipeRuns(plan))
        {
            // Each pipe-choice note is labelled with the line name and its from–to range; notes
            // with the marker get the higher status.
            foreach (var note in r.Choice.Notes)
                AddRow($"{r.Line.Name}{StringTable.BeY()}{App.Num(r.FromM, StringTable.GetString342())}{StringTable.td()}{App.Num(r.ToM, StringTable.GetString342())}", note.Contains(StringTable.Cuo()) ? StringTable.aMW() : StringTable.aXr(),
                    $"{StringTable.Crh()}{r.Choice.Pipe?.Key ?? StringTable.xi()}{StringTable.mV()}{note}");
            // The stiffness row appears only for runs under transport with non-empty stiffness
            // text.
            if (r.Choice.UnderTransport && r.Choice.Stiffness.Length > 0)
                AddRow($"{r.Line.Name}{StringTable.BeY()}{App.Num(r.FromM, StringTable.GetString342())}{StringTable.td()}{App.Num(r.ToM, StringTable.GetString342())}", StringTable.bjM(),
                    $"{StringTable.Crh()}{r.Choice.Pipe?.Key}{StringTable.mV()}{r.Choice.Stiffness}");
        }

        var pcat = Reference.Pipes;
        // Spare-pipe checks run only when a pipe catalogue exists and its ReservePerCables is
        // positive.
        if (pcat is { ReservePerCables: > 0 })
        {
            var places = PipePlaces(tr, plan, s, null);
            // One summary row for places that have spare pipes, one for places that are short,
            // then one row per place whose need exceeds its reserve.
            var over = places.Where(x => x.Reserve > 0).ToList();
            if (over.Count > 0)
                AddRow(StringTable.COS(), StringTable.aXr(),
                    $"{StringTable.CuP()}{over.Count}{StringTable.Text710()}{pcat.ReserveRule}{StringTable.Cup()}{over.Sum(x => x.Reserve)}{StringTable.CuQ()}{App.Num(over.Sum(x => x.Metres), StringTable.qB())}{StringTable.Cuq()}");
            var short_ = places.Where(x => x.Short > 0).ToList();
            if (short_.Count > 0)
                AddRow(StringTable.COS(), StringTable.bjM(), $"{StringTable.CuR()}{short_.Count}{StringTable.Cur()}{pcat.ReserveRule}{StringTable.CuS()}");
            foreach (var p in places.Where(x => x.Need > x.Reserve))
                AddRow($"{string.Join(StringTable.GetString223(), p.Runs.Select(x => x.Line.Name).Distinct())}{StringTable.BeY()}{App.Num(p.First.FromM, StringTable.GetString342())}{StringTable.td()}{App.Num(p.First.ToM, StringTable.GetString342())}", StringTable.bjM(),
                    $"{StringTable.Cus()}{p.Reserve}{StringTable.CuT()}{p.Cables}{StringTable.Cut()}{pcat.ReserveRule}{StringTable.mV()}{p.Need}");
            // Closed crossing groups whose stored reserve is below what the catalogue requires for
            // their cable count.
            foreach (var g in KlClosed.Groups(tr, plan, s).Where(x => x.Data.Reserve < pcat.ReserveFor(x.Cables)))
                AddRow(g.Title, StringTable.aXr(),
                    $"{StringTable.Cus()}{g.Data.Reserve}{StringTable.bHK()}{g.Cables}{StringTable.CuU()}{pcat.ReserveRule}{StringTable.Cuu()}{pcat.ReserveFor(g.Cables)}");
        }

        foreach (var (h1, h2) in KlClosed.OnSameAxis(tr, plan, s))
            AddRow(h1.Title + StringTable.GetString223() + h2.Title, StringTable.aXr(),
                $"{StringTable.CuV()}{h1.Lines}{StringTable.sh()}{h2.Lines}{StringTable.Cuv()}");

        // Groups with no pipe runs are skipped; the bore pipe is taken from the first run's
        // choice.
        foreach (var g in KlClosed.Groups(tr, plan, s).Where(x => x.Runs.Count > 0))
        {
            var borePipe = g.Runs[0].Choice.Pipe;
            var pd = KlProfile.Load(db, tr, g.Data.ProfileId);
            // The profile is calculated only when one is loaded; the branches below cover a built
            // profile, a calculation that did not build, and no profile.
            var pr = pd is null ? null : KlProfile.Calc(pd, g);
            if (pd is not null && pr is { Built: true })
            {
                // Ok is nullable: false gets one status, null the other, and true results give no
                // row.
                foreach (var o in pr.Checks.Where(x => x.Ok is not true))
                    AddRow(g.Title, o.Ok == false ? StringTable.aXr() : StringTable.aMW(), $"{StringTable.CuW()}{o.Text}");
                foreach (var w in pr.Warnings)
                    AddRow(g.Title, StringTable.aXr(), $"{StringTable.CuW()}{w}");
                // A stored depth is flagged when it differs from the calculated maximum by more
                // than 0.05 m.
                if (g.Data.DepthM is { } bd && Math.Abs(bd - pr.MaxDepthM) > 0.05)
                    AddRow(g.Title, StringTable.aXr(), $"{StringTable.Cuw()}{App.Num(bd, StringTable.aSK())}{StringTable.BoV()}{App.Num(pr.MaxDepthM, StringTable.tl())}{StringTable.CuX()}");

                foreach (var id in KlProfile.Existing(db, tr, pd.Id))
                {
                    var (drawnLength, drawnEnds) = KlProfile.Drawn(tr, id);
                    // A drawn profile is flagged when its length differs from the group length, or
                    // its end-to-end length from the calculated length, by more than 0.05 m;
                    // 120.04 against 120.00 passes, 120.10 does not.
                    if (drawnLength is { } length && (Math.Abs(length - g.LengthM) > 0.05 || drawnEnds is { } ends && Math.Abs(ends - pr.LengthM) > 0.05))
                        AddRow(g.Title, StringTable.aXr(),
                            $"{StringTable.Cux()}{App.Num(length, StringTable.tl())}{StringTable.SU()}{(drawnEnds is { } shownEnds ? StringTable.CuY() + App.Num(shownEnds, StringTable.tl()) + StringTable.SU() : StringTable.GetString30())}{StringTable.Cuy()}{App.Num(g.LengthM, StringTable.tl())}{StringTable.BNh()}{App.Num(pr.LengthM, StringTable.tl())}{StringTable.CuZ()}{App.Num(g.DocLengthM, StringTable.tl())}{StringTable.Cuz()}");
                }

                // Status order: any errors first, then Ok, then the remaining case.
                if (KlProfile.PipeCheck(pd, g, pr) is { } pc)
                    AddRow(g.Title, pc.Errors.Count > 0 ? StringTable.aMW() : pc.Ok ? StringTable.bjM() : StringTable.aXr(),
                        pc.Errors.Count > 0
                            ? $"{StringTable.CVA()}{pc.Source}{StringTable.CVa()}{string.Join(StringTable.Fc(), pc.Errors)}{StringTable.CVB()}"
                            : StringTable.Crh() + g.PipeText + StringTable.mV() + pc.Text);
                // When the profile length is not used, an informational row shows the group length
                // next to the profile length.
                if (!pd.UseProfileLength)
                    AddRow(g.Title, StringTable.bjM(),
                        $"{StringTable.CVb()}{App.Num(g.LengthM, StringTable.qB())}{StringTable.CVC()}{App.Num(pr.LengthM, StringTable.qB())}{StringTable.SU()}");
            }
            else if (pr is not null)
                AddRow(g.Title, StringTable.aXr(), $"{StringTable.CVc()}{string.Join(StringTable.Fc(), pr.Errors)}{StringTable.CVD()}");
            else
                AddRow(g.Title, StringTable.bjM(), $"{StringTable.CVd()}{App.Num(g.LengthM, StringTable.qB())}{StringTable.CVE()}");
            // Every group gets this pipe row; the pull force is added only when the bore pipe
            // exists and its force is positive.
            AddRow(g.Title, StringTable.bjM(), $"{StringTable.Crh()}{g.PipeText}{StringTable.CVe()}{(borePipe?.PullForceKn > 0 ? StringTable.CVF() + App.Num(borePipe!.PullForceKn, StringTable.eX()) + StringTable.CVf() : StringTable.GetString30())}");
        }

        // Segment warnings containing the excluded marker are dropped; the rest are ranked by
        // marker: the first set gives one status, the second another, anything else the default.
        foreach (var seg in plan.Segments)
            foreach (var n in seg.Warnings.Where(x => !x.Contains(StringTable.CVG())))
                AddRow($"{seg.Title}{StringTable.BeY()}{App.Num(seg.FromM, StringTable.GetString342())}{StringTable.td()}{App.Num(seg.ToM, StringTable.GetString342())}",
                    n.Contains(StringTable.CuB()) || n.Contains(StringTable.CVg()) || n.Contains(StringTable.CVH()) ? StringTable.aXS()
                    : n.Contains(StringTable.Cuo()) || n.Contains(StringTable.CVh()) ? StringTable.aMW() : StringTable.aXr(), n);

        var boards = DistributionBoard.All(db, tr);
        // Boards that no line starts or ends at, listed in natural caption order.
        foreach (var b in boards.Where(v => !plan.Lines.Any(l => l.StartId == v.Id || l.EndId == v.Id))
                     .OrderBy(v => DistributionBoard.Caption(v), NaturalComparer.Instance))
            AddRow(DistributionBoard.Caption(b), StringTable.bjM(), Ixdavel.Core.Reference.Norms385.L(StringTable.CVI()));
        var vruNoGround = DistributionBoard.All(db, tr);
        // Only boards with an entry grounding set that at least one line ends at are checked.
        foreach (var b in vruNoGround.Where(v => !string.IsNullOrEmpty(v.EntryGround) && plan.Lines.Any(l => l.EndId == v.Id))
                     .OrderBy(v => DistributionBoard.Caption(v), NaturalComparer.Instance))
        {
            var close = GroundDevice.CloseElectrodes(db, tr, s, b);
            if (close.Count == 0)
                continue;
            var entryNorm = App.Reference.EntryGroundKey(b.EntryGround);
            // The norm source is shown only when the grounding key maps to a known installation;
            // otherwise it is empty.
            var bound = entryNorm != null && App.Reference.Installations.TryGetValue(entryNorm, out var ei)
                        ? ei.Source
                        : StringTable.GetString30();
            // The spacing sentence is used only when a positive spacing is known for this
            // grounding; otherwise a fallback text is used.
            var spacing = App.Reference.EntryGroundSpacingM.TryGetValue(b.EntryGround, out var bd) && bd > 0
                ? StringTable.CmX() + App.Num(bd, StringTable.aSK()) + StringTable.SU() + (bound.Length > 0 ? StringTable.Text710() + bound + StringTable.dd() : StringTable.GetString30())
                : StringTable.CVi();
            // Status is raised when any close electrode pair has a third value of zero or less;
            // pairs print as first-second.
            AddRow(DistributionBoard.Caption(b), close.Any(x => x.Item3 <= 0) ? StringTable.aXr() : StringTable.bjM(),
                $"{StringTable.CVJ()}{string.Join(StringTable.Fc(), close.Select(x => $"{x.Item1}-{x.Item2}"))}{StringTable.CVj()}{spacing}{StringTable.CVK()}");
        }

        var sloped = plan.Segments.Where(z => !string.IsNullOrEmpty(z.SlopeSoil)).ToList();
        // At most eight distinct segment titles are named, with a suffix when there are more; the
        // document name has a regex pattern removed before printing.
        if (sloped.Count > 0)
            AddRow(string.Join(StringTable.GetString223(), sloped.Select(z => z.Title).Distinct().Take(8)) + (sloped.Select(z => z.Title).Distinct().Count() > 8 ? StringTable.CVk() : StringTable.GetString30()),
                StringTable.bjM(),
                $"{StringTable.Cpi()}{string.Join(StringTable.GetString223(), sloped.Select(z => z.SlopeSoil).Distinct())}{StringTable.CVL()}{sloped[0].SlopeSoil.ToLower(App.Ru)}{StringTable.Text719()}{Regex.Replace(Reference.Norms.Slopes.Document, StringTable.CRi(), StringTable.GetString30())}{StringTable.GetString223()}{Reference.Norms.Slopes.SteepnessSource}{StringTable.CVl()}");
        foreach (var d in plan.Segments.Where(z => !string.IsNullOrEmpty(z.DeepWhy)))
            AddRow($"{d.Title}{StringTable.BeY()}{App.Num(d.FromM, StringTable.GetString342())}{StringTable.td()}{App.Num(d.ToM, StringTable.GetString342())}", StringTable.bjM(),
                $"{StringTable.TY()}{d.BaseType.Name}{StringTable.CVM()}{d.TrenchDepthMm}{StringTable.CVm()}{App.Num(d.DepthM, StringTable.aSK())}{StringTable.UO()}{d.DeepWhy}{StringTable.CVN()}");

        // Pairs of lines that run close in earth without sharing a trench, kept for the grouped
        // report below.
        var onAxis = new List<(KlLineRecord a, KlLineRecord b, double gap, double gap2, double lenM)>();
        // Each unordered pair once; side-by-side pairs are skipped, and for reserves only p1's
        // ReserveId is tested.
        for (var i = 0; i < plan.Lines.Count; i++)
            for (var j = i + 1; j < plan.Lines.Count; j++)
            {
                var p1 = plan.Lines[i]; var p2 = plan.Lines[j];
                if (p1.Beside.Contains(p2.Id) || p2.Beside.Contains(p1.Id) || p1.ReserveId == p2.Id)
                    continue;
                var layout1 = plan.Layout[p1.Id]; var layout2 = plan.Layout[p2.Id];
                foreach (var r in RouteGeometry.RunsNear(layout1.Points, layout2.Points, 1.0, 5.0, 1.0))
                {
                    // The midpoint of each close run picks the piece of the first line's layout;
                    // runs not laid in earth, or in a shared trench already holding p2, are
                    // ignored.
                    var mid = (r.FromM + r.ToM) / 2;
                    var p = layout1.Pieces.FirstOrDefault(x => x.FromM <= mid && mid <= x.ToM);
                    if (p is null || !LayingKinds.InEarth(p.Laying.Kind))
                        continue;
                    if (p.Shared is not null && p.Shared.Trench.Members.Contains(p2.Id))
                        continue;
                    // A run whose largest gap is below the axis tolerance is reported at once;
                    // wider runs are collected instead.
                    if (r.MaxGapM < AxisTolM)
                        AddRow($"{p1.Name}{StringTable.GetString223()}{p2.Name}", StringTable.aXr(),
                            $"{StringTable.CVn()}{App.Num(r.FromM, StringTable.GetString342())}{StringTable.td()}{App.Num(r.ToM, StringTable.GetString342())}{StringTable.qq()}{p1.Name}{StringTable.GetString223()}{App.Num(r.Length, StringTable.GetString342())}{StringTable.CVO()}");
                    else onAxis.Add((p1, p2, r.MinGapM, r.MaxGapM, r.Length));
                }
            }

        // Breadth-first search over the collected pairs as undirected links, so each connected
        // cluster gives one row.
        var seen = new HashSet<ObjectId>();
        foreach (var link in onAxis)
        {
            if (seen.Contains(link.a.Id)) continue;
            var group = new List<KlLineRecord>();
            var queue = new Queue<KlLineRecord>();
            queue.Enqueue(link.a); seen.Add(link.a.Id);
            while (queue.Count > 0)
            {
                var cur = queue.Dequeue();
                group.Add(cur);
                foreach (var x in onAxis.Where(y => y.a.Id == cur.Id || y.b.Id == cur.Id))
                {
                    var next = x.a.Id == cur.Id ? x.b : x.a;
                    if (seen.Add(next.Id)) queue.Enqueue(next);
                }
            }
            var groupIds = new HashSet<ObjectId>(group.Select(l => l.Id));
            // Every pair touching the group has both lines in it, so testing a is enough; the list
            // holds at least the starting pair, so Min and Max always have data.
            var near = onAxis.Where(x => groupIds.Contains(x.a.Id)).ToList();
            AddRow(string.Join(StringTable.GetString223(), group.Select(l => l.Name).OrderBy(n => n, NaturalComparer.Instance)),
                StringTable.CVo(),
                $"{StringTable.CVP()}{App.Num(near.Min(x => x.gap), StringTable.qB())}{StringTable.td()}{App.Num(near.Max(x => x.gap2), StringTable.qB())}{StringTable.CVp()}{near.Count}{StringTable.CVQ()}{App.Num(near.Max(x => x.lenM), StringTable.GetString342())}{StringTable.CVq()}");
        }

        try
        {
            var marks = Protocol.ReadMarks(tr, db);
            // Remarks found in the protocol marks get the marked status plus any stored text;
            // others get the default status.
            foreach (var r in Commands.BuildRemarks(db, tr, s, false, out _, true, false))
                AddRow(r.Where, marks.TryGetValue(r.Key, out var m) ? $"{StringTable.CVr()}{(m.Item1.Length > 0 ? StringTable.mV() + m.Item1 : StringTable.GetString30())}" : StringTable.CVR(),
                    r.Text);
        }
        catch (IOException) { }

        // Keeps the table from being empty when no check found anything.
        if (t.Rows.Count == 0)
            AddRow(StringTable.XD(), StringTable.bjM(), StringTable.CVS());

        // Index 2 is the status column; a note is added when any row carries this status.
        if (t.Rows.Any(r => r.Length > 2 && r[2] == StringTable.aMW()))
            t.Notes.Add($"{StringTable.CVs()}{App.Num(1, StringTable.eW())}{StringTable.CVT()}{App.Num(5, StringTable.eW())}{StringTable.CVt()}");
        return t;

        // Closes over t and k, so rows are numbered in the order the checks call it.
        void AddRow(string where, string status, string text)
        {
            k++;
            t.Rows.Add(new[] { k.ToString(), where, status, text });
        }
    }
}
