/*
 * Turns a cable-line plan into pipe runs and a pipe table. PipeRuns walks each line's laid pieces,
 * merges adjacent in-pipe pieces into runs, chooses a pipe for each run and caches the list on the
 * plan, so later calls get the same run objects. PipePlaces groups open runs by span, and
 * ReserveList derives reserve pipes from closed groups and from those places. Pipes writes rows
 * for runs and reserves, followed by per-pipe totals. PieceExtraM and PlaceJoints work from the
 * raw layout pieces, adding the profile length of closed stretches before spacing joints clear of
 * closed stretches and crossings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Returns closed-group reserves first, then open-place reserves. Passing runs and closed lets
    /// a caller reuse lists it already built, so the closed groups are not computed twice.
    /// </summary>
    public static List<ReservePipes> ReserveList(
        Transaction tr, KlPlan plan, ProjectSettings s, List<PipeRun>? runs = null, List<ClosedGroup>? closed = null)
    {
        runs ??= PipeRuns(plan);
        var list = new List<ReservePipes>();
        // Only the group's first run supplies the pipe, the length and the span. Groups with no
        // runs are skipped, because indexing Runs[0] would fail on them.
        foreach (var group in (closed ?? KlClosed.Groups(tr, plan, s)).Where(g => g.Data.Reserve > 0 && g.Runs.Any()))
            list.Add(new ReservePipes
            {
                Pipe = group.Runs[0].Choice.Pipe, Count = group.Data.Reserve,
                LengthM = group.Runs[0].PipeLengthM, FromM = group.Runs[0].FromM, ToM = group.Runs[0].ToM,
                Column = group.Title, Note = group.Title + " резерв", Closed = true,
            });
        foreach (var plu in PipePlaces(tr, plan, s, runs).Where(p => p.ReserveCount > 0))
        {
            // The reserve uses the pipe of the run that is longest by profile length, falling back
            // to plan length. The length field instead takes the largest plan length among the
            // place's runs.
            var orinoco = plu.Runs.OrderByDescending(r => r.ProfileLengthM ?? r.LengthM).First();
            list.Add(new ReservePipes
            {
                Pipe = orinoco.Choice.Pipe, Count = plu.ReserveCount, LengthM = plu.Runs.Max(r => r.LengthM),
                FromM = plu.First.FromM, ToM = plu.First.ToM, Column = PipeRunLabel(plan, plu.First), Note = "открытая трасса",
                Run = plu.Runs.OrderByDescending(r => r.ProfileLengthM ?? r.LengthM).First(),
            });
        }
        return list;
    }

    public static List<PipePlace> PipePlaces(
        Transaction tr, KlPlan plan, ProjectSettings s, List<PipeRun>? runs = null)
    {
        double mpu = s.MetersPerUnit ?? 1;
        var pc = Reference.Pipes;
        // Closed runs are excluded here because ReserveList covers them through the closed groups.
        return (runs ?? PipeRuns(plan))
            .Where(r => r.Closed == null)
            .GroupBy(r => pc != null ? FormatPipeRunSpan(tr, r, mpu) : Guid.NewGuid().ToString())
            .Select(g => new PipePlace { Runs = g.ToList() }).ToList();
    }

    public static List<PipeRun> PipeRuns(KlPlan plan)
    {
        // Returns the cached list as is. Recomputing would create new run objects, and Contains
        // checks elsewhere compare runs by reference.
        if (plan.Runs != null) return plan.Runs;
        var runs = new List<PipeRun>();
        var pc = Reference.Pipes;
        foreach (var line in plan.Lines)
            if (plan.Layout.TryGetValue(line.Id, out var lay))
            {
                var mark = Reference.Cable(line.Mark);
                PipeRun? run = null;
                foreach (var piece in lay.Pieces)
                {
                    // A piece that is not laid in pipe ends the current run, so the next in-pipe
                    // piece starts a new one.
                    if (!LayingKinds.InPipe(piece.Laying.Kind)) { run = null; continue; }
                    // A closed piece whose crossing text does not parse still gets a default
                    // crossing, which keeps it apart from open runs.
                    ClosedCrossing? closed = piece.Laying.Kind == LayingKinds.Closed
                        ? ClosedCrossing.Parse(piece.Laying.Closed) ?? new ClosedCrossing() : null;
                    // A piece merges into the current run only if it starts within SnapMergeM of
                    // the run's end and has the same closed state and the same serialized
                    // crossing. Example: with a run ending at 120.0 and a piece starting at
                    // 120.02, the run is extended when the gap is below SnapMergeM.
                    if (run != null && Math.Abs(run.ToM - piece.FromM) < SnapMergeM
                        && (run.Closed == null) == (closed == null) && run.Closed?.Serialize() == closed?.Serialize())
                    { run.ToM = piece.ToM; run.Reserve = Math.Max(run.Reserve, piece.Laying.Reserve);
                      // On a merge, the reserve becomes the larger of the two, and the transport
                      // stays the first non-empty value.
                      if (run.Transport.Length == 0) run.Transport = piece.Laying.Transport; continue; }
                    // Depth comes from the shared trench settings when the piece is in a shared
                    // trench, otherwise from the line's own settings.
                    var own = piece.Shared?.Trench.Settings ?? line.Own;
                    run = new PipeRun
                    {
                        Line = line, FromM = piece.FromM, ToM = piece.ToM, Count = line.Cables(Reference),
                        TrenchName = piece.Shared != null ? TrenchShown(plan, piece.Shared.Trench) : "",
                        Closed = closed, Reserve = piece.Laying.Reserve,
                        DepthM = (own.Custom ? own.CustomDepthMm : own.CableDepthMm) / 1000d,
                        Transport = piece.Laying.Transport,
                    };
                    // Only the requested pipe text is stored for now. The real choice is made in
                    // the second loop, once the run's full merged length is known.
                    run.Choice.Basis = piece.Laying.Pipe;
                    runs.Add(run);
                }
                foreach (var run2 in runs.Where(r => r.Line == line))
                {
                    // The basis is read before Choice is replaced below, because the new choice
                    // would otherwise lose it.
                    string stroyka = run2.Choice.Basis;
                    run2.FromCrossing = plan.Crossings.Any(c => c.Item1 == line.Id && c.Item2 >= run2.FromM - SnapMergeM && c.Item2 <= run2.ToM + SnapMergeM);
                    var trench = run2.Closed == null ? TrenchResultFor(plan, run2) : null;
                    // Open runs with a trench result filter pipes by the required SN. If there is
                    // no catalog or no match, the fallback choice carries an explanatory basis and
                    // no pipe.
                    run2.Choice = pc?.Select(mark?.VoltageKv ?? 1, mark?.Size(line.Section, line.Cores)?.DiameterMm,
                                    run2.LengthM, stroyka, run2.Closed != null, trench?.Result.SnNeed ?? 0,
                                    trench != null ? (PipeInfo p) => p.Sn : null,
                                    trench?.Result.Text ?? "") ?? new PipeChoice { Basis = "пипар нет" };
                    run2.Choice.UnderTransport = trench != null && trench.Value.Rules;
                    // Only closed runs get a profile length and pipe-end reserve.
                    if (run2.Closed != null)
                        (run2.ProfileLengthM, run2.PipeEndsM) = KlProfile.DocLength(plan, run2.Closed, run2.LengthM);
                }
            }
        // The list is cached even when it is empty, so later calls skip the rebuild.
        plan.Runs = runs;
        return runs;
    }

    /// <summary>
    /// Returns null when there is no trench source or the calculation reports errors. Rules is true
    /// only when some transport load applies.
    /// </summary>
    private static (TrenchPipeResult Result, bool Rules)? TrenchResultFor(KlPlan d, PipeRun run)
    {
        var g = Reference.GnbPipe;
        if (g == null || string.IsNullOrEmpty(g.TrenchSource)) return null;
        string stroyka = run.Transport;
        // The SN is the run's own transport load. The tuple's third item is the SN and the second
        // is a depth.
        double sn = g.Transport.FirstOrDefault(t => t.Item1 == run.Transport).Item3, depth = run.DepthM;
        if (sn <= 0) stroyka = "";
        foreach (var (id, at, rec) in d.Crossings)
        {
            // Only crossings on this line that fall within the run's span, widened by SnapMergeM
            // at each end, are considered.
            if (id != run.Line.Id || at < run.FromM - SnapMergeM || at > run.ToM + SnapMergeM) continue;
            var hit = g.TransportFor(rec.Title);
            // When the crossing title gives no match, the lookup falls back to the table name of
            // the crossing's reference variant.
            if (hit.Item1.Length == 0) hit = g.TransportFor(Reference.Crossings?.Find(rec.VariantKey)?.TableName ?? "");
            if (hit.Item1.Length == 0) continue;
            // The deepest crossing sets the depth, and the highest load sets the governing
            // transport.
            depth = Math.Max(depth, hit.Item2);
            double vlaga = g.Transport.FirstOrDefault(t => t.Item1 == hit.Item1).Item3;
            if (vlaga > sn) { sn = vlaga; stroyka = hit.Item1; }
        }
        var result = GnbPipeCalc.Trench(g, depth, stroyka, d.Compaction);
        return result.Errors.Count > 0 ? null : (result, sn > 0);
    }

    public static double ProfileExtraM(KlPlan plan, ObjectId lineId)
        => PipeRuns(plan).Where(r => r.Line.Id == lineId && r.ProfileLengthM != null).Sum(r => r.ProfileLengthM!.Value - r.LengthM);

    public static double RouteLengthM(KlPlan plan, ObjectId lineId)
        => plan.Layout[lineId].LengthM + ProfileExtraM(plan, lineId);

    /// <summary>
    /// Sums the extra profile length of the line's closed stretches. Adjacent closed pieces with
    /// the same crossing are merged first, following the same snap rule PipeRuns uses.
    /// </summary>
    private static double PieceExtraM(KlPlan plan, LineLayout lay)
    {
        double extra = 0, from = 0, to = 0;
        ClosedCrossing? cur = null;
        foreach (var piece in lay.Pieces)
        {
            // Any non-closed piece flushes the open stretch, so closed stretches separated by it
            // are measured apart.
            if (piece.Laying.Kind != LayingKinds.Closed) { Flush(); continue; }
            var should = ClosedCrossing.Parse(piece.Laying.Closed) ?? new();
            if (cur != null && Math.Abs(to - piece.FromM) < SnapMergeM && cur.Serialize() == should.Serialize())
                { to = piece.ToM; continue; }
            Flush();
            cur = should; from = piece.FromM; to = piece.ToM;
        }
        Flush();
        return extra;

        // Adds the profile length minus the plan length for the current stretch, then clears it.
        // Calling it with no stretch open is a no-op.
        void Flush()
        {
            if (cur == null) return;
            var (profileM, _) = KlProfile.DocLength(plan, cur, to - from);
            if (profileM != null) extra += profileM.Value - (to - from);
            cur = null;
        }
    }

    public static List<JointPlan> JointsOf(KlPlan plan, KlLineRecord line)
        => plan.Joints.TryGetValue(line.Id, out var j) ? j : [];

    internal static void PlaceJoints(KlPlan d, KlReference r, double? lenMaster = null)
    {
        var norms = r.Norms;
        var shift = norms.JointShiftMinM;
        List<(ObjectId Line, RoutePoint At)> placed = [];
        List<int>? lockedIdx = null;
        // Lines are handled in natural name order, so the output does not depend on dictionary
        // order.
        foreach (var lay in d.Layout.Values.OrderBy(v => v.Line.Name, NaturalComparer.Instance))
        {
            var name = lay.Line;
            var notes = d.JointNotes[name.Id] = [];
            var cable = r.Cable(name.Mark)?.Size(name.Section, name.Cores);
            double compaction = CableLinePlanner.SlackPercent(norms, name.SlackPercent);
            // The pitch is the plan length plus the extra profile length of closed stretches,
            // which is the cable length the joints must cover.
            double pitch = lay.LengthM + PieceExtraM(d, lay);
            double? master = lenMaster ?? cable?.ConstructionLengthM;
            var needed = CableLinePlanner.Joints(pitch, compaction, master, out var joints).Count;
            if (joints.Length > 0) notes.Add(joints);
            // A line that needs no joints, or has zero length, still gets an empty joint list.
            if (needed == 0 || lay.LengthM <= 0) { d.Joints[name.Id] = []; continue; }
            // Forbidden zones are the closed stretches plus each crossing on this line, widened by
            // shift on both sides.
            var bad = lay.Pieces.Where(p => p.Laying.Kind == LayingKinds.Closed).Select(p => (p.FromM, p.ToM))
                .Concat(d.Crossings.Where(c => c.Item1 == name.Id).Select(c => (c.Item2 - shift, c.Item2 + shift))).ToList();
            // Joint positions are in plan metres, and this ratio scales them to the drawn polyline
            // length for lay.At.
            var coeff = RouteGeometry.Length(lay.Points) / lay.LengthM;
            // Plan metres per construction length, less slack, shrunk when the profile adds
            // length. Example: master 500 and slack 2 give about 490.2; with LengthM 1000 and
            // pitch 1100, that becomes about 445.6 m.
            double allocCum = master!.Value / (1 + compaction / 100) * lay.LengthM / Math.Max(pitch, lay.LengthM);
            // A joint at position "to" is allowed only if its ±shift window overlaps no forbidden
            // zone.
            var list = CableLinePlanner.Place(lay.LengthM, needed, allocCum, to => !bad.Any(b => to + shift > b.Item1 && to - shift < b.Item2), ref lockedIdx);
            // The indices are 1-based, hence the i - 1.
            foreach (var i in lockedIdx!) notes.Add($"центр муфты протесто {App.Num(list[i - 1].AtM, "В")} м, шаг сдвинут на {App.Num(shift, "CМ")} м");
            foreach (var jp in list) placed.Add((name.Id, lay.At(jp.AtM * coeff)));
            d.Joints[name.Id] = list;
        }
    }

    public static DocTable Pipes(Database db, Transaction tr, ProjectSettings s)
    {
        var pc = Reference.Pipes;
        var table = new DocTable
        {
            Title = "Таблица разведки труб для прокладки кабелей",
            Head = ["№ п/п", "Трасса кабелей", "Bullying", "Стандарт трубы", "Внешний в внутренний d, мм",
                    "Длина учитываемого участка, м", "Количество труб, шт.", "Длина учитываемого трубы, м", "Throw away"],
            Widths = [12, 18, 22, 34, 24, 17, 12, 16, 30],
            Left = [1, 3, 8],
            HeaderHeight = 16,
        };
        var plan = Plan(db, tr, s);
        var runs = PipeRuns(plan);
        var closed = KlClosed.Groups(tr, plan, s);
        int i = 0;
        foreach (var r in runs)
        {
            var pipe = r.Choice.Pipe;
            var notes = new List<string>();
            // A closed run's note names the group that holds this exact run object, with the
            // group's depth when it is set.
            if (r.Closed != null
                && closed.FirstOrDefault(x => x.Runs.Contains(r)) is { } group)
                notes.Add(group.Title + (group.Data.DepthM is { } depth ? $", гледина {App.Num(depth, "CМ")}м" : ""));
            if (r.ProfileLengthM != null)
                notes.Add($"защита профиля{(r.PipeEndsM > 0 ? $", резерв в конце трубы {App.Num(r.PipeEndsM, "CМ")}м" : "")}");
            table.Rows.Add([
                $"{++i}", r.Line.Name, $"{App.Num(r.FromM, "CМ")}м\nдо {App.Num(r.ToM, "CМ")}",
                pipe?.Key ?? "трубы нет", pipe == null ? "" : $"{App.Num(pipe.OuterMm, "CМ")}-{App.Num(pipe.InnerMm, "CМ")}",
                App.Num(r.PipeLengthM, "CМ"), r.Count.ToString(App.Ru), App.Num(r.PipeLengthM * r.Count, "CМ"),
                string.Join("\n", notes.Where(n => n.Length > 0)),
            ]);
        }
        // Reserve pipes are collected so they count toward the per-pipe totals below.
        var sabs = new List<(string Key, int Count, double Len, string Std)>();
        foreach (var r in ReserveList(tr, plan, s, runs, closed))
        {
            var pipe = r.Pipe;
            table.Rows.Add([
                $"{++i}", "в резерв", $"{App.Num(r.FromM, "CМ")}м\nдо {App.Num(r.ToM, "CМ")}",
                pipe?.Key ?? "трубы нет", pipe == null ? "" : $"{App.Num(pipe.OuterMm, "CМ")}-{App.Num(pipe.InnerMm, "CМ")}",
                App.Num(r.LengthM, "CМ"), r.Count.ToString(App.Ru), App.Num(r.TotalM, "CМ"), r.Note,
            ]);
            if (pipe != null) sabs.Add((pipe.Key, r.Count, r.LengthM, pipe.Standard));
        }
        // One total row per distinct pipe key, covering keys from runs and from reserves.
        foreach (var key in runs.Where(r => r.Choice.Pipe != null).Select(r => r.Choice.Pipe!.Key)
                                .Concat(sabs.Select(r => r.Key)).Distinct())
        {
            var items = runs.Where(r => r.Choice.Pipe?.Key == key).ToList();
            var more = sabs.Where(r => r.Key == key).ToList();
            int total = items.Sum(r => r.Count) + more.Sum(r => r.Count);
            double meters = items.Sum(r => r.PipeLengthM * r.Count) + more.Sum(r => r.Count * r.Len);
            // The current row count is the index of the total row about to be added, which marks
            // it bold.
            table.Bold.Add(table.Rows.Count);
            table.Rows.Add([$"Диаметр трубы ", "", "", key, "", "", $"{total}", App.Num(meters, "CМ"),
                            items.Count > 0 ? items[0].Choice.Pipe!.Standard : more[0].Std]);
        }
        if (pc is { SealText.Length: > 0 }) table.Notes.Add($"{pc.SealText}.");
        return table;
    }
}
