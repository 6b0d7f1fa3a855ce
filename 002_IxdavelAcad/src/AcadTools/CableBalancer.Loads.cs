/*
 * Computes the loads of the two transformer buses and how far apart they are. EvaluateFixedBuses
 * takes each chain cable's consumers from the cache entry for the given board inputs and puts them
 * on the bus that cable is assigned to. It adds them to the consumers of lines outside the chains
 * and passes both lists to BusLoads. Balance uses BusLoads and ImbalancePercent the same way
 * inside its scorer.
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
    /// <summary>
    /// Нагрузки обеих шин при заданных шинах кабелей и рабочих вводах ВРУ.
    /// </summary>
    public System.ValueTuple<SubstationResult, SubstationResult> EvaluateFixedBuses(
        System.Collections.Generic.IReadOnlyDictionary<ObjectId, int> bus,
        System.Collections.Generic.IReadOnlyList<int> work)
    {
        // The bus 1 list (named groups) and the bus 2 list start from the consumers of lines that
        // belong to no cable.
        var groups = new System.Collections.Generic.List<Consumer>(this._fixed1);
        var secondary = new System.Collections.Generic.List<Consumer>(this._fixed2);
        var present1 = this._fixedLines1;
        var present2 = this._fixedLines2;
        foreach (var chain in this._chains)
        {
            foreach (var owner in chain.ByCombo[ComboKey(chain.Works.Select(i => work[i]))])
            {
                var (id, consumers) = owner;
                var isSecondary = this.BusOf(bus, id) == 2;
                (isSecondary ? secondary : groups).AddRange(consumers);
                // Only cables that had their own network input mark a bus as having lines; an
                // empty cache entry alone does not.
                if (this._hasInput.Contains(id))
                {
                    if (isSecondary) present2 = true; else present1 = true;
                }
            }
        }
        return this.BusLoads(groups, secondary, present1, present2);
    }

    private int BusOf(
        System.Collections.Generic.IReadOnlyDictionary<ObjectId, int> bus,
        ObjectId cable)
    {
        // The explicit map wins, then the cable's own Bus, then 1. Anything other than 2 becomes
        // 1, so a value of 0 or 3 maps to bus 1.
        var number = bus.TryGetValue(cable, out var b) ? b : (this.Cables.FirstOrDefault(l => l.Id == cable)?.Bus ?? 1);
        return number == 2 ? 2 : 1;
    }

    private System.ValueTuple<SubstationResult, SubstationResult> BusLoads(
        List<Consumer> bus1,
        List<Consumer> bus2,
        bool hasLines1,
        bool hasLines2)
    {
        // Each bus is computed against its own transformer and existing load, using the project's
        // load method and growth percent.
        return (
            this._calc.BusLoad(this.TransformerRecord.TransformerOf(1), bus1, hasLines1, this._s.LoadMethod, this._s.GrowthPercent,
                this.TransformerRecord.ExistingOf(1), this.TransformerRecord.ExistingK),
            this._calc.BusLoad(this.TransformerRecord.TransformerOf(2), bus2, hasLines2, this._s.LoadMethod, this._s.GrowthPercent,
                this.TransformerRecord.ExistingOf(2), this.TransformerRecord.ExistingK));
    }

    /// <summary>
    /// Разница нагрузки шин, %: на приведённых к номинальной мощности.
    /// </summary>
    public double ImbalancePercent(SubstationResult bus1, SubstationResult bus2)
    {
        // With both ratings known, the result is the difference of the loadings in percent: 400
        // kVA on 630 and 250 kVA on 400 give |0.635 − 0.625| × 100 ≈ 0.99. If either rating is
        // missing or zero, it falls back to the plain kVA difference, so 300 and 200 give 100.
        var shinKva1 = this.TransformerRecord.TransformerOf(1)?.SnKva ?? 0;
        var shinKva2 = this.TransformerRecord.TransformerOf(2)?.SnKva ?? 0;
        return shinKva1 > 0 && shinKva2 > 0
            ? Math.Abs(bus1.BusKva / shinKva1 - bus2.BusKva / shinKva2) * 100
            : Math.Abs(bus1.BusKva - bus2.BusKva);
    }
}
