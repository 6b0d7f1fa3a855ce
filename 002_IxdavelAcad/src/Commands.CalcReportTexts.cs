/*
 * Holds the fixed number formats, the report texts and the node lookup that CalcReport builds its
 * blocks from. Each text property stores nothing and calls its StringTable method again on every
 * read, so changing a text means changing StringTable, not this class. SegmentPlace gives the
 * numeric place codes that CalcReport compares against SegmentResult.Place. Networks maps every
 * node of every result to the network where it first appears. CalcReport uses that map to find
 * transit lines that start at a substation network node.
 */
using System.Collections.Generic;
using App.Text;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

// Texts, number formats and names of the whole-network calculation report (CalcReport).
public partial class Commands
{
    // Number formats of the report cells.
    private const string NNumberFormat0 = "0";
    /// <summary>
    /// A .NET custom format with at most two decimals and no trailing zeros. For example, 144.3375
    /// prints as "144.34", 2.50 as "2.5" and 3.0 as "3".
    /// </summary>
    private const string NNumberFormat2 = "0.##";
    private const string NNumberFormat3 = "0.###";
    /// <summary>
    /// Four optional decimals, used for coefficients and resistances. For example, 0.123456 prints
    /// as "0.1235" and 0.5 as "0.5".
    /// </summary>
    private const string NNumberFormat4 = "0.####";
    // Transformer power and the short-circuit temperature: as in the source table (Documents.SourceTable).
    private static string NNumberFormat => StringTable.eW();
    private static string NDegree => StringTable.YM();

    // Headings of the substation and line blocks, as Documents.CalcParts finds them.
    private static string NSubPrefix => StringTable.xK();
    private static string NLinePrefix => StringTable.Rr();

    // Load method of the settings and the load rule named for it, as on the scheme (Scheme.Draw.cs).
    private static string NLoadMethodDemand => StringTable.PJ();
    private static string NLoadMethodConnected => StringTable.xI();
    private static string NLoadRuleDemand => StringTable.xj();
    private static string NLoadRuleConnected => StringTable.xJ();
    /// <summary>
    /// CalcReport compares the settings' LoadMethod with the two method texts above. Demand gives
    /// the demand rule, Connected gives the connected rule, and any other value, null included,
    /// gives this one.
    /// </summary>
    private static string NLoadRuleOther => StringTable.xi();

    /// <summary>Вид линии, питаемой от ТП (как у входных данных расчёта).</summary>
    private static string NSourceKindTp => StringTable.TpKind();
    /// <summary>Способ расчёта участка, помечаемый в таблице вводов.</summary>
    private const string NetworkCurrentMethod = NetworkCalculator.PhaseNeutral;
    /// <summary>Тип линии и начало марки кабеля ответвления к вводу.</summary>
    private static string AmBranchType => StringTable.AmBranchType();
    private static string AmBranchCablePrefix => StringTable.AmBranchCablePrefix();
    /// <summary>Начало имени узла наружного освещения (7 знаков, отрезаются в таблице вводов).</summary>
    private static string NOutdoorLightPrefix => StringTable.NOutdoorLightPrefix();

    /// <summary>Место участка в сети (<see cref="SegmentResult.Place"/>).</summary>
    private static class SegmentPlace
    {
        public const int Main = 0;
        /// <summary>
        /// Starting from a drop, CalcReport follows each segment to its incoming segment for as
        /// long as that segment's Place equals this value. For example, a drop C fed by B
        /// (AmBranch), which is fed by A (Main), gives the chain B, C. The cables of that chain are
        /// joined and their lengths summed.
        /// </summary>
        public const int AmBranch = 1;
        public const int Fixed = 2;
    }

    /// <summary>Узлы сетей по результатам расчёта: вид линии и источник сети, в которой узел встречается первым.</summary>
    private static Dictionary<string, (string Kind, string SourceId)> Networks(List<CalcResult> results)
    {
        // Maps each node id to the line kind and source id of the network where the node is first
        // seen.
        var nodes = new Dictionary<string, (string Kind, string SourceId)>();
        foreach (var r in results)
            foreach (var sg in r.Segments)
            {
                // TryAdd keeps the first entry and skips a repeat without throwing. Priority
                // therefore follows the order of results, then the order of segments, with FromId
                // before ToId. For example, if result A has n1→n2 and a later result B has n2→n3,
                // then n2 maps to A's kind and source.
                nodes.TryAdd(sg.FromId, (r.Kind, r.SourceId));
                nodes.TryAdd(sg.ToId, (r.Kind, r.SourceId));
            }
        // With no results, or no segments, the map is empty, and CalcReport then finds no transit
        // lines.
        return nodes;
    }

    // Substation block.
    private static string NSubBalance => StringTable.NSubBalance();
    /// <summary>
    /// Used only when a substation has no transformer. A full report shows NSubBalance and a short
    /// one shows NFromSource.
    /// </summary>
    private static string NFromSource => StringTable.NFromSource();
    private static string NTrafo => StringTable.NTrafo();
    private static string NSupportKva => StringTable.NSupportKva();
    private static string NConsumers => StringTable.NConsumers();
    private static string NBefore => StringTable.NBefore();
    private static string NLoadLead => StringTable.NLoadLead();
    private static string NKwCos => StringTable.NKwCos();
    private static string NCosKva => StringTable.NCosKva();
    private static string NKvaTail => StringTable.NKvaTail();
    private static string NLotsLead => StringTable.NLotsLead();
    private static string NLotsTail => StringTable.NLotsTail();
    private static string NSameLots => StringTable.NSameLots();
    private static string NFewer => StringTable.NFewer();
    /// <summary>
    /// Joins a name and its value throughout the report: check name and value, node and consumer,
    /// branch name and range.
    /// </summary>
    private static string NSep => StringTable.NSep();

    // Line block.
    private static string NNormKw => StringTable.NNormKw();
    private static string NEvening => StringTable.NEvening();
    private static string NDayOut => StringTable.NDayOut();
    private static string NDay => StringTable.NDay();
    private static string NDayTail => StringTable.NDayTail();
    private static string NCosPhi => StringTable.NCosPhi();
    private static string NKvaCurrent => StringTable.NKvaCurrent();
    private static string NA2 => StringTable.NA2();
    private static string NNoProject => StringTable.NNoProject();
    private static string NAssumptions => StringTable.NAssumptions();

    // Checks table.
    private static string NTable2 => StringTable.NTable2();
    private static string NCheckMethod => StringTable.NCheckMethod();
    private static string NProtection => StringTable.NProtection();
    private static string NCriterion => StringTable.NCriterion();
    private static string NNumValue => StringTable.NNumValue();
    private static string NSource => StringTable.NSource();

    // Segment table.
    private static string NThroughTable => StringTable.NThroughTable();
    private static string NSegment => StringTable.NSegment();
    private static string NSegmentTp => StringTable.NSegmentTp();
    private static string NKvzh => StringTable.NKvzh();
    private static string NLineType => StringTable.NLineType();
    private static string NPoleType => StringTable.NPoleType();
    private static string NSavePoles => StringTable.NSavePoles();
    private static string NGabarit => StringTable.NGabarit();
    private static string NYes => StringTable.NYes();
    /// <summary>
    /// The third segment column shows NYes when Precise is set. Otherwise it shows this text when
    /// SPrime or Sav is set, and NNo in all other cases, so Precise wins over the other two flags.
    /// </summary>
    private static string NSp => StringTable.NSp();
    private static string NNo => StringTable.NNo();
    private static string NPower => StringTable.NPower();
    private static string NPowAssigned => StringTable.NPowAssigned();
    private static string NCosPhiEq => StringTable.NCosPhiEq();
    private static string NSop => StringTable.NSop();
    private static string NKwm => StringTable.NKwm();
    private static string NNotStep => StringTable.NNotStep();
    private static string NSumm0 => StringTable.NSumm0();
    private static string NStepsSigma => StringTable.NStepsSigma();
    private static string NMS0 => StringTable.NMS0();
    private static string NSumS0 => StringTable.NSumS0();
    private static string NVoltageFall => StringTable.NVoltageFall();
    private static string NKl => StringTable.NKl();
    private static string NAddCoef => StringTable.NAddCoef();
    private static string NCoefM => StringTable.NCoefM();
    private static string NResCoefK => StringTable.NResCoefK();
    private static string NUkKv => StringTable.NUkKv();
    private static string NCircuitFall => StringTable.NCircuitFall();
    private static string NInductReact => StringTable.NInductReact();
    private static string NResActive => StringTable.NResActive();
    private static string NImpedance => StringTable.NImpedance();
    private static string NZph => StringTable.NZph();
    private static string NZphK => StringTable.NZphK();
    private static string NAddResistance => StringTable.NAddResistance();
    private static string NXsr => StringTable.NXsr();
    private static string NRs => StringTable.NRs();
    private static string NUk => StringTable.NUk();
    private static string NShortCircuit => StringTable.NShortCircuit();
    private static string NIk1 => StringTable.NIk1();
    /// <summary>
    /// Title of the trunk's own section row, which is added only when at least one branch follows
    /// the trunk.
    /// </summary>
    private static string NBranchRow => StringTable.NBranchRow();
    /// <summary>
    /// Prefix of each branch section row, followed by the branch's start node name with its leading
    /// tag stripped.
    /// </summary>
    private static string NBranch => StringTable.NBranch();
    /// <summary>
    /// CalcReport cuts a transit line's name before this marker, but only when the marker is found
    /// past position zero.
    /// </summary>
    private static string NSpMarker => StringTable.NSpMarker();
    private static string NTransitPrefix => StringTable.NTransitPrefix();
    private static string NRangeDash => StringTable.NRangeDash();
    private static string NSegsLegend => StringTable.NSegsLegend();
    private static string NLegend1 => StringTable.NLegend1();
    private static string NIncluded => StringTable.NIncluded();
    private static string NNet2 => StringTable.NNet2();
    private static string NConsidered3 => StringTable.NConsidered3();
    private static string NNotCountedLights => StringTable.NNotCountedLights();
    private static string NMissingTail => StringTable.NMissingTail();
    private static string NSpLegend => StringTable.NSpLegend();
    private static string NLegend5HtMax => StringTable.NLegend5HtMax();
    private static string NLegend3 => StringTable.NLegend3();
    private static string NAmOverriddenNote => StringTable.NAmOverriddenNote();

    // Service tables.
    private static string NSvcTable => StringTable.NSvcTable();
    private static string NSubsidiaryLine => StringTable.NSubsidiaryLine();
    private static string NPhuDu20 => StringTable.NPhuDu20();
    private static string NIkMinColumn => StringTable.NIkMinColumn();
    private static string NCountPrefix => StringTable.NCountPrefix();
    /// <summary>
    /// Stands in for a missing short-circuit current, and for the cable and length of consumers
    /// that have no service connection.
    /// </summary>
    private static string NNoData => StringTable.NNoData();
    private static string NSvcLegend => StringTable.NSvcLegend();
    private static string NSubBranch => StringTable.NSubBranch();
    private static string NSection3 => StringTable.NSection3();
    private static string NSvcCable => StringTable.NSvcCable();
    private static string NKl2 => StringTable.NKl2();
    private static string NStpLine => StringTable.NStpLine();
    private static string NSvcIkColumn => StringTable.NSvcIkColumn();
    /// <summary>
    /// Joins the distinct cable names of a drop's chain, so a chain that uses the same cable twice
    /// lists it once.
    /// </summary>
    private static string NAmpersand => StringTable.NAmpersand();
    /// <summary>
    /// Appended to a drop's voltage value only when the drop's Method equals NetworkCurrentMethod.
    /// </summary>
    private static string NCalcSuffix => StringTable.NCalcSuffix();
    private static string NSepProj => StringTable.NSepProj();
    /// <summary>
    /// Appended to the voltage and current cells of consumers without a service connection, so
    /// those rows differ from measured service rows.
    /// </summary>
    private static string NDash => StringTable.NDash();
    private static string NSvcTableNote => StringTable.NSvcTableNote();
    /// <summary>
    /// Chosen when every consumer without a service has Segment 0. If any such consumer has a
    /// nonzero Segment, NNoServices is used instead.
    /// </summary>
    private static string NServicesForLast => StringTable.NServicesForLast();
    private static string NNoServices => StringTable.NNoServices();
}
