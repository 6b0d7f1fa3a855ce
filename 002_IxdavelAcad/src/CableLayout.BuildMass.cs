/*
 * Small state-holding helpers for CableLayout, each carrying captured values in public fields plus
 * methods that callers pass as predicates or projections to LINQ calls such as Where, Any, Count
 * and Select. They cover mass picking of cable rows along a branch, walking chains of lines by
 * start and end ids, matching trench sections, segments and shared spans by trench handle and
 * metre range, and mapping polyline vertices onto a route axis. Callers must set the fields before
 * handing a method to a query, since no method checks them for null. Several helpers reach shared
 * state through another helper, such as a MassPickContext, a KlPlan or a Transaction, so they read
 * and write the same stored line records.
 */
namespace Ixdavel.Acad;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CalcInput = Ixdavel.Core.Calc.CalcInput;
using CoreLabels = Ixdavel.Core.Kl;
using StringTable = global::App.Text.StringTable;

public static partial class CableLayout
{
    private sealed partial class MassPickContext
    {
        /// <summary>
        /// Cost is length in metres times section times run count, with Parallel clamped to at
        /// least 1. For example, 120 m with section 95 and Parallel 2 gives 22800, and Parallel 0
        /// gives 11400.
        /// </summary>
        internal double CalcCost(MassPickRow row)
        {
            return PolylineLengthInMetres(row.LineId) * row.Section * Math.Max(1, row.Parallel);
        }

        internal string Describe(MassPickRow row)
        {
            // The length is measured from the polyline again on each call rather than read from
            // the row.
            return FormatMassPick(row) + StringTable.Dvl() + row.Name + StringTable.GetString223()
                + App.Num(PolylineLengthInMetres(row.LineId), StringTable.GetString342()) + StringTable.aWg();
        }

        internal bool HasRow(KlLineRecord line)
        {
            return rows.ContainsKey(line.Id);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a line with no row, so call HasRow first
        /// when that can happen.
        /// </summary>
        internal MassPickRow RowFor(KlLineRecord line)
        {
            return rows[line.Id];
        }

        internal (KlLineRecord, AmpacityEvaluation) LoadWithGroup(KlLineRecord line)
        {
            // Evaluates against the context's own database, transaction and settings, so it must
            // run while that transaction is open.
            return (line, EvaluateLineChecks(Database, Transaction, Settings, line.Id));
        }
    }

    private sealed class ConnectedLineFilter
    {
        public KlLineRecord Anchor;
        public Func<KlLineRecord, bool> Predicate;

        internal bool StartsAtAnchor(KlLineRecord line)
        {
            // True when the candidate ends where the anchor starts. The IsNull test stops two
            // lines with no end and no start id from being taken as connected.
            return line.EndId == Anchor.StartId && !line.EndId.IsNull;
        }
    }

    private sealed class BranchFilter
    {
        public KlLineRecord head;
        public MassPickContext Context;
        public Func<string, bool> NameFilter;
        public Func<ObjectId, bool> IdFilter;

        internal bool IsOtherLine(KlLineRecord line)
        {
            // The head itself is excluded first, so it is never counted as its own neighbour.
            return line.Id != head.Id && Context.IsConnectedWithin20(line, head);
        }

        internal bool MatchesBranchName(string name)
        {
            // The name goes through Name2 so that IsPrefixOfName can test it against every line in
            // the context order.
            var prefixFilter = new LineNamePrefixFilter { Owner = this, Name2 = name };
            // A name passes only if it contains the DVV text in any case, lacks the aZe text
            // (case-sensitive), and does not begin with any non-head line's name followed by the
            // vH separator.
            return prefixFilter.Name2.IndexOf(StringTable.DVV(), StringComparison.OrdinalIgnoreCase) >= 0
                && prefixFilter.Name2.IndexOf(StringTable.aZe(), StringComparison.Ordinal) < 0
                && !Context.order.Any(prefixFilter.IsPrefixOfName);
        }

        internal bool IsNotHead(ObjectId id)
        {
            return id != head.Id;
        }
    }

    private sealed class BranchUpdater
    {
        public List<KlLineRecord> branch;
        public List<KlLineRecord> tails;
        /// <summary>
        /// Best candidate so far, as cost, flag, rows by line id and label; the comparison helpers
        /// below read Item1, Item2 and Item4.
        /// </summary>
        public (double, bool, Dictionary<ObjectId, MassPickRow>, string) best;
        public BranchFilter Filter;

        internal void ApplyBranchEdits()
        {
            // Each stored record is read fresh and only the five cable fields are copied from the
            // plan, so its other stored fields are written back unchanged.
            foreach (var line in branch)
            {
                var planned = Filter.Context.plan.Line(line.Id);
                var stored = ReadLine(Filter.Context.Transaction, line.Id);
                stored.Mark = planned.Mark;
                stored.Cores = planned.Cores;
                stored.Section = planned.Section;
                stored.Parallel = planned.Parallel;
                stored.Feeder = planned.Feeder;
                WriteLine(Filter.Context.Transaction, stored);
            }
        }

        internal string BuildLabel(Dictionary<ObjectId, MassPickRow> rows)
        {
            var lookup = new RowLookup { Rows = rows };
            // The head must have a row in the given map, or the indexer throws.
            var headRow = lookup.Rows[Filter.head.Id];
            // Tails with no row or with a failing row are dropped before the label is built.
            var tailRows = tails.Where(lookup.HasPassingRow).Select(lookup.RowOf).ToList();
            // Up to three tails are each described in full. More are collapsed: the DvM prefix is
            // followed by one label per distinct FormatMassPick text, so five tails sharing two
            // formats give two group labels.
            string tailText = tailRows.Count <= 3
                ? string.Join(StringTable.Xk(), tailRows.Select(Filter.Context.Describe))
                : StringTable.DvM() + string.Join(StringTable.GetString223(),
                    tailRows.GroupBy(FormatMassPick).Select(DelegateCache.Instance.CableGroupLabel));
            // With no passing tails the text is empty and GetString30 ends the label instead of
            // the Xk separator. With more than three tails the text is never empty because of the
            // prefix.
            return FormatMassPick(headRow) + (tailText.Length > 0 ? StringTable.Xk() + tailText : StringTable.GetString30());
        }

        internal bool IsSameNameAsBest((double, bool, Dictionary<ObjectId, MassPickRow>, string) candidate)
        {
            // True when the candidate's label differs from the best's while both carry the same
            // Item2 flag.
            return candidate.Item4 != best.Item4 && candidate.Item2 == best.Item2;
        }

        internal bool IsCheaperAsBest((double, bool, Dictionary<ObjectId, MassPickRow>, string) candidate)
        {
            // Requires the candidate's flag and a strictly lower cost, so an equal cost does not
            // replace the best.
            return candidate.Item2 && candidate.Item1 < best.Item1;
        }
    }

    private sealed class RowLookup
    {
        public Dictionary<ObjectId, MassPickRow> Rows;

        internal bool HasPassingRow(KlLineRecord line)
        {
            // Pair this test with RowOf in a Where before a Select, since RowOf indexes without a
            // check.
            return Rows.TryGetValue(line.Id, out var row) && row.Passes;
        }

        internal MassPickRow RowOf(KlLineRecord line)
        {
            return Rows[line.Id];
        }
    }

    private sealed class HeadMetalFilter
    {
        /// <summary>
        /// Upper bound for IsNotDrawnWithinHeadMetal, compared against each candidate's Item1.
        /// </summary>
        public double headMetal;
        public Dictionary<ObjectId, MassPickRow> Rows;
        public BranchUpdater Updater;

        internal bool IsNotDrawnWithinHeadMetal((double, bool, Dictionary<ObjectId, MassPickRow>, string) candidate)
        {
            // Inclusive bound: a candidate costing exactly headMetal with its flag false still
            // passes.
            return !candidate.Item2 && candidate.Item1 <= headMetal;
        }

        internal bool HasPassingRow(KlLineRecord line)
        {
            return Rows.TryGetValue(line.Id, out var row) && row.Passes;
        }

        internal MassPickRow RowOf(ObjectId id)
        {
            return Rows[id];
        }
    }

    private sealed class TrenchLineNameFilter
    {
        public KlLineRecord TrenchLine;

        internal bool IsTrenchName(string name)
        {
            // The separator is appended to the trench line's name, so "X" does not exclude "XY..."
            // but does exclude "X" plus separator plus more text.
            return name.IndexOf(StringTable.DVV(), StringComparison.OrdinalIgnoreCase) >= 0
                && !name.StartsWith(TrenchLine.Name + StringTable.vH(), StringComparison.Ordinal);
        }
    }

    private sealed class LineNamePrefixFilter
    {
        public string Name2;
        public BranchFilter Owner;

        internal bool IsPrefixOfName(KlLineRecord line)
        {
            // Matching needs the whole line name plus the vH separator, so a line named "A" is not
            // taken as a prefix of "AB".
            return line.Id != Owner.head.Id && Name2.StartsWith(line.Name + StringTable.vH(), StringComparison.Ordinal);
        }
    }

    private sealed class TpLineFilter
    {
        public string source;
        public Transaction Transaction;
        public ObjectId TpId;
        public HashSet<string> tags;

        internal bool IsSameSource(CalcInput input)
        {
            return input.SourceId == source;
        }

        internal bool IsFreeEndTpLine(KlLineRecord line)
        {
            // The line must not be a PoleLayout line and must have no pole at its end. It must
            // also start at TpId or be listed in the tags under the CLU text plus its handle.
            return !PoleLayout.IsLine(line)
                && PoleEnd(Transaction, line.EndId) == null
                && (line.StartId == TpId || tags.Contains(StringTable.CLU() + HandleOf(line.Id)));
        }
    }

    private sealed class MassPickEvaluator
    {
        public ObjectId TpId;
        public Database Database;
        public Transaction Transaction;
        public ProjectSettings Settings;
        public MassPickOptions Options;
        public Dictionary<ObjectId, MassPickRow> rows;
        public Func<KlLineRecord, bool> Filter;

        internal MassPickRow EvaluateWithLockFix(KlLineRecord line)
        {
            // The first pick runs with the flag false. Only a section or feeder lock triggers the
            // second pick below.
            var row = PickBestFeederRow(Database, Transaction, Settings, line.Id, Options, false, null);
            if (row.SectionLocked || row.FeederLocked)
            {
                // The stored record is read before the second pick so its five cable fields can be
                // put back afterwards.
                var before = ReadLine(Transaction, line.Id);
                var unlocked = PickBestFeederRow(Database, Transaction, Settings, line.Id, Options, true, null);
                var after = ReadLine(Transaction, line.Id);
                after.Mark = before.Mark;
                after.Cores = before.Cores;
                after.Section = before.Section;
                after.Parallel = before.Parallel;
                after.Feeder = before.Feeder;
                // Reverts whatever the unlocked pick left in the five cable fields. Any other
                // field it changed is not restored.
                WriteLine(Transaction, after);
                // The locked row keeps its own result and only records what the unlocked pick
                // would give: the proposal if it passes, else its reason.
                row.Would = unlocked.Passes ? unlocked.Proposed : unlocked.Reason;
            }
            return row;
        }

        internal bool HasEarlierReserve(KlLineRecord line)
        {
            // Needs a reserve that also has a row, and this line's handle sorting first. Handles
            // are compared character by character with CompareOrdinal, so "1F" comes before "2A".
            return !line.ReserveId.IsNull
                && rows.ContainsKey(line.ReserveId)
                && string.CompareOrdinal(HandleOf(line.Id), HandleOf(line.ReserveId)) < 0;
        }

        internal MassPickRow RowOf(ObjectId id)
        {
            return rows[id];
        }
    }

    private sealed class LineStepCounter
    {
        public KlPlan plan;
        public List<KlLineRecord> order;
        public MassPickEvaluator Evaluator;
        public Func<KlLineRecord, bool> Filter;

        internal int CountStepsToTp(KlLineRecord line)
        {
            var matcher = new NextLineMatcher { Current2 = line };
            int steps = 0;
            // Walks backwards through lines whose end meets the current start until it reaches a
            // line starting at TpId, finds no predecessor, or takes 20 steps. The cap stops a
            // closed chain from looping forever.
            while (matcher.Current2 != null && matcher.Current2.StartId != Evaluator.TpId && steps < 20)
            {
                // If no predecessor exists, Current2 becomes null but the step is still counted. A
                // line starting at TpId returns 0, and a line whose start nothing ends at returns
                // 1.
                matcher.Current2 = plan.Lines.FirstOrDefault(matcher.EndsAtCurrentStart);
                steps++;
            }
            return steps;
        }

        internal bool IsFollowedByLine(KlLineRecord line)
        {
            var matcher = new FollowingLineMatcher { Line3 = line };
            // Lines starting at TpId or with no end id are never reported as followed. This also
            // keeps StartsAtLineEnd from matching a null end.
            if (matcher.Line3.StartId != Evaluator.TpId && !matcher.Line3.EndId.IsNull)
                return order.Any(matcher.StartsAtLineEnd);
            return false;
        }
    }

    private sealed class NextLineMatcher
    {
        public KlLineRecord Current2;

        internal bool EndsAtCurrentStart(KlLineRecord line)
        {
            return line.EndId == Current2.StartId && !line.EndId.IsNull;
        }
    }

    private sealed class FollowingLineMatcher
    {
        public KlLineRecord Line3;

        internal bool StartsAtLineEnd(KlLineRecord line)
        {
            return line.StartId == Line3.EndId;
        }
    }

    private sealed class TrenchIdMatcher
    {
        public string trenchId;

        internal bool HasTrenchLineId(KlLineRecord line)
        {
            // The Cfi text plus a line handle is compared with the same trenchId that HasTrenchId
            // compares with a bare trench handle, so one id can match either a line or a trench
            // record.
            return StringTable.Cfi() + HandleOf(line.Id) == trenchId;
        }

        internal bool HasTrenchId(TrenchRecord trench)
        {
            return HandleOf(trench.Id) == trenchId;
        }
    }

    private sealed class PinLookup
    {
        public string TrenchId2;
        public int slot;

        internal bool IsSameSlot(CoreLabels.TkSection section)
        {
            // A section matches only when both its trench id and its slot number are equal.
            return section.TrenchId == TrenchId2 && section.Slot == slot;
        }
    }

    private sealed class AdjacentSectionMatcher
    {
        public CoreLabels.TkSection Section2;

        internal bool IsAdjacentSection(CoreLabels.TkSection section)
        {
            // && binds tighter than ||, so the same object always matches. Otherwise the section
            // needs the same trench, a different slot, and an overlap found by
            // SectionsOverlapHalfAlt.
            return ReferenceEquals(section, Section2)
                || section.TrenchId == Section2.TrenchId && section.Slot != Section2.Slot && SectionsOverlapHalfAlt(Section2, section);
        }
    }

    private sealed class StationCoverMatcher
    {
        public string trenchId;
        public double Station;

        internal bool CoversStation(CoreLabels.TkSection section)
        {
            // The section range is widened by SnapMergeM at both ends, inclusively, so a station
            // exactly SnapMergeM past ToM still counts.
            return section.TrenchId == trenchId
                && section.FromM - SnapMergeM <= Station
                && Station <= section.ToM + SnapMergeM;
        }
    }

    private sealed class FindContext
    {
        public string[] Parts;
        public double best;
        public double MetersPerUnit;
        public Func<CoreLabels.TkSection, bool> Filter;

        internal bool IsFirstPartTrench(CoreLabels.TkSection section)
        {
            return section.TrenchId == Parts[0];
        }

        internal bool IsWithinBestRange((CoreLabels.TkSection, double, double) candidate)
        {
            // SnapMergeM is in metres and is divided by MetersPerUnit to turn it into drawing
            // units. With 0.001 metres per unit, the slack is 1000 times SnapMergeM units above
            // best.
            return candidate.Item2 <= best + SnapMergeM / MetersPerUnit;
        }
    }

    private sealed class NameFilterContext
    {
        public string[] names;

        internal bool HasName((CoreLabels.TkSection, double, double) candidate)
        {
            return names.Contains(candidate.Item1.Name);
        }
    }

    private sealed class SectionFilter
    {
        public List<CoreLabels.TkSection> group;
        public IReadOnlyCollection<int> wanted;

        internal bool IsWantedOutsideGroup(CoreLabels.TkSection section)
        {
            // Group membership uses List.Contains, so a section is excluded only if that list's
            // equality finds it.
            return !group.Contains(section) && wanted.Contains(section.Number);
        }
    }

    private sealed class FreedNumberMatcher
    {
        public List<int> numbers;
        public List<int> freed;
        public List<CoreLabels.TkSection> holders;

        internal bool IsNotTaken(int number)
        {
            return !numbers.Contains(number);
        }

        internal bool IsTakenOrFreed(ExistingTkMark mark)
        {
            // Only the first holders.Count freed numbers count. With freed [4, 7, 9] and two
            // holders, marks numbered 4 or 7 match but 9 does not.
            return numbers.Contains(mark.Number) || freed.Take(holders.Count).Contains(mark.Number);
        }
    }

    private sealed class ChainFollower
    {
        public KlLineRecord Line2;
        public Func<KlLineRecord, bool> Filter;

        internal bool EndsAtLineStart(KlLineRecord line)
        {
            // Same rule as NextLineMatcher, with the null test first, so a line with no end never
            // links to a line with no start.
            return !line.EndId.IsNull && line.EndId == Line2.StartId;
        }
    }

    private sealed class PairContext
    {
        public string pair;

        internal bool HasPairName(KlLineRecord line)
        {
            // Plain string equality: case-sensitive and exact.
            return line.Name == pair;
        }
    }

    private sealed class EvalContext
    {
        public TpLineRow Row;

        internal string FormatLabel(string text)
        {
            return TrimDisplayName(text, Row.Name);
        }

        internal string FormatLabelAlt(string text)
        {
            return TrimDisplayName(text, Row.Name);
        }
    }

    private sealed class ExistingHandleChecker
    {
        public Database Database;

        internal bool HasExistingHandle(string handle)
        {
            // True when the handle text resolves to a non-null ObjectId in this database.
            return !HandleToId(Database, handle).IsNull;
        }
    }

    private sealed class LineSet
    {
        public ICollection<ObjectId> lines;
        public Func<TrenchRecord, bool> Filter;

        internal bool IsWorkTrenchWithLines(TrenchRecord trench)
        {
            // A trench needs its Work flag and at least one member among the given lines.
            return trench.Work && trench.Members.Any(lines.Contains);
        }
    }

    private sealed class SegmentFilter
    {
        public CoreLabels.TrenchSegment Segment;

        internal bool IsSegmentLine(KlLineRecord line)
        {
            // Line ids are compared with the Cfi text prepended and trench ids with the bare
            // handle, as in TrenchIdMatcher.
            return StringTable.Cfi() + HandleOf(line.Id) == Segment.TrenchId;
        }

        internal bool IsSegmentTrench(TrenchRecord trench)
        {
            return HandleOf(trench.Id) == Segment.TrenchId;
        }
    }

    private sealed class DrawnTrenchFilter
    {
        public ICollection<ObjectId> lines;
        public Func<(ObjectId, ObjectId), bool> LineFilter;
        public Func<(TrenchRecord, List<(double, double)>, List<(double, double)>), bool> TrenchFilter;

        internal bool IsInLines((ObjectId, ObjectId) pair)
        {
            // A null line collection means no restriction, so every pair passes.
            return lines == null || lines.Contains(pair.Item1);
        }

        internal bool IsInLines((TrenchRecord, List<(double, double)>, List<(double, double)>) entry)
        {
            // Drawn trenches are rejected before the line test, even when lines is null.
            if (entry.Item1.Drawn)
                return false;
            return lines == null || entry.Item1.Members.Any(lines.Contains);
        }
    }

    private sealed class SameTrenchMatcher
    {
        public TrenchRecord Trench;

        internal bool IsSameTrench(TrenchRecord trench)
        {
            return trench.Id == Trench.Id;
        }
    }

    private sealed class LayoutOverlapCounter
    {
        public KlPlan plan;

        internal int CountOverlaps(TrenchRecord trench, ObjectId lineId, double fromM, double toM)
        {
            var matcher = new OverlapLayoutMatcher { LineId2 = lineId, Trench = trench, From2 = fromM, To2 = toM };
            // Each other line's layout counts at most once, however many of its shared spans
            // overlap, because HasOverlap uses Any.
            return plan.Layout.Values.Count(matcher.HasOverlap);
        }
    }

    private sealed class OverlapLayoutMatcher
    {
        public ObjectId LineId2;
        public TrenchRecord Trench;
        public double From2;
        public double To2;
        public Func<SharedSpan, bool> Filter;

        internal bool HasOverlap(LineLayout layout)
        {
            return layout.Line.Id != LineId2 && layout.Shared.Any(OverlapsRange);
        }

        internal bool OverlapsRange(SharedSpan span)
        {
            // Span ends can be stored in either order, so min and max are taken. The overlap must
            // exceed 0.05 at each side: for the range 10 to 20, a span of 19.96 to 25 does not
            // count, but 19.9 to 25 does.
            return span.Trench.Id == Trench.Id
                && Math.Max(span.TrenchFromM, span.TrenchToM) > From2 + 0.05
                && Math.Min(span.TrenchFromM, span.TrenchToM) < To2 - 0.05;
        }
    }

    private sealed class OverlapCountFunc
    {
        public (ObjectId, ObjectId, double, double, ObjectId, double, double) Tuple;
        public LayoutOverlapCounter Counter;

        internal int CountForTuple((TrenchRecord, double, double) entry)
        {
            // Tuple.Item1 is the line whose own layout is excluded from the count.
            return Counter.CountOverlaps(entry.Item1, Tuple.Item1, entry.Item2, entry.Item3);
        }
    }

    private sealed class TrenchContext
    {
        public TrenchRecord Trench;
        public LayoutOverlapCounter Counter;
        public Func<LinePiece, bool> Filter;

        internal IEnumerable<LinePiece> PiecesInTrench(LineLayout layout)
        {
            return layout.Pieces.Where(IsSharedInEarth);
        }

        internal bool IsSharedInEarth(LinePiece piece)
        {
            // Pieces with no Shared span give null here and never match. Matching pieces must also
            // have an in-earth laying kind.
            return piece.Shared?.Trench.Id == Trench.Id && CoreLabels.LayingKinds.InEarth(piece.Laying.Kind);
        }

        internal bool IsTrenchSpan((ObjectId, double, double) span)
        {
            return span.Item1 == Trench.Id;
        }

        internal bool HasReservedSegment(double fromM, double toM)
        {
            var matcher = new ReservedSegmentMatcher { Selector = this, from = fromM, To3 = toM };
            // Searches every plan segment through a matcher that reads this context's trench.
            return Counter.plan.Segments.Any(matcher.IsReservedOverlap);
        }
    }

    private sealed class GapContext
    {
        public double Low;
        public double High;
        public TrenchContext Selector;

        internal (double, double) Clamp((double, double) range)
        {
            // Intersects the range with Low and High. With no overlap the result is reversed: (25,
            // 30) clamped to 10..20 gives (25, 20), so callers must check Item1 < Item2.
            return (Math.Max(range.Item1, Low), Math.Min(range.Item2, High));
        }
    }

    private sealed class ReservedSegmentMatcher
    {
        public double from;
        public double To3;
        public TrenchContext Selector;

        internal bool IsReservedOverlap(CoreLabels.TrenchSegment segment)
        {
            // Segments match on the trench handle and need at least one reserve pipe. They must
            // overlap the range by more than SnapMergeM at both ends, so a segment only touching
            // it is ignored.
            return segment.TrenchId == HandleOf(Selector.Trench.Id)
                && segment.ReservePipes > 0
                && segment.ToM > from + SnapMergeM
                && segment.FromM < To3 - SnapMergeM;
        }
    }

    private sealed class PolylineVertexFormatter
    {
        public Polyline Polyline;

        internal string FormatVertex(int index)
        {
            Point2d point = Polyline.GetPoint2dAt(index);
            // Writes raw drawing coordinates, not metres, formatted with the Qm format and the
            // invariant culture so the text can be parsed back the same way.
            return point.X.ToString(StringTable.Qm(), Inv) + StringTable.GetString149() + point.Y.ToString(StringTable.Qm(), Inv);
        }
    }

    private sealed class AxisMatchContext
    {
        public double MetersPerUnit;
        public ISet<ObjectId> skip;
        public Func<string[], CoreLabels.RoutePoint> Parser;
        public Func<ObjectId, bool> Filter;

        internal CoreLabels.RoutePoint ParsePoint(string[] parts)
        {
            // Takes the first two parts as invariant-culture numbers and scales them to metres.
            // Text that does not parse throws FormatException.
            return new CoreLabels.RoutePoint(double.Parse(parts[0], Inv) * MetersPerUnit, double.Parse(parts[1], Inv) * MetersPerUnit);
        }

        internal bool IsLiveAndNotSkipped(ObjectId id)
        {
            // A null skip set excludes nothing, because the null-conditional gives null and null
            // != true.
            return !id.IsErased && skip?.Contains(id) != true;
        }
    }

    private sealed class PolylineMatchContext
    {
        public Polyline Polyline;
        public List<CoreLabels.RoutePoint> axisList;
        public double[] Offsets;
        public double[] Distances;
        public double[] Positions;
        public AxisMatchContext Parser;

        internal CoreLabels.RoutePoint PointAt(int index)
        {
            Point2d point = Polyline.GetPoint2dAt(index);
            return new CoreLabels.RoutePoint(point.X * Parser.MetersPerUnit, point.Y * Parser.MetersPerUnit);
        }

        internal double DistanceAt(int index)
        {
            // Converts the vertex's distance along the polyline to metres, then scales it by axis
            // length over polyline length. A vertex at 20 m on a 50 m polyline maps to 22 m on a
            // 55 m axis; the 1e-09 floor avoids dividing by zero.
            return Polyline.GetDistAtPoint(Polyline.GetPoint3dAt(index)) * Parser.MetersPerUnit
                * (CoreLabels.RouteGeometry.Length(axisList) / Math.Max(1e-09, Polyline.Length * Parser.MetersPerUnit));
        }

        /// <summary>
        /// The pair's first index picks the offset and its second index picks the vertex for
        /// DistanceOfPair.
        /// </summary>
        internal double OffsetOf((int, int) pair)
        {
            return Offsets[pair.Item1];
        }

        internal double DistanceOfPair((int, int) pair)
        {
            return DistanceAt(pair.Item2);
        }

        /// <summary>
        /// Piecewise-linear map from Distances to Positions, which needs Distances in ascending
        /// order. With Distances [0, 10, 30] and Positions [100, 110, 140], distance 20 gives t =
        /// 0.5 and returns 125.
        /// </summary>
        internal double InterpolatePosition(double distance)
        {
            // Before the first distance the map extends with slope 1, so distance -3 gives 97.
            if (distance <= Distances[0])
                return Positions[0] + (distance - Distances[0]);
            for (int i = 1; i < Distances.Length; i++)
            {
                // Past the last distance the final segment is used with t clamped to 1, so the
                // last position is returned. A zero-length segment gives t = 0.
                if (distance <= Distances[i] + 1e-09 || i == Distances.Length - 1)
                {
                    double span = Distances[i] - Distances[i - 1];
                    double t = span < 1e-12 ? 0d : Math.Max(0d, Math.Min(1d, (distance - Distances[i - 1]) / span));
                    return Positions[i - 1] + t * (Positions[i] - Positions[i - 1]);
                }
            }
            // Reached only when Distances has one entry and the distance lies beyond it. An empty
            // array throws at the first index instead.
            return Positions[Positions.Length - 1];
        }
    }

    private sealed class ScaledPointParser
    {
        public double MetersPerUnit;
        public Func<string[], CoreLabels.RoutePoint> Parser;

        internal CoreLabels.RoutePoint ParsePoint(string[] parts)
        {
            return new CoreLabels.RoutePoint(double.Parse(parts[0], Inv) * MetersPerUnit, double.Parse(parts[1], Inv) * MetersPerUnit);
        }
    }

    private sealed class NodeProximityMatcher
    {
        public Point2d Point;
        public RouteEditContext State;

        internal bool IsWithinNodeTolerance(CoreLabels.RoutePoint node)
        {
            // The point is scaled to metres before measuring against the node. The distance test
            // is Euclidean and inclusive of NodeTolM.
            double dx = Point.X * State.Parser.MetersPerUnit - node.X;
            double dy = Point.Y * State.Parser.MetersPerUnit - node.Y;
            return Math.Sqrt(dx * dx + dy * dy) <= NodeTolM;
        }
    }

    private sealed partial class RouteEditContext
    {
        public Polyline Polyline;
        /// <summary>
        /// Route points in metres for the route before the edit (old) and after it (cur).
        /// IsEditInsideRun and MeasureRun index and search these.
        /// </summary>
        public List<CoreLabels.RoutePoint> old;
        public List<CoreLabels.RoutePoint> cur;
        public List<CoreLabels.RoutePoint> axis;
        public List<(CoreLabels.NearRun, double, double, bool)> lineRuns;
        public double[] Offsets;
        public List<(int, int)> fixedPairs;
        public List<(double, bool)> edits;
        public double[] Cumulative;
        public double[] Distances;
        public double[] Positions;
        /// <summary>
        /// Run tuple as produced by MeasureRun: the run, the lower and higher values on the old
        /// route, and whether they were reversed.
        /// </summary>
        public (CoreLabels.NearRun, double, double, bool) hit;
        public double scale;
        public List<CoreLabels.RoutePoint> oldNodes;
        public ScaledPointParser Parser;
        public Func<(int, int), double> PairOffset;
        public Func<(int, int), double> PairDistance;
        public Func<(double, bool), bool> EditFilter;

        internal CoreLabels.RoutePoint PointAt(int index)
        {
            Point2d point = Polyline.GetPoint2dAt(index);
            return new CoreLabels.RoutePoint(point.X * Parser.MetersPerUnit, point.Y * Parser.MetersPerUnit);
        }

        internal bool IsEditInsideRun((int, int) pair)
        {
            // Compares the first index's point in old with the second index's point in cur, within
            // 0.001 on each axis separately, which is a square tolerance and not a circle.
            return Math.Abs(old[pair.Item1].X - cur[pair.Item2].X) <= 0.001
                && Math.Abs(old[pair.Item1].Y - cur[pair.Item2].Y) <= 0.001;
        }

        internal (CoreLabels.NearRun, double, double, bool) MeasureRun(CoreLabels.NearRun run)
        {
            // The run's FromM and ToM are turned into points on the axis and then matched to the
            // nearest place on the old route.
            var start = CoreLabels.RouteGeometry.PointAt(axis, run.FromM);
            var end = CoreLabels.RouteGeometry.PointAt(axis, run.ToM);
            double startOnOld = CoreLabels.RouteGeometry.Closest(old, start.X, start.Y).Item2;
            double endOnOld = CoreLabels.RouteGeometry.Closest(old, end.X, end.Y).Item2;
            // Returns the smaller and larger of the two Closest Item2 values, and true when the
            // start's value exceeded the end's, meaning the run runs against that order.
            return (run, Math.Min(startOnOld, endOnOld), Math.Max(startOnOld, endOnOld), startOnOld > endOnOld);
        }
    }
}
