using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.En;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public sealed partial class EnNetCalc
{
    /// <summary>Where a line of the lighting network takes its supply.</summary>
    public enum SourceKind
    {
        /// <summary>The line starts at no supply point and at no pole.</summary>
        None,
        /// <summary>The line starts at a supply point of the network (board, cabinet, substation).</summary>
        Ep,
        /// <summary>The line branches off a pole of another lighting line.</summary>
        En,
    }

    /// <summary>Id of the root line.</summary>
    public ObjectId RootId => Root?.Id ?? ObjectId.Null;

    /// <summary>Supply of the root line.</summary>
    public SourceKind Kind;
}

public sealed partial class EnLineCalc
{
    /// <summary>Id of the line.</summary>
    public ObjectId Id => Line?.Id ?? ObjectId.Null;

    /// <summary>Supply of this line: Ep for a root line at a supply point, En for a branch.</summary>
    public EnNetCalc.SourceKind Kind;

    /// <summary>Last pole of the line.</summary>
    public EnPoleRecord ToPole;
}

/// <summary>
/// Street-lighting network calculation: every root line (a lighting line that does not branch off
/// a pole) with its branches is turned into nodes at its poles and run through the core's
/// <see cref="LightingNetCalc"/>, with the supply's fault current taken from the given supply.
/// </summary>
public static class EnCalc
{
    /// <summary>Name of the lighting network calculation document.</summary>
    public const string DocName = "Расчёт сети наружного освещения";

    /// <summary>Fault current of the source assumed when the supply gives none, A.</summary>
    private const double DefaultSupplyIkA = 1000.0;

    /// <summary>The networks of all root lighting lines, calculated.</summary>
    public static List<EnNetCalc> Calculate(Database db, Transaction tr, ProjectSettings s,
        Func<ObjectId, (double? IkA, string Source)> supply = null)
    {
        var lines = PoleLayout.AllLines(db, tr);
        var poles = PoleLayout.AllPoles(db, tr);
        var result = new List<EnNetCalc>();
        foreach (var root in lines.Where(l => !IsBranch(l, poles)))
            result.Add(CalculateNet(tr, root, lines, poles, s, supply));
        return result;
    }

    /// <summary>A line whose start pole is a pole of the drawing.</summary>
    private static bool IsBranch(KlLineRecord line, List<EnPoleRecord> poles)
    {
        var from = PoleLayout.Data(line).FromPole;
        return from.Length > 0 && poles.Any(p => CableLayout.HandleOf(p.Id) == from);
    }

    private static EnNetCalc CalculateNet(Transaction tr, KlLineRecord root, List<KlLineRecord> lines,
        List<EnPoleRecord> poles, ProjectSettings s, Func<ObjectId, (double? IkA, string Source)> supply)
    {
        var net = new EnNetCalc
        {
            Root = root,
            Kind = root.StartId.IsNull ? EnNetCalc.SourceKind.None : EnNetCalc.SourceKind.Ep,
            LimitPercent = PoleLayout.DeltaUMax(root),
            LimitSource = PoleLayout.Data(root).DeltaUMax != null ? root.Name : "",
            SupplyName = PoleLayout.StartText(tr, root, PoleLayout.Data(root)),
        };
        double uPhaseV = NetCalc.Reference.UPhaseKv * 1000.0;
        var (ik, source) = supply != null ? supply(root.Id) : (null, "");
        net.SupplyIk1A = ik;
        net.SupplyIkSource = source ?? "";
        double zSource = uPhaseV / (ik is double a && a > 0 ? a : DefaultSupplyIkA);

        var auto = ComputeAutoPhases(tr, root, lines, poles, s);
        foreach (var pair in auto) net.AutoPhases[pair.Key] = pair.Value;

        var rf = CableLayout.Reference;
        var amp = rf.Ampacity;
        string feeder = "src:" + CableLayout.HandleOf(root.Id);
        net.NodesForDiag.Add(new EnNode { Id = feeder, Name = net.SupplyName });

        // Lines in walking order: the root, then each branch after the line it leaves.
        var seen = new HashSet<ObjectId>();
        var order = new List<(KlLineRecord Line, EnPoleRecord From, int Depth)>();
        void walk(KlLineRecord line, EnPoleRecord from, int depth)
        {
            if (!seen.Add(line.Id)) return;
            order.Add((line, from, depth));
            foreach (var (p, _) in PoleLayout.PolesOn(tr, line, poles, s))
            {
                var h = CableLayout.HandleOf(p.Id);
                foreach (var branch in lines.Where(l => l.Id != line.Id && PoleLayout.Data(l).FromPole == h))
                    walk(branch, p, depth + 1);
            }
        }
        walk(root, null, 0);

        var rowNode = new List<(EnCalcRow Row, EnLineCalc Line, string ParentId)>();
        foreach (var (line, from, depth) in order)
        {
            var data = PoleLayout.Data(line);
            var lc = new EnLineCalc
            {
                Line = line,
                FromPole = from,
                Depth = depth,
                Kind = from != null ? EnNetCalc.SourceKind.En : net.Kind,
            };
            net.Lines.Add(lc);
            var cable = rf.Cable(line.Mark);
            if (cable == null || amp == null) net.Problems.Add(line.Name + ": нет данных кабеля " + line.Mark);
            var segments = PoleLayout.Segments(tr, line, poles, s);
            var onLine = PoleLayout.PolesOn(tr, line, poles, s);
            lc.ToPole = onLine.Count > 0 ? onLine[^1].Pole : null;
            string parent = from != null ? CableLayout.HandleOf(from.Id) : feeder;
            // A pole standing at the very start of the line is a node of its own, reached with
            // no length.
            if (segments.Count > 0 && segments[0].From is { } first)
                segments.Insert(0, new PoleLayout.Segment
                {
                    Line = line, To = first, FromText = segments[0].FromText, ToText = segments[0].FromText,
                    FromM = segments[0].FromM, ToM = segments[0].FromM, Section = line.Section,
                });
            foreach (var seg in segments)
            {
                var pole = seg.To;
                string id = CableLayout.HandleOf(pole.Id);
                bool isAuto = pole.Phase.Length == 0 && auto.ContainsKey(pole.Id);
                string phase = pole.Phase.Length > 0 ? pole.Phase
                    : isAuto ? auto[pole.Id]
                    : data.ThreePhase ? "" : data.Phase;
                int k = Math.Max(0, Array.IndexOf(LightingNetCalc.Phases, phase));
                var node = new EnNode
                {
                    Id = id,
                    Name = pole.Number,
                    ParentId = parent,
                    LengthM = seg.CableM,
                    CosPhi = pole.CosPhi > 0 ? pole.CosPhi : 1,
                };
                node.PowerW[k] = Math.Max(0, pole.PowerW);
                if (cable != null && amp != null)
                {
                    node.RPhase = amp.RAt(cable.Material, seg.Section, s.DeltaUTempC) ?? 0;
                    node.RPhaseSc = amp.RAt(cable.Material, seg.Section, s.ShortCircuitTempC) ?? 0;
                    int neutral = line.NeutralSection(rf) ?? seg.Section;
                    node.RNeutral = amp.RAt(cable.Material, neutral, s.DeltaUTempC) ?? 0;
                    node.RNeutralSc = amp.RAt(cable.Material, neutral, s.ShortCircuitTempC) ?? 0;
                    node.X = amp.ReactanceOhmPerKm;
                }
                net.NodesForDiag.Add(node);
                var row = new EnCalcRow
                {
                    Line = line, Seg = seg, Pole = pole, NodeId = id,
                    Phase = LightingNetCalc.Phases[k], LoadW = node.PowerW[k], PhaseAuto = isAuto,
                };
                lc.Rows.Add(row);
                rowNode.Add((row, lc, parent));
                net.PhaseLamps[k] += pole.Lamps;
                parent = id;
            }
        }

        var raw = LightingNetCalc.Calculate(net.NodesForDiag, uPhaseV, zSource);
        net.Raw = raw;
        net.Problems.AddRange(raw.Problems);
        for (int k = 0; k < 3; k++) net.PhaseW[k] = raw.PhaseW[k];
        foreach (var (row, lc, parentId) in rowNode)
        {
            if (!raw.Nodes.TryGetValue(row.NodeId, out var r)) continue;
            int k = Array.IndexOf(LightingNetCalc.Phases, row.Phase);
            row.CurrentA = r.CurrentA[k];
            row.DeltaUFromStartPercent = r.DeltaUPercent[k];
            double before = raw.Nodes.TryGetValue(parentId, out var p) ? p.DeltaUPercent[k] : 0;
            row.DeltaUSegPercent = row.DeltaUFromStartPercent - before;
            row.Ik1A = r.Ik1A;
            if (lc.Rows[0] == row) lc.StartDeltaUPercent = before;
        }
        foreach (var lc in net.Lines)
            lc.EndIk1A = lc.Rows.Count > 0 ? lc.Rows[^1].Ik1A : null;

        if (net.WorstRow is { } worst)
            net.Checks.Add(new CheckLine
            {
                Name = "Потеря напряжения в сети освещения",
                Value = App.Num(worst.DeltaUFromStartPercent, "0.00") + "%",
                Limit = App.Num(net.LimitPercent, "0.##") + "%",
                Status = worst.DeltaUFromStartPercent <= net.LimitPercent ? CheckStatus.Ok : CheckStatus.Fail,
                Source = net.LimitSource,
                ToTag = worst.Pole.Number,
            });
        return net;
    }

    /// <summary>
    /// Phases the rotation gives to the poles of a root line and its branches that have no phase
    /// stored; poles with a stored phase keep it and count as fixed. Nothing is written.
    /// </summary>
    public static Dictionary<ObjectId, string> ComputeAutoPhases(Transaction tr, KlLineRecord root,
        List<KlLineRecord> lines, List<EnPoleRecord> poles, ProjectSettings s)
    {
        var data = PoleLayout.Data(root);
        var walked = PoleLayout.Walk(tr, root, lines, poles, s);
        var nodes = walked.Select(p => new PhaseNode
        {
            Id = CableLayout.HandleOf(p.Id),
            PowerW = p.PowerW > 0 ? p.PowerW : 1,
            Locked = p.Phase,
        }).ToList();
        PhaseRotation.Assign(nodes, data.ThreePhase, data.Phase);
        var result = new Dictionary<ObjectId, string>();
        for (int i = 0; i < walked.Count; i++)
            if (walked[i].Phase.Length == 0 && nodes[i].Phase.Length > 0)
                result[walked[i].Id] = nodes[i].Phase;
        return result;
    }

    /// <summary>
    /// Supply of a root line from the last network calculation: a line starting at a substation
    /// takes the fault current of its transformer, one starting at a board that of the cable
    /// feeding the board.
    /// </summary>
    public static Func<ObjectId, (double? IkA, string Source)> SupplyFromLast(Transaction tr) => lineId =>
    {
        var line = CableLayout.ReadLine(tr, lineId);
        if (line == null || line.StartId.IsNull) return (null, "");
        var tp = FeedChecks.All(lineId.Database, tr).FirstOrDefault(t => t.Id == line.StartId);
        if (tp != null)
        {
            double? zt = new NetworkCalculator(NetCalc.Reference).TransformerZt3(tp.TransformerOf(line.Bus));
            return zt is double z && z > 0 ? (NetCalc.Reference.UPhaseKv * 1000.0 / z, tp.Name) : (null, tp.Name);
        }
        return NetCalc.Last.TryGetValue(line.StartId.Handle.ToString(), out var last)
            ? (last.Segment.Ik1A, last.LineName)
            : (null, "");
    };

    /// <summary>Runs the cable network calculation so that boards feeding lighting lines have their results.</summary>
    public static void SupplyFromKl(Database db, Transaction tr, ProjectSettings s) => NetCalc.CalculateAll(db, tr, s);

    /// <summary>
    /// The lighting load a board feeds: one consumer per root lighting line starting at it, with
    /// the installed power of the poles of the line and its branches.
    /// </summary>
    public static List<Consumer> SupplyLoads(Transaction tr, KlPlan plan, ProjectSettings s, ObjectId boardId, out string note)
    {
        note = "";
        var result = new List<Consumer>();
        var db = plan.Db;
        var lines = PoleLayout.AllLines(db, tr);
        var poles = PoleLayout.AllPoles(db, tr);
        foreach (var root in lines.Where(l => l.StartId == boardId && !IsBranch(l, poles)))
        {
            var walked = PoleLayout.Walk(tr, root, lines, poles, s);
            double w = walked.Sum(p => Math.Max(0, p.PowerW));
            if (w <= 0) continue;
            // The power factor is the load-weighted mean of the poles'.
            double cos = walked.Sum(p => Math.Max(0, p.PowerW) * (p.CosPhi > 0 ? p.CosPhi : 1)) / w;
            result.Add(new Consumer
            {
                Kind = ConsumerKind.Lighting,
                Name = root.Name,
                Phases = PoleLayout.Data(root).ThreePhase ? 3 : 1,
                PowerKw = w / 1000.0,
                CosPhi = cos,
                Source = DocName,
            });
        }
        if (result.Count > 0)
            note = "Нагрузка наружного освещения (" + string.Join(", ", result.Select(c => c.Name)) + ") учтена по опорам линий освещения.";
        return result;
    }

    /// <summary>The network as a calculation result: one segment per row, its checks and problems.</summary>
    public static CalcResult ToResult(EnNetCalc net)
    {
        var r = new CalcResult
        {
            LineName = net.Root?.Name ?? "",
            LineKey = net.Root != null ? CableLayout.HandleOf(net.Root.Id) : "",
            SourceId = net.Root != null && !net.Root.StartId.IsNull ? net.Root.StartId.Handle.ToString() : "",
        };
        var rf = CableLayout.Reference;
        foreach (var lc in net.Lines)
            foreach (var row in lc.Rows)
                r.Segments.Add(new SegmentResult
                {
                    FromName = row.Seg.FromText,
                    ToName = row.Seg.ToText,
                    ToId = row.NodeId,
                    ToTag = row.Pole.Number,
                    Phases = 1,
                    LengthM = row.Seg.CableM,
                    Section = row.Seg.Section,
                    CurrentA = row.CurrentA,
                    WireText = lc.Line.CableOne(rf),
                    DeltaUPercent = row.DeltaUSegPercent,
                    DeltaUFromSourcePercent = row.DeltaUFromStartPercent,
                    DistanceM = row.Seg.ToM,
                    Ik1A = row.Ik1A,
                });
        r.Checks.AddRange(net.Checks);
        r.Problems.AddRange(net.Problems);
        return r;
    }
}
