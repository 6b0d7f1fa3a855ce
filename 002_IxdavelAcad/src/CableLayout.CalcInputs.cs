/*
 * Builds load-calculation inputs for the 0.4 kV cable-line graph and measures the load a
 * distribution board passes to the boards it feeds. CollectConsumers walks the graph downstream
 * from a board, sharing one visited set across a walk. FedLoad sums that load, and
 * LoadScopeQuestions uses FedLoad to pick boards whose load scope is empty. The BuildInputs
 * overloads, BuildInputsFor and BuildNormalInputs all end in BuildCalcInputs, which differ only in
 * the head-line filter and the normal-only flag. BuildCalcInputs builds one CalcInput per
 * scenario: normal feeds from substation inputs, loss of one input, other substation lines,
 * reserve takeover and takeover of connected lines. Each input is rooted at a substation node,
 * with AddHeadNode inserting the cable head segment before AddLineNode adds the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

/// <summary>
///   Связка графа линий КЛ 0,4 кВ с расчётом сети (<see cref="NetworkCalculator" />):
///   входы нагрузочного расчёта всех линий в нормальном и послеаварийном режимах
///   (<see cref="BuildInputs(Database, Transaction, ProjectSettings, KlPlan)" />), головной участок КЛ
///   с сечением и маркой из записи линии и нагрузка ВРУ, запитанных ниже по графу (<see cref="FedLoad" />).
/// </summary>
public static partial class CableLayout
{
    /// <summary>
    ///   Собственная нагрузка ВРУ, нагрузка запитанных от него ВРУ ниже по графу и перечень
    ///   отходящих линий; null — отходящих линий, собственных или запитанных потребителей нет.
    /// </summary>
    public static (double, double, string)? FedLoad(
        Transaction tr, KlPlan plan, ProjectSettings s, VruRecord vru)
    {
        // The context object carries the board and transaction into the line predicates used
        // below.
        var context = new FedLoadContext();
        context.vru = vru;
        context.transaction = tr;
        var feeders = plan.Lines.Where(context.StartsAtVruWithEnd).ToList();
        // A board with no outgoing lines, or with no consumers of its own, gives no comparison and
        // returns null.
        if (feeders.Count == 0 || context.vru.Consumers.Count == 0) return null;
        var calc = new NetworkCalculator(NetCalc.Reference);
        var fed = new List<Consumer>();
        // The board itself is marked as visited first, so a line that loops back to it is not
        // walked again. The set is shared by all feeders, so a board reached by two feeders is
        // counted once.
        var passed = new HashSet<ObjectId> { context.vru.Id };
        foreach (var f in feeders)
            fed.AddRange(CollectConsumers(context.transaction, plan, f.EndId,
                passed, s));
        // Feeders may exist yet reach no readable board or consumers, which also gives null.
        if (fed.Count == 0) return null;
        // Own and fed loads go through the same calculator and method, so the two kW values can be
        // compared directly.
        var ownKw = calc.Load(context.vru.Consumers, s.LoadMethod, 0).Kw;
        var fedKw = calc.Load(fed, s.LoadMethod, 0).Kw;
        // Labels of the feeders' end boards are de-duplicated before joining, so two lines to one
        // board name it once.
        var names = string.Join(StringTable.GetString223(),
            feeders.Select(context.DescribeEndVruLabel).Distinct());
        return (ownKw, fedKw, names);
    }

    /// <summary>
    ///   ВРУ без заданного объёма нагрузки, у которых собственная нагрузка не меньше нагрузки
    ///   запитанных от них ВРУ.
    /// </summary>
    public static List<(VruRecord, double, double, string)> LoadScopeQuestions(
        Transaction tr, KlPlan plan, ProjectSettings s)
    {
        var questions = new List<(VruRecord, double, double, string)>();
        // Each board that starts a line is checked once, even when several lines leave it.
        foreach (var id in plan.Lines.Select(DelegateCache.Instance.LineStartId)
                     .Where(DelegateCache.Instance.IsValidIdFourth).Distinct())
        {
            var vru = DistributionBoard.Read(tr, id);
            if (vru == null) continue;
            var scope = vru.LoadScope;
            // Only a scope that exists but is empty counts as unset; a null scope is skipped too.
            if (scope == null || scope.Length != 0) continue;
            // The 1e-6 margin makes near-equal loads count as "own not less than fed". For
            // example, own 10.0 and fed 10.0000005 gives 10.0 >= 9.9999995, so the board is
            // listed.
            if (FedLoad(tr, plan, s, vru) is { } load && load.Item1 >= load.Item2 - 1e-6)
                questions.Add((vru, load.Item1, load.Item2, load.Item3));
        }
        return questions;
    }

    /// <summary>
    /// Depth-first walk that returns the consumers of a board and, unless its load already covers
    /// them, of every board below it.
    /// </summary>
    private static List<Consumer> CollectConsumers(
        Transaction tr, KlPlan plan, ObjectId vruId, HashSet<ObjectId> passed, ProjectSettings s)
    {
        var context = new ConsumerCollectContext();
        context.vruId = vruId;
        var consumers = new List<Consumer>();
        // Add returns false for an id already in the set, which ends the walk there and keeps a
        // cycle or a second path from adding consumers twice.
        if (!passed.Add(context.vruId)) return consumers;
        var vru = DistributionBoard.Read(tr, context.vruId);
        if (vru == null) return consumers;
        consumers.AddRange(vru.Consumers);
        // When LoadCoversFed is set, the board's own consumers are taken to include the downstream
        // load, so the walk stops at this board.
        if (!vru.LoadCoversFed)
            foreach (var l in plan.Lines.Where(context.StartsAtVruId))
                consumers.AddRange(CollectConsumers(tr, plan, l.EndId, passed, s));
        // A group coefficient collapses everything gathered so far, including downstream boards,
        // into one grouped consumer. The trimmed GroupKoSource is used as its source, or a
        // fallback string when that is blank.
        if (vru.GroupKo is { } ko && consumers.Count > 0)
            return new List<Consumer>
            {
                new NetworkCalculator(NetCalc.Reference).Group(consumers, ko, VruTitle(vru),
                    vru.GroupKoSource.Trim().Length > 0 ? vru.GroupKoSource.Trim() : StringTable.ahm(),
                    s.LoadMethod),
            };
        return consumers;
    }

    /// <summary>
    /// Builds the plan from the drawing first, then builds inputs for every line.
    /// </summary>
    public static List<CalcInput> BuildInputs(Database db, Transaction tr, ProjectSettings s) =>
        BuildInputs(db, tr, s, Plan(db, tr, s));

    /// <summary>
    /// Null heads means no line filter; all scenarios, including post-emergency takeovers, are
    /// built.
    /// </summary>
    public static List<CalcInput> BuildInputs(Database db, Transaction tr, ProjectSettings s, KlPlan plan) =>
        BuildCalcInputs(db, tr, s, plan, null, false);

    /// <summary>Входы расчёта только для линий, питающих заданную линию выше по графу.</summary>
    public static List<CalcInput> BuildInputsFor(
        Database db, Transaction tr, ProjectSettings s, KlPlan plan, ObjectId lineId)
    {
        // The context keeps the plan, the target line and the upstream board set for the
        // IsUpstreamOrNull predicate.
        var context = new InputsForContext();
        context.lineId = lineId;
        context.plan = plan;
        var line = context.plan.Line(context.lineId);
        if (line == null) return new List<CalcInput>();
        // Walks from the line's start board up through every line ending at it, using an explicit
        // stack rather than recursion.
        context.upstreamIds = new HashSet<ObjectId>();
        var stack = new Stack<ObjectId>();
        if (!line.StartId.IsNull) stack.Push(line.StartId);
        while (stack.Count > 0)
        {
            var filter = new EndVruOnlyFilter();
            filter.vruId2 = stack.Pop();
            // A board already seen is skipped, which ends loops in the graph.
            if (!context.upstreamIds.Add(filter.vruId2)) continue;
            foreach (var feeder in context.plan.Lines.Where(filter.EndsAtVruOnly))
                stack.Push(feeder.StartId);
        }
        // The matching lines become the head filter, so only their scenarios are built.
        var heads = new HashSet<ObjectId>(context.plan.Lines.Where(context.IsUpstreamOrNull)
            .Select(DelegateCache.Instance.LineIdA));
        return BuildCalcInputs(db, tr, s, context.plan, heads, false);
    }

    /// <summary>
    /// Stops after the normal and plain substation-line scenarios; no reserve or connected-line
    /// takeover inputs are built.
    /// </summary>
    internal static List<CalcInput> BuildNormalInputs(
        Database db, Transaction tr, ProjectSettings s, KlPlan plan, HashSet<ObjectId> heads) =>
        BuildCalcInputs(db, tr, s, plan, heads, true);

    /// <summary>
    /// Builds scenario inputs in five passes over the plan lines. When heads is non-null, only
    /// those lines are built, except the loss-of-input pass, where no heads check is made here.
    /// </summary>
    private static List<CalcInput> BuildCalcInputs(
        Database db, Transaction tr, ProjectSettings s, KlPlan plan, HashSet<ObjectId> heads,
        bool normalOnly = false)
    {
        var context = new BuildContext();
        context.settings = s;
        context.transaction = tr;
        context.plan = plan;
        context.normalOnly = normalOnly;
        context.heads = heads;
        var inputs = new List<CalcInput>();
        // Lines collected here are skipped by the later passes, which keeps them from being built
        // a second time.
        context.byInputs = new HashSet<ObjectId>(context.plan.Lines.Where(context.IsBoundLine)
            .Select(DelegateCache.Instance.LineIdB));
        // Records the joined node names of each normal-mode input, so the loss-of-input pass can
        // tell whether the network changed.
        var normalNames = new Dictionary<ObjectId, string>();

        // Нормальный режим: линии от вводов ТП.
        foreach (var line in context.plan.Lines.Where(context.IsInputLine))
        {
            var tp = FeedChecks.Read(context.transaction, line.StartId);
            var input = context.BuildCalcInput(line, tp, StringTable.GetString30());
            input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
            // AddHeadNode runs first and returns the parent id for the line node: the cable head
            // node's id, or the substation root when the line has no head.
            AddLineNode(context.transaction, context.plan, context.settings, input, line,
                AddHeadNode(input, line, context.settings), false, false, new HashSet<ObjectId>(), null,
                new HashSet<ObjectId>());
            normalNames[line.Id] = JoinNodeNames(input);
            // When no node carries consumers, the input gets idle text explaining why.
            if (!input.Nodes.Any(DelegateCache.Instance.HasConsumers))
            {
                var vru = DistributionBoard.Read(context.transaction, line.EndId);
                if (vru != null)
                {
                    string gap;
                    // A gap sentence is used only when the board's phasing text matches one
                    // specific string and EmGap reports a gap. Otherwise the idle text lists the
                    // lines fed from the board.
                    if (DescribePhasing(context.plan, vru) == StringTable.GetString300()
                        && (gap = DistributionBoard.EmGap(vru)) != null)
                    {
                        input.IdleText = $"{StringTable.CSF()}{VruTitle(vru)}{StringTable.CSf()}" +
                                         $"{DistributionBoard.EmSentence(gap)}{StringTable.CSG()}";
                        input.IdleNote = StringTable.CSg();
                    }
                    else
                        input.IdleText = $"{StringTable.CSH()}{VruTitle(vru)}{StringTable.CSh()}" +
                                         $"{DescribeFedLines(context.plan, vru)}{StringTable.CSI()}";
                }
            }
            // Inputs are built and named for every input line, so normalNames is complete. Only
            // those passing the head filter and having a load-tagged node are returned.
            if ((context.heads == null || context.heads.Contains(line.Id))
                && input.Nodes.Any(DelegateCache.Instance.HasLoadTag))
                inputs.Add(input);
        }

        // Послеаварийный режим: отключена одна из входных линий.
        foreach (var down in context.plan.Lines.Where(context.IsNormalInput))
        {
            // For each normal input line taken out of service, the lines matched by
            // IsDownstreamInput are rebuilt with that line excluded.
            var downstream = new DownstreamContext2();
            downstream.owner5 = context;
            downstream.down = down;
            foreach (var line in context.plan.Lines.Where(downstream.IsDownstreamInput))
            {
                var tp = FeedChecks.Read(context.transaction, line.StartId);
                var input = context.BuildCalcInput(line, tp,
                    StringTable.CSi() + down.Name + StringTable.dd());
                input.PostEmergency = true;
                input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
                AddLineNode(context.transaction, context.plan, context.settings, input, line,
                    AddHeadNode(input, line, context.settings), false, false, new HashSet<ObjectId>(), null,
                    new HashSet<ObjectId> { down.Id });
                bool takesOver;
                // A line takes over when the dropped line ends at the same board or is this line's
                // reserve, unless that board is marked Split.
                if (down.EndId == line.EndId || down.Id == line.ReserveId)
                {
                    var vru = DistributionBoard.Read(context.transaction, line.EndId);
                    takesOver = !(vru != null && vru.Split);
                }
                else takesOver = false;
                // Without a takeover, the input is kept only if its node names differ from the
                // normal run. A line with no normal entry compares against null, so it counts as
                // changed.
                if ((takesOver || JoinNodeNames(input) != normalNames.GetValueOrDefault(line.Id))
                    && input.Nodes.Any(DelegateCache.Instance.HasLoadTagAlt))
                {
                    input.Notes.Add(line.Name + StringTable.CSJ() + down.Name + StringTable.CSj());
                    inputs.Add(input);
                }
            }
        }

        // Линии от ТП к ВРУ вне входов нормального режима.
        foreach (var line in context.plan.Lines)
        {
            // Covers substation-to-board lines outside the bound set, with both ends readable.
            if (context.heads != null && !context.heads.Contains(line.Id)) continue;
            if (context.byInputs.Contains(line.Id)) continue;
            var tp = FeedChecks.Read(context.transaction, line.StartId);
            if (tp == null || DistributionBoard.Read(context.transaction, line.EndId) == null) continue;
            var input = context.BuildCalcInput(line, tp, StringTable.GetString30());
            input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
            // When another line reaches the same board first, this line is described as idle. The
            // text differs depending on whether the line has a reserve.
            var first = FirstLineAtVru(context.plan, line.EndId);
            if (first != null && first.Id != line.Id)
                input.IdleText = !line.ReserveId.IsNull
                    ? StringTable.CSL() + first.Name + StringTable.CSI()
                    : StringTable.CSK() + first.Name + StringTable.CSk();
            AddLineNode(context.transaction, context.plan, context.settings, input, line,
                AddHeadNode(input, line, context.settings), false, false, new HashSet<ObjectId>(), null, null);
            if (input.Nodes.Any(DelegateCache.Instance.HasLoadTagThird))
                inputs.Add(input);
        }

        // Normal-only callers stop here, before the takeover passes.
        if (context.normalOnly) return inputs;

        // Линия берёт на себя нагрузку отключённой резервируемой линии.
        foreach (var line in context.plan.Lines)
        {
            // Needs a reserve line that resolves in the plan, plus a readable substation and board
            // at this line's ends.
            if (line.ReserveId.IsNull) continue;
            var reserve = context.plan.Line(line.ReserveId);
            if (reserve == null) continue;
            if (context.heads != null && !context.heads.Contains(line.Id)) continue;
            if (context.byInputs.Contains(line.Id)) continue;
            var tp = FeedChecks.Read(context.transaction, line.StartId);
            if (tp == null) continue;
            var vru = DistributionBoard.Read(context.transaction, line.EndId);
            if (vru == null) continue;
            var input = context.BuildCalcInput(line, tp,
                StringTable.CSi() + reserve.Name + StringTable.dd());
            input.PostEmergency = true;
            input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
            // When the reserve ends at another board, its consumers are collected as extra load.
            // This line's board is pre-marked visited so the walk does not come back into it; for
            // a shared end board, extra stays null.
            var extra = reserve.EndId != line.EndId
                ? CollectConsumers(context.transaction, context.plan, reserve.EndId,
                    new HashSet<ObjectId> { vru.Id }, context.settings)
                : null;
            // The reserve line's id is passed in the excluded set, so its branch is not drawn as
            // live.
            AddLineNode(context.transaction, context.plan, context.settings, input, line,
                AddHeadNode(input, line, context.settings), false, true, new HashSet<ObjectId> { reserve.Id },
                extra, null);
            input.Notes.Add($"{line.Name}{StringTable.CSl()}{line.Name}{StringTable.sh()}{reserve.Name}{StringTable.CSM()}");
            if (input.Nodes.Any(DelegateCache.Instance.HasLoadTagFourth))
                inputs.Add(input);
        }

        // Линия без резерва принимает нагрузку связанных с ней линий.
        foreach (var line in context.plan.Lines)
        {
            // Only lines without a reserve can take over the lines returned by FindConnectedLines;
            // a line with none is skipped.
            if (!line.ReserveId.IsNull) continue;
            if (context.heads != null && !context.heads.Contains(line.Id)) continue;
            if (context.byInputs.Contains(line.Id)) continue;
            var tp = FeedChecks.Read(context.transaction, line.StartId);
            if (tp == null) continue;
            var vru = DistributionBoard.Read(context.transaction, line.EndId);
            if (vru == null) continue;
            var connected = FindConnectedLines(context.transaction, context.plan, line);
            if (connected.Count == 0) continue;
            var names = string.Join(StringTable.GetString223(),
                connected.Select(DelegateCache.Instance.LineNameP));
            var input = context.BuildCalcInput(line, tp, StringTable.CSi() + names + StringTable.CSm());
            input.PostEmergency = true;
            input.Nodes.Add(new CalcNode { Id = StringTable.aiF(), Name = tp.Name });
            AddLineNode(context.transaction, context.plan, context.settings, input, line,
                AddHeadNode(input, line, context.settings), false, true,
                new HashSet<ObjectId>(connected.Select(DelegateCache.Instance.LineIdC)), null, null);
            // The note text is passed through Norms385.L before being stored.
            input.Notes.Add(Ixdavel.Core.Reference.Norms385.L(
                $"{line.Name}{StringTable.CSN()}{VruTitle(vru)}{StringTable.CSn()}{names}" +
                $"{StringTable.CSO()}{names}{StringTable.CSo()}"));
            if (input.Nodes.Any(DelegateCache.Instance.HasLoadTagFifth))
                inputs.Add(input);
        }

        return inputs;
    }

    /// <summary>
    /// Adds the cable head segment node under the substation root and returns its id for use as the
    /// parent of the line node.
    /// </summary>
    private static string AddHeadNode(CalcInput item, KlLineRecord line, ProjectSettings s)
    {
        // Without a head, the line node hangs directly from the root.
        if (!line.HasHead) return StringTable.aiF();
        var reference = Reference;
        var amp = reference.Ampacity;
        var alu = line.HeadText(reference);
        var feederId = StringTable.CrX() + HandleOf(line.Id);
        // Phases are 3 when ThreePhase accepts the head core count, else 1.
        var node = new CalcNode
        {
            Id = feederId, Name = StringTable.CSP() + line.Name, ParentId = StringTable.aiF(),
            LengthM = line.Meter.HeadLengthM, Section = line.HeadSection,
            Phases = Ixdavel.Core.Kl.Ampacity1kV.ThreePhase(line.HeadCores) ? 3 : 1, WireText = alu,
            Locked = true, Joint = JointKind.Kl, Tag = StringTable.CSp() + HandleOf(line.Id),
        };
        // Wire data is attached only when the mark resolves to a cable with electrical data, an
        // ampacity table exists and R20 is known for that material and section.
        var cable = reference.Cable(line.HeadMark);
        if (cable != null && cable.HasElectrical && amp != null &&
            amp.R20(cable.Material, line.HeadSection) is { } r20)
        {
            var request = new Ixdavel.Core.Kl.AmpacityRequest { Material = cable.Material, Xlpe = cable.Xlpe,
                Cores = line.HeadCores, SectionMm2 = line.HeadSection, Doc = s.AmpacityDoc,
                Laying = StringTable.agv() };
            // A single segment from 0 m to the head length, but at least 10.01 m. For example, a 4
            // m head gives 0–10.01 and a 25 m head gives 0–25.
            var ampacity = amp.Line(
                [
                    new() { FromM = 0, ToM = Math.Max(line.Meter.HeadLengthM, 10.01), Where = StringTable.CSR(),
                        Request = request },
                ], reference.Norms);
            // The worst segment's allowed current decides; with no value, the note cites its
            // NoData text or a fallback.
            var allowed = ampacity.Worst?.AllowedA;
            if (allowed != null)
            {
                var reactance = amp.ReactanceOhmPerKm;
                node.Wire = new WireData
                {
                    Section = line.HeadSection, R20 = r20,
                    R90 = amp.RAt(cable.Material, line.HeadSection, 90),
                    RDeltaU = amp.RDeltaU(cable.Material, line.HeadSection),
                    X0TwoCore = reactance, X0FourCore = reactance, AllowableA = allowed.Value,
                    AllowableSource = ampacity.Worst.Basis,
                };
                item.Notes.Add($"{line.Name}{StringTable.CSs()}{alu}{StringTable.GetString223()}" +
                               $"{App.Num(line.Meter.HeadLengthM, StringTable.eX())}{StringTable.CST()}" +
                               $"{App.Num(allowed.Value, StringTable.eX())}{StringTable.azA()}{ampacity.Worst.Basis}");
            }
            else
            {
                // Without wire data, the node keeps no Wire and its section is reset to 0.
                item.Notes.Add($"{line.Name}{StringTable.CSr()}{alu}{StringTable.CSS()}" +
                               $"{ampacity.Worst?.NoData ?? StringTable.aMW()}{StringTable.Crl()}");
                node.Section = 0;
            }
        }
        else
        {
            item.Notes.Add(line.Name + StringTable.CSQ() + alu + StringTable.CSq());
            node.Section = 0;
        }
        // The node is added in every branch, so the returned id always names an existing parent.
        item.Nodes.Add(node);
        return feederId;
    }
}
