/*
 * Data shapes for re-marking a line's poles when its circuit count changes: one mark change per
 * pole, one span per pair of neighbouring poles, and a plan holding both lists. The plan also
 * filters those lists into replaced, unresolved, overlong and table-less sets. CircuitRules.Plan
 * fills all of these lists, including ExtraStations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement;

public sealed class CircuitPole
{
    public string Id { get; set; } = "";
    public string Number { get; set; } = "";
    public string Mark { get; set; } = "";
    public double StationM { get; set; }
}

/// <summary>План смены обозначения опоры под новую цепность.</summary>
public sealed class CircuitMarkChange
{
    public string Id { get; set; } = "";
    public string Number { get; set; } = "";
    public string From { get; set; } = "";
    public string To { get; set; } = "";
    public string Note { get; set; } = "";
    public bool Special { get; set; }
    /// <summary>
    /// An empty To means no counterpart mark was found. Replaced and Unresolved both rely on this
    /// test.
    /// </summary>
    public bool Missing => To.Length == 0;
}

public sealed class CircuitSpan
{
    public string FromId { get; set; } = "";
    public string FromNumber { get; set; } = "";
    public string ToNumber { get; set; } = "";
    public double FromStationM { get; set; }
    public double LengthM { get; set; }
    public int[] Sections { get; set; } = [];
    public SpanLookup? MaxBefore { get; set; }
    public SpanLookup? MaxAfter { get; set; }
    /// <summary>
    /// The 0.005 m tolerance stops a span that equals the limit, apart from rounding, from counting
    /// as too long. With no MaxAfter table a span is never too long. Example for ExtraPoles: 130 m
    /// against a 60 m limit gives ceiling(2.17) − 1 = 2 extra poles.
    /// </summary>
    public bool TooLong => MaxAfter != null && LengthM > MaxAfter.SpanM + 0.005;
    /// <summary>Столько опор нужно досадить в пролёте; 0 — в норме или таблица не найдена.</summary>
    public int ExtraPoles => TooLong
        ? (int)Math.Ceiling(LengthM / MaxAfter!.SpanM - 1e-9) - 1
        : 0;
}

public sealed class CircuitPlan
{
    public int CircuitsBefore { get; set; }
    public int CircuitsAfter { get; set; }
    public List<CircuitMarkChange> Marks { get; } = [];
    public List<CircuitSpan> Spans { get; } = [];
    public IEnumerable<CircuitMarkChange> Replaced => Marks.Where(m => !m.Missing && m.To != m.From);
    public IEnumerable<CircuitMarkChange> Unresolved => Marks.Where(m => m.Missing);
    public IEnumerable<CircuitSpan> LongSpans => Spans.Where(s => s.TooLong);
    public IEnumerable<CircuitSpan> NoTable => Spans.Where(s => s.MaxAfter == null);
    public List<double> ExtraStations { get; } = [];
}
