/*
 * Holds the one-line selectors, sort keys and filters that the cable-line code passes to LINQ,
 * covering lines, nearby lines, calculation nodes, trenches, metre ranges, route edits, crossings,
 * texts, bends, pipes, trench materials and boards. Callers reach them through the one shared
 * instance, and no member keeps state between calls. Many members have the same body under
 * different names. Several others share a name and are told apart only by their parameter type,
 * usually a tuple shape. Text members format metres through one invariant helper, so numbers read
 * the same on any machine locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// The one-line selectors, keys and tests the cable-line methods hand to LINQ, kept in one
    /// shared instance. Several share a name and differ by what they are handed.
    /// </summary>
    private sealed class DelegateCache
    {
        /// <summary>
        /// The class has no instance fields, and each member reads only its argument and the static
        /// helpers below, so this one instance can serve every caller at once.
        /// </summary>
        public static readonly DelegateCache Instance = new();

        /// <summary>
        /// The invariant culture keeps the decimal point a dot whatever the machine locale is, so
        /// pin strings and metre texts come out the same everywhere.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// "0.##" rounds to at most two decimals and drops trailing zeros: 3.456 gives "3.46", 12.5
        /// gives "12.5" and 7.0 gives "7".
        /// </summary>
        private static string M(double v) => v.ToString("0.##", Inv);

        /// <summary>
        /// An id passes only when it is both non-null and not erased.
        /// </summary>
        private static bool Live(ObjectId id) => !id.IsNull && !id.IsErased;

        // ── ids and handles ──
        internal bool IsValidIdFourth(ObjectId id) => Live(id);
        /// <summary>
        /// This member and the four around it all call Live, so changing Live changes all of them.
        /// </summary>
        internal bool IsValidIdAlt(ObjectId id) => Live(id);
        internal bool IsUsableId(ObjectId id) => Live(id);
        internal bool IsLiveId(ObjectId id) => Live(id);
        internal bool IsNotErased(ObjectId id) => Live(id);
        /// <summary>Pins are stored as "handle:slot".</summary>
        internal string DescribeHandleCount(KeyValuePair<ObjectId, int> pin) => HandleOf(pin.Key) + ":" + pin.Value.ToString(Inv);

        // ── lines ──
        internal ObjectId LineIdA(KlLineRecord l) => l.Id;
        /// <summary>
        /// Same selector as LineIdA.
        /// </summary>
        internal ObjectId LineIdB(KlLineRecord l) => l.Id;
        internal ObjectId LineIdC(KlLineRecord l) => l.Id;
        /// <summary>
        /// This is the id of the object the line starts at, not the line's own id.
        /// </summary>
        internal ObjectId LineStartId(KlLineRecord l) => l.StartId;
        internal string LineNameP(KlLineRecord l) => l.Name;
        internal string LineNameD(KlLineRecord l) => l.Name;
        internal string LineNameE(KlLineRecord l) => l.Name;
        internal bool IsNotCopiedLine(KlLineRecord l) => !l.Copied;
        /// <summary>Lines are grouped by the object they end at, or by their end text when that is free.</summary>
        internal string DescribeEndpoint(KlLineRecord l) => l.EndId.IsNull ? l.EndText : HandleOf(l.EndId);
        /// <summary>
        /// Reaches through the layout to the name of its line.
        /// </summary>
        internal string LayoutLineName(LineLayout layout) => layout.Line.Name;

        // ── nearby lines (line, shared metres) ──
        internal string CrossingOf((KlLineRecord, double) near) => near.Item1.Name;
        /// <summary>
        /// Builds the line name, a separator text, the shared metres via M and the unit text; a
        /// line sharing 12.456 m shows "12.46" between them.
        /// </summary>
        internal string DescribeGap((KlLineRecord, double) near)
            => near.Item1.Name + StringTable.GetString53() + M(near.Item2) + StringTable.MetreUnit();
        /// <summary>
        /// Gives the same text as the DescribeGap overload for the same tuple.
        /// </summary>
        internal string FeederCountProduct((KlLineRecord, double) near) => DescribeGap(near);
        /// <summary>
        /// Keeps the nearby line's id and drops the shared metres.
        /// </summary>
        internal ObjectId FeederFailCount((KlLineRecord, double) near) => near.Item1.Id;

        // ── calculation nodes and checks ──
        internal bool HasConsumers(CalcNode n) => n.Consumers.Count > 0;
        /// <summary>
        /// True when the node or any of its parts has consumers; Any is only evaluated when the
        /// node itself has none, and empty Parts then gives false.
        /// </summary>
        private static bool CarriesLoad(CalcNode n) => n.Consumers.Count > 0 || n.Parts.Any(p => p.Consumers.Count > 0);
        /// <summary>
        /// All five HasLoadTag variants are the same CarriesLoad test.
        /// </summary>
        internal bool HasLoadTag(CalcNode n) => CarriesLoad(n);
        internal bool HasLoadTagAlt(CalcNode n) => CarriesLoad(n);
        internal bool HasLoadTagThird(CalcNode n) => CarriesLoad(n);
        internal bool HasLoadTagFourth(CalcNode n) => CarriesLoad(n);
        internal bool HasLoadTagFifth(CalcNode n) => CarriesLoad(n);
        /// <summary>Nodes of cable lines (tagged with the line prefix and the line handle).</summary>
        internal bool HasSpecTag(CalcNode n) => n.Tag.StartsWith(StringTable.LineTagPrefix(), StringComparison.Ordinal);
        /// <summary>Nodes of line apparatus (tagged with the device prefix and the line handle).</summary>
        internal bool HasLoadTagSixth(CalcNode n) => n.Tag.StartsWith(StringTable.DeviceTagPrefix(), StringComparison.Ordinal);
        internal bool IsPassStatus(CheckLine c) => c.Status == CheckStatus.Warning;
        /// <summary>
        /// Only the Fail status passes.
        /// </summary>
        internal bool IsFailStatus(CheckLine c) => c.Status == CheckStatus.Fail;

        // ── trenches ──
        internal ObjectId TrenchId9(TrenchRecord t) => t.Id;
        internal string TrenchName2(TrenchRecord t) => t.Name;
        internal string TrenchNameG(TrenchRecord t) => t.Name;
        /// <summary>
        /// A trench "T1" with three members reads "T1(3)".
        /// </summary>
        internal string DescribeTrench(TrenchRecord t) => t.Name + "(" + t.Members.Count.ToString(Inv) + ")";
        /// <summary>
        /// A trench with exactly one member does not count.
        /// </summary>
        internal bool IsMultiTrench(TrenchRecord t) => t.Members.Count > 1;
        /// <summary>
        /// Needs at least one member and a trench whose Work flag is off.
        /// </summary>
        internal bool IsActiveTrench(TrenchRecord t) => t.Members.Count > 0 && !t.Work;
        /// <summary>
        /// Same test as HasMembersNotCopied, with Copied checked first in both.
        /// </summary>
        internal bool IsEligibleTrench(TrenchRecord t) => !t.Copied && t.Members.Count > 0;
        internal bool IsCopied(TrenchRecord t) => t.Copied;
        internal bool IsNotCopiedTrench(TrenchRecord t) => !t.Copied;
        internal bool HasMembersNotCopied(TrenchRecord t) => !t.Copied && t.Members.Count > 0;
        /// <summary>A trench still being drawn that no line has joined.</summary>
        internal bool IsPendingUnchecked(TrenchRecord t) => t.Work && t.Members.Count == 0;
        /// <summary>A twin span (trench, from, to) that has length.</summary>
        internal bool CrossingOf((TrenchRecord, double, double) span) => span.Item1 != null && span.Item3 > span.Item2;
        /// <summary>
        /// Gives the span's from metre, so a tuple of this shape is keyed by its start.
        /// </summary>
        internal double DescribeGap((TrenchRecord, double, double) span) => span.Item2;

        // ── pieces, spans and ranges (metres) ──
        internal bool IsUnderground(LinePiece p) => p.Laying.Kind is LayingKinds.Ground or LayingKinds.Pipe or LayingKinds.Closed;
        internal double PieceStartM(LinePiece p) => p.FromM;
        /// <summary>The piece's stretch in trench metres, low to high.</summary>
        internal (double, double) TrenchSpan(LinePiece p)
        {
            // Both ends are mapped through the shared trench record, so a line laid against the
            // trench direction can give a > b. For example, FromM 10 maps to 40 and ToM 25 maps to
            // 25.
            double a = p.Shared.TrenchAt(p.FromM), b = p.Shared.TrenchAt(p.ToM);
            // Ordering by size turns the example's (40, 25) into (25, 40).
            return (Math.Min(a, b), Math.Max(a, b));
        }
        internal double RangeStartThird((double, double) r) => r.Item1;
        internal double RangeStartFourth((double, double) r) => r.Item1;
        /// <summary>
        /// Inclusive bound: (3.0, 4.0) passes, while (3.2, 4.1), only 0.9 m long, fails.
        /// </summary>
        internal bool IsAtLeastOneMeter((double, double) r) => r.Item2 - r.Item1 >= 1;
        /// <summary>
        /// Zero-length and reversed ranges are both rejected.
        /// </summary>
        internal bool FeederCountProduct((double, double) r) => r.Item2 > r.Item1;
        internal (double, double) CopyRange((double, double) r) => (r.Item1, r.Item2);
        /// <summary>
        /// Joins the ends with an en dash: (2, 14.25) reads "2–14.25".
        /// </summary>
        internal string DescribeRange((double, double) r) => M(r.Item1) + "–" + M(r.Item2);
        /// <summary>Ranges ordered by start (CrossingOf, DescribeGap) or by end (FeederFailCount).</summary>
        internal double CrossingOf((double, double) r) => r.Item1;
        internal double DescribeGap((double, double) r) => r.Item1;
        /// <summary>
        /// Unlike the two overloads above, this key is the range's end.
        /// </summary>
        internal double FeederFailCount((double, double) r) => r.Item2;
        /// <summary>The stretch (from, to) of a reserved twin span of a trench.</summary>
        internal (double, double) CrossingOf((ObjectId, double, double) span) => (span.Item2, span.Item3);
        /// <summary>
        /// The length b − a is negative when the range is reversed.
        /// </summary>
        internal double LabelTextAlt((double a, double b) r) => r.b - r.a;
        internal double LineStartM(AxisLay lay) => lay.LineFromM;
        internal double SectionStartMAlt(TkSection s) => s.FromM;
        internal double SectionStartMThird(TkSection s) => s.FromM;
        internal int SectionSlot(TkSection s) => s.Slot;

        // ── route edits ──
        internal string[] SplitCsv(string s) => s.Split(',');
        internal string[] SplitCsvText(string s) => s.Split(',');
        internal bool IsPair(string[] a) => a.Length == 2;
        internal bool IsPairArray(string[] a) => a.Length == 2;
        /// <summary>
        /// Uses a semicolon between the coordinates: (1.5, 20) reads "(1.5;20)".
        /// </summary>
        internal string DescribePoint(RoutePoint p) => "(" + M(p.X) + ";" + M(p.Y) + ")";
        internal string DescribePointText(RoutePoint p) => DescribePoint(p);
        /// <summary>A measured run kept only when it covers some of the old route.</summary>
        internal bool CrossingOf((NearRun, double, double, bool) run) => run.Item3 > run.Item2;
        /// <summary>
        /// Shows the run's from–to metres, for example "4–9.5".
        /// </summary>
        internal string DescribeGap((NearRun, double, double, bool) run) => M(run.Item2) + "–" + M(run.Item3);
        /// <summary>
        /// Appends a caret when the flag is set: (4.5, true) reads "4.5^" and (4.5, false) reads
        /// "4.5".
        /// </summary>
        internal string CrossingOf((double, bool) edit) => M(edit.Item1) + (edit.Item2 ? "^" : "");

        // ── crossings and laying marks ──
        internal string DescribeCrossingId(CrossingRecord c) => HandleOf(c.Id);
        internal bool IsNotCopiedCrossing(CrossingRecord c) => !c.Copied;
        internal bool IsCopiedCrossing(CrossingRecord c) => c.Copied;
        internal int CrossingNumber(CrossingRecord c) => c.Number;
        /// <summary>
        /// Takes the record out of the named tuple and drops the owner and position.
        /// </summary>
        internal CrossingRecord CrossingOf((ObjectId Owner, double At, CrossingRecord Record) c) => c.Record;
        /// <summary>
        /// A null record counts as not a leader instead of being dereferenced.
        /// </summary>
        internal bool IsLeader(CrossingRecord c) => c != null && c.Leader;
        /// <summary>
        /// Needs the Closed kind and a non-empty Closed collection.
        /// </summary>
        internal bool IsMarkKind(LayingMark m) => m.Kind == LayingKinds.Closed && m.Closed.Length > 0;

        // ── texts ──
        internal bool HasText(string s) => !string.IsNullOrEmpty(s);
        internal bool HasTextNonEmpty(string s) => !string.IsNullOrEmpty(s);
        /// <summary>
        /// These three are identity selectors.
        /// </summary>
        internal string Passthrough(string s) => s;
        internal string PassthroughAlt(string s) => s;
        internal string PassthroughThird(string s) => s;
        /// <summary>Texts that carry a hidden trench reference hold the invisible separator U+2063.</summary>
        internal bool HasInvisibleSeparator(string s) => s.IndexOf('\u2063') >= 0;
        /// <summary>
        /// Same test as HasInvisibleSeparator.
        /// </summary>
        internal bool ContainsAzdMarker(string s) => s.IndexOf('\u2063') >= 0;
        /// <summary>
        /// Adds a count prefix only for groups of more than one row: three rows keyed "K" give
        /// "3×K" and one row gives "K". The group is counted twice when the prefix is added.
        /// </summary>
        internal string CableGroupLabel(IGrouping<string, MassPickRow> g)
            => (g.Count() > 1 ? g.Count().ToString(Inv) + "×" : "") + g.Key;

        // ── bend issues ──
        internal bool HasNoMinRadius(BendIssue b) => b.MinRadiusM == null;
        internal bool HasActualRadius(BendIssue b) => b.ActualRadiusM != null;
        /// <summary>
        /// False when either radius is null; a radius exactly equal to the minimum passes, because
        /// only strictly smaller counts.
        /// </summary>
        internal bool IsBelowMinRadius(BendIssue b) => b.ActualRadiusM is { } r && b.MinRadiusM is { } min && r < min;
        /// <summary>
        /// Vertex numbers are one-based: VertexIndex 0 reads "1".
        /// </summary>
        internal string VertexNumber(BendIssue b) => (b.VertexIndex + 1).ToString(Inv);
        internal string VertexOrdinal(BendIssue b) => (b.VertexIndex + 1).ToString(Inv);

        // ── pipes and reserves ──
        internal int RunCount2(PipeRun r) => r.Count;
        internal int RunReserve2(PipeRun r) => r.Reserve;
        internal bool HasPipeFlag(PipeRun r) => r.Choice.Pipe != null;
        /// <summary>
        /// The exact complement of HasPipeFlag.
        /// </summary>
        internal bool HasNoPipe(PipeRun r) => r.Choice.Pipe == null;
        /// <summary>
        /// A run without a pipe gives "" instead of null.
        /// </summary>
        internal string PipeKeyText(PipeRun r) => r.Choice.Pipe?.Key ?? "";
        internal bool IsClosed(PipeRun r) => r.Closed != null;
        /// <summary>Pipe metres of a run: one pipe per cable over the pipe length with its ends.</summary>
        internal double RunSpanLength(PipeRun r) => r.PipeLengthM * r.Count;
        /// <summary>
        /// Same product as RunSpanLength: 12.5 m of pipe for 3 cables gives 37.5 m.
        /// </summary>
        internal double RunSpanTotal(PipeRun r) => r.PipeLengthM * r.Count;
        internal double RunPipeSpan(PipeRun r) => r.PipeLengthM * r.Count;
        /// <summary>
        /// This and the next four members all return TotalM.
        /// </summary>
        internal double ReserveTotal(ReservePipes r) => r.TotalM;
        internal double ReserveMetres(ReservePipes r) => r.TotalM;
        internal double ReserveLength(ReservePipes r) => r.TotalM;
        internal double ReserveLengthAlt(ReservePipes r) => r.TotalM;
        internal double ReserveLengthCheck(ReservePipes r) => r.TotalM;
        internal bool HasNoReservePipe(ReservePipes r) => r.Pipe == null;

        // ── trench segments (materials) ──
        internal double BricksCount(TrenchSegment s) => s.BricksPcs;
        internal double SandVolume(TrenchSegment s) => s.SandM3;
        /// <summary>
        /// Only a positive slab count passes.
        /// </summary>
        internal bool HasSlabs(TrenchSegment s) => s.SlabsPcs > 0;
        internal string SlabSizeText(TrenchSegment s) => s.SlabSize;
        internal double SlabsCount(TrenchSegment s) => s.SlabsPcs;
        /// <summary>
        /// Pairs each tape width with the segment's single tape length: widths 50 and 100 with
        /// TapeM 30 give (50, 30) and (100, 30). An empty width list yields nothing, which
        /// HasNoTapeEntries tests.
        /// </summary>
        internal IEnumerable<(int, double)> TapeWidthEntries(TrenchSegment s) => s.TapeWidthsMm.Select(w => (w, s.TapeM));
        internal bool HasNoTapeEntries(TrenchSegment s) => s.TapeWidthsMm.Count == 0;
        internal double TapeLengthValue(TrenchSegment s) => s.TapeM;

        // ── boards ──
        internal bool HasNoPole(VruRecord v) => v.PoleId.IsNull;
    }
}
