/*
 * Tests for dividing the load of one line over several circuits. LineSplit.Suggest tries each cut
 * pole with a NetworkCalculator and returns boundaries, an assignment and loss summaries.
 * LineSplit.Apply moves items into copies of the circuit inputs and refuses circuits that lack the
 * item's pole. Calc gives the small reference both use. Line builds one circuit per call. Items
 * builds one movable item per service of circuit 1, plus one item holding all the lamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Split of a multi-circuit line's load over its circuits: suggestion, moving items, errors.</summary>
    public class LineSplitTests
    {
        static NetworkCalculator Calc()
        {
            // Every section gets R20 = 30/s and allowable current 4·s. For example, 50 mm² gets
            // 0.6 and 200 A. The loss limit is 5%.
            var r = new CalcReference { VoltageLossLimitPercent = 5, DefaultCosPhi = 0.9, ProtectionMultiple = 3, ProtectionSource = "PUE" };
            foreach (var s in new[] { 16, 25, 35, 50, 70 })
                r.Wires[s] = new WireData { Section = s, R20 = 30.0 / s, X0FourCore = 0.07, X0TwoCore = 0.08, AllowableA = 4 * s };
            r.ParticipationTable[("", "")] = 0.6;
            return new NetworkCalculator(r);
        }

        /// <summary>
        /// Circuit <paramref name="line"/> on poles p1..p<paramref name="poles"/> (100 m spans, 50 mm²); circuit 1 also
        /// carries a 1 m service at each pole with 10, 10 and 30 kW and a lamp on every pole.
        /// </summary>
        static CalcInput Line(int line, int poles = 3)
        {
            var input = new CalcInput
            {
                LineName = "L" + line, Method = LoadMethodMessages.MethodP30,
                Transformer = new TransformerInfo { Type = "ТМГ-250", SnKva = 250, U2Kv = 0.4, UkPercent = 4.5 },
            };
            input.Nodes.Add(new CalcNode { Id = "bus", Name = "ТП" });
            for (int i = 1; i <= poles; i++)
            {
                // Each pole hangs from the previous one, and pole 1 hangs from the bus, so the
                // poles form one 300 m chain.
                input.Nodes.Add(new CalcNode { Id = "p" + i, ParentId = i == 1 ? "bus" : "p" + (i - 1), Name = i.ToString(), LengthM = 100, Section = 50 });
                // Only circuit 1 carries consumers. Other circuits are bare chains with the same
                // pole ids, which is what lets Apply hang a moved service under the same pole id
                // on another circuit.
                if (line != 1) continue;
                input.Nodes.Last().Consumers.Add(new Consumer { Kind = ConsumerKind.Lighting, Count = 1, PowerKw = 0.1, CosPhi = 0.9 });
                var service = new CalcNode { Id = "s" + i, ParentId = "p" + i, Name = "ввод", LengthM = 1, Section = 50, IsService = true };
                // Pole 3's service carries 30 kW and the others 10 kW. This uneven load is what
                // makes the choice of cut matter.
                service.Consumers.Add(new Consumer { Kind = ConsumerKind.Public, Name = "P" + i, PowerKw = i == 3 ? 30 : 10, CosPhi = 0.9, Phases = 3 });
                input.Nodes.Add(service);
            }
            return input;
        }

        static List<SplitItem> Items(CalcInput first)
        {
            var items = Enumerable.Range(1, 3).Select(i =>
            {
                // Each item is rooted at the service node of its pole. PoleIndex orders the items
                // along the line, and all of them start on circuit 1.
                var item = new SplitItem { Key = "b" + i, Kind = SplitKind.Unmanaged, PoleId = "p" + i, PoleNumber = i.ToString(), PoleIndex = i, Circuit = 1 };
                item.Roots.Add("s" + i);
                return item;
            }).ToList();
            // PoleIndex -1 marks an item tied to no pole. Its consumers are pairs of node id and
            // consumer, taken from every pole that has a lamp.
            var lamps = new SplitItem { Key = "lamps", Kind = SplitKind.Lighting, PoleIndex = -1, Circuit = 1 };
            foreach (var n in first.Nodes.Where(n => n.Consumers.Any(c => c.Kind == ConsumerKind.Lighting)))
                lamps.Consumers.Add((n.Id, n.Consumers[0]));
            items.Add(lamps);
            return items;
        }

        [Theory]
        // 10 + 10 kW on one circuit and 30 kW on the other is the least worst loss; circuit 1 comes first among equals.
        [InlineData(null, 3, 2)]
        // Circuit 2 failing its loss limit with the 30 kW, or not reaching pole 3, gets poles 1-2 instead.
        [InlineData(2.0, 3, 1)]
        [InlineData(null, 2, 1)]
        public void Suggestion_cuts_after_the_pole_giving_the_least_worst_loss_with_no_failed_check(double? limit2, int poles2, int farLine)
        {
            var lines = new Dictionary<int, CalcInput> { [1] = Line(1), [2] = Line(2, poles2) };
            lines[2].LossLimitPercent = limit2;
            var items = Items(lines[1]);

            var s = LineSplit.Suggest(Calc(), lines, items);

            // The expected assignment is 3 - farLine for the first two services, farLine for the
            // third service, and 1 for the lamps. With farLine 2: b1 and b2 stay on circuit 1 and
            // b3 goes to circuit 2. With farLine 1 it is the other way round.
            Assert.Equal(new[] { (farLine, "2") }, s.Boundaries);
            Assert.Equal(new[] { 3 - farLine, 3 - farLine, farLine, 1 }, items.Select(i => s.Assignment[i.Key]));
            Assert.Equal(s.Summaries.Max(x => x.MaxLossPercent), s.WorstLossPercent);
            Assert.DoesNotContain(s.Summaries, x => x.Result.Checks.Any(c => c.Status == CheckStatus.Fail));
        }

        [Fact]
        public void Apply_moves_branches_and_lamps_to_the_assigned_circuit_and_leaves_the_input_alone()
        {
            var lines = new Dictionary<int, CalcInput> { [1] = Line(1), [2] = Line(2) };
            var items = Items(lines[1]);

            // Only b3 and the lamps get a new circuit; b1 and b2 keep circuit 1. The last two
            // asserts show lines[1] still has all three services and lamps, so Apply works on
            // copies.
            var moved = LineSplit.Apply(lines, items, new Dictionary<string, int> { ["b3"] = 2, ["lamps"] = 2 });

            Assert.Equal(new[] { "s1", "s2" }, moved[1].Nodes.Where(n => n.IsService).Select(n => n.Id));
            Assert.Equal("p3", moved[2].Nodes.Single(n => n.Id == "s3").ParentId);
            Assert.DoesNotContain(moved[1].Nodes, n => n.Consumers.Any(c => c.Kind == ConsumerKind.Lighting));
            Assert.Equal(3, moved[2].Nodes.Count(n => n.Consumers.Any(c => c.Kind == ConsumerKind.Lighting)));
            Assert.Equal(3, lines[1].Nodes.Count(n => n.IsService));
            Assert.Equal(3, lines[1].Nodes.Count(n => n.Consumers.Any(c => c.Kind == ConsumerKind.Lighting)));
        }

        [Theory]
        // Moving to a circuit that does not exist, or whose poles stop before pole 3.
        [InlineData(3, 3)]
        [InlineData(2, 2)]
        public void Apply_refuses_a_circuit_the_pole_does_not_carry(int to, int poles2)
        {
            var lines = new Dictionary<int, CalcInput> { [1] = Line(1), [2] = Line(2, poles2) };
            // Circuit 3 does not exist. A two-pole circuit 2 has no p3 for b3's service. Both
            // raise InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => LineSplit.Apply(lines, Items(lines[1]), new Dictionary<string, int> { ["b3"] = to }));
        }

        [Fact]
        public void No_suggestion_for_a_single_circuit_or_with_only_whole_line_items()
        {
            var one = new Dictionary<int, CalcInput> { [1] = Line(1) };
            Assert.Null(LineSplit.Suggest(Calc(), one, Items(one[1])));
            var two = new Dictionary<int, CalcInput> { [1] = Line(1), [2] = Line(2) };
            // Keeping only items with a negative PoleIndex leaves nothing that can be cut, so
            // Suggest returns null, as it does for one circuit.
            Assert.Null(LineSplit.Suggest(Calc(), two, Items(two[1]).Where(i => i.PoleIndex < 0).ToList()));
        }
    }
}
