/*
 * Holds the results of a network calculation: EnNetCalc gathers one EnLineCalc per line, each
 * holding EnCalcRow entries, alongside supply data, per-phase totals, problems and checks. Its two
 * computed properties read this stored state and keep none of their own.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.En;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public sealed partial class EnNetCalc
{
    public KlLineRecord Root;
    public List<EnLineCalc> Lines { get; } = new();
    public List<EnNode> NodesForDiag = new();
    public Ixdavel.Core.En.EnCalcResult Raw;
    public double LimitPercent;
    public string LimitSource = "";
    public double? SupplyIk1A;
    public double[] PhaseW = new double[3];
    public int[] PhaseLamps = new int[3];
    public string SupplyName = "";
    public string SupplyIkSource = "";
    public List<string> Problems { get; } = new();
    public List<CheckLine> Checks { get; } = new();
    public Dictionary<ObjectId, string> AutoPhases = new();
    /// <summary>
    /// True only when Raw is set and Problems is empty, so any recorded problem marks the network
    /// as not calculated even when Raw exists.
    /// </summary>
    public bool Calculated => Raw != null && Problems.Count == 0;
    /// <summary>
    /// Flattens every line's rows and returns the one with the largest DeltaUFromStartPercent, or
    /// null when there are no rows. On ties the stable sort keeps the earliest row in line order.
    /// </summary>
    public EnCalcRow WorstRow => Lines.SelectMany(a => a.Rows).OrderByDescending(a => a.DeltaUFromStartPercent).FirstOrDefault();
}

public sealed partial class EnLineCalc
{
    public KlLineRecord Line;
    public EnPoleRecord FromPole;
    public int Depth;
    public double StartDeltaUPercent;
    public double? EndIk1A;
    public List<EnCalcRow> Rows { get; } = new();
}

public sealed class EnCalcRow
{
    public KlLineRecord Line;
    public PoleLayout.Segment Seg;
    public EnPoleRecord Pole;
    public string NodeId = "";
    public string Phase = "";
    public double LoadW;
    public bool PhaseAuto;
    public double CurrentA;
    public double DeltaUSegPercent;
    public double DeltaUFromStartPercent;
    public double? Ik1A;
}
