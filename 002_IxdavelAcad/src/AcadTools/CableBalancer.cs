/*
 * Builds the model that Balance and the load methods read. Build opens a transaction and lets Load
 * collect the transformer's cables, the consumers of each non-post-emergency network input from
 * that transformer, and the boards reachable below each cable. It then aborts the transaction, so
 * the board changes Load writes while trying input combinations are not kept. Cables whose
 * downstream boards overlap are merged into chains, and boards with two inputs in a chain become
 * selectable works. The consumers of each chain cable are cached for every combination of those
 * works' inputs, and boards that cannot be chosen are listed in FixedVrus with a reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace AcadTools;

internal sealed partial class CableBalancer
{
    private bool _fixedLines1;
    private bool _fixedLines2;

    /// <summary>
    /// Load stops adding works to a chain at this count, which keeps the chain's cache to at most
    /// 2^6 = 64 combinations.
    /// </summary>
    public const int MaxWorksPerChain = 6;

    public string CableStatusText(ObjectId cable)
    {
        if (!this.Single.Contains(cable))
            return "";

        return "";
    }

    /// <summary>Время сборки модели, с.</summary>
    public double BuildSeconds { get; private set; }
    /// <summary>
    /// Number of combinations whose consumers Load computed by rewriting boards; the current
    /// combination is not counted.
    /// </summary>
    public int Builds { get; private set; }

    /// <summary>
    /// Адресаты линий на шине <paramref name="busNumber"/>, у нагрузки которых
    /// расчёт нашёл замечания.
    /// </summary>
    public System.Collections.Generic.List<string> BusLabels(
        System.Collections.Generic.IReadOnlyDictionary<ObjectId, int> bus,
        System.Collections.Generic.IReadOnlyList<int> work,
        int busNumber)
    {
        var chains = this._chains;
        var fixTargets = this._fixedTargets;
        var result = new System.Collections.Generic.List<string>();
        // An empty list is treated as problem-free without running the calculation.
        bool HasProblems(List<Consumer> list) =>
            list.Count > 0
            && this._calc.Load(list, this._s.LoadMethod, this._s.GrowthPercent).Problems.Count > 0;
        // Lines outside the chains come first, then the chain cables under the given inputs. Each
        // target appears once, and cables with no recorded target are skipped.
        foreach (var g in fixTargets)
        {
            if (g.Item1 != busNumber || !HasProblems(g.Item3))
                continue;
            if (!result.Contains(g.Item2))
                result.Add(g.Item2);
        }
        foreach (var g in chains)
        {
            foreach (var (id, consumers) in g.ByCombo[ComboKey(g.Works.Select(i => work[i]))])
            {
                if (this.BusOf(bus, id) != busNumber || !HasProblems(consumers))
                    continue;
                if (!this._target.TryGetValue(id, out var c))
                    continue;
                if (result.Contains(c))
                    continue;
                result.Add(c);
            }
        }
        return result;
    }

    public static CableBalancer Build(
        Database db,
        ProjectSettings settings,
        TpRecord tp)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var model = new CableBalancer { _s = settings };
        // The transaction is aborted even on success, which discards the board writes Load makes
        // while building its cache.
        using (var tr = db.TransactionManager.StartTransaction())
        {
            try
            {
                model.Load(db, tr, settings, tp);
            }
            finally
            {
                tr.Abort();
            }
        }
        model.BuildSeconds = sw.Elapsed.TotalSeconds;
        return model;
    }

    private static string LineTag(KlLineRecord line)
    {
        // This tag is compared with each input's LineKey and node tags to match network inputs to
        // cables.
        return "" + CableLayout.HandleOf(line.Id);
    }

    private void Load(
        Database db,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        ProjectSettings settings,
        TpRecord tp)
    {
        // Reads the record again from the drawing and falls back to the passed one if nothing is
        // read.
        this.TransformerRecord = FeedChecks.Read(tr, tp.Id) ?? tp;
        var plan = CableLayout.Plan(db, tr, settings);
        this.Cables = [..Ixdavel.Acad.EkScheme.LinesOf(plan, this.TransformerRecord).OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)];
        var source = CableLayout.HandleOf(this.TransformerRecord.Id);
        var now = new System.Collections.Generic.Dictionary<ObjectId, System.Collections.Generic.List<Consumer>>();
        // Only inputs fed from this transformer that are not post-emergency are used.
        foreach (var input in Ixdavel.Acad.NetCalc.BuildInputs(db, tr, settings).Where(i => !i.PostEmergency && i.SourceId == source))
        {
            var line = this.Cables.FirstOrDefault(c =>
                input.LineKey == LineTag(c) || input.Nodes.Any(n => n.Tag == LineTag(c)));
            var consumers = NetworkCalculator.BusConsumers(input);
            var first = _calc.Substation("", null, new[] { input }).Lines.FirstOrDefault();
            // The target is the first calculated line's target, or else the first word of the
            // input's line name. If the calculation yields no line, the whole line name is used.
            var target = first is null
                ? input.LineName
                : first.Target.Length > 0 ? first.Target : input.LineName.Split(' ')[0];
            // An input matched to a cable becomes that cable's current consumers. Any other input
            // becomes a fixed load on its bus section, with every section but 2 treated as section
            // 1.
            if (line is not null)
            {
                now[line.Id] = consumers;
                this._hasInput.Add(line.Id);
                this._target[line.Id] = target;
            }
            else
            {
                this._fixedTargets.Add((input.BusSection == 2 ? 2 : 1, target, consumers));
                if (input.BusSection == 2)
                {
                    _fixed2.AddRange(consumers);
                    _fixedLines2 = true;
                }
                else
                {
                    _fixed1.AddRange(consumers);
                    _fixedLines1 = true;
                }
            }
        }

        // Boards reachable from each cable's end; these sets are used both to group cables and to
        // find the boards of a chain.
        var down = this.Cables.ToDictionary(
            l => l.Id,
            c => Downstream(tr, plan, c.EndId));

        foreach (var c in this.Cables)
        {
            var endVru = DistributionBoard.Read(tr, c.EndId);
            // A cable whose end is not a board, or is a board with fewer than two lines, goes into
            // Single, the cables whose bus Balance may change.
            if (endVru is null || CableLayout.GetLinesAtVru(plan, endVru.Id).Count < 2)
                this.Single.Add(c.Id);

            // Every chain that shares a board with this cable is merged into the first one. For
            // example, A reaches {V1,V2} and B reaches {V3} in separate chains; C reaches {V2,V3}
            // and hits both, so B's cables move into A's chain, B's chain is removed, and C joins.
            var hits = _chains.Where(g => g.Cables.Any(o => down[o].Overlaps(down[c.Id]))).ToList();
            var chain = hits.FirstOrDefault() ?? new();
            if (hits.Count == 0)
                this._chains.Add(chain);

            foreach (var g in hits.Skip(1))
            {
                chain.Cables.AddRange(g.Cables);
                this._chains.Remove(g);
            }
            chain.Cables.Add(c.Id);
        }

        for (var ch = 0; ch < _chains.Count; ch++)
        {
            foreach (var id in _chains[ch].Cables)
                this._chainOf[id] = ch;
        }

        foreach (var chain in this._chains)
        {
            // Position in _chains, stored in each WorkItem. No chains are removed after this
            // point, so the index stays valid.
            var index = this._chains.IndexOf(chain);
            // Despite the name, this set holds the boards below the chain's cables.
            var cables = chain.Cables.SelectMany(c => down[c]).ToHashSet();
            // Consumers as found in the drawing; cables without an input get an empty list.
            var owner = chain.Cables.ToDictionary(c => c, c => now.GetValueOrDefault(c) ?? []);

            var chainWork = cables
                .Select(id => DistributionBoard.Read(tr, id))
                .Where(v => v is not null && CableLayout.GetLinesAtVru(plan, v.Id).Count >= 2)
                .OrderBy(v => DistributionBoard.Caption(v), Ixdavel.Core.Spec.NaturalComparer.Instance)
                .ToList();
            // A chain of two or more cables counts as foreign if any of its boards is fed through
            // boards by something other than this transformer.
            var used = chain.Cables.Count >= 2
                && cables.Any(id => !FedOnlyFrom(tr, plan, id, this.TransformerRecord.Id, new()));
            if (used)
                this.Foreign.Add(string.Join(", ", chain.Cables.Select(id => plan.Line(id)?.Name ?? "")));

            foreach (var v in chainWork)
            {
                // The checks run in order, so a board gets only the first reason that applies. An
                // empty reason leaves the board out of FixedVrus.
                var mode = CableLayout.DescribePhasing(plan, v) == "Ф"
                    ? "точка одного фидера — в расчёт не входит"
                    : CableLayout.GetLinesAtVru(plan, v.Id).Count > 2
                        ? "к точке подключена больше двух линий — в меню не выбирается"
                        : chain.Cables.Count < 2
                            ? "к точке подключена одна линия — выбирать нечего"
                            : used
                                ? "входит в цепь с чужой линией — сначала сделайте выбор там"
                                : "";
                if (mode.Length > 0)
                    this.FixedVrus.Add((WorkName(v), mode));
            }

            // Only boards with exactly two lines and the phasing from the string table become
            // works; a single-cable or foreign chain gets none.
            if (chain.Cables.Count >= 2 && !used)
            {
                foreach (var id in chainWork.Select(v => v.Id))
                {
                    var v2 = DistributionBoard.Read(tr, id);
                    if (v2 is null || CableLayout.GetLinesAtVru(plan, id).Count != 2)
                        continue;
                    if (CableLayout.DescribePhasing(plan, v2) != StringTable.GetString65())
                        continue;
                    if (chain.Works.Count >= MaxWorksPerChain)
                    {
                        this.FixedVrus.Add((WorkName(v2), $"цепь длиннее {MaxWorksPerChain} фидеров — дерево выбора не строится"));
                        continue;
                    }
                    var kl = CableLayout.GetLinesAtVru(plan, id);
                    var work = new WorkItem
                    {
                        VruId = id,
                        Name = DistributionBoard.Caption(v2) is { Length: > 0 } c ? c : "без номера",
                        Chain = index,
                        OrigMode = v2.InputMode,
                        OrigWork = v2.WorkInput,
                        Current = CableLayout.HasInputLines(plan, v2) && v2.WorkInput is 1 or 2 ? v2.WorkInput : 1
                    };
                    // Line slots 1 and 2 fill Inputs[0] and Inputs[1]; other slots are ignored.
                    foreach (var k in kl)
                    {
                        var slot = CableLayout.GetLineSlot(plan, k);
                        if (slot is 1 or 2)
                            work.Inputs[slot - 1] = k.Name;
                    }
                    if (work.Inputs[0].Length == 0 || work.Inputs[1].Length == 0)
                    {
                        this.FixedVrus.Add((work.Name, "к измерительной точке не подключены обе линии"));
                        continue;
                    }
                    // chain.Works holds indexes into Works, so the work arrays passed to Balance
                    // use the same numbering.
                    chain.Works.Add(this.Works.Count);
                    this.Works.Add(work);
                }
            }

            // Расчёты каждой комбинации помнятся: выбор обратно возвращается часто.
            chain.ByCombo[ComboKey(chain.Works.Select(i => this.Works[i].Current))] = owner;

            // Chains without works have only the current cache entry, stored under the empty key.
            if (chain.Works.Count == 0)
                continue;

            var cableSet = new System.Collections.Generic.HashSet<ObjectId>(chain.Cables);
            var n = chain.Works.Count;
            // Every combination except the current one is computed. For example, with n=3, mask 6
            // gives the inputs [1,2,2] and the key "122".
            for (var mask = 0; mask < (1 << n); mask++)
            {
                var bus = chain.Works.Select((_, i) => (mask >> i & 1) + 1).ToArray();
                var key = ComboKey(bus);
                if (chain.ByCombo.ContainsKey(key))
                    continue;

                for (var i = 0; i < n; i++)
                {
                    var w = this.Works[chain.Works[i]];
                    var v2 = DistributionBoard.Read(tr, w.VruId);
                    // When the combination uses a board's current choice, the board gets its
                    // original mode and input back. Any other choice sets the input and, if no
                    // mode is set, the mode from the string table. All n boards are written each
                    // time, so nothing from the previous mask remains.
                    if (bus[i] == w.Current)
                    {
                        v2.InputMode = w.OrigMode;
                        v2.WorkInput = w.OrigWork;
                    }
                    else
                    {
                        if (v2.InputMode.Length == 0)
                            v2.InputMode = StringTable.GetString65();
                        v2.WorkInput = bus[i];
                    }
                    DistributionBoard.Write(db, tr, v2, settings);
                }
                // Cables that no input matches keep an empty list.
                var o = chain.Cables.ToDictionary(c => c, c => new System.Collections.Generic.List<Consumer>());
                // Only the inputs over this chain's cables are rebuilt, from the boards as they
                // were just written.
                foreach (var input in CableLayout.BuildNormalInputs(db, tr, settings, plan, cableSet))
                {
                    var line = this.Cables.FirstOrDefault(c =>
                        cableSet.Contains(c.Id) && input.Nodes.Any(node => node.Tag == LineTag(c)));
                    if (line is not null)
                        o[line.Id] = NetworkCalculator.BusConsumers(input);
                }
                chain.ByCombo[key] = o;
                this.Builds++;
            }
        }
    }

    private static string ComboKey(System.Collections.Generic.IEnumerable<int> choices)
    {
        // Anything other than 2 is written as '1', so [2,1,3] gives "211". The order follows
        // chain.Works.
        return string.Concat(choices.Select(v => v == 2 ? '2' : '1'));
    }

    /// <summary>
    /// ВРУ, достижимые от точки вниз по линиям, включая её саму.
    /// </summary>
    private static System.Collections.Generic.HashSet<ObjectId> Downstream(
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        KlPlan plan,
        ObjectId start)
    {
        // Depth-first walk along lines from their start to their end. Points that are not boards
        // are neither recorded nor walked past, and a null start yields an empty set.
        var seen = new System.Collections.Generic.HashSet<ObjectId>();
        var stack = new System.Collections.Generic.Stack<ObjectId>();
        if (!start.IsNull)
            stack.Push(start);
        while (stack.Count > 0)
        {
            var id = stack.Pop();
            if (seen.Contains(id) || DistributionBoard.Read(tr, id) is null)
                continue;
            seen.Add(id);
            foreach (var k in plan.Lines.Where(l => l.StartId == id))
                stack.Push(k.EndId);
        }
        return seen;
    }

    /// <summary>
    /// Питается ли точка только от <paramref name="source"/> через другие ВРУ.
    /// </summary>
    private static bool FedOnlyFrom(
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        KlPlan plan,
        ObjectId vru,
        ObjectId source,
        System.Collections.Generic.HashSet<ObjectId> visited)
    {
        // A board that was already visited counts as fed only from the source, so cycles end
        // without failing.
        if (!visited.Add(vru))
            return true;
        foreach (var l in CableLayout.GetLinesAtVru(plan, vru))
        {
            // Lines that start at the source are accepted. Any other line must start at a board
            // that is itself fed only from the source.
            if (l.StartId is var st && st == source)
                continue;
            if (DistributionBoard.Read(tr, l.StartId) is null)
                return false;
            if (!FedOnlyFrom(tr, plan, l.StartId, source, visited))
                return false;
        }
        return true;
    }

    public TpRecord TransformerRecord { get; private set; } = new();
    public System.Collections.Generic.List<KlLineRecord> Cables { get; private set; } = [];
    public System.Collections.Generic.List<WorkItem> Works { get; } = [];

    /// <summary>
    /// Cables whose end is not a board with two or more lines; Balance may move these between
    /// buses.
    /// </summary>
    public System.Collections.Generic.HashSet<ObjectId> Single { get; } = [];

    /// <summary>
    /// Names of chains left out of selection because one of their boards has another feed.
    /// </summary>
    public System.Collections.Generic.List<string> Foreign { get; } = [];

    /// <summary>Точки, выбор которым не выполняется в этом расчёте.</summary>
    public System.Collections.Generic.List<(string Vru, string Reason)> FixedVrus { get; } = [];

    /// <summary>
    /// Chains of cables that share downstream boards, each with its own works and consumer cache.
    /// </summary>
    private readonly System.Collections.Generic.List<CableChain> _chains = [];
    private readonly System.Collections.Generic.Dictionary<ObjectId, int> _chainOf = [];
    /// <summary>
    /// Consumers of lines matched to no cable, split by bus section. _fixedLines1 and _fixedLines2
    /// record whether such lines exist at all.
    /// </summary>
    private readonly System.Collections.Generic.List<Consumer> _fixed1 = [];
    private readonly System.Collections.Generic.List<Consumer> _fixed2 = [];
    /// <summary>
    /// Cables that had a network input in the drawing; these mark a bus as having lines.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<ObjectId> _hasInput = [];
    private readonly System.Collections.Generic.Dictionary<ObjectId, string> _target = [];
    /// <summary>
    /// Bus, target and consumers of each line outside the chains, used by BusLabels.
    /// </summary>
    private readonly System.Collections.Generic.List<(int Bus, string Target, List<Consumer> Consumers)> _fixedTargets = [];
    private ProjectSettings _s = new();
    private readonly NetworkCalculator _calc = new(NetCalc.Reference);

    internal static string WorkName(VruRecord vru)
    {
        var caption = DistributionBoard.Caption(vru);
        if (caption == null || caption.Length <= 0)
            return "без номера";
        return caption;
    }

    /// <summary>
    /// A board with two inputs whose working input can be chosen.
    /// </summary>
    public sealed class WorkItem
    {
        public ObjectId VruId;
        internal int Chain;
        /// <summary>
        /// OrigWork and OrigMode hold the drawing's values, which are restored when a combination
        /// uses the current choice.
        /// </summary>
        internal int OrigWork;
        public string Name = "";
        public string[] Inputs = ["", ""];
        public int Current = 1;
        internal string OrigMode = "";
    }

    /// <summary>
    /// ByCombo maps a key made from the works' inputs, in chain.Works order, to each cable's
    /// consumers under those inputs.
    /// </summary>
    private sealed class CableChain
    {
        public readonly System.Collections.Generic.List<ObjectId> Cables = [];
        public readonly System.Collections.Generic.List<int> Works = [];
        public readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<ObjectId, System.Collections.Generic.List<Consumer>>> ByCombo =
            new(StringComparer.Ordinal);
    }
}
