/*
 * Works out the load text shown for a split item and builds the split-window row from it,
 * alongside small state holders used by split and circuit code. ComputeLoadText starts from the
 * item's own consumers, then, if the item has root nodes and its circuit has a calculation input,
 * adds the consumers of those roots and of every node below them before running the network load
 * calculation. BuildSplitWindowItem copies the item's fields and calls ComputeLoadText for the
 * Load column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public partial class Commands
{
    class JointCheckContext
    {
        public double shift;
    }

    partial class CalcSettings
    {
        public string ComputeLoadText(SplitItem item)
        {
            var own = item.Consumers.Select(e => e.Item2).ToList();
            // Walking the tree is skipped when there are no roots or no input for the circuit; in
            // that case only the directly attached consumers count.
            if (item.Roots.Count > 0 && lines.TryGetValue(item.Circuit, out var source))
            {
                var inside = new HashSet<string>(item.Roots);
                // Repeated passes until nothing new is added, so descendants at any depth are
                // found whatever order the nodes are listed in. Example: roots {A}, nodes listed
                // C(parent B) then B(parent A): pass one adds B only, pass two adds C, pass three
                // adds nothing and stops.
                bool grow = true;
                while (grow)
                {
                    grow = false;
                    // HashSet.Add returns false for a node already inside, so grow is set only by
                    // new members and the loop ends.
                    foreach (var node in source.Nodes) if (node.ParentId != null && inside.Contains(node.ParentId) && inside.Add(node.Id)) grow = true;
                }
                own.AddRange(source.Nodes.Where(n => inside.Contains(n.Id)).SelectMany(n => n.Consumers));
            }
            if (own.Count == 0) return StringTable.XD();
            // A failed calculation and a non-positive result both give the same placeholder text
            // as an empty consumer list.
            try { var kw = calc.Load(own, method).Kw; return kw > 0 ? App.Num(kw, StringTable.qB()) : StringTable.XD(); } catch { return StringTable.XD(); }
        }

        public Ui.SplitWindow.Item BuildSplitWindowItem(SplitItem item) => new Ui.SplitWindow.Item
        {
            Key = item.Key,
            Pole = item.PoleNumber,
            PoleIndex = item.PoleIndex,
            Title = item.Title,
            Load = ComputeLoadText(item),
            Circuit = item.Circuit,
            Lighting = item.Kind == SplitKind.Lighting,
        };
    }

    class ConnectedNodeSet
    {
        public HashSet<string> inside;

        public bool IsInside(CalcNode node) => inside.Contains(node.Id);
    }

    class CircuitAssignment
    {
        public int circuit;

        /// <summary>
        /// Both methods store the circuit number as invariant-culture digits, under different keys.
        /// </summary>
        public void WriteCircuitKey(Dictionary<string, string> data) => data[StringTable.CKs()] = circuit.ToString(CultureInfo.InvariantCulture);
        public void WriteCircuitAlias(Dictionary<string, string> data) => data[StringTable.alE()] = circuit.ToString(CultureInfo.InvariantCulture);
    }

    class LineSplitService
    {
        public NetworkCalculator calc;
        public Dictionary<int, CalcInput> lines;
        public List<SplitItem> items;

        public List<SplitSummary> SummarizeSplits(IReadOnlyDictionary<string, int> counts) => LineSplit.Summaries(calc, LineSplit.Apply(lines, items, counts));
        public LineSplit.Suggestion SuggestSplit() => LineSplit.Suggest(calc, lines, items);
    }

    class ConsumerRange
    {
        public int index2;
        public Consumer consumer2;

        /// <summary>
        /// A consumer count of zero or less is reported as 1.
        /// </summary>
        public (int, int, int, Consumer) MakeLoadTuple(int slot) => (index2, slot, Math.Max(1, consumer2.Count), consumer2);
    }
}
