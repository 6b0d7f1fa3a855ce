/*
 * Holds the result records of a network calculation: per-segment figures such as current,
 * impedance, voltage drop and short-circuit currents, service connections, an optional light-wire
 * check, per-line totals and per-substation bus loads. CalcResult gathers the segments, services
 * and checks of one line, and SubstationResult gathers its lines and existing load to give bus
 * power. Most string properties start from a StringPool default rather than null. The lists are
 * get-only, so callers add to the list each object creates and cannot replace it.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using static Ixdavel.Core.Text.StringPool;

namespace Ixdavel.Core.Calc
{
    public sealed partial class SegmentResult
    {
        public string FromName { get; set; } = DefaultText();
        public string ToName { get; set; } = DefaultText();
        public string ToId { get; set; } = DefaultText();
        /// <summary>Метка узла в конце участка.</summary>
        public string ToTag { get; set; } = DefaultText();
        public string FromId { get; set; } = DefaultText();
        /// <summary>
        /// Segments default to three phases, while ServiceResult.Phases starts at 0 and
        /// InputPhaseRule.Phases at 1.
        /// </summary>
        public int Phases { get; set; } = 3;
        public double LengthM { get; set; }
        public int Section { get; set; }
        public double CurrentA { get; set; }
        /// <summary>
        /// Null means no allowable current was set, as distinct from a value of zero.
        /// </summary>
        public double? AllowableA { get; set; }
        public double ROhm { get; set; }
        public double XOhm { get; set; }
        public double DeltaUV { get; set; }
        public string WireText { get; set; } = DefaultText();
        /// <summary>
        /// Unlike the other strings here, this one starts as null.
        /// </summary>
        public string AllowableSource { get; set; }
        public double DeltaUPercent { get; set; }
        public double DeltaUFromSourcePercent { get; set; }
        /// <summary>
        /// A LoadResult is created up front, so Load is not null unless a caller assigns null.
        /// </summary>
        public LoadResult Load { get; set; } = new LoadResult();
        public string NoData { get; set; } = DefaultText();
        public string Method { get; set; } = DefaultSegmentMethod();
        public double DistanceM { get; set; }
        /// <summary>
        /// Both short-circuit currents stay null until set, so readers must check for null before
        /// using them.
        /// </summary>
        public double? Ik1A { get; set; }
        public double? Ik1HotA { get; set; }
        public string Concentrated { get; set; } = DefaultText();
        public int Place { get; set; }
        public double LineDeltaUFromSourcePercent { get; set; }
        public double LightWireKw { get; set; }
    }

    public sealed class LightWireResult
    {
        public int Section { get; set; }
        public int Lamps { get; set; }
        public double Kw { get; set; }
        public double CurrentA { get; set; }
        public double DeltaUPercent { get; set; }
        public double LimitPercent { get; set; }
        public string ToName { get; set; } = DefaultText();
        public string LimitSource { get; set; } = DefaultText();
        public string Problem { get; set; } = DefaultText();
        public string Text { get; set; } = DefaultText();
    }

    public sealed partial class ServiceResult
    {
        public string NodeId { get; set; } = DefaultText();
        public string NodeName { get; set; } = DefaultText();
        public int Count { get; set; }
        public string Consumer { get; set; } = DefaultText();
        public int Phases { get; set; }
        public double LengthM { get; set; }
        public int Section { get; set; }
        public double Kw { get; set; }
        public double DeltaUPercent { get; set; }
        public double DeltaUFromSourcePercent { get; set; }
        public double? Ik1A { get; set; }
        public double? Ik1HotA { get; set; }
        public bool SeparateProject { get; set; }
        public bool IsHouse { get; set; }
    }

    public sealed partial class CalcResult
    {
        public string LineName { get; set; } = DefaultText();
        public string LineKey { get; set; } = DefaultText();
        public string Kind { get; set; } = DefaultLineKind();
        public List<SegmentResult> Segments { get; } = new List<SegmentResult>();
        public List<ServiceResult> Services { get; } = new List<ServiceResult>();
        /// <summary>
        /// Has the same element type as Services but is a separate list, and
        /// ConsumersWithoutService is a separate counter that the shown code does not tie to this
        /// list's size.
        /// </summary>
        public List<ServiceResult> WithoutService { get; } = new List<ServiceResult>();
        public LoadResult Total { get; set; } = new LoadResult();
        public string SourceId { get; set; } = DefaultText();
        public string IdleText { get; set; } = DefaultText();
        /// <summary>
        /// The bus section starts at 1, the same default SubstationResult uses.
        /// </summary>
        public int BusSection { get; set; } = 1;
        public string ReserveName { get; set; } = DefaultText();
        public bool PostEmergency { get; set; }
        public int ConsumersWithoutService { get; set; }
        /// <summary>
        /// Stays null unless a light-wire result is assigned.
        /// </summary>
        public LightWireResult LightWire { get; set; }
        public List<CheckLine> Checks { get; } = new List<CheckLine>();
        public List<string> Assumptions { get; } = new List<string>();
        public List<string> Problems { get; } = new List<string>();
    }

    public sealed class InputPhaseRule
    {
        public int Phases { get; set; } = 1;
        public double LoadKw { get; set; }
        public string Basis { get; set; } = DefaultText();
        public string Note { get; set; } = DefaultText();
    }

    public sealed class SubstationLine
    {
        public string Name { get; set; } = DefaultText();
        public LoadResult Load { get; set; } = new LoadResult();
        public string Target { get; set; } = DefaultText();
        public string Kind { get; set; } = DefaultText();
        public string IdleNote { get; set; } = DefaultText();
    }

    public sealed class ExistingLoad
    {
        public double Kw { get; set; }
        public double CosPhi { get; set; }
        public double GrowthK { get; set; } = 1.0;
        public string Source { get; set; } = DefaultText();
        /// <summary>
        /// Needs a positive Kw and a CosPhi in (0, 1]; for example, Kw 10 with CosPhi 0.9 is set,
        /// but CosPhi 0 or 1.2 is not.
        /// </summary>
        public bool IsSet => Kw > 0 && CosPhi > 0 && CosPhi <= 1.0;
        public bool ByMeasure { get; set; }
        public List<Consumer> Composition { get; } = new List<Consumer>();
        /// <summary>
        /// True only if at least one consumer has a Count above zero, so an empty list or all-zero
        /// counts give false.
        /// </summary>
        public bool HasComposition => Composition.Any(c => c.Count > 0);
        /// <summary>
        /// ByMeasure overrides the composition, which is used only when ByMeasure is false and
        /// HasComposition is true.
        /// </summary>
        public bool UsesComposition => !ByMeasure && HasComposition;
        /// <summary>
        /// For example, ByMeasure true, a non-empty composition and Kw 0 give UsesComposition false
        /// and IsSet false, so Any is false.
        /// </summary>
        public bool Any => UsesComposition || IsSet;
    }

    public sealed class SubstationResult
    {
        public string Id { get; set; } = DefaultText();
        public string Name { get; set; } = DefaultText();
        /// <summary>
        /// Transformer, Existing, BusLoad and Method start as null and must be checked before use.
        /// </summary>
        public TransformerInfo Transformer { get; set; }
        public int BusSection { get; set; } = 1;
        public List<SubstationLine> Lines { get; } = new List<SubstationLine>();
        public LoadResult Total { get; set; } = new LoadResult();
        public ExistingLoad Existing { get; set; }
        public List<string> ExistingSteps { get; } = new List<string>();
        public double ExistingKw { get; set; }
        public double ExistingKvar { get; set; }
        public double BusKw { get; set; }
        public double BusKvar { get; set; }
        /// <summary>
        /// Apparent power is the hypotenuse of active and reactive power; for example, 30 kW and 40
        /// kvar give 50 kVA.
        /// </summary>
        public double BusKva => System.Math.Sqrt((BusKw * BusKw) + (BusKvar * BusKvar));
        /// <summary>
        /// In the example above the power factor is 30 / 50 = 0.6. When BusKva is near zero, the
        /// result is 1.0, which avoids dividing by zero.
        /// </summary>
        public double BusCosPhi => BusKva > 1e-12 ? BusKw / BusKva : 1.0;
        public string Method { get; set; }
        public double GrowthPercent { get; set; }
        public LoadResult BusLoad { get; set; }
        /// <summary>
        /// Null leaves the loading percentage unset.
        /// </summary>
        public double? LoadingPercent { get; set; }

        public List<Consumer> Consumers { get; } = new List<Consumer>();
        public double? P263BeforeKw { get; set; }
        /// <summary>
        /// Unlike Transformer, a CheckLine is created up front, so Check starts as a non-null
        /// object.
        /// </summary>
        public CheckLine Check { get; set; } = new CheckLine();
    }
}
