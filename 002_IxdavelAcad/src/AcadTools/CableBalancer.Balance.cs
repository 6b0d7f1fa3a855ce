/*
 * Searches for the cable bus assignments and the board working inputs that best even out the loads
 * of the two transformer buses. Balance turns each chain into a group of options, one for each
 * combination of its unlocked choices. It reads each option's consumers from the per-combination
 * cache that Load filled. It then passes the groups to BusBalance.Solve with a scorer built from
 * BusLoads and ImbalancePercent. The picked option indexes are mapped back to bus and input values
 * through a parallel store. CountCombinations gives the size of the same search space without
 * building it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace AcadTools;

internal sealed partial class CableBalancer
{
    /// <summary>Итог подбора шин кабелей и рабочих вводов ВРУ.</summary>
    public sealed class BalanceOutcome
    {
        public long Evaluated;
        public bool Exhaustive;
        public double Seconds;

        /// <summary>
        /// Bus number (1 or 2) for every cable. It starts from the input map and is overwritten by
        /// the chosen options.
        /// </summary>
        public System.Collections.Generic.Dictionary<ObjectId, int> Bus = [];
        /// <summary>
        /// Working input for each entry of Works, using the same index.
        /// </summary>
        public int[] Work = [];

        /// <summary>Причина, если нечего было делать.</summary>
        public string Nothing = "";
    }

    /// <summary>
    /// Locked cables and boards keep their incoming values. Only cables in Single and boards
    /// outside lockedWorks are varied, and limit goes to the solver unchanged.
    /// </summary>
    public BalanceOutcome Balance(
        System.Collections.Generic.IReadOnlyDictionary<ObjectId, int> bus,
        System.Collections.Generic.IReadOnlyList<int> work,
        System.Collections.Generic.ISet<ObjectId> lockedCables,
        System.Collections.Generic.ISet<int> lockedWorks,
        long limit = 20000)
    {
        var chains = this._chains;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // The result starts as the incoming state, so an early return reports no change.
        var res = new BalanceOutcome
        {
            Bus = this.Cables.ToDictionary(l => l.Id, l => this.BusOf(bus, l.Id)),
            Work = work.ToArray()
        };

        if (this.Single.Count == 0 && this.Works.Count == 0)
        {
            res.Nothing = "Не с кем согласовывать выбор.";
            return res;
        }
        // When both sets are locked, no group has a free choice.
        if (this.Single.All(lockedCables.Contains) && Enumerable.Range(0, this.Works.Count).All(lockedWorks.Contains))
        {
            res.Nothing = "Выбор всех фидеров зафиксирован, чужих кабелей согласовывать не с кем.";
            return res;
        }

        var groups = new System.Collections.Generic.List<Ixdavel.Core.Calc.BalanceGroup>();
        // Parallel to groups: for each group it holds the cable buses and working inputs behind
        // each option, in option order, so the solver's pick index can be turned back into values.
        var store = new System.Collections.Generic.List<System.Collections.Generic.List<System.ValueTuple<System.Collections.Generic.Dictionary<ObjectId, int>, System.Collections.Generic.Dictionary<int, int>>>>();
        foreach (var chain in chains)
        {
            var works = chain.Works.Where(i => !lockedWorks.Contains(i)).ToList();
            var own = chain.Cables.Where(id => this.Single.Contains(id) && !lockedCables.Contains(id)).ToList();
            var g = new Ixdavel.Core.Calc.BalanceGroup { Name = string.Join(", ", chain.Cables.Select(id => this.Cables.First(l => l.Id == id).Name)) };
            var compStore = new System.Collections.Generic.List<System.ValueTuple<System.Collections.Generic.Dictionary<ObjectId, int>, System.Collections.Generic.Dictionary<int, int>>>();
            var n = works.Count + own.Count;
            // Bits 0 to works.Count-1 set the free boards' inputs and the higher bits set the free
            // cables' buses; bit 0 means 1 and bit 1 means 2. For example, one free board and two
            // free cables give n=3, and mask 5 (101) sets the board to 2, the first cable to 1 and
            // the second cable to 2.
            for (var mask = 0; mask < 1 << n; mask++)
            {
                // Locked values stay as passed in; only the free ones are overwritten below.
                var wk = chain.Works.ToDictionary(i => i, i => work[i]);
                var bs = chain.Cables.ToDictionary(id => id, id => res.Bus[id]);
                for (var i = 0; i < works.Count; i++)
                    wk[works[i]] = (mask >> i & 1) + 1;
                for (var i = 0; i < own.Count; i++)
                    bs[own[i]] = (mask >> works.Count + i & 1) + 1;

                var bus1 = new System.Collections.Generic.List<Consumer>();
                var bus2 = new System.Collections.Generic.List<Consumer>();
                // Consumers depend on the boards' inputs, so they come from the cache under this
                // combination's key. The cable's bus only decides which list they join.
                foreach (var (id, consumers) in chain.ByCombo[ComboKey(chain.Works.Select(i => wk[i]))])
                    (bs[id] == 2 ? bus2 : bus1).AddRange(consumers);
                g.Options.Add((bus1, bus2));
                compStore.Add((bs, wk));
                // Marks the option that equals the incoming state as the group's current one.
                if (chain.Works.All(i => wk[i] == work[i])
                    && chain.Cables.All(id => bs[id] == res.Bus[id]))
                    g.Current = g.Options.Count - 1;
            }
            groups.Add(g);
            store.Add(compStore);
        }

        var selection = Ixdavel.Core.Calc.BusBalance.Solve(this._fixed1, this._fixed2, groups,
            (bus1, bus2) =>
            {
                // A bus counts as having lines if it gets consumers here or if it already had
                // lines outside the chains.
                var span = this.BusLoads(
                    bus1, bus2,
                    bus1.Count > 0 || this._fixedLines1,
                    bus2.Count > 0 || this._fixedLines2);
                var t1 = span.Item1;
                var t2 = span.Item2;
                return this.ImbalancePercent(t1, t2);
            },
            limit,
            1d);
        for (var gi = 0; gi < groups.Count; gi++)
        {
            // Pick[gi] indexes the options of group gi, which are in the same order as store[gi].
            var (bs, wk) = store[gi][selection.Pick[gi]];
            foreach (var kv in bs)
                res.Bus[kv.Key] = kv.Value;
            foreach (var kv in wk)
                res.Work[kv.Key] = kv.Value;
        }
        res.Evaluated = selection.Evaluated;
        res.Exhaustive = selection.Exhaustive;
        res.Seconds = sw.Elapsed.TotalSeconds;
        return res;
    }

    /// <summary>
    /// Число вариантов перебора по незакреплённым выборам; счёт прекращается,
    /// как только оно превысит 2^50.
    /// </summary>
    public long CountCombinations(
        System.Collections.Generic.ISet<ObjectId> lockedCables,
        System.Collections.Generic.ISet<int> lockedWorks)
    {
        var size = 1L;
        foreach (var chain in this._chains)
        {
            // Each chain multiplies the count by 2 to the power of its free choices, with the
            // exponent capped at 40. For example, chains with 3 and 5 free choices give 8 × 32 =
            // 256, and counting stops as soon as the product passes 2^50.
            var n = chain.Works.Count(i => !lockedWorks.Contains(i))
                + chain.Cables.Count(id => this.Single.Contains(id) && !lockedCables.Contains(id));
            size *= 1L << Math.Min(n, 40);
            if (size > 1L << 50)
                return size;
        }
        return size;
    }
}
