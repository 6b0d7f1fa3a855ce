/*
 * Small helper classes for the CableLayout partial class, each holding captured state plus the
 * predicates, distance keys or lookups that LINQ queries elsewhere pass in as delegates. The
 * groups cover diffing wanted entries against existing drawing objects, tying sections to trench
 * records or line-owned trench ids by handle, checking zone coverage, a depth-first walk from
 * start points that fixes the order of sections, nearest-section and nearest-segment searches,
 * sampling labels along pipe runs, and keeping MText labels in sync. Callers must set each
 * object's fields before handing out its methods. LayoutBuilder and LabelContext carry mutable
 * sets that every call shares, so later calls see what earlier ones added.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AcadTools;
using App.Text;
using Ixdavel.Core.Spec;
using TkSection = Ixdavel.Core.Kl.TkSection;
using TrenchSegment = Ixdavel.Core.Kl.TrenchSegment;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Pairs the wanted map (key to point, direction and a number) with the map of existing objects
    /// by key; near is the distance limit PairMatcher uses.
    /// </summary>
    private sealed class DiffFilters
    {
        public double near;
        public Dictionary<string, (Point3d, Vector3d, double)> want;
        public Dictionary<string, ObjectId> have;
        public Func<KeyValuePair<string, ObjectId>, bool> MissingFilter;

        /// <summary>
        /// True for an existing object whose key is no longer wanted.
        /// </summary>
        internal bool IsNotExisting(KeyValuePair<string, ObjectId> entry) => !want.ContainsKey(entry.Key);

        /// <summary>
        /// True for a wanted entry that has no existing object yet.
        /// </summary>
        internal bool IsNotExisting(KeyValuePair<string, (Point3d, Vector3d, double)> entry) => !have.ContainsKey(entry.Key);
    }

    private sealed class SectionMatcher
    {
        public TkSection sec;

        /// <summary>
        /// A trench owned by a line has an id made of the StringTable.Cfi() prefix followed by that
        /// line's handle, so this matches sections on such a trench.
        /// </summary>
        internal bool IsLineInTrench(KlLineRecord line) => StringTable.Cfi() + HandleOf(line.Id) == sec.TrenchId;

        /// <summary>
        /// Trench records are compared by their plain handle, with no prefix.
        /// </summary>
        internal bool IsTrenchMatch(TrenchRecord trench) => HandleOf(trench.Id) == sec.TrenchId;
    }

    private sealed class ItemContext
    {
        public int Index;
        public DiffFilters Diff;
    }

    private sealed class PairMatcher
    {
        /// <summary>
        /// Tuple fields used here: Item1 position, Item3 id, Item5 flag, Item6 and Item8 a group
        /// key, and Item7 a tag set.
        /// </summary>
        public (Point3d, Vector3d, string, double, bool, string, HashSet<string>, int) Anchor;
        public ItemContext Context;

        /// <summary>
        /// Two entries pair when they sit at different indices with different ids and lie closer
        /// than Diff.near, and then either share both Item6 and Item8, or have opposite Item5 flags
        /// and share at least one Item7 tag. For example, with near = 2, entries at (0,0) and (1,0)
        /// are 1 apart and pass the distance test.
        /// </summary>
        internal bool IsCompatiblePair((Point3d, Vector3d, string, double, bool, string, HashSet<string>, int) other, int index)
        {
            return index != Context.Index
                && other.Item3 != Anchor.Item3
                && other.Item1.DistanceTo(Anchor.Item1) < Context.Diff.near
                && (other.Item6 == Anchor.Item6 && other.Item8 == Anchor.Item8
                    || other.Item5 != Anchor.Item5 && other.Item7.Overlaps(Anchor.Item7));
        }
    }

    private sealed class ZoneCoverage
    {
        public Dictionary<string, List<(double, double)>> zones;

        /// <summary>
        /// A sweep over the ranges: reach grows while the next range starts no more than 0.05 past
        /// it. Example for 0 to 20 with ranges (0,10) and (10.03,20): reach goes to 10, then 10.03
        /// ≤ 10.05 takes it to 20, and 20 ≥ 19.95 gives true. An unknown trench gives false.
        /// </summary>
        internal bool IsZoneCovered(string trenchId, double fromM, double toM)
        {
            if (!zones.TryGetValue(trenchId, out List<(double, double)> ranges))
                return false;
            double reach = fromM;
            // The sweep relies on the cached selector giving ranges in ascending start order, or
            // an early break would miss later covering ranges.
            foreach ((double lo, double hi) in ranges.OrderBy(DelegateCache.Instance.RangeStartFourth))
            {
                if (lo > reach + 0.05)
                    break;
                reach = Math.Max(reach, hi);
            }
            return reach >= toM - 0.05;
        }

        /// <summary>
        /// True only for a segment that is not owned, has no cables, and whose whole length is
        /// covered by a zone.
        /// </summary>
        internal bool IsUnownedUncabled(TrenchSegment segment) =>
            !segment.Own && segment.CableCount == 0 && IsZoneCovered(segment.TrenchId, segment.FromM, segment.ToM);
    }

    private sealed class PieceScan
    {
        public LinePiece Piece;
        public Func<SharedSpan, bool> OverlapPredicate;

        /// <summary>
        /// Strict overlap with a 0.005 margin, so spans that only touch do not count: piece 10–20
        /// against span 19.996–30 fails because 19.996 is not below 19.995.
        /// </summary>
        internal bool OverlapsPiece(SharedSpan span) => span.ToM > Piece.FromM + 0.005 && span.FromM < Piece.ToM - 0.005;
    }

    private sealed class SectionFilter2
    {
        public TkSection Section3;

        internal bool IsSameTrenchLine(KlLineRecord line) => StringTable.Cfi() + HandleOf(line.Id) == Section3.TrenchId;

        /// <summary>
        /// Converts atM to a trench position through the shared span and looks up this line's slot
        /// in the plan. It returns the closest other section in the same trench and slot that lies
        /// within 0.05, or null if there is none. Both ref arguments are only read.
        /// </summary>
        internal TkSection FindNearestSection(SharedSpan span, double atM, ref SectionAttachState state, ref LineBox box)
        {
            var key = new NearestSectionKey();
            key.Owner = this;
            key.TrenchId6 = HandleOf(span.Trench.Id);
            key.slot = state.plan.SlotOf(key.TrenchId6, HandleOf(box.line.Id));
            key.Position = span.TrenchAt(atM);
            return state.sections.Where(key.IsAdjacentSlot).OrderBy(key.DistanceToSection).FirstOrDefault();
        }

        /// <summary>
        /// Uses a 0.05 tolerance, the same gap IsAdjacentSlot allows.
        /// </summary>
        internal bool StartsAtSectionEnd(LinePiece piece) => Math.Abs(piece.FromM - Section3.ToM) < 0.05;

        internal bool EndsAtSectionStart(LinePiece piece) => Math.Abs(piece.ToM - Section3.FromM) < 0.05;
    }

    private sealed class NearestSectionKey
    {
        public double Position;
        public string TrenchId6;
        public int slot;
        public SectionFilter2 Owner;

        /// <summary>
        /// Zero when Position lies inside the section, otherwise the gap to the nearer end; section
        /// 10–20 at position 23 gives 3.
        /// </summary>
        internal double DistanceToSection(TkSection section)
        {
            if (Position < section.FromM)
                return section.FromM - Position;
            if (Position > section.ToM)
                return Position - section.ToM;
            return 0d;
        }

        /// <summary>
        /// Leaves out the owner's own section by reference, so a copy with equal values would still
        /// count as adjacent.
        /// </summary>
        internal bool IsAdjacentSlot(TkSection section) =>
            !ReferenceEquals(section, Owner.Section3) && section.TrenchId == TrenchId6 && section.Slot == slot && DistanceToSection(section) < 0.05;
    }

    private sealed class LayoutBuilder
    {
        public KlPlan plan;
        public HashSet<ObjectId> done;
        public NaturalComparer NaturalComparer;
        public HashSet<ObjectId> starts;
        public Transaction Transaction;
        public HashSet<TkSection> taken;
        public List<TkSection> sections;
        public List<TkSection> ordered;
        public Func<KlLineRecord, (KlLineRecord, string)> LineLabeler;

        /// <summary>
        /// A depth-first walk over line endpoints. ToList fixes the set of undone lines from this
        /// start before any placement, so lines marked done during recursion stay in the list, and
        /// done.Add stops them being placed twice. Lines are grouped by endpoint description, and
        /// the walk recurses into the end id of each group's first line. Adding to starts stops
        /// revisits, so cycles end, but the recursion depth grows with the length of a chain.
        /// </summary>
        internal void BuildFromStart(ObjectId start)
        {
            var filter = new StartLineFilter();
            filter.Builder = this;
            filter.start = start;
            var groups = plan.Lines
                .Where(filter.IsUndoneFromStart)
                .OrderBy(DelegateCache.Instance.LineNameE, NaturalComparer)
                .ToList()
                .GroupBy(DelegateCache.Instance.DescribeEndpoint);
            foreach (IGrouping<string, KlLineRecord> group in groups)
            {
                foreach (KlLineRecord line in group)
                {
                    if (done.Add(line.Id))
                        PlaceLinePieces(line);
                }
                ObjectId endId = group.First().EndId;
                if (!endId.IsNull && starts.Add(endId))
                    BuildFromStart(endId);
            }
        }

        /// <summary>
        /// Lines with no start id get the StringTable.GetString30() text instead of a terminal
        /// lookup.
        /// </summary>
        internal (KlLineRecord, string) GetTerminalLabel(KlLineRecord line) =>
            (line, line.StartId.IsNull ? StringTable.GetString30() : TerminalText(Transaction, line.StartId, StringTable.GetString30()));

        internal bool IsNotTaken(TkSection section) => !taken.Contains(section);

        /// <summary>
        /// Walks underground pieces in order along the line. A shared piece maps to its trench's id
        /// and measures and to the line's slot in that trench. Other pieces use the line-owned
        /// trench id, raw measures and slot 0. Hits are reversed when the piece runs against the
        /// trench direction, so sections follow the line's travel. Each hit brings in overlapping
        /// sections from other slots of the same trench. The taken set lets only the first visit
        /// add a section to ordered.
        /// </summary>
        internal void PlaceLinePieces(KlLineRecord line)
        {
            // Lines without a layout add nothing.
            if (!plan.Layout.TryGetValue(line.Id, out LineLayout layout))
                return;
            foreach (LinePiece piece in layout.Pieces.Where(DelegateCache.Instance.IsUnderground).OrderBy(DelegateCache.Instance.PieceStartM))
            {
                var span = new SectionSpan();
                SharedSpan shared = piece.Shared;
                span.TrenchId4 = shared != null ? HandleOf(shared.Trench.Id) : StringTable.Cfi() + HandleOf(line.Id);
                double fromM = piece.Shared?.TrenchAt(piece.FromM) ?? piece.FromM;
                double toM = piece.Shared?.TrenchAt(piece.ToM) ?? piece.ToM;
                span.Low = Math.Min(fromM, toM);
                span.High = Math.Max(fromM, toM);
                span.slot = piece.Shared != null ? plan.SlotOf(span.TrenchId4, HandleOf(line.Id)) : 0;
                List<TkSection> hits = sections.Where(span.OverlapsSpan).OrderBy(DelegateCache.Instance.SectionStartMAlt).ToList();
                if (fromM > toM)
                    hits.Reverse();
                foreach (TkSection hit in hits)
                {
                    var filter = new SameTrenchSectionFilter();
                    filter.Span = span;
                    filter.sec = hit;
                    var related = sections
                        .Where(filter.Predicate ?? (filter.Predicate = filter.IsSameTrenchOther))
                        .OrderBy(DelegateCache.Instance.SectionSlot)
                        .ThenBy(DelegateCache.Instance.SectionStartMThird);
                    foreach (TkSection section in related)
                    {
                        if (taken.Add(section))
                            ordered.Add(section);
                    }
                }
            }
        }
    }

    private sealed class StartLineFilter
    {
        public ObjectId start;
        public LayoutBuilder Builder;

        internal bool IsUndoneFromStart(KlLineRecord line) => line.StartId == start && !Builder.done.Contains(line.Id);
    }

    private sealed class SectionSpan
    {
        public string TrenchId4;
        public int slot;
        public double Low;
        public double High;

        /// <summary>
        /// Needs the same trench and slot and an overlap of more than 0.005 at both ends.
        /// </summary>
        internal bool OverlapsSpan(TkSection section) =>
            section.TrenchId == TrenchId4 && section.Slot == slot && section.ToM > Low + 0.005 && section.FromM < High - 0.005;
    }

    private sealed class SameTrenchSectionFilter
    {
        public TkSection sec;
        public SectionSpan Span;
        public Func<TkSection, bool> Predicate;

        /// <summary>
        /// Keeps the hit itself plus sections in other slots of the same trench that
        /// SectionsOverlapHalf accepts; other sections in the hit's own slot are left out.
        /// </summary>
        internal bool IsSameTrenchOther(TkSection section) =>
            section.TrenchId == Span.TrenchId4 && (ReferenceEquals(section, sec) || section.Slot != sec.Slot && SectionsOverlapHalf(section, sec));
    }

    private sealed class SegmentSlotFinder
    {
        public string TrenchId5;
        public int slot;
        public double Position;

        /// <summary>
        /// Only segments with a non-empty Section in the given trench and slot qualify.
        /// </summary>
        internal bool HasSection(TrenchSegment segment) =>
            segment.TrenchId == TrenchId5 && segment.Slot == slot && segment.Section.Length > 0;

        /// <summary>
        /// Same gap measure as NearestSectionKey: zero inside the segment, otherwise the distance
        /// to the nearer end.
        /// </summary>
        internal double DistanceFromPosition(TrenchSegment segment)
        {
            if (Position < segment.FromM)
                return segment.FromM - Position;
            if (Position > segment.ToM)
                return Position - segment.ToM;
            return 0d;
        }
    }

    private sealed class NearestSegmentFinder
    {
        public string trenchId;
        public double Start;
        public double best;

        internal bool IsSameTrenchWithSection(TrenchSegment segment) => segment.TrenchId == trenchId && segment.Section.Length > 0;

        internal double DistanceFromStart(TrenchSegment segment)
        {
            if (Start < segment.FromM)
                return segment.FromM - Start;
            if (Start > segment.ToM)
                return Start - segment.ToM;
            return 0d;
        }

        /// <summary>
        /// The 1e-06 slack keeps every segment that ties best, not just the first one found; best
        /// must already hold the minimum distance.
        /// </summary>
        internal bool IsWithinBest(TrenchSegment segment) => DistanceFromStart(segment) <= best + 1e-06;
    }

    private sealed class PipeRunSampler
    {
        public KlPlan plan;
        public PipeRun run;
        public double from;
        public double Step;

        /// <summary>
        /// Falls back in order: the section found at atM, then the run's trench name if it is
        /// non-empty, then the line name.
        /// </summary>
        internal string LabelAt(double atM)
        {
            string label = FindTrenchSection(plan, run.Line.Id, atM);
            if (!string.IsNullOrEmpty(label))
                return label;
            return run.TrenchName.Length > 0 ? run.TrenchName : run.Line.Name;
        }

        /// <summary>
        /// Samples the middle of each step: from = 0 and Step = 10 give 25 for index 2.
        /// </summary>
        internal double PositionOf(int index) => from + (index + 0.5) * Step;
    }

    private sealed class TrenchSectionState
    {
        public TrenchRecord Trench;
        public KlPlan plan;

        internal bool IsSameTrench(TkSection section) => section.TrenchId == HandleOf(Trench.Id);

        /// <summary>
        /// A line the plan does not know gets the StringTable.GetString30() text.
        /// </summary>
        internal string LineNameOrDefault(ObjectId id) => plan.Line(id)?.Name ?? StringTable.GetString30();
    }

    private sealed class LineNameReader
    {
        public Transaction Transaction;

        /// <summary>
        /// Reads the line through the transaction rather than the plan, with the same fallback
        /// text.
        /// </summary>
        internal string ReadLineName(ObjectId id) => ReadLine(Transaction, id)?.Name ?? StringTable.GetString30();
    }

    private sealed class LineNameResolver
    {
        public KlPlan plan;

        internal string LineNameFromPlan(ObjectId id) => plan.Line(id)?.Name ?? StringTable.GetString30();
    }

    private sealed class ReferenceReplacer
    {
        public KlPlan plan;

        /// <summary>
        /// A regex replacement callback: group 1 must hold a trench handle and group 2 the text to
        /// keep. When the plan is null or no trench has that handle, group 2 is returned unchanged.
        /// </summary>
        internal string ReplaceTrenchToken(Match match)
        {
            var matcher = new TrenchIdMatcher2();
            matcher.Match = match;
            TrenchRecord trench = plan?.Trenches.FirstOrDefault(matcher.MatchesTrenchId);
            if (trench == null)
                return matcher.Match.Groups[2].Value;
            return TrenchShown(plan, trench);
        }
    }

    private sealed class TrenchIdMatcher2
    {
        public Match Match;

        internal bool MatchesTrenchId(TrenchRecord trench) => HandleOf(trench.Id) == Match.Groups[1].Value;
    }

    /// <summary>
    /// Shared state for label sync. want maps a label key to its section, host polyline, distance
    /// along it and type label, and span gives the allowed along-range for the same keys.
    /// MetersPerUnit converts between meters and drawing units.
    /// </summary>
    private sealed class LabelContext
    {
        public Transaction Transaction;
        public Dictionary<string, (double A, double B)> span;
        public double TextHeight;
        public Dictionary<string, (TkSection Sec, Polyline Host, double MAlong, string TypeLabel)> want;
        public HashSet<string> taken;
        public double MetersPerUnit;
        public ProjectSettings Settings;
        public ObjectId style;
        public BlockTableRecord ModelSpace;
        public ObjectId ModelSpaceId;
        public KlPlan plan;
        public Func<KeyValuePair<string, ObjectId>, bool> MissingKeyFilter;
        public Func<(string, ObjectId), int> RankSelector;
        public Func<KeyValuePair<string, ObjectId>, bool> UnwantedKeyFilter;
        public Func<ObjectId, string> LineNameSelector;

        internal Polyline GetPolyline(ObjectId id) => Transaction.GetObject(id, OpenMode.ForRead) as Polyline;

        /// <summary>
        /// Projects a wanted entry into its host, position, type label and span range. It throws if
        /// span lacks the entry's key.
        /// </summary>
        internal (Polyline, double, string, double, double) IsUnwantedLabel(KeyValuePair<string, (TkSection, Polyline, double, string)> entry) =>
            (entry.Value.Item2, entry.Value.Item3, entry.Value.Item4, span[entry.Key].Item1, span[entry.Key].Item2);

        /// <summary>
        /// A label counts as stale when its stored angle differs from the current one, or when its
        /// stored "x;y" point lies at least SnapMergeM text heights from where it now sits.
        /// Comparing by sine treats angles that differ by 180 degrees as equal. Objects that are
        /// not MText, or that have no stored data, are never stale.
        /// </summary>
        internal bool HasStaleCoordinates(ObjectId id)
        {
            var label = Transaction.GetObject(id, OpenMode.ForRead) as MText;
            if (label == null)
                return false;
            Dictionary<string, string> data = NzStore.Read(Transaction, label);
            if (data == null)
                return false;

            bool rotated = double.TryParse(data.GetValueOrDefault(StringTable.aPK()), NumberStyles.Float, Inv, out double storedAngle)
                && Math.Abs(Math.Sin(DrawingMath.GetTextAngle(label) - storedAngle)) > 1e-06;

            bool moved = false;
            string storedAt = data.GetValueOrDefault(StringTable.CRx());
            if (storedAt != null)
            {
                string[] parts = storedAt.Split(';');
                if (parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, Inv, out double x)
                    && double.TryParse(parts[1], NumberStyles.Float, Inv, out double y))
                {
                    var storedPoint = new Point3d(x, y, label.Location.Z);
                    moved = storedPoint.DistanceTo(label.Location) >= SnapMergeM * TextHeight;
                }
            }
            return rotated | moved;
        }

        /// <summary>
        /// Always false while P178Off is set. Keys with the StringTable.CRq() prefix are never
        /// treated as unwanted.
        /// </summary>
        internal bool IsUnwantedLabel(KeyValuePair<string, ObjectId> entry) =>
            !P178Off && !want.ContainsKey(entry.Key) && !entry.Key.StartsWith(StringTable.CRq(), StringComparison.Ordinal);

        /// <summary>
        /// Ranks labels still at their stored place and angle as 1, and moved or rotated ones as 0.
        /// </summary>
        internal int UnmovedRank((string, ObjectId) entry) => !HasStaleCoordinates(entry.Item2) ? 1 : 0;

        internal bool IsNotWantedKey(KeyValuePair<string, ObjectId> entry) => !want.ContainsKey(entry.Key);

        /// <summary>
        /// Returns false and writes nothing when text, height, mask and style already match. Height
        /// uses a relative tolerance, for example 2.5e-9 at height 2.5. Otherwise it logs old and
        /// new values when TkLog is set, opens the label for write and applies the new values.
        /// </summary>
        internal bool UpdateLabelText(MText label, string text)
        {
            bool mask = Settings.LabelMasks;
            if (label.Contents == text
                && Math.Abs(label.TextHeight - TextHeight) <= 1e-09 * Math.Max(1d, TextHeight)
                && label.BackgroundFill == mask
                && label.TextStyleId == style)
                return false;

            TkLog?.Add($"{StringTable.BUX()}{HandleOf(label.ObjectId)}{StringTable.DVx()}{label.Contents}{StringTable.bey()}{text}{StringTable.Bzt()}{label.TextHeight}{StringTable.sf()}{TextHeight}{StringTable.DVY()}{label.BackgroundFill}{StringTable.sf()}{mask}{StringTable.DVy()}{(label.TextStyleId == style ? StringTable.DVZ() : StringTable.aNC())}");

            if (!label.IsWriteEnabled)
                label.UpgradeOpen();
            label.Contents = FontSafe.Clean(text);
            label.TextHeight = TextHeight;
            label.TextStyleId = style;
            label.BackgroundFill = mask;
            // Background color and the 1.25 scale are set only when turning the mask on; turning
            // it off leaves them in place.
            if (mask)
            {
                label.UseBackgroundColor = true;
                label.BackgroundScaleFactor = 1.25;
            }
            return true;
        }

        /// <summary>
        /// Opens model space for write on first use and caches it. The label is anchored
        /// bottom-center, rotated by angle, and given placeholder text until UpdateLabelText fills
        /// it. It is appended and registered with the open transaction, then tagged through NzStore
        /// with its key and owner. Color is set only when it is non-null.
        /// </summary>
        internal MText CreateLabel2(Point3d location, double angle, ObjectId layerId, Color color, string key, ObjectId owner)
        {
            if (ModelSpace == null)
                ModelSpace = (BlockTableRecord)Transaction.GetObject(ModelSpaceId, OpenMode.ForWrite);
            MText label = DrawingMath.WithTextAngle(new MText
            {
                Location = location,
                Attachment = AttachmentPoint.BottomCenter,
                LayerId = layerId,
                TextStyleId = style,
                TextHeight = TextHeight,
                Contents = StringTable.GetString30()
            }, angle);
            if (color != null)
                label.Color = color;
            ModelSpace.AppendEntity(label);
            Transaction.AddNewlyCreatedDBObject(label, true);
            NzStore.Write(Transaction, label, StringTable.aPj(), new Dictionary<string, string> { [StringTable.GetString191()] = key }, owner);
            return label;
        }

        internal string LineNameOrUnknown(ObjectId id) => plan.Line(id)?.Name ?? StringTable.qd();
    }

    private sealed class LabelBand
    {
        public double mid;

        /// <summary>
        /// Inclusive at both ends, so a midpoint on a shared boundary matches both neighbors.
        /// </summary>
        internal bool ContainsMidpoint(TkSection section) => section.FromM <= mid && mid <= section.ToM;
    }

    private sealed class LabelItem2
    {
        public TkSection sec;

        internal bool IsSameTrenchLine(KlLineRecord line) => StringTable.Cfi() + HandleOf(line.Id) == sec.TrenchId;

        internal bool IsSameTrench(TrenchRecord trench) => HandleOf(trench.Id) == sec.TrenchId;
    }

    private sealed class LabelKeyParts
    {
        public string[] Keys;
        public double X2;
        public double Y2;
        public LabelContext Context;

        /// <summary>
        /// Divides X2 and Y2 by MetersPerUnit to get drawing units, for example 5 m at 0.001 m per
        /// unit gives 5000. Candidates are skipped when their host lies more than 0.5 m away or
        /// when the nearest point falls outside the key's span by more than 1e-06. Only a strictly
        /// closer candidate replaces the current best, so the first of equal distances wins. It
        /// returns null when nothing qualifies.
        /// </summary>
        internal string FindNearestLabel(bool sameTrench)
        {
            var filter = new LabelKeyFilter();
            filter.Finder = this;
            filter.sameTrench = sameTrench;
            string bestKey = null;
            double bestDistance = double.MaxValue;
            foreach (var entry in Context.want.Where(filter.Predicate ?? (filter.Predicate = filter.MatchesTrenchSide)))
            {
                Polyline route = entry.Value.Item2;
                var point = new Point3d(X2 / Context.MetersPerUnit, Y2 / Context.MetersPerUnit, route.Elevation);
                Point3d closest = route.GetClosestPointTo(point, false);
                double distance = closest.DistanceTo(point);
                if (distance > Context.Settings.ToUnits(0.5))
                    continue;
                double along = route.GetDistAtPoint(closest);
                (double lo, double hi) = Context.span[entry.Key];
                if (along < lo - 1e-06 || along > hi + 1e-06 || distance >= bestDistance)
                    continue;
                bestDistance = distance;
                bestKey = entry.Key;
            }
            return bestKey;
        }
    }

    private sealed class LabelKeyFilter
    {
        public bool sameTrench;
        public LabelKeyParts Finder;
        public Func<KeyValuePair<string, (TkSection, Polyline, double, string)>, bool> Predicate;

        /// <summary>
        /// Skips taken keys, and keeps a key only when whether it starts with Keys[0] plus the
        /// StringTable.eu() separator equals sameTrench.
        /// </summary>
        internal bool MatchesTrenchSide(KeyValuePair<string, (TkSection, Polyline, double, string)> entry) =>
            !Finder.Context.taken.Contains(entry.Key)
            && entry.Key.StartsWith(Finder.Keys[0] + StringTable.eu(), StringComparison.Ordinal) == sameTrench;
    }

    private sealed class LabelGroup
    {
        public (string, ObjectId) keep;
        public Func<(string, ObjectId), bool> Predicate;

        /// <summary>
        /// Compares only ObjectIds, so another entry with the same id as keep is also treated as
        /// kept.
        /// </summary>
        internal bool IsNotKept((string, ObjectId) entry) => entry.Item2 != keep.Item2;
    }

    private sealed class LabelEntry
    {
        public KeyValuePair<string, ObjectId> Pair;

        /// <summary>
        /// Compares only the text before the first ';', so "A;B" and "A;C" match.
        /// </summary>
        internal bool HasSameTrenchPrefix(string key) => key.Split(';')[0] == Pair.Key.Split(';')[0];
    }

    private sealed class LabelSection
    {
        public TkSection sec;

        internal bool MatchesSectionTrench(TrenchRecord trench) => HandleOf(trench.Id) == sec.TrenchId;
    }

    private sealed partial class DatabaseContext
    {
        public Database Database;
    }
}
